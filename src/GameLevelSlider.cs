/*
 * Pages the works screen as a slider of GameLevelData pages, each shown through a prefab cell.
 * GameLevelMgr supplies the first pages, more are requested from DataCache when the slider asks
 * for cells, and beans that cannot fill a page are carried in remainingFeeds between batches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using XLua;

[Hotfix]
[ReflectionUse]
public class GameLevelSlider : SliderControl<GameLevelData>
{
    public Text txtPage;
    public Text txtPageMax;
    public Button btnLeft, btnRight;
    public RectTransform cellParentRt;

    public LayoutElement pageLay;

    public GameObject[] cellPrefab;

    List<Feed1Bean> remainingFeeds;
    public void Clean()
    {
        // Clears the inherited parent container, not a passed one.
        CleanCellFunc(parentRt);
    }

    public void SetRemainingFeeds(List<Feed1Bean> feeds)
    {
        this.remainingFeeds = feeds;
    }

    protected override RectTransform CreateCellFunc(GameLevelData cellData, RectTransform parentRt, RectTransform lowCellRt, int all)
    {
        if (lowCellRt != null)
        {
            // Only one lower cell is kept: the old one is destroyed before the new page is
            // instantiated.
            Destroy(lowCellRt.gameObject);
        }
        // Prefabs cycle by page number, e.g. page 7 uses prefab 2, so at least five are needed.
        var rt = Instantiate(cellPrefab[cellData.num % 5], parentRt).GetComponent<RectTransform>();
        rt.GetComponent<GameLevelCell>().Init(cellData);
        return rt;
    }

    protected override void CleanCellFunc(RectTransform parentRt)
    {
        var rtList = new List<GameObject>();
        foreach (RectTransform go in parentRt)
        {
            rtList.Add(go.gameObject);
        }
        for (int i = 0; i < rtList.Count; i++)
        {
            Destroy(rtList[i]);
        }
    }

    protected override void AddCellFunc(List<GameLevelData> cellList)
    {
        DataCache.Instance.NextWorkList(PlayerData.Instance.UserId, (beans) =>
        {
            //拼补剩余不足六个一列的数据
            var ieBeans = new List<Feed1Bean>();
            // Leftovers go first so the oldest unplaced beans fill the next page.
            ieBeans.AddRange(remainingFeeds);
            ieBeans.AddRange(beans);

            if (ieBeans.Count > 0)
            {
                var level = cellList[cellList.Count - 1];
                // Builds pages below the last one only while six beans remain, e.g. 3 leftovers
                // plus 10 new give two pages and keep 1.
                for (int i = level.num - 1; ieBeans.Count >= 6 && i >= 0; i--)
                {
                    GameLevelData gameLevelData = new GameLevelData();
                    gameLevelData.num = i;
                    for (int j = 5; j >= 0; j--)
                    {
                        if ( ieBeans.Count>0)
                        {
                            gameLevelData.beans[j] = ieBeans[0];
                            ieBeans.RemoveAt(0);
                        }
                    }
                    cellList.Add(gameLevelData);
                }
                remainingFeeds = ieBeans;
            }
            ShowCellLoop();
        },1);
    }

    protected override void ChangePage(int page, int pageMax)
    {
        // Counts pages from the far end, e.g. page 0 of 3 reads 3.
        txtPage.text = (pageMax - page).ToString();
        txtPageMax.text = pageMax.ToString();
        int count = pageMax.ToString().Length;
        // Widens the label by 50 units per extra digit: 150 for one digit, 200 for two.
        pageLay.preferredWidth = (count - 1) * 50 + 150; 
        btnLeft.gameObject.SetActive(pageMax > page + 1);
        btnRight.gameObject.SetActive(page > 0);
    }

    protected override void ChangeRatio(int pageSmall, int pageBig, float ratioSmall, float ratioBig)
    {
        Debug.Log("pageSmall:" + pageSmall + " pageBig:" + pageBig + " ratioSmall:" + ratioSmall + " ratioBig:" + ratioBig);
    }
}
