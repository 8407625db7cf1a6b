/*
 * Runs a community chat panel. It shows chats in the looping scroll view from its base class,
 * polls the server every five seconds, posts the player's messages, and requests more chats when
 * the base class calls AddCellFunc. Every request goes through AddCommentSend, which builds a JSON
 * body from chatType. Every reply returns through AddCommentBack, which merges into or replaces
 * newChatList according to that same type. Clean resets lists and counters, so the next Init
 * rebuilds from scratch.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using XLua;
using System.Linq;
using System.Collections;
using System;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ChatUI : UILoopChat<ChatBean>
{
    [SerializeField]
    private GameObject cellGo;
    [SerializeField]
    private RectTransform parentRt;
    [SerializeField]
    private InputField inpPost;
    /// <summary>
    /// Message text to send, held as the Base64 of its UTF-8 bytes once OnClickPost has run.
    /// </summary>
    private string info;
    /// <summary>
    /// Chats shown in the scroll view; null after Clean until Init or a full reply fills it again.
    /// </summary>
    private List<ChatBean> newChatList;
    private ChatBean chatBean;
    private CommunityPanelMgr mgr;
    private CommunityBean community;
    /// <summary>
    /// Timestamp of the last post the server accepted; the posting cooldown is measured from it, so
    /// zero lets the first post through.
    /// </summary>
    private long lastTime;
    private long newTime;
    /// <summary>
    /// Request kind shared between send and reply: 0 is a post, 1 is the timed poll, 2 is the extra
    /// load asked for by AddCellFunc.
    /// </summary>
    private int chatType;
    /// <summary>
    /// Running count of chats received on first load, in full replies and in type 2 replies;
    /// AddCellFunc stops requesting once it reaches 160.
    /// </summary>
    private int oldChatCount;
    private bool isOnMyCommunity;
    private bool isInit;
    [SerializeField]
    public bool isRefresh;
    /// <summary>
    /// Community whose chats are loaded; a different id on Init clears the panel.
    /// </summary>
    private long commID;

    public ChatUI() : base() { }

    public void Init(CommunityPanelMgr mgr, List<ChatBean> chatList)
    {
        this.mgr = mgr;
        community = mgr.MyCommunityBean;

        // Switching communities wipes everything, and Clean also resets isInit, so the first-load
        // branch below runs.
        if (commID != community.communityId)
        {
            Clean();
            commID = community.communityId;
        }

        isOnMyCommunity = true;
        isRefresh = true;
        // Starts the five-second poll chain, which reschedules itself only while isOnMyCommunity
        // and isRefresh stay true.
        StartCoroutine(Wait(5, AutoRefresh));
        if (isInit)
        {
            if (chatList.Count > 0)
            {
                if (newChatList.Count > 0)
                {
                    // The incoming list is merged only when the first entries' times differ; equal
                    // times leave the view untouched.
                    if (chatList[0].time != newChatList[0].time)
                    {
                        chatList = chatList.OrderBy(x => x.time).ToList();
                        // Entries after the one matching the shown first time are inserted; if
                        // none matches, FindIndex gives -1, the loop starts at 0 and every entry
                        // is inserted.
                        int index = chatList.FindIndex(x => x.time == newChatList[0].time);
                        for (int i = index + 1; i < chatList.Count; i++)
                        {
                            newChatList = InsertLoop(chatList[i]);
                        }
                    }
                }
                else
                {
                    newChatList = chatList;
                    InitUILoop(newChatList);
                }
            }
        }
        else
        {
            newChatList = new List<ChatBean>();
            newChatList = chatList;
            oldChatCount = newChatList.Count;

            isInit = true;
            // On first load the incoming list becomes the shown list, and its size seeds
            // oldChatCount.
            InitUILoop(newChatList);
        }
    }

    private void AddCommentSend()
    {
        string json;

        // A post carries the Base64 text and the player's account fields, with last set to the
        // newest time held, or 0 for an empty list.
        if ((chatType == 0))
        {
            long last = newChatList.Count > 0 ? newChatList.OrderBy(x => x.time).Select(x => x.time).Last() : 0;
            ChatInfoSend chatInfoSend = new ChatInfoSend()
            {
                @type = chatType,
                communityId = community.communityId,
                last = last,
                text = info,
                user = new AccountBean()
                {
                    fbId = PlayerData.Instance.FbId,
                    name = PlayerData.Instance.UserName,
                    head = PlayerData.Instance.UserPhoto
                }
            };
            json = JsonUtility.ToJson(chatInfoSend);
        }
        else
        {
            // A poll sends the newest time held and an extra load sends the earliest; both send 0
            // for an empty list. For times 10, 30 and 20 that is 30 for a poll and 10 for a load.
            long last = newChatList.Count > 0 ? chatType == 1 ? newChatList.OrderBy(x => x.time).Select(x => x.time).Last() : newChatList.OrderBy(x => x.time).Select(x => x.time).First() : 0;
            ChatInfoSend chatInfoSend = new ChatInfoSend()
            {
                @type = chatType,
                communityId = community.communityId,
                last = last
            };
            json = JsonUtility.ToJson(chatInfoSend);
        }
        // Captured so the reply handler restores the type this request was sent with, even if a
        // later poll has changed chatType.
        int sentType = chatType;
        if ((chatType == 0) || (chatType == 2))
            NetWork.Instance.NetWortRequest("community_chat", json, back => { chatType = sentType; AddCommentBack(back); });
        else
            NetWork.Instance.SendMsgNoReturn("community_chat", json, back => { chatType = sentType; AddCommentBack(back); });
    }

    private void AddCommentBack(BackBean back)
    {
        // PassUpgrade is stored from every reply, and CheckPassUpgrade runs at the end whatever
        // the state.
        ChatInfoBack chatInfoBack = JsonUtility.FromJson<ChatInfoBack>(back.back);
        MainUI.Instance.PassUpgrade = chatInfoBack.showView;
        if (chatInfoBack.state == 0)
        {
            // A reply not flagged newChats replaces the whole view, and its chats are added to
            // oldChatCount.
            if (!chatInfoBack.newChats)
            {
                Clean();
                oldChatCount += chatInfoBack.chats.Length;
                newChatList = chatInfoBack.chats.ToList();
                InitUILoop(newChatList);
            }
            else if (chatType == 0)
            {
                // The cooldown starts only here, after a post succeeds, so a rejected post does
                // not block the next try.
                lastTime = newTime;
                InpPostClean();
                List<ChatBean> curList = chatInfoBack.chats.ToList();
                curList = curList.OrderBy(x => x.time).ToList();
                for (int i = 0; i < curList.Count; i++)
                {
                    // The reply is sorted by time and chats already shown are skipped by chatId,
                    // so a message returned by both a poll and a post is added once.
                    int index = newChatList.FindLastIndex(x => x.chatId == curList[i].chatId);
                    if (index == -1)
                    {
                        newChatList = InsertLoop(curList[i]);
                    }
                }
                ContentRtAnchoredPos = 0;
            }
            else if (chatType == 1)
            {
                List<ChatBean> curList = chatInfoBack.chats.ToList();
                curList = curList.OrderBy(x => x.time).ToList();
                for (int i = 0; i < curList.Count; i++)
                {
                    int index = newChatList.FindLastIndex(x => x.chatId == curList[i].chatId);
                    if (index == -1)
                    {
                        newChatList = InsertLoop(curList[i]);
                    }
                }
            }
            else if (chatType == 2)
            {
                List<ChatBean> curList = chatInfoBack.chats.ToList();
                // Extra loads are appended as they come and counted toward oldChatCount.
                newChatList.AddRange(curList);
                oldChatCount += chatInfoBack.chats.Length;
            }
        }
        else if (chatInfoBack.state == 1)
        {
            // Stops polling, and once the popup is confirmed sets the job and returns to the
            // community list.
            isRefresh = false;
            CommonPopupMgr.Instance.ShowPopup(13085, 13120, 12001, () =>
            {
                mgr.SetMyJob(100);
                mgr.SkipToCommunityList();
            });
        }
        else if (chatInfoBack.state == 2)
        {
            isRefresh = false;
            CommonPopupMgr.Instance.ShowPopup(13085, 13120, 12001, () =>
            {
                mgr.SetMyJob(2);
                // Unlike state 1, this also clears the player's community before returning to the
                // list.
                mgr.SetMyCommunity(null);
                mgr.SkipToCommunityList();
            });
        }
        else if (chatInfoBack.state == 3)
        {
            GuideMgr.Instance.LightHint(TextContentMeta.GetText(14035));
        }
        MainUI.Instance.CheckPassUpgrade();
    }

    public void OnClickPost()
    {
        MusicTool.Instance.PlaySound();

        newTime = NetWork.Instance.Timestamp;
        // Example: with CommSpeakCool 3 a post is refused while the timestamp difference since
        // lastTime is under 3000.
        if ((newTime - lastTime) < ConfigMeta.Get(1).CommSpeakCool * 1000)
        {
            GuideMgr.Instance.LightHint(TextContentMeta.GetText(14035));
            return;
        }
        // Emoji are filtered and spaces trimmed. An empty result sends nothing; otherwise the
        // cleaned text is shown back in the field and sent as Base64 of its UTF-8 bytes.
        info = GlobalTools.FilterEmoji(inpPost.text);
        info = info.Trim();
        if (info == string.Empty)
        {
            return;
        }
        inpPost.text = info;
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(inpPost.text);
        info = Convert.ToBase64String(bytes);
        
        chatType = 0;
        AddCommentSend();
    }

    public void OnClickInput()
    {
        MusicTool.Instance.PlaySound();

        if (GlobalTools.IsBanned())
        {
            inpPost.interactable = false;
        }
        else
        {
            inpPost.interactable = true;
            inpPost.ActivateInputField();
        }
    }


    public void AutoRefresh()
    {
        // Each tick sends a poll and schedules the next one; once either flag is false the chain
        // ends until Init restarts it.
        if (isOnMyCommunity && isRefresh)
        {
            chatType = 1;
            AddCommentSend();
            StartCoroutine(Wait(5, AutoRefresh));
        }
    }
    private void InpPostClean()
    {
        inpPost.text = string.Empty;
    }

    public void Clean()
    {
        lastTime = 0;
        newTime = 0;
        oldChatCount = 0;
        // Nulling the list and clearing isInit makes the next Init take its first-load branch.
        newChatList = null;
        info = string.Empty;
        isInit = false;
        CleanCell();
        InpPostClean();
    }

    IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    /// <summary>
    /// Reuses lowCellRt when the base class supplies one and otherwise instantiates cellGo. Either
    /// way the cell goes under the serialized parentRt rather than the parameter and becomes the
    /// first sibling.
    /// </summary>
    protected override RectTransform CreateCellFunc(ChatBean cellData, RectTransform parentRt, RectTransform lowCellRt)
    {
        RectTransform cellRt;
        if (lowCellRt == null)
        {
            cellRt = Instantiate(cellGo, this.parentRt).GetComponent<RectTransform>();
        }
        else
        {
            cellRt = lowCellRt;
            cellRt.SetParent(this.parentRt);
        }
        cellRt.GetComponent<ChatCell>().Init(cellData);
        cellRt.transform.SetAsFirstSibling();

        return cellRt;
    }

    protected override void CleanCellFunc(RectTransform parentRt)
    {
        List<GameObject> outGoList = new List<GameObject>();
        // Destroys every child of the serialized parentRt, whatever is passed in; children are
        // gathered first and destroyed in a second pass.
        foreach (RectTransform rt in this.parentRt)
        {
            outGoList.Add(rt.gameObject);
        }

        for (int i = 0; i < outGoList.Count; i++)
        {
            Destroy(outGoList[i]);
        }
    }

    protected override void AddCellFunc(List<ChatBean> cellList)
    {
        // Requests more chats only while fewer than 160 have been received; the list from the base
        // class replaces newChatList first.
        if (oldChatCount < 160)
        {
            newChatList = cellList;
            chatType = 2;
            AddCommentSend();
        }
    }

    void Update()
    {
        // Drives the base class's per-frame scroll logic.
        BaseUpdate();
    }

    private void OnDisable()
    {
        // Ends the poll chain at its next tick; Init sets the flag again.
        isOnMyCommunity = false;
    }
}
