/*
 * Pages in the accounts for a work through "info_ids" requests and shows them in a looping list
 * titled with the total count. The first Init requests from index 0. The second rebuilds from a
 * saved list and scroll position one frame later. AddCellFunc asks for more pages while index and
 * lastNum stay positive. SavePanelDate is every cell's callback: it deep-copies the state, records
 * it with MainUI, then clears the cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ShareUI : UILoopPlus<AccountBean>
{
    public RectTransform parentRt;
    public GameObject cellGo;
    public Text txtTitle;

    int count;
    int lastNum;
    long worksId;
    long index;

    List<AccountBean> AccountList;
    Action<int> callback;
    Vector2 position;

    public void Init(int count, long worksId, Action<int> callback)
    {
        this.count = count;
        this.worksId = worksId;
        this.callback = callback;
        index = 0;
        AccountList = null;
        // A count above 1 takes the Praise2nd text, so 1 shows Praise and 3 shows Praise2nd.
        txtTitle.text = string.Format("{0} {1}", count, count > 1 ? TextContentMeta.GetText((int)TextContentType.Praise2nd) : TextContentMeta.GetText((int)TextContentType.Praise));
        lastNum = count;

        ShareListSend();
    }

    public void Init(Vector2 position, int count, long worksId, long index, List<AccountBean> AccountList)
    {
        this.count = count;
        this.worksId = worksId;
        this.index = index;
        this.AccountList = AccountList;
        this.position = position;

        txtTitle.text = string.Format("{0} {1}", count, count > 1 ? TextContentMeta.GetText((int)TextContentType.Praise2nd) : TextContentMeta.GetText((int)TextContentType.Praise));
        // Restored entries count as already fetched: a count of 25 with 10 saved leaves lastNum at
        // 15.
        lastNum = count - AccountList.Count;

        StartCoroutine(updateOneFrame());
    }

    // 跨场景时数据还原完成后需要等一帧，再刷新数据
    private IEnumerator updateOneFrame()
    {
        yield return new WaitForEndOfFrame();

        InitUILoop(AccountList);
        ContentRt.anchoredPosition = position;
        MainUI.loadFlag = true;
    }

    public void Clean()
    {
        CleanCell();
    }

    private void ShareListSend()
    {
        // The message joins worksId and index with a colon, such as "42:0" for the first page of
        // work 42.
        NormalInfoSend send = new NormalInfoSend()
        {
            value = (int)WorksType.athActivity,
            msg = worksId + ":" + index
        };

        string json = JsonUtility.ToJson(send);

        NetWork.Instance.NetWortRequest("info_ids", json, ShareListBack);
    }

    private void ShareListBack(BackBean bean)
    {
        IDListBack listBack = JsonUtility.FromJson<IDListBack>(bean.back);

        index = listBack.index;

        // A null list means this is the first page: the loop is built from it and the callback
        // gets that page's size. Later pages are appended, and the callback gets the running
        // total.
        if (AccountList == null)
        {
            AccountList = new List<AccountBean>();
            AccountList.AddRange(listBack.accounts);
            InitUILoop(AccountList);
            callback?.Invoke(listBack.accounts.Count());
        }
        else
        {
            AccountList.AddRange(listBack.accounts);
            callback?.Invoke(AccountList.Count);
        }
        // With a count of 25 and pages of 10, 10 and 5, lastNum goes to 15, 5 and 0, which stops
        // further requests.
        lastNum -= listBack.accounts.Length;

        DataCache.Instance.SetPlayerList(listBack.accounts.ToList());
    }

    private void SavePanelDate()
    {
        SharePanelDate date = new SharePanelDate();
        date.count = GlobalTools.DeepCopy(count);
        date.worksID = GlobalTools.DeepCopy(worksId);
        date.index = GlobalTools.DeepCopy(index);
        date.AccountList = GlobalTools.DeepCopy(AccountList);
        MainUI.Instance.RecordPanelDate(GetType(), ContentRt.anchoredPosition, date);
        Clean();
    }

    protected override RectTransform CreateCellFunc(AccountBean cellData, RectTransform parentRt, RectTransform lowCellRt)
    {
        RectTransform cellRect;
        // A recycled cell is reused and reparented; otherwise a new one is instantiated. Both go
        // under the parentRt field, not the parameter of the same name.
        if (lowCellRt == null)
        {
            cellRect = Instantiate(cellGo, this.parentRt).GetComponent<RectTransform>();
        }
        else
        {
            cellRect = lowCellRt;
            cellRect.SetParent(this.parentRt);
        }
        cellRect.GetComponent<ShareCell>().Init(cellData, SavePanelDate);
        return cellRect;
    }

    protected override void CleanCellFunc(RectTransform parentRt)
    {
        // Children are gathered first so that no destruction runs during the Transform
        // enumeration.
        List<GameObject> allCell = new List<GameObject>();
        foreach (RectTransform rt in this.parentRt)
        {
            allCell.Add(rt.gameObject);
        }
        for (int i = 0; i < allCell.Count; i++)
        {
            Destroy(allCell[i]);
        }
    }

    protected override void AddCellFunc(List<AccountBean> cellList)
    {
        // The given list becomes AccountList, so the next page is appended to it.
        if (index > 0 && lastNum > 0)
        {
            AccountList = cellList;
            ShareListSend();
        }
    }

    private void Update()
    {
        BaseUpdate();
    }
}
