/*
 * Shows one of six ranking lists in a recycled scroll list, loading each list once and caching it
 * per type in saveData. Init sets the title image, text and color for the type, then reuses the
 * cached list, takes the friend list passed in (type 4), or sends a "rank_page" request and fills
 * the cache from the reply. The UILoopPlus base builds rows through CreateCellFunc, where each row
 * is a RankingRect given its index in the cached list, and Update forwards to BaseUpdate.
 * rankingType is shared state: a reply redraws only if it still matches, and ExitShowAll resets it
 * to -1 and destroys the rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using XLua;

/// <summary>
/// 	全部排行榜界面
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class AllRankingPanelScr : UILoopPlus<AccountBean>, IPanelUIBase
{
    #region 成员
    [SerializeField] GameObject btnClose;//关闭按钮
    [SerializeField] GameObject btnBack;//返回按钮

    [SerializeField] List<Texture2D> titleImgList;//标题图片集合
    [SerializeField] Text titleText;//标题文字
    [SerializeField] RawImage titleImg;//标题图片
    [SerializeField] RectTransform content;
    [SerializeField] GameObject preObj;//预设列表根节点
    /// <summary>
    /// 根Rect
    /// </summary>
    [SerializeField] RectTransform panelRect;
    //loading动画
    [SerializeField] GameObject loadingGo;
    //排行榜类型
    int rankingType = -1;
    //适配缩放系数
    private int Rate;
    //缓存排名信息
    List<List<AccountBean>> saveData = new List<List<AccountBean>>
    {
        null,null,null,null,null,null
    };

    //标题名称
    string[] titles =
    {
        TextContentMeta.GetText(11104),//等级榜
        TextContentMeta.GetText(11253),//历史功勋榜
        TextContentMeta.GetText(11254),//周占星榜
        TextContentMeta.GetText(11105),//六星榜
        TextContentMeta.GetText(11106),//好友榜
        TextContentMeta.GetText(11255),//周职位榜
    };
    #endregion

    #region 方法
    private void Awake()
    {
        // Rate is read once here and only used by InitPanel: a value of 1 selects the iPad width,
        // and any other value selects the iPhone width.
        Rate = RateAdaptation.Instance.Rate;
        InitPanel();
    }
    /// <summary>
    /// 面板初始化
    /// </summary>
    private void InitPanel()
    {
        if (Rate == 1)//适配ipad
        {
            panelRect.sizeDelta = new Vector2(1532, 0);
        }
        else//适配iphone
        {
            panelRect.sizeDelta = new Vector2(1438, 0);
        }
    }
    /// <summary>
    /// rankingType indexes titleImgList, titles and saveData directly, so it must be 0 to 5, and
    /// any other value throws on those lookups. friendList is only read for type 4 on its first
    /// load, and after that the cached list is reused.
    /// </summary>
    public void Init(int rankingType, List<AccountBean> friendList = null)
    {
        // The loading indicator stays on until a list is bound, and on the network paths it is
        // only hidden inside the reply callback.
        loadingGo.SetActive(true);
        this.rankingType = rankingType;

        titleImg.texture = titleImgList[rankingType];
        titleText.text = titles[rankingType];

        switch (rankingType)
        {
            case 0:
                titleText.color = new Color(2f / 255, 190f / 255, 196f / 255);
                break;
            case 1:
                titleText.color = new Color(1, 166f / 255, 145f / 255);
                break;
            case 2:
                titleText.color = new Color(185f / 255, 132f / 255, 252f / 255);
                break;
            case 3:
                titleText.color = new Color(1, 152f / 255, 181f / 255);
                break;
            case 4:
                titleText.color = new Color(123f / 255, 183f / 255, 252f / 255);
                break;
            case 5:
                titleText.color = new Color(158f / 255, 200f / 255, 254f / 255);
                break;
            default:
                break;
        }

        // A null slot means this type has not loaded yet; saveData is never cleared, so later
        // opens reuse the first result.
        if (saveData[rankingType] == null)
        {
            if (rankingType == 4)
            {
                // If friendList is null the slot stays null, so the next Init for type 4 takes
                // this branch again.
                saveData[rankingType] = friendList;
                InitUILoop(saveData[rankingType]);
                loadingGo.SetActive(false);
            }
            else if (rankingType == 5)
            {
                // Type 5 sends 5 while types 0 to 3 send rankingType + 1, so request values 1 to 4
                // cover types 0 to 3.
                NetWork.Instance.NetWortRequest("rank_page", JsonUtility.ToJson(new NormalInfoSend { value = rankingType }), x =>
                {
                    var infoBack = JsonUtility.FromJson<RankListBack>(x.back);
                    saveData[rankingType] = new List<AccountBean>(infoBack.weeklyExp);
                    // The lambda captures the rankingType parameter, while this.rankingType is the
                    // type shown now. If the user switched type or closed the panel before the
                    // reply, the data is still cached but the list is not redrawn.
                    if (this.rankingType == rankingType)
                    {
                        InitUILoop(saveData[rankingType]);
                        loadingGo.SetActive(false);
                    }
                });
            }
            else
            {
                NetWork.Instance.NetWortRequest("rank_page", JsonUtility.ToJson(new NormalInfoSend { value = rankingType + 1 }), x =>
                {
                    var infoBack = JsonUtility.FromJson<RankListBack>(x.back);
                    // Each type reads a different array from the same reply, and the List
                    // constructor copies it into a new list.
                    switch (rankingType)
                    {
                        case 0:
                            saveData[rankingType] = new List<AccountBean>(infoBack.exp);
                            break;
                        case 1:
                            saveData[rankingType] = new List<AccountBean>(infoBack.score);
                            break;
                        case 2:
                            saveData[rankingType] = new List<AccountBean>(infoBack.weeklyStar);
                            break;
                        case 3:
                            saveData[rankingType] = new List<AccountBean>(infoBack.fiveStar);
                            break;
                        default:
                            break;
                    }
                    if (this.rankingType == rankingType)
                    {
                        InitUILoop(saveData[rankingType]);
                        loadingGo.SetActive(false);
                    }
                });
            }
        }
        else
        {
            InitUILoop(saveData[rankingType]);
            loadingGo.SetActive(false);
        }
    }
    /// <summary>
    /// 创建需要的Cell
    /// </summary>
    protected override RectTransform CreateCellFunc(AccountBean cellData, RectTransform parentRt, RectTransform lowCellRt)
    {
        RectTransform temp;
        if (lowCellRt == null)
        {
            temp = GameObject.Instantiate(preObj, content).GetComponent<RectTransform>();
            // IndexOf scans the cached list for this bean, so the rank is its zero-based position.
            // Passing true selects the wider name limit in RankingRect.
            temp.GetComponent<RankingRect>().InitRect(cellData, saveData[rankingType].IndexOf(cellData), rankingType, true);
        }
        else
        {
            // lowCellRt is a row handed back by the base class for reuse, so it is re-parented and
            // rebound instead of instantiating another prefab.
            temp = lowCellRt;
            temp.SetParent(content);
            temp.GetComponent<RankingRect>().InitRect(cellData, saveData[rankingType].IndexOf(cellData), rankingType, true);
        }

        return temp;
    }
    public void ExitShowAll()
    {
        // Resetting the type before clearing makes a late rank reply store its data without
        // redrawing the list.
        rankingType = -1;
        // Unity's Destroy is deferred to the end of the frame, so childCount and GetChild(i) stay
        // valid while the loop removes every child of content.
        CleanCell();
        int length = content.childCount;
        for (int i = 0; i < length; i++)
        {
            Destroy(content.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Left empty because rows are removed in ExitShowAll.
    /// </summary>
    protected override void CleanCellFunc(RectTransform parentRt)
    {

    }

    protected override void AddCellFunc(List<AccountBean> cellList)
    {

    }
    void Update()
    {
        // Drives the base class's scrolling logic every frame.
        BaseUpdate();
    }

    public void OnClickButton()
    {
        MusicTool.Instance.PlaySound();
        // The list is cleared before the panel hides, so a later Init starts from an empty
        // content.
        ExitShowAll();
        MainUI.Instance.HidePanel();
    }
    public void HelpButton()
    {
        MusicTool.Instance.PlaySound();
    }

    /// <summary>
    /// isBack true shows only the back button, and false shows only the close button; BackShow
    /// applies the same rule.
    /// </summary>
    public void SkipShow(bool isBack)
    {
        btnClose.gameObject.SetActive(!isBack);
        btnBack.gameObject.SetActive(isBack);
    }

    public void SkipHide()
    {
       
    }

    public void BackShow(bool isBack)
    {
        btnClose.gameObject.SetActive(!isBack);
        btnBack.gameObject.SetActive(isBack);
    }

    public void BackHide()
    {

    }
    #endregion
}
