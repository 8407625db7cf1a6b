/*
 * Shows a pop-up action list for a tapped community member, then sends the chosen follow, unfollow
 * or job-change request. Init stores mgr and hands ShowManageList to membersUI as its tap
 * callback, so Init must run before any list can open. ShowManageList picks the visible buttons
 * from the friend check and the viewer's and target's job codes. It then opens the list with a
 * DOTween height and arrow tween plus staggered legacy Animation clips. Click handlers play a
 * press clip behind an input-blocking mask and confirm through CommonPopupMgr before calling the
 * server. Responses update friend lists, the per-user visit history in PlayerPrefs, or the job
 * state held by CommunityPanelMgr.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 成员管理面板
/// </summary>
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class MembersPanel : MonoBehaviour
{
    /// <summary>
    /// Roster view that reports taps through the callback given in Init; calling Clean followed by
    /// Init is also how the roster is rebuilt after a job-change response.
    /// </summary>
    [SerializeField]
    MembersUI membersUI;

    [SerializeField]
    RectTransform manageListRt;
    [SerializeField]
    GameObject manageListGo;//管理列表自身
    [SerializeField]
    GameObject followGo;//"关注按钮"
    [SerializeField]
    GameObject unfollowGo;//"取消关注按钮"
    [SerializeField]
    GameObject leaderGo;//"设为会长按钮"
    [SerializeField]
    GameObject viceLeaderGo;//"设为副会长按钮"
    [SerializeField]
    GameObject memberGo;//"设为成员按钮"
    [SerializeField]
    GameObject exitGo;//"退出社团按钮

    //动画相关
    [SerializeField]
    Animation anFollow;//"关注按钮"
    [SerializeField]
    Animation anUnfollow;//"取消关注按钮"
    [SerializeField]
    Animation anLeader;//"设为会长按钮"
    [SerializeField]
    Animation anViceLeader;//"设为副会长按钮"
    [SerializeField]
    Animation anMember;//"设为成员按钮"
    [SerializeField]
    Animation anExit;//"退出社团按钮"

    /// <summary>
    /// The six CanvasGroups are always written together by SetBtnAlpha, which holds them at 0 while
    /// the opening sequence runs.
    /// </summary>
    [SerializeField]
    CanvasGroup cgFollow;
    [SerializeField]
    CanvasGroup cgUnfollow;
    [SerializeField]
    CanvasGroup cgLeader;
    [SerializeField]
    CanvasGroup cgViceLeader;
    [SerializeField]
    CanvasGroup cgMember;
    [SerializeField]
    CanvasGroup cgExit;
    //点击恢复动画相关
    [SerializeField]
    Text txtFollow;//"关注文本"
    [SerializeField]
    Text txtUnfollow;//"取消关注文本"
    [SerializeField]
    Text txtLeader;//"设为会长文本"
    [SerializeField]
    Text txtViceLeader;//"设为副会长文本"
    [SerializeField]
    Text txtMember;//"设为成员文本"
    [SerializeField]
    Text txtExit;//"退出社团文本"
    /// <summary>
    /// Each Text/Image pair is passed to ResetAnim after its button's press clip, to restore alpha,
    /// colour and scale.
    /// </summary>
    [SerializeField]
    Image imgFollow;//"关注提示"
    [SerializeField]
    Image imgUnfollow;//"取消关注提示"
    [SerializeField]
    Image imgLeader;//"设为会长提示"
    [SerializeField]
    Image imgViceLeader;//"设为副会长提示"
    [SerializeField]
    Image imgMember;//"设为成员提示"
    [SerializeField]
    Image imgExit;//"退出社团提示"
    //动画相关
    [SerializeField]
    RectTransform rtBack;//"背景图"
    [SerializeField]
    RectTransform rtArrow;//"指向箭头"
    /// <summary>
    /// rtFollow and rtUnfollow are set to anchored position zero just before the matching button is
    /// shown again after a follow or unfollow swap.
    /// </summary>
    [SerializeField]
    RectTransform rtFollow;//"关注提示"
    [SerializeField]
    RectTransform rtUnfollow;//"取消关注提示"
    /// <summary>
    /// Turned on for every press clip, delay and open/close sequence, and turned off in that
    /// sequence's completion callback.
    /// </summary>
    [SerializeField]
    GameObject mask;//遮照

    /// <summary>
    /// Set only in Init; supplies the viewer's job (MyJob) and the community id for job requests,
    /// and receives the SetMyJob, RefreshLabel and SkipToCommunityList calls after a response.
    /// </summary>
    CommunityPanelMgr mgr;

    //点击人物弹出管理列表类型
    MemberBean member;
    //管理列表操作类型
    AccountBean accountMem;
    //操作类型对应职务
    int myJob;
    /// <summary>
    /// myJob and memberJob are written in a confirm callback right before ChangeJobSend; memberJob
    /// goes into the request and picks the success tip, and myJob is stored back into mgr on
    /// success.
    /// </summary>
    int memberJob;

    /// <summary>
    /// manageAnims and animNames are parallel lists: the clip named at index i is played on the
    /// Animation at index i. Each SetAnimList call replaces both lists.
    /// </summary>
    List<Animation> manageAnims;//所有动画列表
    List<string> animNames;

    /// <summary>
    /// 初始化
    /// </summary>
    public void Init(CommunityPanelMgr mgr)
    {
        this.mgr = mgr;

        // The list starts hidden; only ShowManageList turns it on.
        manageListGo.SetActive(false);

        membersUI.Clean();//成员管理初始化
        membersUI.Init(mgr, ShowManageList);
    }

    /// <summary>
    /// 面板ToTop的时候掉这个接口
    /// </summary>
    public void ToTop()
    {

    }

    /// <summary>
    /// 清理外部命令
    /// </summary>
    public void Clean()
    {
        membersUI.Clean();//移除气泡
    }

    #region 弹出"管理人员"列表
    /// <summary>
    /// 显示管理人员列表
    /// </summary>
    void ShowManageList(MemberBean member, RectTransform rt)
    {
        // member and accountMem stay set after the list closes, so a response that arrives later
        // still refers to this tapped member.
        this.member = member;
        accountMem = member.account;

        // Copies the world position of the tapped entry's RectTransform, so the list opens at that
        // entry.
        manageListRt.position = rt.position;//设置位置

        //按钮显隐
        bool isFriend = PlayerData.Instance.IsFriend(accountMem.userId);
        // Exactly one of follow and unfollow is visible, so the list always has that button plus
        // however many job buttons SetBtnList enables.
        followGo.SetActive(!isFriend);
        unfollowGo.SetActive(isFriend);

        // A viewer with MyJob 0 gets leader, member and exit for a target with job 1, and leader,
        // vice and exit for any other target. Any other viewer gets no job buttons for targets
        // with job 0 or 1, and only exit otherwise.
        if (mgr.MyJob == 0)//会长
        {
            if (member.job == 1)
            {
                SetBtnList(true, false, true, true);
            }
            else
            {
                SetBtnList(true, true, false, true);
            }
        }
        else if (member.job == 0)
        {
            SetBtnList(false, false, false, false);
        }
        else if (member.job == 1)
        {
            SetBtnList(false, false, false, false);
        }
        else
        {
            SetBtnList(false, false, false, true);
        }

        mask.SetActive(true);
        manageListGo.SetActive(true);

        // SetAnimList must run after SetBtnList and the follow toggles, because it collects clips
        // from the buttons' activeSelf flags.
        SetAnimList(true);//设置动画列表
        SetBtnAlpha(0);//设置管理列表按钮Alpha为0
        // The target height is 102 plus 60 per visible button, so follow plus three job buttons
        // gives 102 + 4*60 = 342. Time 0 lets PlayBackAnim derive the duration: (342 - 118) / 1200
        // ≈ 0.19 s, while the arrow turns from 0 to 90 degrees.
        PlayBackAnim(118, 102 + manageAnims.Count * 60, 0, 90, 0, null);
        // The buttons stay transparent until the staggered clips finish. For 4 buttons the
        // callback fires after 0.01 + 4 × 0.01 + 0.17 = 0.22 s of real time; it then restores
        // alpha to 1 and unblocks input.
        StartCoroutine(PlayBtnAnim(0.01f, 0.01f, () =>
        {
            SetBtnAlpha(1);
            mask.SetActive(false);
        }));
    }
    #endregion

    #region 设置管理列表按钮显示
    /// <summary>
    /// Toggles only the four job buttons; follow and unfollow visibility comes separately from the
    /// friend check.
    /// </summary>
    void SetBtnList(bool isLeader, bool isVice, bool isMember, bool isExit)
    {
        leaderGo.SetActive(isLeader);
        viceLeaderGo.SetActive(isVice);
        memberGo.SetActive(isMember);
        exitGo.SetActive(isExit);
    }
    #endregion

    #region 设置管理列表按钮Alpha
    /// <summary>
    /// 设置管理列表按钮Alpha
    /// </summary>
    void SetBtnAlpha(float alpha)
    {
        cgFollow.alpha = alpha;
        cgUnfollow.alpha = alpha;
        cgLeader.alpha = alpha;
        cgViceLeader.alpha = alpha;
        cgMember.alpha = alpha;
        cgExit.alpha = alpha;
    }
    #endregion

    /// <summary>
    /// 设置管理列表显示动画
    /// </summary>
    void SetAnimList(bool isShow)
    {
        // Clips are gathered in the fixed order follow, unfollow, leader, vice, member, exit,
        // skipping inactive buttons. isShow chooses the show or hide clip name.
        manageAnims = new List<Animation>();
        animNames = new List<string>();

        if (followGo.activeSelf)
        {
            manageAnims.Add(anFollow);
            animNames.Add(isShow ? "followShow" : "followHide");
        }
        if (unfollowGo.activeSelf)
        {
            manageAnims.Add(anUnfollow);
            animNames.Add(isShow ? "unfollowShow" : "unfollowHide");
        }
        if (leaderGo.activeSelf)
        {
            manageAnims.Add(anLeader);
            animNames.Add(isShow ? "leaderShow" : "leaderHide");
        }
        if (viceLeaderGo.activeSelf)
        {
            manageAnims.Add(anViceLeader);
            animNames.Add(isShow ? "viceShow" : "viceHide");
        }
        if (memberGo.activeSelf)
        {
            manageAnims.Add(anMember);
            animNames.Add(isShow ? "memberShow" : "memberHide");
        }
        if (exitGo.activeSelf)
        {
            manageAnims.Add(anExit);
            animNames.Add(isShow ? "exitShow" : "exitHide");
        }

        if (isShow)
        {
            // Show clips play in the reverse of that order, starting from the last visible button;
            // hide clips keep the forward order.
            manageAnims.Reverse();//列表反序
            animNames.Reverse();
        }
    }

    #region 播放管理人员按钮(弹出)动画
    /// <summary>
    /// 播放管理人员按钮(弹出)动画
    /// </summary>
    /// <param name="wait">动画播放前等待时间</param>
    /// <param name="interval">动画间隔播放时间</param>
    /// <param name="callback">动画播放完毕回调</param>
    /// <returns></returns>
    IEnumerator PlayBtnAnim(float wait, float interval, System.Action callback)
    {
        // WaitForSecondsRealtime keeps the stagger independent of Time.timeScale.
        yield return new WaitForSecondsRealtime(wait);
        for (int i = 0; i < manageAnims.Count; i++)
        {
            manageAnims[i].Play(animNames[i]);
            yield return new WaitForSecondsRealtime(interval);
        }

        // A fixed 0.17 s tail follows the start of the last clip before the callback runs. The
        // callback may be null, as it is when the list closes.
        yield return new WaitForSecondsRealtime(0.17f);
        if (callback != null) callback();
    }
    #endregion

    #region 播放管理列表背景框动画
    //startPos, 初始高度
    //tragetPos, 目标高度
    //startRot, 初始j角度
    //endRot, 目标角度
    //time, 所需时间
    //callback, 播放完回调
    void PlayBackAnim(float startPos, float endPos, float startRot, float endRot, float time, System.Action callback)
    {
        // A non-positive time is replaced by a rate of 1200 height units per second; for example,
        // 118 to 222 takes about 0.087 s.
        if (time <= 0)//时间计算
        {
            time = Mathf.Abs(startPos - endPos) / 1200;
        }

        // Width stays at 298; only the height is tweened, from startPos to endPos.
        rtBack.sizeDelta = new Vector2(298, startPos);
        DOTween.To(() => rtBack.sizeDelta, x => rtBack.sizeDelta = x, new Vector2(298, endPos), time);

        rtArrow.localEulerAngles = new Vector3(0, 0, startRot);
        // The callback is attached only to the arrow rotation, which has the same duration as the
        // size tween, so both finish together.
        rtArrow.DOLocalRotate(new Vector3(0, 0, endRot), time).OnComplete(() =>
        {
            if (callback != null) callback();
        });
    }
    #endregion

    #region 恢复管理列表动画
    /// <summary>
    ///恢复管理列表动画
    /// </summary>
    /// <param name="txtAnim">文本组件</param>
    /// <param name="imgAnim">提示框组件</param>
    void ResetAnim(Text txtAnim, Image imgAnim)
    {
        // Keeps the text colour's RGB and resets only its alpha, while the image is set to plain
        // white; both scales return to one.
        txtAnim.color = new Color(txtAnim.color.r, txtAnim.color.g, txtAnim.color.b, 1);
        txtAnim.rectTransform.localScale = Vector3.one;
        imgAnim.color = Color.white;
        imgAnim.rectTransform.localScale = Vector3.one;
    }
    #endregion

    #region 延迟等待
    IEnumerator Wait(float second, System.Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        // callback is invoked without a null check; every caller here passes a lambda.
        callback();
    }
    #endregion

    #region 关注
    /// <summary>
    /// 关注(服务器)
    /// </summary>
    void FollowSend()
    {
        // Sending is refused with a single-button popup once friendsIDList holds FriendLimit or
        // more ids, read from config entry 1.
        if (PlayerData.Instance.friendsIDList.Count >= ConfigMeta.Get(1).FriendLimit)//关注数量达到上线
        {
            CommonPopupMgr.Instance.ShowPopup(13045, 13046, 12001, () => { }, null);
            return;
        }

        NormalInfoSend info = new NormalInfoSend();
        info.value = 0;//关注
        // The target is sent as its userId in string form. value picks the edit kind (0 here, 1
        // for unfollow) on the shared "friend_edit" endpoint.
        info.msg = accountMem.userId.ToString();
        string sendStr = JsonUtility.ToJson(info);
        NetWork.Instance.NetWortRequest("friend_edit", sendStr, FollowBack);
    }

    /// <summary>
    /// 关注(客户端)
    /// </summary>
    void FollowBack(BackBean back)
    {
        // The response content is not inspected: the clip plays, and 0.5 s later the follow button
        // is swapped for unfollow behind the mask.
        mask.SetActive(true);
        anFollow.Play("followBtn");
        StartCoroutine(Wait(0.5f, () =>
        {
            mask.SetActive(false);
            followGo.SetActive(false);
            rtUnfollow.anchoredPosition = Vector2.zero;
            unfollowGo.SetActive(true);
            ResetAnim(txtFollow, imgFollow);
        }));

        // Local state changes at once, before the delayed swap: the target's fan count, the cached
        // player list and the friend list.
        accountMem.fans++;//增加对方粉丝
        DataCache.Instance.SetPlayerList(accountMem);//关注后添加信息到本地数据
        PlayerData.Instance.AddFriends(accountMem.userId);

        //删除最近访问历史记录中与关注相关记录
        string historyInfoStr = PlayerPrefs.GetString("historyInfo_" + PlayerData.Instance.UserId, string.Empty);
        // History is stored per user as JSON under "historyInfo_" plus the user id. A followed
        // user is removed from it; nothing is written when the user was not listed or no history
        // parses.
        HistoryDataClass histroyInfo = JsonUtility.FromJson<HistoryDataClass>(historyInfoStr);
        List<AccountBean> histroyList = histroyInfo != null ? new List<AccountBean>(histroyInfo.accountBeanList) : new List<AccountBean>();
        AccountBean account = histroyList.Find(y => y.userId == accountMem.userId);
        if (account != null)
        {
            histroyList.Remove(account);
            histroyInfo.accountBeanList = histroyList.ToArray();
            historyInfoStr = JsonUtility.ToJson(histroyInfo);
            PlayerPrefs.SetString("historyInfo_" + PlayerData.Instance.UserId, historyInfoStr);
        }
    }
    #endregion

    #region 取消关注
    /// <summary>
    /// 取消关注(服务器)
    /// </summary>
    void UnFollowSend()
    {
        // The request is sent only from the confirm action of a two-button popup; the other action
        // does nothing.
        CommonPopupMgr.Instance.ShowPopup(13043, 13044, 12022, 12002, () =>
        {
            NormalInfoSend info = new NormalInfoSend();
            info.value = 1;//取消关注
            info.msg = accountMem.userId.ToString();
            string sendStr = JsonUtility.ToJson(info);
            NetWork.Instance.NetWortRequest("friend_edit", sendStr, UnFollowBack);
        }, () => { }, null);
    }

    /// <summary>
    /// 取消关注(客户端)
    /// </summary>
    void UnFollowBack(BackBean back)
    {
        mask.SetActive(true);
        anUnfollow.Play("unfollowBtn");
        StartCoroutine(Wait(0.5f, () =>
        {
            mask.SetActive(false);
            unfollowGo.SetActive(false);
            rtFollow.anchoredPosition = Vector2.zero;
            followGo.SetActive(true);
            ResetAnim(txtUnfollow, imgUnfollow);
        }));

        // Removes the id from whichever list holds it, checking friendsIDList first and fbIDList
        // only when the id is absent there, so at most one list changes.
        accountMem.fans--;
        if (PlayerData.Instance.friendsIDList.Contains(accountMem.userId))
        {
            PlayerData.Instance.friendsIDList.Remove(accountMem.userId);
        }
        else if (PlayerData.Instance.fbIDList.Contains(accountMem.userId))
        {
            PlayerData.Instance.fbIDList.Remove(accountMem.userId);
        }

        //取消关注后添加到最近访问历史记录
        string historyInfoStr = PlayerPrefs.GetString("historyInfo_" + PlayerData.Instance.UserId, string.Empty);
        // A missing or unparsable history starts as a new HistoryDataClass with an empty list.
        HistoryDataClass histroyInfo = JsonUtility.FromJson<HistoryDataClass>(historyInfoStr);
        if (histroyInfo == null)
        {
            histroyInfo = new HistoryDataClass();
        }
        List<AccountBean> histroyList = histroyInfo.accountBeanList != null ? new List<AccountBean>(histroyInfo.accountBeanList) : new List<AccountBean>();
        if (!histroyList.Exists(y => y.userId == accountMem.userId))
        {
            // History is capped at 20: with exactly 20 entries, the oldest at index 0 is dropped
            // before the new one is appended (20 → 19 → 20), so the newest entry is always last. A
            // user already listed leaves the history unchanged.
            if (histroyList.Count == 20)
            {
                histroyList.RemoveAt(0);
            }
            histroyList.Add(accountMem);
            histroyInfo.accountBeanList = histroyList.ToArray();
            historyInfoStr = JsonUtility.ToJson(histroyInfo);
            PlayerPrefs.SetString("historyInfo_" + PlayerData.Instance.UserId, historyInfoStr);
        }
    }
    #endregion

    #region 修改职位
    /// <summary>
    ///修改职位(服务器)
    /// </summary>
    void ChangeJobSend()
    {
        // The message joins community id, target userId and memberJob with colons; for example,
        // community 7, user 1024 and job 1 give "7:1024:1". value 0 marks a job change on
        // "member_edit".
        NormalInfoSend info = new NormalInfoSend();
        info.value = 0;//修改职位
        //社团id:要修改的id:要修改的值
        info.msg = string.Format("{0}:{1}:{2}", mgr.MyCommunityBean.communityId, member.account.userId, memberJob);
        string sendStr = JsonUtility.ToJson(info);
        NetWork.Instance.NetWortRequest("member_edit", sendStr, ChangeJobBack);
    }

    /// <summary>
    ///修改职位(客户端)
    /// </summary>
    void ChangeJobBack(BackBean back)
    {
        // Only states 0 to 6 are handled; any other state leaves the list and roster as they are.
        NormalInfoBack data = JsonUtility.FromJson<NormalInfoBack>(back.back);
        if (data.state == 0)//修改职位成功
        {
            SucceedTips();

            // For a leader transfer, myJob holds the target's former job, so the viewer takes that
            // job. For other changes it equals the current MyJob, and the stored job stays the
            // same.
            mgr.SetMyJob(myJob);
            mgr.RefreshLabel();

            manageListGo.SetActive(false);
            membersUI.Clean();
            membersUI.Init(mgr, ShowManageList);
        }
        else if (data.state == 1)
        {
            // States 1 and 3 show a notice and rebuild the roster when its button is pressed, and
            // states 2 and 6 only show a notice. State 4 stores job 2 for the viewer before
            // rebuilding, and state 5 stores 100 and leaves for the community list.
            CommonPopupMgr.Instance.ShowPopup(13085, 13123, 12001, () =>
             {
                 manageListGo.SetActive(false);
                 membersUI.Clean();
                 membersUI.Init(mgr, ShowManageList);
             }, null);
        }
        else if (data.state == 2)
        {
            CommonPopupMgr.Instance.ShowPopup(13085, 13115, 12001, null, null);
        }
        else if (data.state == 3)
        {
            CommonPopupMgr.Instance.ShowPopup(13085, 13124, 12001, () =>
             {
                 manageListGo.SetActive(false);
                 membersUI.Clean();
                 membersUI.Init(mgr, ShowManageList);
             }, null);
        }
        else if (data.state == 4)
        {
            CommonPopupMgr.Instance.ShowPopup(13085, 13121, 12001, () =>
             {
                 mgr.SetMyJob(2);//换部门 job值改为2
                 mgr.RefreshLabel();

                 manageListGo.SetActive(false);
                 membersUI.Clean();
                 membersUI.Init(mgr, ShowManageList);
             }, null);
        }
        else if (data.state == 5)
        {
            CommonPopupMgr.Instance.ShowPopup(13085, 13120, 12001, () =>
            {
                manageListGo.SetActive(false);
                mgr.SetMyJob(100);//退出社团 job值改为100
                mgr.SkipToCommunityList();//返回社团列表
            }, null);
        }
        else if (data.state == 6)
        {
            CommonPopupMgr.Instance.ShowPopup(13085, 13148, 12001, null, null);
        }
    }
    #endregion

    #region 成功提示
    /// <summary>
    /// 修改职位成功提示
    /// </summary>
    void SucceedTips()
    {
        string tips = null;
        // memberJob 0, 1 and 2 each select their own text; every other value, including the 100
        // sent by OnClickExit, uses 14048. The target's name fills the format slot.
        if (memberJob == 0)
        {
            tips = string.Format(TextContentMeta.GetText(14045), accountMem.name);
        }
        else if (memberJob == 1)
        {
            tips = string.Format(TextContentMeta.GetText(14046), accountMem.name);
        }
        else if (memberJob == 2)
        {
            tips = string.Format(TextContentMeta.GetText(14047), accountMem.name);
        }
        else
        {
            tips = string.Format(TextContentMeta.GetText(14048), accountMem.name);
        }
        GuideMgr.Instance.LightHint(tips);
    }
    #endregion

    #region 按钮==============================
    ///管理列表================================
    /// <summary>
    /// 关注
    /// </summary>
    public void OnClickFollow()
    {
        // Follow sends at once and unfollow sends after its confirm popup; the job buttons below
        // first play a press clip.
        MusicTool.Instance.PlaySound();

        FollowSend();
    }

    /// <summary>
    /// 取消关注
    /// </summary>
    public void OnClickUnFollow()
    {
        MusicTool.Instance.PlaySound();

        UnFollowSend();
    }

    /// <summary>
    /// 设为会长
    /// </summary>
    public void OnClickLeader()
    {
        MusicTool.Instance.PlaySound();

        // Every job button follows this pattern: mask on, press clip, then after 0.5 s mask off,
        // stop the clip, restore its text and image, and ask for confirmation before sending.
        mask.SetActive(true);
        anLeader.Play("leaderBtn");
        StartCoroutine(Wait(0.5f, () =>
        {
            mask.SetActive(false);
            anLeader.Stop("leaderBtn");
            ResetAnim(txtLeader, imgLeader);

            CommonPopupMgr.Instance.ShowPopup(13085, 13114, 12001, 12002, () =>
             {
                 // Here myJob comes from the target's current job rather than the viewer's;
                 // ChangeJobBack stores it as the viewer's job on success.
                 myJob = member.job;
                 memberJob = 0;
                 ChangeJobSend();
             }, null, null);
        }));
    }

    /// <summary>
    /// 设为副会长
    /// </summary>
    public void OnClickViceLeader()
    {
        MusicTool.Instance.PlaySound();
        mask.SetActive(true);
        anViceLeader.Play("viceBtn");
        StartCoroutine(Wait(0.5f, () =>
        {
            mask.SetActive(false);
            anViceLeader.Stop("viceBtn");
            ResetAnim(txtViceLeader, imgViceLeader);

            // The confirmation text is built from text 13149 with the target's name, using the
            // overload that takes a string instead of a text id.
            string desc1 = string.Format(TextContentMeta.GetText(13149),accountMem.name);
            CommonPopupMgr.Instance.ShowPopup(13085, desc1, 12001, 12002, () =>
             {//设置为副会长后会替换当前副会长
                 myJob = mgr.MyJob;//myJob不变，memberJob != 0 替为副会长
                 memberJob = 1;
                 ChangeJobSend();
             }, null, null);
        }));
    }

    /// <summary>
    /// 设为成员
    /// </summary>
    public void OnClickMember()
    {
        MusicTool.Instance.PlaySound();
        mask.SetActive(true);
        anMember.Play("memberBtn");
        StartCoroutine(Wait(0.5f, () =>
        {
            mask.SetActive(false);
            anMember.Stop("memberBtn");
            ResetAnim(txtMember, imgMember);

            string desc2 = string.Format(TextContentMeta.GetText(13150),accountMem.name);
            CommonPopupMgr.Instance.ShowPopup(13085, desc2, 12001, 12002, () =>
             {
                 myJob = mgr.MyJob;
                 memberJob = 2;
                 ChangeJobSend();
             }, null, null);
        }));
    }

    /// <summary>
    /// 退出社团
    /// </summary>
    public void OnClickExit()
    {
        MusicTool.Instance.PlaySound();
        mask.SetActive(true);
        anExit.Play("exitBtn");
        StartCoroutine(Wait(0.5f, () =>
        {
            mask.SetActive(false);
            anExit.Stop("exitBtn");
            ResetAnim(txtExit, imgExit);

            CommonPopupMgr.Instance.ShowPopup(13085, 13116, 12001, 12002, () =>
             {
                 myJob = mgr.MyJob;
                 // 100 is sent as the target's new job; SucceedTips has no dedicated case for it.
                 memberJob = 100;
                 ChangeJobSend();//退出社团
             }, null, null);
        }));
    }
    #endregion

    #region 收回管理列表
    /// <summary>
    /// 点击收回管理列表
    /// </summary>
    public void OnClickHideList()
    {
        MusicTool.Instance.PlaySound();
        mask.SetActive(true);

        // The hide clip list is rebuilt from the buttons active now, including any follow/unfollow
        // swap made while the list was open.
        SetAnimList(false);//设置显示动画
        // No wait or interval is requested, so the hide clips are started in forward order without
        // a spacing delay, and no callback follows.
        StartCoroutine(PlayBtnAnim(0, 0, null));//播放按钮收回动画
        Vector2 rtSize = rtBack.sizeDelta;
        // The background shrinks from its current height back to 118 over a fixed 0.12 s while the
        // arrow turns from 90 to 0; only then is the list hidden and input unblocked.
        PlayBackAnim(rtSize.y, 118, 90, 0, 0.12f, () =>
        {
            manageListGo.SetActive(false);
            mask.SetActive(false);
        });

    }
    #endregion
}
