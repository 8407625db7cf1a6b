/*
 * Shows a user-centre feed of works for either the local player or another account, and can show a
 * resume panel above it. The first Init picks the account, resets state when the shown user
 * changes and requests the work list from DataCache, which calls back into InitFeedList to filter,
 * sort and hand the items to the inherited loop list. The second Init restores a saved snapshot
 * one frame later. SavePanelDate is passed as a callback to child panels and cells so they can
 * record this panel's state, and AddCellFunc pages in more items.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class DesignBlogUI : UILoopPlus<Feed1Bean>
{
    public GameObject cellGo;
    public RectTransform parentRt;
    public UserInfoUI userInfoUI;
    public OtherUserInfoUI otherUserInfoUI;
    [SerializeField] GameObject loadingGo;
    [SerializeField] Text loadingText;
    [SerializeField] GameObject nullGo;
    [SerializeField] Text nullText;
    [SerializeField] UserCenterMgr userCenterMgr;
    [SerializeField] PersonResume personResume;
    [SerializeField] GameObject resumeObj;
    [SerializeField] GameObject resumeUp;
    [SerializeField] GameObject resumeDown;
    [SerializeField] GameObject resumeLoadingGo;
    [SerializeField] Image leftArrowImg;
    [SerializeField] Image rightArrowImg;
    [SerializeField] Image leftArrowImg1;
    [SerializeField] Image rightArrowImg1;
    AccountBean account;
    ResumeBean resumeBean;
    /// <summary>
    /// Current items shown in the loop list; InitFeedList reassigns it to new filtered or sorted
    /// copies, so other code should not hold the old reference.
    /// </summary>
    List<Feed1Bean> feedList = new List<Feed1Bean>();
    /// <summary>
    /// Tab index taken from userCenterMgr.type or ChangeWorkType; it picks the load and empty texts
    /// and the list type sent to DataCache.
    /// </summary>
    int worksType;
    /// <summary>
    /// Set by ChangeWorkType and passed as the last LoadWorkList argument for the player's own
    /// list.
    /// </summary>
    bool isRefreshWorks;
    bool isResumeOpen;
    /// <summary>
    /// The next four fields hold the restore request from the second Init until updateOneFrame
    /// applies it.
    /// </summary>
    Vector2 position;
    List<Feed1Bean> feed2;
    AccountBean accountBean;
    int type2;

    public void Init(AccountBean accountBean)
    {
        if (accountBean != null)
        {
            // Existing data is dropped when a different user is requested, or when no account was
            // held and MainUI reports this is not the first centre visit.
            if ((account != null && accountBean.userId != account.userId) || (!MainUI.Instance.IsFirstCenter && account == null))
            {
                userCenterMgr.CleanData();
                CloseResume();
                worksType = 0;
            }
        }
        else if (account != null && account.userId != PlayerData.Instance.UserId)
        {
            userCenterMgr.CleanData();
            CloseResume();
            worksType = 0;
        }
        // Cached player info takes priority over the passed bean, so account may be a different
        // instance from the argument.
        if (accountBean != null && DataCache.Instance.GetplayerInfo(accountBean.userId) != null)
        {
            account = DataCache.Instance.GetplayerInfo(accountBean.userId);
        }
        else
        {
            account = accountBean;
        }
        // An empty list means a fresh load; otherwise the current list is kept unless the tab in
        // userCenterMgr has changed.
        if (feedList.Count <= 0)
        {
            worksType = userCenterMgr.type;
            loadingGo.SetActive(true);
            nullGo.SetActive(false);
            InitLoadingText();
            userInfoUI.gameObject.SetActive(account == null);
            otherUserInfoUI.gameObject.SetActive(account != null);
            if (account != null && account.userId != PlayerData.Instance.UserId)
            {
                NetWork.Instance.SendMsg("usercenter", 3);
                otherUserInfoUI.Init(account, SavePanelDate);
                DataCache.Instance.LoadWorkList(account.userId, InitFeedList, 1, false);
            }
            else
            {
                NetWork.Instance.SendMsg("usercenter", 1);
                // Tab to list type: 0 and 1 give 1, 2 gives 3, any other value gives 4.
                int type = worksType == 0 ? 1 : worksType == 1 ? 1 : worksType == 2 ? 3 : 4;
                userInfoUI.Init(SavePanelDate);
                DataCache.Instance.LoadWorkList(PlayerData.Instance.UserId, InitFeedList, type, false);
            }
        }
        else
        {
            // A worksType of 0 never triggers a reload here, even if userCenterMgr.type differs.
            if (worksType != 0 && worksType != userCenterMgr.type)
            {
                CloseResume();
                Clean();
                worksType = userCenterMgr.type;
                if (account != null && account.userId != PlayerData.Instance.UserId)
                {
                    DataCache.Instance.LoadWorkList(account.userId, InitFeedList, 1, false);
                }
                else
                {
                    int type = worksType == 0 ? 1 : worksType == 1 ? 1 : worksType == 2 ? 3 : 4;
                    DataCache.Instance.LoadWorkList(PlayerData.Instance.UserId, InitFeedList, type, false);
                }
            }
        }
    }
    public void Init(Vector2 position, List<Feed1Bean> feedList, AccountBean accountBean, bool isResumeOpen, ResumeBean resumeBean = null, int type = 0)
    {
        this.position = position;
        feed2 = feedList;
        this.accountBean = accountBean;
        this.resumeBean = resumeBean;
        this.isResumeOpen = isResumeOpen;
        type2 = type;
        // The restore is applied in a coroutine so it runs after the end of the current frame.
        this.StartCoroutine(updateOneFrame()); // wait 1 frame
    }
    IEnumerator updateOneFrame()
    {
        // Old cells are removed before the wait; the saved list becomes feedList only after it.
        Clean();
        yield return new WaitForEndOfFrame();
        feedList = feed2;
        worksType = type2;
        if (accountBean == null)
        {
            // The tab selector is refreshed only for the player's own centre, since accountBean is
            // null there.
            userCenterMgr.RefreshTypeGo(worksType, accountBean);
        }
        if (accountBean != null && DataCache.Instance.GetplayerInfo(accountBean.userId) != null)
        {
            account = DataCache.Instance.GetplayerInfo(accountBean.userId);
        }
        else
        {
            account = accountBean;
        }
        loadingGo.SetActive(false);
        nullGo.SetActive(false);
        userInfoUI.gameObject.SetActive(account == null);
        otherUserInfoUI.gameObject.SetActive(account != null);
        if (account != null && account.userId != PlayerData.Instance.UserId)
        {
            otherUserInfoUI.Init(account, SavePanelDate);
        }
        else
        {
            userInfoUI.Init(SavePanelDate);
        }
        // The list is shown directly from the saved data with no network request, and the empty
        // view is shown when it has no items.
        if (feedList.Count > 0)
        {
            InitUILoop(feedList);
        }
        else
        {
            nullGo.SetActive(true);
            InitNullText();
        }
        if (isResumeOpen)
        {
            OpenResume();
            personResume.Init(resumeBean, account, SavePanelDate);
        }
        else
        {
            CloseResume();
        }
        // Scroll position is set last, after the list and resume have been laid out.
        ContentRt.anchoredPosition = position;
        MainUI.loadFlag = true;
    }
    public void ToTop()
    {
        SpeedinessStart(0);
    }
    /// <summary>
    /// Empties the data list, destroys the cells through CleanCellFunc and scrolls back to the top.
    /// </summary>
    public void Clean()
    {
        if (feedList != null)
        {
            feedList.Clear();
        }
        CleanCell();
        ContentRtAnchoredPos = 0;
    }
    void InitLoadingText()
    {
        if (worksType == 2)
        {
            loadingText.text = TextContentMeta.GetText(11497);
        }
        else if (worksType == 3)
        {
            loadingText.text = TextContentMeta.GetText(11498);
        }
        else if (worksType == 1 || worksType == 0)
        {
            loadingText.text = TextContentMeta.GetText(11496);
        }
    }
    void InitNullText()
    {
        if (worksType == 2)
        {
            nullText.text = TextContentMeta.GetText(11499);
        }
        else if (worksType == 3)
        {
            nullText.text = TextContentMeta.GetText(11500);
        }
    }
    /// <summary>
    /// Called when the player switches tabs; sets isRefreshWorks before requesting the list for the
    /// new tab.
    /// </summary>
    public void ChangeWorkType(int type)
    {
        Clean();
        worksType = type;
        loadingGo.SetActive(true);
        nullGo.SetActive(false);
        ContentRtAnchoredPos = 0;
        isRefreshWorks = true;
        InitLoadingText();
        RequestWorksList();
    }
    void RequestWorksList()
    {
        // Here 1 gives 1, 2 gives 3, and every other value gives 4.
        int type = worksType == 1 ? 1 : worksType == 2 ? 3 : 4;
        if (account != null && account.userId != PlayerData.Instance.UserId)
        {
            DataCache.Instance.LoadWorkList(account.userId, InitFeedList, 1, false);
        }
        else
        {
            DataCache.Instance.LoadWorkList(PlayerData.Instance.UserId, InitFeedList, type, isRefreshWorks);
        }
    }
    /// <summary>
    /// Callback from DataCache. New beans are appended to feedList, so an earlier Clean is what
    /// prevents items from being shown twice.
    /// </summary>
    void InitFeedList(IEnumerable<Feed1Bean> beans)
    {
        if (beans != null)
        {
            feedList.AddRange(beans);
        }
        if (feedList != null && feedList.Count > 0)
        {
            // Tab 2 keeps only works whose mission vote time has run out, meaning a remaining time
            // of zero or less.
            if (worksType == 2)
            {
                feedList = feedList.FindAll(feed =>
                {
                    return MissionMeta.Get(feed.works.missionId).GetVoteTimeRemaining() <= 0;
                });
            }
            // Negating the time sorts newest first: times 5, 9, 7 become 9, 7, 5.
            feedList = feedList.OrderBy(bean => { return -bean.works.time; }).ToList();
            InitUILoop(feedList);
        }
        else
        {
            nullGo.SetActive(true);
            InitNullText();
        }
        // The loading view is hidden on both paths, including when the list is empty.
        loadingGo.SetActive(false);
    }
    /// <summary>
    /// Records a deep-copied snapshot with the current scroll offset in MainUI under this type; the
    /// second Init takes the same fields back.
    /// </summary>
    void SavePanelDate()
    {
        BlogPanelDate usercenterMgr = new BlogPanelDate();
        if (account != null)
        {
            usercenterMgr.account = GlobalTools.DeepCopy(account);
        }
        usercenterMgr.feedList = GlobalTools.DeepCopy(this.feedList);
        usercenterMgr.worksType = GlobalTools.DeepCopy(this.worksType);
        // The resume is stored only while it is open, so a closed resume is restored as null.
        if (isResumeOpen)
        {
            usercenterMgr.resumeBean = GlobalTools.DeepCopy(this.resumeBean);
        }
        usercenterMgr.isResumeOpen = GlobalTools.DeepCopy(this.isResumeOpen);
        MainUI.Instance.RecordPanelDate(GetType(), ContentRt.anchoredPosition, usercenterMgr);
    }
    /// <summary>
    /// Toggles the resume; opening it requests the data and shows it only when ResumeInfoBack
    /// arrives.
    /// </summary>
    public void OnClickResume()
    {
        MusicTool.Instance.PlaySound();
        if (isResumeOpen)
        {
            CloseResume();
            // TopHeight sets how far the list is pushed down; 0 removes the space that was kept
            // for the resume.
            TopHeight = 0;
        }
        else
        {
            resumeLoadingGo.SetActive(true);
            // Resolves to the other account's id when one is shown, else the player's own id.
            long userId = (account != null && account.userId != PlayerData.Instance.UserId) ? account.userId : PlayerData.Instance.UserId;
            if (userId != PlayerData.Instance.UserId)
            {
                NetWork.Instance.SendMsg("usercenter", 4);
            }
            else
            {
                NetWork.Instance.SendMsg("usercenter", 2);
            }
            NetWork.Instance.NetWortRequest("info_resume", JsonUtility.ToJson(new NormalInfoSend { value = 0, msg = userId.ToString() }), ResumeInfoBack);

        }
    }
    /// <summary>
    /// Parses the server reply and opens the resume panel.
    /// </summary>
    void ResumeInfoBack(BackBean back)
    {
        resumeBean = JsonUtility.FromJson<ResumeBean>(back.back);
        OpenResume();
        resumeLoadingGo.SetActive(false);
        personResume.Init(resumeBean, account, SavePanelDate);
        // The list is pushed down by the resume's height plus 40; for example, a 600-high resume
        // gives a TopHeight of 640.
        TopHeight = resumeObj.GetComponent<RectTransform>().sizeDelta.y + 40;
    }
    /// <summary>
    /// Paints all four arrow images in one shared colour; OnClickDown uses a second colour.
    /// </summary>
    public void OnClickUp()
    {
        leftArrowImg.color = new Color(0.0078431372549019607843137254902f, 0.74509803921568627450980392156863f, 0.76862745098039215686274509803922f);
        leftArrowImg1.color = new Color(0.0078431372549019607843137254902f, 0.74509803921568627450980392156863f, 0.76862745098039215686274509803922f);
        rightArrowImg.color = new Color(0.0078431372549019607843137254902f, 0.74509803921568627450980392156863f, 0.76862745098039215686274509803922f);
        rightArrowImg1.color = new Color(0.0078431372549019607843137254902f, 0.74509803921568627450980392156863f, 0.76862745098039215686274509803922f);
    }
    public void OnClickDown()
    {
        leftArrowImg.color = new Color(0.21960784313725490196078431372549f, 0.40392156862745098039215686274510f, 0.40784313725490196078431372549020f);
        rightArrowImg.color = new Color(0.21960784313725490196078431372549f, 0.40392156862745098039215686274510f, 0.40784313725490196078431372549020f);
        leftArrowImg1.color = new Color(0.21960784313725490196078431372549f, 0.40392156862745098039215686274510f, 0.40784313725490196078431372549020f);
        rightArrowImg1.color = new Color(0.21960784313725490196078431372549f, 0.40392156862745098039215686274510f, 0.40784313725490196078431372549020f);
    }
    /// <summary>
    /// Keeps isResumeOpen in step with the panel and swaps which toggle arrow object is shown.
    /// </summary>
    void OpenResume()
    {
        isResumeOpen = true;
        resumeObj.SetActive(true);
        resumeUp.SetActive(false);
        resumeDown.SetActive(true);
    }
    void CloseResume()
    {
        isResumeOpen = false;
        resumeObj.SetActive(false);
        resumeUp.SetActive(true);
        resumeDown.SetActive(false);
    }
    /// <summary>
    /// Reuses a recycled cell when the loop list supplies one, otherwise creates one from cellGo.
    /// In both cases the parent is the parentRt field, not the parameter of the same name.
    /// </summary>
    protected override RectTransform CreateCellFunc(Feed1Bean cellData, RectTransform parentRt, RectTransform lowCellRt)
    {
        RectTransform rt;
        if (lowCellRt == null)
        {
            rt = Instantiate(cellGo, this.parentRt).GetComponent<RectTransform>();
        }
        else
        {
            rt = lowCellRt;
            rt.SetParent(this.parentRt);
        }
        // Each cell gets the current account and SavePanelDate so a click inside it can record
        // this panel's state.
        rt.GetComponent<NewsCell>().Init(cellData, account, false, SavePanelDate);
        return rt;
    }

    /// <summary>
    /// Destroys every child of the parentRt field, not the passed parameter. The children are
    /// collected into a list before any of them is destroyed.
    /// </summary>
    protected override void CleanCellFunc(RectTransform parentRt)
    {
        List<GameObject> dies = new List<GameObject>();
        foreach (RectTransform item in this.parentRt)
        {
            dies.Add(item.gameObject);
        }
        for (int i = 0; i < dies.Count; i++)
        {
            UnityEngine.Object.Destroy(dies[i]);
        }
    }

    /// <summary>
    /// Loads the next page from DataCache and appends it to cellList in the callback.
    /// </summary>
    protected override void AddCellFunc(List<Feed1Bean> cellList)
    {
        // Another user's account pages with list type 1; the player's own centre uses the works
        // type mapping.
        if (account != null && account.userId != PlayerData.Instance.UserId)
        {
            DataCache.Instance.NextWorkList(account.userId, beans =>
            {
                if (beans != null)
                {
                    // Only the new page is sorted newest first, so order across page boundaries
                    // depends on the order in which DataCache returns pages.
                    cellList.AddRange(beans.OrderBy(bean => { return -bean.works.time; }));
                }
            }, 1);
        }
        else
        {
            int type = worksType == 0 ? 1 : worksType == 1 ? 1 : worksType == 2 ? 3 : 4;
            DataCache.Instance.NextWorkList(PlayerData.Instance.UserId, beans =>
              {
                  if (beans != null)
                  {
                      cellList.AddRange(beans.OrderBy(bean => { return -bean.works.time; }));
                  }
              }, type);
        }
    }

    /// <summary>
    /// BaseUpdate runs every frame and drives the inherited loop list's per-frame work.
    /// </summary>
    private void Update()
    {
        BaseUpdate();
    }
}
