/*
 * Fills one date group of the new-arrivals list. It clears the old children, sets the date heading
 * from the first item's ActivateDate, and spawns one ItemScr per FurnitureMeta. When isInit is
 * true the items are spawned one per frame by a coroutine. That coroutine stops early if
 * ShopPanelMgr.threadStop is set, then adds one to the static NewArrivalsView.initDayNum and sets
 * isInitFinish once it equals initTotalNum.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ArrivalGroupScr : MonoBehaviour
{
    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private RectTransform parentTrans;
    [SerializeField]
    private Text dataText;
    private List<FurnitureMeta> useList;
    private NewArrivalsView news;
    private string hotTime;
    private int iCount;
    
    public int itemCount()
    {
        return iCount;
    }
    
    public void InitGroup(List<FurnitureMeta> useList, NewArrivalsView news, bool isInit)
    {
        this.news = news;
        this.useList = useList;

        // The count is read once because DestroyImmediate removes each child at once, so index 0
        // is always the next child and the live childCount keeps shrinking.
        int i = parentTrans.childCount;
        //销毁物品
        for (int j = 0; j < i; j++)
        {
            DestroyImmediate(parentTrans.GetChild(0).gameObject);
        }
        if(RateAdaptation.Instance.Rate == 1)
        {
            parentTrans.GetComponent<GridLayoutGroup>().cellSize = new Vector2(368, 370);
            parentTrans.GetComponent<LayoutElement>().preferredWidth = 1490;
        }

        // An empty useList throws here. Only the first three dash-separated fields are read, as
        // year, month and day.
        string[] st2 = useList[0].ActivateDate.Split(('-'));
        // The date is taken as UTC midnight and then shown in local time, so west of UTC the
        // heading shows the day before; at UTC-5 it becomes 19:00 of the previous day.
        DateTime TimeDay2 = new DateTime(int.Parse(st2[0]), int.Parse(st2[1]), int.Parse(st2[2]), 0, 0, 0, DateTimeKind.Utc);
        DateTime dt2 = TimeDay2.ToLocalTime();
        dataText.text = dt2.ToString("MMM dd,yyyy");

        iCount = useList.Count;
        hotTime = string.Format("{0}-{1}-{2}", st2[0], st2[1], st2[2]);
        if (isInit)
        {
            StartCoroutine(Out());
        }
        else
        {
            for (int index = 0; index < useList.Count; index++)
            {
                GameObject items = Instantiate(itemPrefab, parentTrans);
                items.GetComponent<ItemScr>().Init(useList[index],1,hotTime);
            }
        }
    }

    IEnumerator Out()
    {
        for (int index = 0; index < useList.Count; index++)
        {
            if (ShopPanelMgr.threadStop)
            {
                break;
            }
            GameObject items = Instantiate(itemPrefab, parentTrans);
            items.GetComponent<ItemScr>().Init(useList[index],1, hotTime);
            yield return null;
        }

        // The counter goes up even when the loop broke early.
        yield return null;
        NewArrivalsView.initDayNum++;

        if (NewArrivalsView.initDayNum == NewArrivalsView.initTotalNum)
        {
            NewArrivalsView.isInitFinish = true;
        }


    }
}
