/*
 * Shows, in a recycling scroll list, the accounts that reacted to a work or a comment, paging them
 * in from the server. The first Init resets the state and requests the first page. The second Init
 * restores a saved list and scroll position at the end of the frame. LikeListBack builds or
 * extends AccountList, takes the server's paging index, lowers the remaining count lastNum and
 * reports counts to the callback. AddCellFunc asks for the next page while accounts remain, and a
 * cell's profile click saves the panel state through SavePanelDate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// 点赞 收藏 支持框
/// </summary>
[Hotfix(HotfixFlag.Stateless), ReflectionUse]
public class LikeUI : UILoopPlus<AccountBean>
{
    public RectTransform parentRt;
    public GameObject cellGo;
    public Text txtTitle;

    private int count, lastNum;
    private long worksId, index;
    private List<AccountBean> AccountList;
    private Action<int> callback;
    private int isComment; //1作品评论 2评论评论 others非评论
    private long replyID;
    private Vector2 position;

    #region Init
    /// <summary>
    /// 配置内容
    /// </summary>
    public void Init(int count, long worksId, Action<int> callback, int isComment, long replyID)
    {
        this.count = count;
        this.worksId = worksId;
        this.callback = callback;
        this.isComment = isComment;
        this.replyID = replyID;
        index = 0;
        AccountList = null;

        // The count comes first in the title, followed by text 11490 when it is above one and text
        // 11020 otherwise.
        txtTitle.text = string.Format("{0} {1}", count, count > 1 ? TextContentMeta.GetText(11490) : TextContentMeta.GetText(11020));
        // lastNum counts accounts not fetched yet; with count 25, a first page of 20 leaves 5.
        lastNum = count;

        LikeListSend();
    }

    /// <summary>
    /// 配置内容
    /// </summary>
    public void Init(Vector2 position, int count, long worksId, long index, List<AccountBean> AccountList)
    {
        this.count = count;
        this.worksId = worksId;
        this.index = index;
        this.AccountList = AccountList;
        this.position = position;

        txtTitle.text = string.Format("{0} {1}", count, count > 1 ? TextContentMeta.GetText(11490) : TextContentMeta.GetText(11020));
        // When a saved list is restored, only the accounts not yet loaded remain, e.g. 25 - 20 =
        // 5.
        lastNum = count - AccountList.Count;

        StartCoroutine(updateOneFrame());
    }

    IEnumerator updateOneFrame()
    {
        // Building the list and applying the saved anchoredPosition wait until the end of the
        // frame; MainUI.loadFlag is set only after both are done.
        yield return new WaitForEndOfFrame();
        InitUILoop(AccountList);
        ContentRt.anchoredPosition = position;
        MainUI.loadFlag = true;
    }
    #endregion

    public void Clean()
    {
        CleanCell();
    }

    #region Request
    /// <summary>
    /// 获取评分数信息
    /// </summary>
    private void LikeListSend()
    {
        NormalInfoSend send = new NormalInfoSend()
        {
            value = isComment == 1 ? 6 : isComment == 2 ? 11 : 12,
            msg = isComment == 1 ? string.Format("{0}:{1}", worksId, index) : string.Format("{0}:{1}:{2}", worksId, replyID, index)
        };

        string sendjson = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("info_ids", sendjson, LikeListBack);
    }

    void LikeListBack(BackBean bean)
    {
        IDListBack back = JsonUtility.FromJson<IDListBack>(bean.back);
        // The server's index replaces the local cursor; the next request sends it, and AddCellFunc
        // pages further only while it is positive.
        index = back.index;
        // The first page builds the loop and reports that page's size; later pages are appended
        // and report the running total instead.
        if (AccountList == null)
        {
            InitUILoop(back.accounts.ToList());
            callback?.Invoke(back.accounts.Count());
            AccountList = back.accounts.ToList();
        }
        else
        {
            AccountList.AddRange(back.accounts);
            callback?.Invoke(AccountList.Count);
        }
        lastNum -= back.accounts.Length;
        // Every page is also stored in DataCache, where LikeCell reloads an account after
        // following it.
        DataCache.Instance.SetPlayerList(back.accounts.ToList());
    }
    #endregion

    #region 保存数据到面板
    void SavePanelDate()
    {
        LikePanelDate date = new LikePanelDate();
        // Count, id, index and the account list are deep-copied and recorded with the scroll
        // position under this type, then the cells are destroyed.
        date.count = GlobalTools.DeepCopy(count);
        date.worksID = GlobalTools.DeepCopy(worksId);
        date.index = GlobalTools.DeepCopy(index);
        date.AccountList = GlobalTools.DeepCopy(AccountList);

        MainUI.Instance.RecordPanelDate(this.GetType(), ContentRt.anchoredPosition, date);
        Clean();
    }
    #endregion

    #region 必需的适配代码

    protected override RectTransform CreateCellFunc(AccountBean cellData, RectTransform parentRt, RectTransform lowCellRt)
    {
        // 模板化
        RectTransform Rect;
        // A recycled cell is reparented and reused instead of instantiating a new one; every cell
        // receives SavePanelDate as its callback.
        if (lowCellRt == null)
        {
            Rect = GameObject.Instantiate(cellGo, this.parentRt).GetComponent<RectTransform>();
        }
        else // 和移除cell对应
        {
            Rect = lowCellRt;
            Rect.SetParent(this.parentRt);
        }
        Rect.GetComponent<LikeCell>().Init(cellData, SavePanelDate);

        return Rect;
    }

    /// <summary>
    /// 清除挂载在parentRt的cell
    /// </summary>
    protected override void CleanCellFunc(RectTransform parentRt)
    {
        // Clears the children of the field parentRt, not the parameter, after first collecting
        // them into a list.
        List<GameObject> goList = new List<GameObject>();
        foreach (RectTransform item in this.parentRt)
        {
            goList.Add(item.gameObject);
        }
        for (int i = 0; i < goList.Count; i++)
        {
            Destroy(goList[i]);
        }

    }

    protected override void AddCellFunc(List<AccountBean> cellList)
    {
        // Another page is requested only when the server index is positive and accounts remain;
        // AccountList is first replaced by the list passed in, so LikeListBack appends onto it.
        if (index > 0)
        {
            if (lastNum > 0)
            {
                AccountList = cellList;
                LikeListSend();
            }
        }
    }
    #endregion

    private void Update()
    {
        // The base loop's per-frame work runs only through this Update.
        BaseUpdate();
    }
}
