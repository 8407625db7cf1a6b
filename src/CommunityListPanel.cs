/*
 * Shows the community list six entries at a time, lets the player search and page through it, and
 * lets them follow or unfollow the selected community's leader. Replies to the community_list
 * request fill allCommunityList (the full list) or only communityList (search results).
 * ReCommunityList cuts the next page out of communityList using communityPoint or searchPoint, and
 * CreateCell reuses or spawns cells whose selection callback is RefreshCommunityInfo. After each
 * full-list draw, communityPoint sits just past the last entry drawn, so AddCommunity,
 * DelCommunity and CheckSearchInfo step it back before redrawing. Follow and unfollow replies
 * update the leader's fan count, the player's friend lists and a per-player history kept in
 * PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// XLua attributes: Hotfix with the Stateless flag marks this class's methods as patchable from
/// Lua.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class CommunityListPanel : MonoBehaviour
{
    [SerializeField]
    InputField inpSearch;                               //搜索框输入
    [SerializeField]
    Text txtCreateRequire;                              //创建公会条件描述
    [SerializeField]
    Text txtName;                                       //公会名称
    [SerializeField]
    Text txtInfo;                                       //公会介绍
    [SerializeField]
    Text txtLeader;                                     //会长名称
    [SerializeField]
    ToggleGroup cellGroup;                              //公会列表cell开关组件
    [SerializeField]
    RectTransform parentRt;                             //公会列表cell父物体
    [SerializeField]
    GameObject cellPrefab;                              //列表cell预制体

    [SerializeField]
    GameObject followGo;                                //关注按钮静态父物体
    [SerializeField]
    GameObject unFollowedGo;                            //取关按钮静态父物体
    [SerializeField]
    GameObject createGo;                                //创建按钮静态父物体
    [SerializeField]
    GameObject noCreateGo;                              //不可创建按钮静态父物体
    [SerializeField]
    GameObject refreshGo;                               //刷新按钮静态父物体
    [SerializeField]
    GameObject nullListGo;                              //空列表时显示按钮静态父物体

    [SerializeField]
    Animation anFollow;                                 //关注动画组件
    [SerializeField]
    Animation anUnFollow;                               //取关动画组件
    [SerializeField]
    CanvasGroup cgFollow;                               //关注按钮静态父物体CaverGroup组件
    [SerializeField]
    CanvasGroup cgUnFollow;                             //取关按钮静态父物体CaverGroup组件
    [SerializeField]
    GameObject followBackGo;                            //关注按钮动态父物体
    [SerializeField]
    GameObject unFollowBackGo;                          //取关按钮动态父物体
    [SerializeField]
    GameObject mask;                                    //关注按钮点击遮罩

    [SerializeField]
    Underline underline;                                //关注按钮下划线组件

    /// <summary>
    /// Owning panel manager; it is passed to every cell, and its MyJob is checked before a
    /// community can be created.
    /// </summary>
    private CommunityPanelMgr mgr;
    /// <summary>
    /// Community whose details are shown; follow and unfollow act on its leader.
    /// </summary>
    private CommunityBean curCommunity;
    /// <summary>
    /// List currently being paged: the same instance as allCommunityList in normal mode, or the
    /// last search results.
    /// </summary>
    private List<CommunityBean> communityList;
    /// <summary>
    /// Full list from the last community_list reply, edited locally by AddCommunity and
    /// DelCommunity.
    /// </summary>
    private List<CommunityBean> allCommunityList;

    /// <summary>
    /// Index of the next search result to draw; it wraps to 0 after the last result.
    /// </summary>
    private int searchPoint;
    /// <summary>
    /// Index of the next full-list entry to draw, e.g. 6 after the first page of a 10-entry list
    /// has been drawn.
    /// </summary>
    private int communityPoint;

    private bool isSearch;
    /// <summary>
    /// True until the first Init and again after Clean, so the next Init resets the view and
    /// requests the list.
    /// </summary>
    private bool isFirst = true;

    /// <summary>
    /// Entries per page, and also the step used to move communityPoint back.
    /// </summary>
    private const int showCount = 6;

    public void Init(CommunityPanelMgr mgr)
    {
        this.mgr = mgr;
        // Later calls only swap in the manager and keep the current list and selection.
        if (isFirst)
        {
            inpSearch.text = string.Empty;
            txtName.text = string.Empty;
            txtInfo.text = string.Empty;
            txtLeader.text = string.Empty;
            followGo.SetActive(false);
            unFollowedGo.SetActive(false);
            nullListGo.SetActive(false);
            refreshGo.SetActive(false);
            InitCreateBtn();
            // The reply sets allCommunityList and draws the first page; until it arrives, refresh,
            // follow and unfollow stay hidden.
            CommunityListSend();
            isFirst = false;
        }
    }

    public void ToTop()
    {
    }

    public void Clean()
    {
        // Destroys every cell from index 0 and arms isFirst so the next Init reloads; the cached
        // lists are replaced when that reply arrives.
        isSearch = false;
        isFirst = true;
        DestroyCell(parentRt, 0);
    }

    public void AddCommunity(CommunityBean community)
    {
        if (allCommunityList == null)
            allCommunityList = new List<CommunityBean>();
        // With six or more entries, the cursor goes back to the start of the page on screen and
        // that page's first entry is replaced, e.g. 10 entries with cursor 6: cursor 0, entry 0
        // becomes the new community, and the redraw shows 0-5 with it first.
        if (allCommunityList.Count >= showCount)
        {
            //添加当前页面列表
            communityPoint -= showCount;
            allCommunityList.RemoveAt(communityPoint);
            allCommunityList.Insert(communityPoint, community);
        }
        else
        {
            // With fewer than six entries, the new one is prepended and the single page is redrawn
            // from the top.
            communityPoint = 0;
            allCommunityList.Insert(0, community);
        }
        // Adding also leaves search mode and clears the search box, so the new entry is shown in
        // the full list.
        communityList = allCommunityList;
        inpSearch.text = string.Empty;
        isSearch = false;
        ReCommunityList();
    }

    public void DelCommunity(CommunityBean community)
    {
        if (allCommunityList == null)
            allCommunityList = new List<CommunityBean>();
        // Every entry with the same communityId is collected, so duplicates are all handled.
        List<int> indexList = new List<int>();
        for (int i = 0; i < allCommunityList.Count; i++)
        {
            if (allCommunityList[i].communityId == community.communityId)
            {
                indexList.Add(i);
            }
        }
        for (int j = 0; j < indexList.Count; j++)
        {
            if (indexList[j] >= 0)
            {
                // Subtracting j shifts each index by the number of entries already removed;
                // integer division rounds down to the page start, e.g. index 14 gives point 12 and
                // end 18.
                int point = (indexList[j] - j) / showCount * showCount;
                int end = point + showCount;
                // Below two full pages (under 12 entries) only the matching entry is removed; from
                // 12 entries up the page holding it is dropped, up to six entries.
                if (allCommunityList.Count < showCount * 2)
                {
                    allCommunityList.RemoveAt(indexList[j] - j);
                }
                else
                {
                    // Mathf.Min keeps the range inside the list when the last page is short, e.g.
                    // 15 entries with point 12 removes 3.
                    allCommunityList.RemoveRange(point, Mathf.Min(showCount, allCommunityList.Count - point));
                }
                // If the cursor is at or before the end of the affected page it goes back two
                // pages, otherwise one, clamped at 0; e.g. 8 entries, match at 3, cursor 6: point
                // 0, end 6, cursor 0, and the 7 remaining entries are redrawn from the start.
                if (communityPoint <= end)
                {
                    communityPoint = communityPoint - showCount * 2 > 0 ? communityPoint - showCount * 2 : 0;
                }
                else
                {
                    communityPoint = communityPoint - showCount > 0 ? communityPoint - showCount : 0;
                }
            }
            else
            {
                communityPoint = communityPoint - showCount > 0 ? communityPoint - showCount : 0;
            }
        }

        // As with adding, a deletion returns to the full list and redraws from the adjusted
        // cursor.
        communityList = allCommunityList;
        inpSearch.text = string.Empty;
        isSearch = false;
        ReCommunityList();
    }

    /// <summary>
    /// 初始化创建按钮显示状态
    /// </summary>
    private void InitCreateBtn()
    {
        // Create is shown only when the level derived from experience reaches CommunityLevel from
        // config entry 1; otherwise the disabled button shows, and the requirement text always
        // gets that level.
        int lv = LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);
        createGo.SetActive(lv >= ConfigMeta.Get(1).CommunityLevel);
        noCreateGo.SetActive(lv < ConfigMeta.Get(1).CommunityLevel);
        txtCreateRequire.text = string.Format(TextContentMeta.GetText(11463), ConfigMeta.Get(1).CommunityLevel);
    }

    /// <summary>
    /// 检查当前列表展示情况
    /// </summary>
    private void CheckListCount()
    {
        // In normal mode the next page is drawn locally only if six whole entries fit after the
        // cursor; otherwise the full list is fetched again and drawing restarts at 0. E.g. 10
        // entries with cursor 6: 12 > 10, so a request is sent. Search mode always pages locally,
        // because searchPoint wraps.
        if (communityPoint + showCount <= communityList.Count || isSearch)
        {
            ReCommunityList();
        }
        else
        {
            CommunityListSend();
        }
    }
    /// <summary>
    /// 刷新公会列表cell
    /// </summary>
    private void ReCommunityList()
    {
        CleanCommunityInfo();
        // An empty list hides refresh and shows the empty-state object, in search mode as well.
        refreshGo.SetActive(communityList.Count > 0);
        nullListGo.SetActive(communityList.Count <= 0);
        List<CommunityBean> curList = new List<CommunityBean>();
        if (!isSearch)
        {
            // Takes up to six entries from the cursor and advances it, so a short last page leaves
            // the cursor at Count.
            for (int i = 0; i < showCount; i++)
            {
                if (communityPoint >= communityList.Count)
                    break;
                curList.Add(communityList[communityPoint]);
                communityPoint++;
            }
        }
        else
        {
            if (communityList.Count > 0)
            {
                for (int i = 0; i < showCount; i++)
                {
                    if (searchPoint >= communityList.Count)
                    {

                        break;
                    }
                    curList.Add(communityList[searchPoint]);
                    searchPoint++;
                }
                // After the last result the cursor wraps, e.g. with 8 results the first draw shows
                // 0-5, the next shows 6-7, then it restarts at 0.
                if (searchPoint >= communityList.Count)
                    searchPoint = 0;
            }
        }
        CreateCell(curList);
    }
    /// <summary>
    /// 创建cell
    /// </summary>
    /// <param name="communitys"></param>
    private void CreateCell(List<CommunityBean> communitys)
    {
        CommunityListCell first = null;
        int curChildCount = parentRt.childCount;
        int i = 0;
        for (i = 0; i < communitys.Count; i++)
        {
            GameObject go;
            // Existing children are reused by position, and only the shortfall is instantiated
            // from cellPrefab.
            if (i < curChildCount)
            {
                go = parentRt.GetChild(i).gameObject;
            }
            else
            {
                go = Instantiate(cellPrefab, parentRt);
            }
            CommunityListCell cell = go.GetComponent<CommunityListCell>();
            // Each cell receives RefreshCommunityInfo as the callback that fills the detail area
            // for its community.
            cell.Init(mgr, communitys[i], cellGroup, RefreshCommunityInfo);
            if (i == 0)
                first = cell;
        }
        // Children from index i onward (one past the last filled cell) are destroyed; with an
        // empty list i is 0, so every cell goes.
        DestroyCell(parentRt, i);
        // Only the first cell gets SetOn; with no cells, the detail area stays as
        // CleanCommunityInfo left it.
        if (first != null)
        {
            first.SetOn();
        }
    }

    /// <summary>
    /// 销毁cell
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="index"></param>
    private void DestroyCell(Transform parent, int index)
    {
        // Children are gathered before being destroyed; Unity's Destroy takes effect at the end of
        // the frame, so these objects still count as children until then.
        List<GameObject> destroyList = new List<GameObject>();
        while (index < parent.childCount)
        {
            destroyList.Add(parent.GetChild(index).gameObject);
            index++;
        }
        for (int i = 0; i < destroyList.Count; i++)
        {
            Destroy(destroyList[i]);
        }
    }

    /// <summary>
    /// 刷新公会信息
    /// </summary>
    /// <param name="community"></param>
    private void RefreshCommunityInfo(CommunityBean community)
    {
        curCommunity = community;
        txtName.text = community.CommunityName;
        txtInfo.text = community.CommunityAffiche;
        txtLeader.text = community.proprieter.name;
        underline.Init();
        // Follow shows for a leader who is not yet a friend and unfollow for one who is; both stay
        // hidden when the leader is the player.
        bool isFriend = PlayerData.Instance.IsFriend(community.proprieter.userId);
        followGo.SetActive(!isFriend && community.proprieter.userId != PlayerData.Instance.UserId);
        unFollowedGo.SetActive(isFriend && community.proprieter.userId != PlayerData.Instance.UserId);
    }

    /// <summary>
    /// 清除公会信息展示
    /// </summary>
    private void CleanCommunityInfo()
    {
        txtName.text = string.Empty;
        txtInfo.text = string.Empty;
        txtLeader.text = " ";
        txtLeader.text = string.Empty;
        underline.Init();
        followGo.SetActive(false);
        unFollowedGo.SetActive(false);
    }

    /// <summary>
    /// 当前列表是否是搜索结果列表
    /// </summary>
    private void CheckSearchInfo()
    {
        // Search text is trimmed and emoji-filtered; if nothing remains, search mode is left.
        string sh = GlobalTools.FilterEmoji(inpSearch.text.Trim());
        if (string.IsNullOrEmpty(sh))
        {
            isSearch = false;
            communityList = allCommunityList;
            // The cursor steps back one page so the full-list page that was on screen is drawn
            // again, e.g. cursor 12 redraws entries 6-11.
            communityPoint = communityPoint - showCount > 0 ? communityPoint - showCount : 0;
            ReCommunityList();
        }
        else
        {
            isSearch = true;
            // Results arrive in SearchBack, which replaces only communityList, so allCommunityList
            // is kept for later.
            SearchSend(sh);
        }
    }

    #region Http
    /// <summary>
    /// search request
    /// </summary>
    private void SearchSend(string search)
    {
        // Same community_list endpoint as the full list, told apart by value 1 and the query in
        // msg.
        NormalInfoSend communityInfoSend = new NormalInfoSend
        {
            value = 1,
            msg = search
        };
        var json = JsonUtility.ToJson(communityInfoSend);
        NetWork.Instance.NetWortRequest("community_list", json, SearchBack);
    }
    /// <summary>
    /// search request back
    /// </summary>
    /// <param name="back"></param>
    private void SearchBack(BackBean back)
    {
        CommunityListBack communityListBack = JsonUtility.FromJson<CommunityListBack>(back.back);
        // A new list keeps search results separate from allCommunityList, and paging starts at the
        // first result.
        communityList = new List<CommunityBean>();
        communityList.AddRange(communityListBack.communitys);
        searchPoint = 0;
        ReCommunityList();
    }
    /// <summary>
    /// community list request
    /// </summary>
    private void CommunityListSend()
    {
        NormalInfoSend communityInfoSend = new NormalInfoSend
        {
            value = 0,
            msg = "0"
        };
        var json = JsonUtility.ToJson(communityInfoSend);
        NetWork.Instance.NetWortRequest("community_list", json, CommunityListBack);
    }

    /// <summary>
    /// community list request back
    /// </summary>
    /// <param name="back"></param>
    private void CommunityListBack(BackBean back)
    {
        CommunityListBack communityListBack = JsonUtility.FromJson<CommunityListBack>(back.back);
        // Both lists are set to the same new instance and the cursor restarts, so refresh pages
        // through this reply.
        allCommunityList = new List<CommunityBean>();
        allCommunityList.AddRange(communityListBack.communitys);
        communityList = allCommunityList;
        communityPoint = 0;
        ReCommunityList();
    }

    /// <summary>
    /// follow request
    /// </summary>
    private void FollowSend()
    {
        // At or above FriendLimit from config entry 1, a popup is shown and no request is sent.
        if (PlayerData.Instance.friendsIDList.Count >= ConfigMeta.Get(1).FriendLimit)
        {
            CommonPopupMgr.Instance.ShowPopup(13045, 13046, 12001, () => { });
            return;
        }
        // Uses friend_edit with value 0 and the leader's userId; UnFollowSend sends value 1 to the
        // same endpoint.
        NormalInfoSend communityInfoSend = new NormalInfoSend
        {
            value = 0,
            msg = curCommunity.proprieter.userId.ToString()
        };
        var json = JsonUtility.ToJson(communityInfoSend);
        NetWork.Instance.NetWortRequest("friend_edit", json, FollowBack);
    }

    /// <summary>
    /// follow request back
    /// </summary>
    /// <param name="back"></param>
    private void FollowBack(BackBean back)
    {
        // The mask covers the follow button while the 0.5 s animation plays; afterwards the
        // buttons swap and the follow button's alpha, scale and position are reset so it can be
        // shown again.
        mask.SetActive(true);
        anFollow.Play("followBtn2");
        StartCoroutine(Wait(.5f, () =>
         {
             mask.SetActive(false);
             followGo.SetActive(false);
             unFollowedGo.SetActive(true);
             cgFollow.alpha = 1f;
             (cgFollow.transform as RectTransform).localScale = Vector3.one;
             (cgFollow.transform as RectTransform).anchoredPosition = Vector2.zero;
             followBackGo.SetActive(false);
         }));
        // Local state is updated at once rather than after the animation: fan count, cached player
        // and friend list.
        curCommunity.proprieter.fans += 1;
        DataCache.Instance.SetPlayerList(curCommunity.proprieter);
        PlayerData.Instance.AddFriends(curCommunity.proprieter.userId);
        // The leader is dropped from the history kept in PlayerPrefs under historyInfo_ plus the
        // player's id; with no stored history, nothing is written.
        string historyInfo = PlayerPrefs.GetString("historyInfo_" + PlayerData.Instance.UserId, string.Empty);
        HistoryDataClass historyDataClass = JsonUtility.FromJson<HistoryDataClass>(historyInfo);
        List<AccountBean> accountBeanList = historyDataClass != null ? new List<AccountBean>(historyDataClass.accountBeanList)
            : new List<AccountBean>();
        AccountBean account = accountBeanList.Find(y => y.userId == curCommunity.proprieter.userId);
        if (account != null)
        {
            accountBeanList.Remove(account);
            historyDataClass.accountBeanList = accountBeanList.ToArray();
            historyInfo = JsonUtility.ToJson(historyDataClass);
            PlayerPrefs.SetString("historyInfo_" + PlayerData.Instance.UserId, historyInfo);
        }
    }

    /// <summary>
    /// 取关请求
    /// </summary>
    private void UnFollowSend()
    {
        // The unfollow request is sent only from the popup's confirm callback; the cancel callback
        // does nothing.
        CommonPopupMgr.Instance.ShowPopup(13043, 13044, 12022, 12002, () => {
            NormalInfoSend communityInfoSend = new NormalInfoSend
            {
                value = 1,
                msg = curCommunity.proprieter.userId.ToString()
            };
            var json = JsonUtility.ToJson(communityInfoSend);
            NetWork.Instance.NetWortRequest("friend_edit", json, UnFollowBack);
        }, () => { });
    }

    /// <summary>
    /// 取关请求返回
    /// </summary>
    /// <param name="back"></param>
    private void UnFollowBack(BackBean back)
    {
        mask.SetActive(true);
        anUnFollow.Play("unfollowBtn2");
        StartCoroutine(Wait(.5f, () =>
        {
            mask.SetActive(false);
            unFollowedGo.SetActive(false);
            followGo.SetActive(true);
            cgUnFollow.alpha = 1f;
            (cgUnFollow.transform as RectTransform).localScale = Vector3.one;
            (cgUnFollow.transform as RectTransform).anchoredPosition = Vector2.zero;
            unFollowBackGo.SetActive(false);
        }));
        curCommunity.proprieter.fans -= 1;
        // The id is removed from friendsIDList or, failing that, from fbIDList, never from both.
        if (PlayerData.Instance.friendsIDList.Contains(curCommunity.proprieter.userId))
        {
            PlayerData.Instance.friendsIDList.Remove(curCommunity.proprieter.userId);
        }
        else if (PlayerData.Instance.fbIDList.Contains(curCommunity.proprieter.userId))
        {
            PlayerData.Instance.fbIDList.Remove(curCommunity.proprieter.userId);
        }
        // The unfollowed leader is appended to the PlayerPrefs history if not already there.
        string historyInfo = PlayerPrefs.GetString("historyInfo_" + PlayerData.Instance.UserId, string.Empty);
        HistoryDataClass historyDataClass = JsonUtility.FromJson<HistoryDataClass>(historyInfo);
        if (historyDataClass == null)
            historyDataClass = new HistoryDataClass();
        List<AccountBean> accountBeanList = historyDataClass.accountBeanList != null ? new List<AccountBean>(historyDataClass.accountBeanList)
            : new List<AccountBean>();
        if (!accountBeanList.Exists(y => y.userId == curCommunity.proprieter.userId))
        {
            // The history holds at most 20 accounts: at 20 the oldest, at index 0, is dropped
            // first, so the count stays 20.
            if (accountBeanList.Count == 20)
            {
                accountBeanList.RemoveAt(0);
            }
            accountBeanList.Add(curCommunity.proprieter);
            historyDataClass.accountBeanList = accountBeanList.ToArray();
            historyInfo = JsonUtility.ToJson(historyDataClass);
            PlayerPrefs.SetString("historyInfo_" + PlayerData.Instance.UserId, historyInfo);
        }
    }
    #endregion

    IEnumerator Wait(float second, System.Action callback)
    {
        // Real-time wait, so the delay ignores Time.timeScale.
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    #region 点击事件
    public void OnClickSearch()
    {
        MusicTool.Instance.PlaySound();
        CheckSearchInfo();
    }

    /// <summary>
    /// 创建公会
    /// </summary>
    public void OnClickCreate()
    {
        MusicTool.Instance.PlaySound();
        // Only a player with no community may create one; anyone else gets hint 14034.
        if (mgr.MyJob != (int)CommunityJob.NoCommunity)
        {
            GuideMgr.Instance.LightHint(14034);
            return;
        }
        MainUI.Instance.ShowPopup<PopupCreateCommunityMgr>(true).Init(mgr);
    }

    /// <summary>
    /// 刷新公会列表
    /// </summary>
    public void OnClickRefreshList()
    {
        MusicTool.Instance.PlaySound();
        CheckListCount();
    }

    /// <summary>
    /// 点击关注
    /// </summary>
    public void OnClickFollow()
    {
        MusicTool.Instance.PlaySound();
        FollowSend();
    }

    /// <summary>
    /// 点击取关
    /// </summary>
    public void OnClickUnFollow()
    {
        MusicTool.Instance.PlaySound();
        UnFollowSend();
    }

    #endregion

}
