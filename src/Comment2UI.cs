/*
 * Shows one comment with its replies in a looping scroll list, and lets the user like it, reply to
 * it or to a reply, open its like list, its author's profile or the parent work. The four-argument
 * Init fills the header and, while commentId is still 0, pages replies in with "info_reply". The
 * seven-argument Init supplies replies itself, measures their heights and scrolls to a target
 * reply. The position overload restores a saved state one frame later. Every server reply is
 * parsed with JsonUtility, merged into replyList (kept sorted by reply time), and the loop is
 * rebuilt; SavePanelDate snapshots this state before leaving for another panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using XLua;

[Hotfix(HotfixFlag.Stateless), ReflectionUse]
public class Comment2UI : UILoopComment<Comment1Bean>
{
    public RawImage rawPhoto;
    public RawImage rawFrame;
    public Text txtName;
    public Text txtTime;
    public Text txtLike;
    public Text txtInfo;
    public Text txtMore;
    public Text txtHint;
    public Text txtDetail;
    public Text txtLikeCount;
    public Text txtCommentItem;
    public InputField inpPost;
    public Button btnPost;
    public Texture texPhoto;
    public RectTransform parentRt;
    public RectTransform rectCommentItem;
    public RectTransform rectLabel;
    public RectTransform rectDetail;
    public GameObject cellGo;
    public GameObject moreGo;
    public GameObject hintGo;
    public GameObject nullGo;
    public GameObject likeListGo;
    public GameObject commentItem;
    public GameObject shadowGo;
    public Font regularFont;
    public Font boldFont;
    /// <summary>
    /// Stays 0 unless the seven-argument Init sets it; the four-argument Init checks it to choose
    /// between fetching replies and showing supplied ones.
    /// </summary>
    private long commentId;
    private long worksId;
    /// <summary>
    /// Reply to scroll to and highlight; PosTarget does nothing for values of 0 or less.
    /// </summary>
    private long reply3Id;
    private Feed1Bean feed;
    private Comment1Bean comment;
    private AccountBean account;
    private AccountBean worksAccount;
    private Action<List<Comment1Bean>> callback;
    /// <summary>
    /// Re-sorted by reply.time, oldest first, after every merge.
    /// </summary>
    private List<Comment1Bean> replyList;
    /// <summary>
    /// Measured height of each reply, index-aligned with replyList, used to compute the scroll
    /// distance to the target reply.
    /// </summary>
    private List<float> commHeightList;
    /// <summary>
    /// Paging cursor taken from the server's index; a negative value hides the "more" button.
    /// </summary>
    private long point;
    /// <summary>
    /// Reply being answered; null means the next post answers the main comment.
    /// </summary>
    private ReplyBean addReply;
    private ReplyBean delReply;
    private RectTransform delRt;
    /// <summary>
    /// True until the first page of replies arrives; saved with the panel state.
    /// </summary>
    private bool init;
    private bool isMessage;
    private float distancePos;
    /// <summary>
    /// Replies not yet loaded, shown on the "more" button.
    /// </summary>
    private int lastNum;
    private string txt;
    private Vector2 position;

    public Comment2UI()
    {
        
    }

    public void Init(Feed1Bean feed, Comment1Bean comment, AccountBean account, Action<List<Comment1Bean>> callback)
    {
        this.feed = feed;
        this.comment = comment;
        this.account = account;
        this.callback = callback;
        init = true;
        nullGo.SetActive(false);
        shadowGo.SetActive(false);
        txtName.text = comment.reply.name;
        txtInfo.text = comment.reply.text;
        likeListGo.SetActive(comment.like > 0);
        txtLike.color = (comment.liked == 0) ? new Color32(124, 124, 124, 255) : new Color32(2, 190, 196, 255);
        txtLike.font = (comment.liked == 0) ? regularFont : boldFont;
        txtLikeCount.text = (comment.like > 999) ? "999+" : comment.like.ToString();
        InitUserInfo();
        InitTime();
        // The seven-argument Init sets commentId to the comment's replyId before calling here, so
        // preset mode skips the fetch and uses the supplied list.
        if (commentId <= 1) {
            replyList = new List<Comment1Bean>();
            point = 0;
            lastNum = comment.subs;
            // Starts with point 0 and an empty list, so the first request asks for the first page.
            InfoReplySend();
        } else {
            isMessage = true;
            InitReplyCount();
            // Clean empties the input and cells before the heights are measured.
            Clean();
            // Must run before PosTarget, which reads commHeightList.
            InitCellHeight();
            PosTarget();
        }
    }

    private void PosTarget()
    {
        // Stops leftover scroll inertia before the loop is rebuilt.
        ScrollRt.velocity = Vector2.zero;
        InitUILoop(replyList);
        if (reply3Id > 0) {
            // Height of the header above the replies, added into the distance to the target reply.
            float height = rectDetail.sizeDelta.y + rectLabel.sizeDelta.y;
            distancePos = CommentTool.Instance.Find3Position(reply3Id, height, replyList, commHeightList);
            // shadowGo stays active until the target cell's highlight callback runs.
            shadowGo.SetActive(true);
            if (distancePos > 0) {
                SpeedinessStart(distancePos, () => {
                    // Waits 0.1 real seconds after the scroll ends so the visible cells are in
                    // place before they are searched.
                    StartCoroutine(Wait(0.1f, () => {
                        List<RectTransform> args = GetShowCell();
                        for (int i = 0; i < args.Count; i++) {
                            Comment2Cell cell = args[i].GetComponent<Comment2Cell>();
                            if (cell.CompareReplyID(reply3Id)) {
                                cell.InitLabelColor(() => {
                                    shadowGo.SetActive(false);
                                });
                                break;
                            }
                        }
                    }));
                });
            } else {
                // A distance of 0 or less means no scroll is needed, so the cell is found directly
                // by its index in replyList.
                int index = CommentTool.Instance.Target3Index(reply3Id, replyList);
                GameObject go = FindPosCell(index);
                go.GetComponent<Comment2Cell>().InitLabelColor(() => {
                    shadowGo.SetActive(false);
                });
            }
        }
    }

    public void Init(Feed1Bean feed, Comment1Bean commnet, AccountBean worksAccount, List<Comment1Bean> comments, long replyId, int lastNum, string txt)
    {
        nullGo.SetActive(true);
        shadowGo.SetActive(false);
        reply3Id = replyId;
        this.lastNum = lastNum;
        worksId = commnet.reply.worksId;
        commentId = commnet.replyId;
        this.worksAccount = worksAccount;
        replyList = new List<Comment1Bean>();
        // OrderBy(...).ToList() on the next line builds a new list, so the caller's list is not
        // reordered.
        replyList = comments;
        replyList = replyList.OrderBy(x => x.reply.time).ToList();
        point = 0;
        // txt is a format string whose {0} receives the comment author's name.
        txtDetail.text = string.Format(txt, commnet.reply.name);
        // Passes a null account, so OnClickCenter fetches the author with InitUserBean.
        Init(feed, commnet, null, null);
    }

    /// <summary>
    /// Restores a saved panel: fields are set now and applied after a frame by updateOneFrame.
    /// </summary>
    public void Init(Vector2 position, bool init, long worksId, string txt, Feed1Bean feed, Comment1Bean comment, List<Comment1Bean> replyList)
    {
        this.init = init;
        this.worksId = worksId;
        this.feed = feed;
        this.comment = comment;
        this.replyList = replyList;
        this.txt = txt;
        this.position = position;
        StartCoroutine(updateOneFrame());
    }

    IEnumerator updateOneFrame()
    {
        Clean();
        // Waits until the end of the frame before filling texts and rebuilding the loop.
        yield return new WaitForEndOfFrame();
        shadowGo.SetActive(false);
        txtDetail.text = txt;

        txtName.text = comment.reply.name;
        txtInfo.text = comment.reply.text;

        // Example: 12 replies in all with 5 restored leaves 7 for the "more" button.
        lastNum = comment.subs - replyList.Count;
        InitUserInfo();
        InitTime();
        InitReplyCount();
        InitUILoop(replyList);
        // Puts the scroll content back where SavePanelDate recorded it.
        ContentRt.anchoredPosition = position;
        MainUI.loadFlag = true;
    }

    private void InitUserInfo()
    {
        // The frame image is shown and loaded only when frameId is positive.
        rawFrame.gameObject.SetActive(comment.reply.frameId>0);
        if (comment.reply.frameId>0)
        {
            rawFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(comment.reply.frameId).FramePic, ".png");
        }
        // The placeholder texture stays until the download callback returns a texture that is not
        // null and not named "none".
        rawPhoto.texture = texPhoto;
        RemoteTextureManager.Instance.AddPhotoPicTask(comment.reply.head, rawPhoto.gameObject, (Texture2D tex) =>
        {
            if (tex != null && tex.name != "none")
            {
                rawPhoto.texture = tex;
            }
        });
    }

    private void InitTime()
    {

        // Age of the comment in milliseconds.
        long span = NetWork.Instance.Timestamp - comment.reply.time;
        if (span <= 60000) {
            txtTime.text = string.Format("1{0}", TextContentMeta.GetText(11081));
        } else if (span < 3600000) {
            // Example: span 150000 gives 150000 / 60000 = 2, then text 11082.
            txtTime.text = string.Format("{0}{1}", span / 60000, TextContentMeta.GetText(11082));
        } else if (span < 7200000) {
            txtTime.text = string.Format("1{0}", TextContentMeta.GetText(11083));
        } else if (span < 86400000) {
            // Example: span 18000000 gives 18000000 / 3600000 = 5, then text 11084.
            txtTime.text = string.Format("{0}{1}", span / 3600000, TextContentMeta.GetText(11084));
        } else {
            // Older than a day: the millisecond timestamp is turned into a UTC date, shown as "MMM
            // dd at HH:mm" in the current culture.
            DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0,DateTimeKind.Utc);

            DateTime dtMonth = startTime.AddMilliseconds(comment.reply.time);
            string month = dtMonth.ToString("MMM dd");
            DateTime dtTime = startTime.AddMilliseconds(comment.reply.time);
            string time = dtTime.ToString("HH:mm");
            txtTime.text = string.Format("{0} at {1}", month, time);
        }
    }

    private void InitReplyCount()
    {
        txtMore.text = string.Format(TextContentMeta.GetText(12057), lastNum);
        // Shown only while replies remain and the cursor is not negative.
        moreGo.SetActive(lastNum > 0 && !(point < 0));
    }

    private void InitUserBean(long userID, Action callback = null)
    {
        List<string> ids = new List<string>();
        ids.Add(userID.ToString());
        NormalListSend normalListSend = new NormalListSend() {
            value = 0,
            ids = ids
        };
        string info = JsonUtility.ToJson(normalListSend);
        NetWork.Instance.NetWortRequest("info_user", info, (BackBean x) => {
            AccountListBack listBack = JsonUtility.FromJson<AccountListBack>(x.back);
            // An empty user list leaves account unchanged; the callback runs either way.
            if (listBack.users.Count != 0) {
                account = listBack.users[0];
            }
            if (callback != null) {
                callback();
            }
        });
    }

    private void InfoReplySend()
    {
        // Sorted ascending and taking First, this is the earliest loaded time, or 0 when the list
        // is empty; sent as "replyId:point:time".
        long max = replyList.Count > 0 ? replyList.OrderBy(x => x.reply.time).Select(x => x.reply.time).First() : 0;
        NormalInfoSend normalInfoSend = new NormalInfoSend() {
            value = 1,
            msg = string.Format("{0}:{1}:{2}", comment.reply.replyId, point, max)
        };
        string info = JsonUtility.ToJson(normalInfoSend);
        NetWork.Instance.NetWortRequest("info_reply", info, InfoReplyBack);
    }

    private void InfoReplyBack(BackBean back)
    {
        ReplyListBack replyListBack = JsonUtility.FromJson<ReplyListBack>(back.back);
        // The new cursor is stored before anything else, so the next request continues from it.
        point = replyListBack.index;
        if (replyListBack.comments.Length <= 0)
        {
            // An empty page with a positive cursor is requested again at once, until comments
            // arrive or the cursor is 0 or less.
            if(point > 0)
                InfoReplySend();
            return;
        }
        foreach (CommentBean reply in replyListBack.comments)
        {
            Comment1Bean comment = new Comment1Bean(reply);
            comment.reply.set = replyListBack.index;
            replyList.Add(comment);
        }
        // Example: lastNum 10 and 4 new replies leave 6.
        lastNum -= replyListBack.comments.Length;
        replyList = replyList.OrderBy(x => x.reply.time).ToList();
        InitReplyCount();
        // Rebuilding goes through Clean, which also empties the input box and cancels a reply
        // target.
        Clean();
        InitUILoop(replyList);
        if (init) {
            init = false;
        }
    }

    private void SlipperyReplySend()
    {
        // Taking Last gives the newest loaded time; the request asks for replies after it.
        long max = replyList.Count > 0 ? replyList.OrderBy(x => x.reply.time).Select(x => x.reply.time).Last() : 0;
        NormalInfoSend normalInfoSend = new NormalInfoSend()
        {
            value = 1,
            msg = string.Format("{0}:{1}:{2}", worksId, comment.replyId, max)
        };
        string info = JsonUtility.ToJson(normalInfoSend);
        NetWork.Instance.NetWortRequest("info_newreply", info, SlipperyReplyBack);
    }

    private void SlipperyReplyBack(BackBean back)
    {
        ReplyListBack replyListBack = JsonUtility.FromJson<ReplyListBack>(back.back);
        // New replies are merged and sorted, but the loop, lastNum and the counter are left as
        // they are.
        if (replyListBack.comments.Length <= 0) return;
        foreach (CommentBean reply in replyListBack.comments)
        {
            Comment1Bean comment = new Comment1Bean(reply);
            comment.reply.set = replyListBack.index;
            replyList.Add(comment);
        }
        replyList = replyList.OrderBy(x => x.reply.time).ToList();
    }

    private void AddCommentSend()
    {
        // 2592000000 ms is 30 days; replies to older works are refused with a popup.
        if ((NetWork.Instance.Timestamp - feed.works.time) >= 2592000000L)
        {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001, null, null);
            return;
        }
        string text = GlobalTools.FilterEmoji(inpPost.text);
        // AddReply prefixes the input with the target's name; that prefix is swapped here for a
        // rich-text tag, or dropped when answering oneself.
        if (addReply != null && text.IndexOf(addReply.name) == 0)
        {
            text = text.Remove(0, addReply.name.Length);
            text = text.Trim();
            if (addReply.userId != PlayerData.Instance.UserId)
            {
                text = text.Insert(0, string.Format("<i><size=38>{0}</size></i>  ", addReply.name));
            }
            // Written back so AddCommentBack builds the local reply from the same text.
            inpPost.text = text;
        }
        // Sent as Base64 of the UTF-8 bytes of the emoji-filtered input.
        byte[] bytes = Encoding.UTF8.GetBytes(GlobalTools.FilterEmoji(inpPost.text));
        text = Convert.ToBase64String(bytes);
        if (addReply != null) {
            // Type 10 answers a reply and carries its id and author as subId and subAuthorId.
            ReplyInfoSend replyInfoSend = new ReplyInfoSend()
            {
                worksId = comment.reply.worksId,
                replyId = comment.replyId,
                authorId = comment.reply.userId,
                subId = addReply.replyId,
                subAuthorId = addReply.userId,
                type = 10,
                text = text,
                user = new AccountBean() {
                    fbId = PlayerData.Instance.FbId,
                    name = PlayerData.Instance.UserName,
                    head = PlayerData.Instance.UserPhoto
                }
            };
            string info = JsonUtility.ToJson(replyInfoSend);
            NetWork.Instance.NetWortRequest("reply_edit", info, AddCommentBack);
        } else {
            // Type 2 answers the main comment, with the work's author as subAuthorId.
            ReplyInfoSend replyInfoSend = new ReplyInfoSend() {
                worksId = comment.reply.worksId,
                replyId = comment.replyId,
                authorId = comment.reply.userId,
                subAuthorId = feed.works.userId,
                type = 2,
                text = text,
                user = new AccountBean()
                {
                    fbId = PlayerData.Instance.FbId,
                    name = PlayerData.Instance.UserName,
                    head = PlayerData.Instance.UserPhoto
                }
            };
            string info = JsonUtility.ToJson(replyInfoSend);
            NetWork.Instance.NetWortRequest("reply_edit", info, AddCommentBack);
        }
    }

    private void AddCommentBack(BackBean back)
    {
        NormalInfoBack backInfo = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // The server's state value becomes the new reply's id; time and text come from the client.
        ReplyBean replyBean = new ReplyBean()
        {
            replyId = backInfo.state,
            worksId = comment.reply.worksId,
            parentId = comment.replyId,
            userId = PlayerData.Instance.UserId,
            time = NetWork.Instance.Timestamp,
            text = GlobalTools.FilterEmoji(inpPost.text),
            name = PlayerData.Instance.UserName,
            set = 0,
        };
        Comment1Bean comment1Bean = new Comment1Bean()
        {
            replyId = backInfo.state,
            subs = 0,
            reply = replyBean,
            sub = new ReplyBean[0]
        };
        // AddLoop inserts the new cell into the loop and returns the updated list.
        replyList = AddLoop(comment1Bean);
        comment.subs++;
        feed.all++;
        // Clears the hint, the reply target and the input after posting.
        OnClickHint();
        PlayerData.Instance.TaskAddNum(6, 1);
        GuideMgr.Instance.LightHint(14016);
    }

    private void AddReply(ReplyBean reply1)
    {
        addReply = reply1;
        // The trailing space after the name is what AddCommentSend trims away when swapping the
        // prefix for a tag.
        inpPost.text = reply1.name + " ";
        // Own replies show text 11183 in place of the name.
        txtHint.text = (reply1.userId != PlayerData.Instance.UserId) ?
                                    string.Format("{0} {1}", TextContentMeta.GetText(11090), reply1.name) :
                                    string.Format("{0} {1}", TextContentMeta.GetText(11090), TextContentMeta.GetText(11183));
        hintGo.SetActive(true);
        (transform as RectTransform).offsetMin = new Vector2(0f, 60f);
    }

    private void DelCommentSend()
    {
    }

    private void DelCommentBack(BackBean back)
    {
    }

    private void DelReply(ReplyBean reply1, RectTransform delRt)
    {
        
    }

    private void LikeSend()
    {
        // Type 8 is the like request; the work's time travels as text.
        ReplyInfoSend replyInfoSend = new ReplyInfoSend() {
            worksId = feed.worksId,
            replyId = comment.replyId,
            authorId = comment.reply.userId,
            type = 8,
            text = feed.works.time.ToString(),
        };
        string info = JsonUtility.ToJson(replyInfoSend);
        NetWork.Instance.NetWortRequest("reply_edit", info, LikeBack);
    }

    private void LikeBack(BackBean back)
    {
        NormalInfoBack backInfo = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // A state of 0 changes nothing; any other value flips the local like state and count.
        if (backInfo.state != 0) {
            if (comment.liked != 0) {
                comment.liked = 0;
                comment.like--;
                txtLike.color = new Color32(124, 124, 124, 255);
                txtLike.font = regularFont;
                txtLikeCount.text = (comment.like > 999) ? "999+" : comment.like.ToString();
            } else {
                comment.liked = 1;
                comment.like++;
                txtLike.color = new Color32(2, 190, 196, 255);
                txtLike.font = boldFont;
                txtLikeCount.text = (comment.like > 999) ? "999+" : comment.like.ToString();
                PlayerData.Instance.TaskAddNum(6, 1);
            }
            likeListGo.SetActive(comment.like > 0);
        }
    }

    public void OnClickLikeList()
    {
        MusicTool.Instance.PlaySound();
        // Same 30-day limit as posting.
        if ((NetWork.Instance.Timestamp - feed.works.time) < 2592000000L)
        {
            MainUI.Instance.ShowPanel<LikePanelMgr>().Init(feed.worksId, comment.like, 2, (int count) =>
            {
                // The count from the like panel can only raise the local count, never lower it.
                if (count > comment.like) {
                    comment.like = count;
                }
            }, comment.replyId);
            SavePanelDate();
        }
        else
        {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001, null, null);
        }
    }

    IEnumerator Wait(float second, Action callback)
    {
        // Real-time wait, so it runs even when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    /// <summary>
    /// Resets input, post button, hint and reply targets, then clears all cells through the base
    /// class.
    /// </summary>
    public void Clean()
    {
        inpPost.text = string.Empty;
        btnPost.interactable = false;
        hintGo.SetActive(false);
        addReply = null;
        delReply = null;
        delRt = null;
        CleanCell();
    }

    public void OnClickMore()
    {
        MusicTool.Instance.PlaySound();
        // Asks for the next page with the current cursor.
        InfoReplySend();
    }

    public void OnClickPost()
    {
        if (!GlobalTools.IsBanned()) {
            AddCommentSend();
        }
    }

    public void OnClickInput()
    {
        MusicTool.Instance.PlaySound();
        // A banned user's input field is made non-interactive.
        if (GlobalTools.IsBanned()) {
            inpPost.interactable = false;
        } else {
            inpPost.interactable = true;
            inpPost.ActivateInputField();
        }
    }

    public void OnClickHint()
    {
        MusicTool.Instance.PlaySound();
        hintGo.SetActive(false);
        (transform as RectTransform).offsetMin = new Vector2(0f, 0f);
        addReply = null;
        inpPost.text = string.Empty;
    }

    public void OnClickWorks()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPanel<CommentMgr>().Init(feed, worksAccount, null, false);
        SavePanelDate();
    }

    public void OnClickCenter()
    {
        MusicTool.Instance.PlaySound();
        // A cached account is used only for other users; otherwise the author is fetched, and
        // nothing opens for one's own comment.
        if (account != null && account.userId != PlayerData.Instance.UserId) {
            MainUI.Instance.ShowPanel<UserCenterMgr>().Init(account, null);
            SavePanelDate();
        } else if (comment.reply.userId != PlayerData.Instance.UserId) {
            InitUserBean(comment.reply.userId, () => {
                MainUI.Instance.ShowPanel<UserCenterMgr>().Init(account, null);
                SavePanelDate();
            });
        }
    }

    public void OnClickLike()
    {
        MusicTool.Instance.PlaySound();
        LikeSend();
    }

    public void OnClickReply()
    {
        MusicTool.Instance.PlaySound();
        addReply = null;
        inpPost.text = string.Empty;
        // Text 11183 is shown because the main comment is the target.
        txtHint.text = string.Format("{0} {1}", TextContentMeta.GetText(11090), TextContentMeta.GetText(11183));
        hintGo.SetActive(true);
        (transform as RectTransform).offsetMin = new Vector2(0f, 60f);
    }

    public void InputChange(string str)
    {
        // Posting is enabled only while the input is non-empty.
        btnPost.interactable = !string.IsNullOrEmpty(str);
    }

    private void InitCellHeight()
    {
        float YPosition;
        commHeightList = new List<float>();
        for (int i = 0; i < replyList.Count; i++) {
            // Each reply is laid out in the hidden template item and the canvas updated, so its
            // real height can be read; this costs one forced layout per reply.
            commentItem.GetComponent<Comment2Cell>().Init(replyList[i].reply);
            Canvas.ForceUpdateCanvases();
            YPosition = rectCommentItem.sizeDelta.y;
            commHeightList.Add(YPosition);
        }
    }

    private void SavePanelDate()
    {
        Comment2PanelDate panelDate = new Comment2PanelDate();
        // Deep copies keep later changes to the live objects out of the saved record.
        panelDate.init = GlobalTools.DeepCopy(init);
        panelDate.txt = GlobalTools.DeepCopy(txtDetail.text);
        panelDate.feed = GlobalTools.DeepCopy(feed);
        panelDate.worksID = GlobalTools.DeepCopy(worksId);
        panelDate.comment = GlobalTools.DeepCopy(comment);
        panelDate.replyList = GlobalTools.DeepCopy(replyList);
        MainUI.Instance.RecordPanelDate(GetType(), ContentRt.anchoredPosition, panelDate);
        // Clean runs after recording, so the cells are destroyed when leaving the panel.
        Clean();
    }

    #region loop

    protected override RectTransform CreateCellFunc(Comment1Bean cellData, RectTransform parentRt, RectTransform lowCellRt)
    {
        RectTransform cellRt;
        // A recycled cell is reused when given; cells always go under the parentRt field, not the
        // parameter.
        if (lowCellRt == null) {
            cellRt = Instantiate(cellGo, this.parentRt).GetComponent<RectTransform>();
        } else {
            cellRt = lowCellRt;
            cellRt.SetParent(this.parentRt);
        }
        cellRt.GetComponent<Comment2Cell>().Init(cellData.reply, feed, cellData, AddReply, DelReply, SavePanelDate);
        return cellRt;
    }

    protected override void CleanCellFunc(RectTransform parentRt)
    {
        List<GameObject> list = new List<GameObject>();
        // Children are collected first and destroyed afterwards, so the transform is not changed
        // while it is being iterated.
        foreach (RectTransform rt in this.parentRt)
        {
            list.Add(rt.gameObject);
        }
        for (int i = 0; i < list.Count; i++)
        {
            Destroy(list[i]);
        }
    }

    protected override void AddCellFunc(List<Comment1Bean> cellList)
    {
        replyList = cellList;
        // Example: 10 replies in all, lastNum 3 and 5 loaded gives 10 > 8, so newer replies are
        // requested.
        if (comment.subs > lastNum + replyList.Count) {
            SlipperyReplySend();
        }
    }

    #endregion

    private void Update()
    {
        // Drives the base loop's per-frame work.
        BaseUpdate();
    }

    void OnDisable()
    {
        // Checked for null before cancelling this panel's pending avatar download.
        if (RemoteTextureManager.Instance != null) {
            RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
        }
    }
}
