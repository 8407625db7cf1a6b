/*
 * Fills a page slider with feed articles. Init asks the server for the feed, and ArticleBack turns
 * the reply into Feed1Bean items, filters them and hands them to the base slider. The base slider
 * then calls back into the overrides here to build cells and page indicators and to resize those
 * indicators.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[ReflectionUse, Hotfix(HotfixFlag.Stateless)]
public class ArticleSlider : SliderControl<Feed1Bean>
{
    [SerializeField]
    private GameObject itemPrefab;

    [SerializeField]
    private GameObject pagePrefab;
    [SerializeField]
    private RectTransform pageParent;
    [SerializeField]
    private float pageMinLength;
    [SerializeField]
    private float pageChangeLength;

    /// <summary>
    /// The feed item with this worksId is removed for players below the configured ArticleUnlock
    /// level.
    /// </summary>
    private readonly long submitId = 3783323712;

    private List<LayoutElement> pageList;

    public void Init()
    {
        ArticleSend();
    }

    public void Clean()
    {
        if (pageList != null)
        {
            pageList.Clear();
            pageList = null;
        }
        // Destroys both the article cells and the indicators; with pageList null, the next
        // ChangePage rebuilds the indicators.
        CleanCellFunc(parentRt);
        CleanCellFunc(pageParent);
    }

    private void ArticleSend()
    {
        NormalInfoSend tNormalInfoSend = new NormalInfoSend
        {
            value = 2,
            msg = 0 + ":" + 0 + ":" + 0
        };
        string tJsonString = JsonUtility.ToJson(tNormalInfoSend);
        NetWork.Instance.NetWortRequest("info_feed", tJsonString, ArticleBack);
    }

    private void ArticleBack(BackBean back)
    {
        FeedListBack feedListBack = JsonUtility.FromJson<FeedListBack>(back.back);
        // Accounts are cached first so that CreateCellFunc can look up each author by userId.
        DataCache.Instance.SetPlayerList(feedListBack.accounts.ToList());
        List<Feed1Bean> beanList = new List<Feed1Bean>();
        foreach (var x in feedListBack.feeds)
        {
            beanList.Add(new Feed1Bean(x));
        }
        int lv = LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);
        if (lv < ConfigMeta.Get(1).ArticleUnlock)
        {
            beanList.RemoveAll(x => x.worksId == submitId);
        }
        InitSlider(beanList, beanList.Count);
    }

    protected override RectTransform CreateCellFunc(Feed1Bean cellData, RectTransform parentRt, RectTransform lowCellRt, int all)
    {
        RectTransform tRectTransform;
        // A passed-in cell is reused by moving it under parentRt; otherwise a new one is
        // instantiated, and either way it is bound to its data.
        if (lowCellRt != null)
        {
            tRectTransform = lowCellRt;
            tRectTransform.SetParent(parentRt);
        }
        else
        {
            GameObject tGameObject = UnityEngine.Object.Instantiate(itemPrefab, parentRt);
            tRectTransform = tGameObject.GetComponent<RectTransform>();
        }
        tRectTransform.GetComponent<ArticleItem>().Init(cellData, DataCache.Instance.GetplayerInfo(cellData.works.userId));
        return tRectTransform;
    }

    protected override void CleanCellFunc(RectTransform parentRt)
    {
        // Children are gathered into a list first and then destroyed.
        List<GameObject> tList = new List<GameObject>();
        foreach (RectTransform tRectTransform in parentRt)
        {
            tList.Add(tRectTransform.gameObject);
        }
        for (int i = 0; i < tList.Count; i++)
        {
            Destroy(tList[i]);
        }
    }

    protected override void AddCellFunc(List<Feed1Bean> cellList)
    {

    }

    protected override void ChangePage(int page, int pageMax)
    {
        // Indicators are built once, pageMax of them; later calls leave them as they are.
        if (pageList == null)
        {
            pageList = new List<LayoutElement>();
            for (int i = 0; i < pageMax; i++)
            {
                var go = Instantiate(pagePrefab, pageParent);
                pageList.Add(go.GetComponent<LayoutElement>());
            }
        }
    }

    protected override void ChangeRatio(int pageSmall, int pageBig, float ratioSmall, float ratioBig)
    {
        if (pageList != null)
        {
            if (pageSmall < pageList.Count)
            {
                // width = pageMinLength + pageChangeLength * ratio, so min 20, change 40 and ratio
                // 0.5 give 40; indices beyond the list are skipped.
                pageList[pageSmall].preferredWidth = pageMinLength + pageChangeLength * ratioSmall;
            }
            if (pageBig < pageList.Count)
            {
                pageList[pageBig].preferredWidth = pageMinLength + pageChangeLength * ratioBig;
            }
        }
    }
}
