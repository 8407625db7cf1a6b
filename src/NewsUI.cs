/*
 * Shows a scrolling list of Feed1Bean items on top of UILoopPlus, which creates, clears and
 * extends cells through the overridden callbacks. Init asks DataCache for the full works list only
 * when the local list is empty. The callback appends the results and passes the list to
 * InitUILoop. When a drag ends with the content position below -150, the list is cleared and
 * loaded again. Update runs the base update each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XLua;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[XLua.Hotfix(XLua.HotfixFlag.Stateless), XLua.ReflectionUse]
public class NewsUI : UILoopPlus<Feed1Bean>
{
    [SerializeField]
    private GameObject cellGo = default;
    [SerializeField]
    private RectTransform parentRt = default;
    [SerializeField]
    private ScrollRect scrollRect = default;
    [SerializeField]
    private GameObject loadGo = default;

    [SerializeField]
    private ArticleSlider articleSlider = default;

    private List<Feed1Bean> feedList = new List<Feed1Bean>();

    /// <summary>
    /// Makes Init reset the scroll position once when data is already loaded; Clean sets it back to
    /// true.
    /// </summary>
    private bool first = true;

    /// <summary>
    /// Set by Init and consumed by InitOtherWorksList, so the news panel is shown once, after the
    /// first data arrives.
    /// </summary>
    private bool isInit;

    #region HEAD-INIT

    private bool isGuide;

    #endregion

    public void Init(bool isGuide = false)
    {
        #region INIT-AFTER
        isInit = true;
        this.isGuide = isGuide;
        #endregion
        loadGo.SetActive(false);

        // An empty list starts an asynchronous fetch. A filled list on the first Init since Clean
        // jumps to position 0. Otherwise the current scroll position is kept.
        if (feedList.Count <= 0)
        {
            articleSlider.Init();
            DataCache.Instance.RefresAllWorkList(InitOtherWorksList);
        }
        else if (first)
        {
            first = false;

            ContentRtAnchoredPos = 0;
        }


    }

    public void Refresh()
    {
        DataCache.Instance.RefresAllWorkList((list) =>
        {
            loadGo.SetActive(false);

            // InitOtherWorksList appends with AddRange, so the old items and cells are removed
            // first; without this, the reload would duplicate every item.
            feedList.Clear();
            CleanCell();

            InitOtherWorksList(list);
        });
    }

    public void ToTop()
    {
        SpeedinessStart(0f);
    }

    public void Clean()
    {
        first = true;

        feedList.Clear();
        CleanCell();
        articleSlider.Clean();
    }

    //---------------------------------------------------------
    //其他人创作的作品列表
    private void InitOtherWorksList(IEnumerable<Feed1Bean> beans)
    {
        PlayerData.Instance.OldNewsTime = PlayerData.Instance.NewsTime;
        PlayerData.Instance.NewsTime = PlayerData.Instance.NewsTime;

        feedList.AddRange(beans);
        InitUILoop(feedList);

        // Shown only after a load triggered by Init outside the guide, and isInit is cleared so
        // later refreshes do not show the panel again.
        if (isInit &&!isGuide)
        {
            isInit = false;

            MainUI.Instance.ShowPanel<NewsPanelMgr>();
        }
    }


    protected override RectTransform CreateCellFunc(Feed1Bean cellData, RectTransform parentRt, RectTransform lowCellRt)
    {
        RectTransform newCellRt;
        if (lowCellRt == null)
        {
            // 如果对象池里没有对象则实例化
            newCellRt = UnityEngine.Object.Instantiate(cellGo, this.parentRt).GetComponent<RectTransform>();
        }
        else
        {
            // 如果对象池有对象则获取
            newCellRt = lowCellRt;
            newCellRt.SetParent(this.parentRt);
        }

        Feed1Bean newBean = null;
        // For non-system items the cached works bean from DataCache replaces the list item when
        // one exists. System items and cache misses keep cellData. The player info always comes
        // from cellData.works.userId.
        if (!cellData.isSystem)
        {
            newBean = DataCache.Instance.GetWorks(cellData.worksId);
        }

        newCellRt.GetComponent<NewsCell>().Init(newBean != null ? newBean : cellData,
            DataCache.Instance.GetplayerInfo(cellData.works.userId), true);

        return newCellRt;
    }

    protected override void CleanCellFunc(RectTransform parentRt)
    {
        // 清空预制体
        List<GameObject> goList = new List<GameObject>();
        // Children are copied into a list first so the destroy loop does not change the transform
        // being enumerated.
        foreach (RectTransform child in this.parentRt)
        {
            goList.Add(child.gameObject);
        }

        for (int i = 0; i < goList.Count; i++)
        {
            UnityEngine.Object.Destroy(goList[i]);
        }
    }

    //-----------------------------------------
    protected override void AddCellFunc(List<Feed1Bean> cellList)
    {
        // Results are appended asynchronously to the list the base class passed in; an empty
        // result leaves it unchanged.
        DataCache.Instance.LoadAllWorkList((list) =>
        {
            if (list.Count() > 0)
            {
                cellList.AddRange(list);
            }
        });
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        // A position of -200 at drag end reloads, with a loading indicator and no inertia, and
        // Refresh hides the indicator when data returns. A position of -100 only turns inertia
        // back on.
        if (ContentRtAnchoredPos < -150)
        {
            loadGo.SetActive(true);
            scrollRect.inertia = false;

            Refresh();
        }
        else
        {
            scrollRect.inertia = true;
        }
    }

    void Update()
    {
        BaseUpdate();
    }


}
