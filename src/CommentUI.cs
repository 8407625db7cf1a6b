/*
 * Shows one feed entry (a works picture or an article image) with its author, age, like and share
 * counts and a paged, threaded reply list, and lets the player post replies at three depths. Init
 * either pages replies from the server through InfoReplySend and InfoReplyBack on the point
 * cursor, or takes a supplied comment list and then scrolls to and highlights a target reply.
 * Another Init overload restores a saved state. Replies gathered in replyListComment are flattened
 * by AllCommentDate.SplitDate into replyList rows, which the base loop list draws through
 * CreateCellFunc. Posting reads the reply target set by AddReply, AddCommentBack inserts the new
 * row, and SavePanelDate records state and calls Clean before other panels open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class CommentUI : UILoopComment<AllReplyDate>
{
    public RawImage rawPhoto;
    public RawImage rawFrame;
    public RawImage rawWorks;
    public RawImage rawArticle;
    public Text txtName;
    public Text txtTime;
    public Text txtInfo;
    public Text txtMore;
    public Text txtHint;
    public Text txtLikeLabel;
    public Text txtShareLabel;
    public InputField inpPost;
    public Button btnPost;
    public Texture texPhoto;
    public RectTransform rectCell2;
    public RectTransform rectCell3;
    public RectTransform rectWorks;
    public RectTransform parentRt;
    public LayoutElement worksLe;
    public GameObject commentCell;
    public GameObject cellGo;
    public GameObject moreGo;
    public GameObject hintGo;
    public GameObject loadingGo;
    public GameObject loading2Go;
    public GameObject topGo;
    public GameObject userGo;
    public GameObject textGo;
    public GameObject worksGo;
    public GameObject articleGo;
    public GameObject likeLabelGo;
    public GameObject shareLabelGo;
    public GameObject shadowGo;

    /// <summary>
    /// Holds the works id set by the comment-list Init overload; Clean resets it to 0, so a later
    /// direct Init call fetches from the server instead of reusing replyListComment.
    /// </summary>
    private long feedId;
    private Feed1Bean feed;
    private AccountBean account;
    private Action callback;
    private List<Comment1Bean> replyListComment;
    private List<AllReplyDate> replyList;
    /// <summary>
    /// Paging cursor taken from the server's index field and echoed back in the next info_reply
    /// request; InitReplyCount hides the "more" row when it is negative.
    /// </summary>
    private long point;
    private ReplyBean addReply;
    private ReplyBean delReply;
    private RectTransform delRt;
    /// <summary>
    /// Top-level reply that owns the reply being answered; AddReply sets it only when the clicked
    /// reply is nested, and that choice makes the post request type 10 instead of type 2.
    /// </summary>
    private ReplyBean replyParent;
    /// <summary>
    /// Set to AddFinish by AddReply, so AddCommentBack inserts a nested row; when null, the new
    /// reply is appended as a top-level row.
    /// </summary>
    private Action<ReplyBean, ReplyBean, Comment1Bean> addCallback;
    private Action<ReplyBean> delCallback;
    private bool init;
    private bool isArticle;
    private RectTransform rect;
    private AllReplyDate allData;
    private int subCount;
    /// <summary>
    /// Replies on the server that are not loaded yet; it starts at feed.reply and each page shrinks
    /// it by the page size.
    /// </summary>
    private int lastNum;
    private long clickID;

    public void Init(Feed1Bean feed, AccountBean account, Action callback, bool isArticle)
    {
        this.feed = feed;
        this.account = account;
        this.callback = callback;
        this.isArticle = isArticle;
        moreGo.SetActive(false);
        shadowGo.SetActive(false);
        likeLabelGo.SetActive(feed.like > 0);
        txtLikeLabel.text = feed.like.ToString();
        shareLabelGo.SetActive(feed.share > 0);
        txtShareLabel.text = feed.share.ToString();
        init = true;
        if (isArticle)
            InitArticle();
        else
            InitNews();

        // feedId is above 1 only when the comment-list overload set it first, so that path shows
        // the supplied comments and the other path starts paging from point 0.
        if (feedId <= 1)
        {
            replyList = new List<AllReplyDate>();
            replyListComment = new List<Comment1Bean>();
            point = 0;
            lastNum = feed.reply;
            InfoReplySend();
        }
        else
        {
            InitReplyCount();
            // Clean resets feedId to 0 here, after the check above, so this branch runs once per
            // call of the comment-list overload.
            Clean();
            replyList = AllCommentDate.Instance.SplitDate(replyListComment, false);
            InitCellHeight();
            PosTarget();
        }
    }

    /// <summary>
    /// Reply to scroll to and highlight after the list is built; 0 or less means no target.
    /// </summary>
    private long reply2ID;

    /// <summary>
    /// Rebuilds the loop list from replyList, and when a target is set, shows the shadow overlay
    /// until the target cell's highlight finishes.
    /// </summary>
    private void PosTarget()
    {
        ScrollRt.velocity = Vector2.zero;
        InitUILoop(replyList);
        if (reply2ID > 0)
        {
            // Uses the per-row heights from InitCellHeight plus the works header height to get the
            // scroll distance to the target row.
            distancePos = CommentTool.Instance.Find2Position(reply2ID, rectWorks.sizeDelta.y, replyList, commHeightList);
            shadowGo.SetActive(true);
            if (distancePos > 0)
            {
                // The row is off screen, so scroll there first, then wait 0.1 s of real time for
                // the visible cells to settle before searching them for the target.
                SpeedinessStart(distancePos, () =>
                {
                    StartCoroutine(Wait(0.1f,
                        () =>
                        {
                            var objs = GetShowCell();
                            for (var i = 0; i < objs.Count; i++)
                            {
                                var commentLabel = objs[i].GetComponent<CommentLabel>();
                                if (commentLabel.CompareReplyID(reply2ID))
                                {
                                    commentLabel.InitLabelColor(() => { shadowGo.SetActive(false); });
                                    break;
                                }
                            }
                        }));
                });
            }
            else
            {
                // Distance 0 or less means no scroll is needed, so the target cell is looked up
                // directly by its list index.
                var index = CommentTool.Instance.Target2Index(reply2ID, replyList);
                var go = FindPosCell(index);
                go.GetComponent<CommentLabel>().InitLabelColor(() => { shadowGo.SetActive(false); });
            }
        }
    }

    private void InitNews()
    {
        userGo.SetActive(true);
        textGo.SetActive(true);
        worksGo.SetActive(true);
        articleGo.SetActive(false);
        loadingGo.SetActive(true);
        rawWorks.texture = null;
        // The first scene of the works' mission sets the picture frame: for example, a scene of
        // 30001 gives 3, so the 453x256 frame with a 296 layout height is used, and 20001 gives 2,
        // so the 453x378 frame with a 420 height is used.
        var level = MissionMeta.Get(feed.works.missionId).Scene[0];
        if (level / 10000 >= 3)
        {
            worksLe.preferredHeight = 296;
            rawWorks.rectTransform.sizeDelta = new Vector2(453.0f, 256.0f);
        }
        else
        {
            worksLe.preferredHeight = 420;
            rawWorks.rectTransform.sizeDelta = new Vector2(453.0f, 378.0f);
        }
        // Loads asynchronously; the spinner stays on until the texture callback runs, and
        // OnDisable cancels the task keyed on this GameObject.
        RemoteTextureManager.Instance.AddWorksPicTask($"{feed.works.userId}_{feed.works.missionId}", rawWorks.gameObject, (Texture2D tex) =>
        {
            loadingGo.SetActive(false);
            rawWorks.texture = tex;
        });
        topGo.SetActive(feed.works.badge == 1);
        txtInfo.text = feed.works.text;
        InitUserInfo();
        InitTime();
    }

    private void InitArticle()
    {
        userGo.SetActive(false);
        textGo.SetActive(false);
        worksGo.SetActive(false);
        articleGo.SetActive(true);
        loading2Go.SetActive(true);
        rawArticle.texture = null;
        RemoteTextureManager.Instance.AddArticlesPicTask(feed.worksId.ToString(), rawArticle.gameObject,
            (Texture2D tex) =>
            {
                loading2Go.SetActive(false);
                rawArticle.texture = tex;
            });
    }

    /// <summary>
    /// Entry point with a preloaded comment list and a target reply; it clears the header, sorts
    /// the comments oldest first, stores the works id so the main Init skips server paging, and
    /// then runs the main Init with no callback.
    /// </summary>
    public void Init(Feed1Bean feed, AccountBean account, List<Comment1Bean> comments, long replyId, int lastNum)
    {
        shadowGo.SetActive(false);
        loadingGo.SetActive(true);
        rawWorks.texture = null;
        moreGo.SetActive(false);
        likeLabelGo.SetActive(false);
        shareLabelGo.SetActive(false);
        topGo.SetActive(false);
        txtInfo.text = null;
        txtTime.text = null;
        txtName.text = null;
        rawPhoto.texture = texPhoto;
        replyList = new List<AllReplyDate>();
        replyListComment = new List<Comment1Bean>();
        replyListComment = comments;
        reply2ID = replyId;
        this.lastNum = lastNum;
        // Sorting by reply time keeps the list in the order that SplitDate and InfoReplySend's
        // earliest-time lookup rely on.
        replyListComment = replyListComment.OrderBy(x => x.reply.time).ToList();
        feedId = feed.worksId;
        point = 0;
        Init(feed, account, null, false);
    }


    /// <summary>
    /// Restores the fields recorded by SavePanelDate, matching that snapshot's init, point,
    /// isArticle, feed, replyList and account plus the saved scroll position.
    /// </summary>
    public void Init(bool init, long point, bool isArticle, Feed1Bean feed, List<AllReplyDate> replyList,
        Vector2 position, AccountBean account)
    {
        this.init = init;
        this.point = point;
        this.feed = feed;
        this.isArticle = isArticle;
        this.account = account;
        this.replyList = replyList;
        this.position = position;
        StartCoroutine(updateOneFrame());
    }

    private Vector2 position;

    private IEnumerator updateOneFrame()
    {
        Clean();
        if (isArticle)
            InitArticle();
        else
            InitNews();
        shadowGo.SetActive(false);
        // No remaining count was saved, so it is derived: feed.reply 40 with 15 restored rows
        // gives 25 still on the server.
        lastNum = feed.reply - replyList.Count;
        InitReplyCount();
        AllCommentDate.Instance.Init(replyList);
        InitUILoop(replyList);
        // Restores the scroll offset right after the list is rebuilt, so the view reopens where it
        // was left.
        ContentRt.anchoredPosition = new Vector2(0, position.y);
        // The like and share labels and MainUI.loadFlag are only set after the frame has finished
        // rendering.
        yield return new WaitForEndOfFrame();
        likeLabelGo.SetActive(feed.like > 0);
        txtLikeLabel.text = feed.like.ToString();
        shareLabelGo.SetActive(feed.share > 0);
        txtShareLabel.text = feed.share.ToString();
        MainUI.loadFlag = true;
    }

    private void InitUserInfo()
    {
        // A null account means the feed belongs to the local player, so name, frame and photo come
        // from PlayerData.
        if (account != null)
        {
            txtName.text = account.name;
            rawPhoto.texture = texPhoto;
            rawFrame.gameObject.SetActive(account.frameId > 0);
            if (account.frameId > 0)
            {
                rawFrame.texture =
                    GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(account.frameId).FramePic, ".png");
            }

            // The default photo stays in place unless the download returns a texture that is not
            // null and not named "none".
            RemoteTextureManager.Instance.AddPhotoPicTask(account.head, rawPhoto.gameObject, (Texture2D tex) =>
            {
                if (tex != null && tex.name != "none")
                {
                    rawPhoto.texture = tex;
                }
            });
        }
        else
        {
            txtName.text = PlayerData.Instance.UserName;
            rawPhoto.texture = texPhoto;
            rawFrame.gameObject.SetActive(PlayerData.Instance.UserFrame > 0);
            if (PlayerData.Instance.UserFrame > 0)
            {
                rawFrame.texture =
                    GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(PlayerData.Instance.UserFrame).FramePic,
                        ".png");
            }

            RemoteTextureManager.Instance.AddPhotoPicTask(PlayerData.Instance.UserPhoto, rawPhoto.gameObject,
                (Texture2D tex) =>
                {
                    if (tex != null && tex.name != "none")
                    {
                        rawPhoto.texture = tex;
                    }
                });
        }
    }

    private void InitTime()
    {
        // Age in milliseconds: up to 60000 shows "1" plus unit 11081; 150000 shows 2 plus unit
        // 11082; under two hours shows "1" plus unit 11083; 18000000 shows 5 plus unit 11084; a
        // day or more shows a UTC date such as "Mar 05 at 14:30".
        var ms = NetWork.Instance.Timestamp - feed.works.time;
        if (ms <= 60 * 1000)
        {
            txtTime.text = string.Format("1{0}", TextContentMeta.GetText(11081));
        }
        else if (ms < 60 * 60 * 1000)
        {
            txtTime.text = string.Format("{0}{1}", ms / (60 * 1000), TextContentMeta.GetText(11082));
        }
        else if (ms < 60 * 60 * 1000 * 2)
        {
            txtTime.text = string.Format("1{0}", TextContentMeta.GetText(11083));
        }
        else if (ms < 60 * 60 * 1000 * 24)
        {
            txtTime.text = string.Format("{0}{1}", ms / (60 * 60 * 1000), TextContentMeta.GetText(11084));
        }
        else
        {
            // feed.works.time is read as milliseconds since the Unix epoch in UTC.
            var start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var ddate = start.AddMilliseconds(feed.works.time);
            var date = ddate.ToString("MMM dd");
            var dtime = start.AddMilliseconds(feed.works.time);
            var time = dtime.ToString("HH:mm");
            txtTime.text = string.Format("{0} at {1}", date, time);
        }
    }

    private void InitReplyCount()
    {
        txtMore.text = string.Format(TextContentMeta.GetText(11403));
        // The "more" row needs both unloaded replies and a non-negative cursor.
        moreGo.SetActive(lastNum > 0 && point >= 0);
    }

    private void InfoReplySend()
    {
        // Sends the earliest loaded reply time (0 when nothing is loaded) with the works id and
        // cursor as "worksId:point:time", so the server pages backward from the oldest shown
        // reply.
        var time = replyList.Count > 0
            ? replyList.OrderBy(x => x.comment1Bean.reply.time).Select(x => x.comment1Bean.reply.time).First()
            : 0;
        NormalInfoSend info = new NormalInfoSend()
        {
            value = 0,
            msg = string.Format("{0}:{1}:{2}", feed.worksId, point, time)
        };
        var str = JsonUtility.ToJson(info);
        NetWork.Instance.NetWortRequest("info_reply", str, InfoReplyBack);
    }

    private void InfoReplyBack(BackBean back)
    {
        var info = JsonUtility.FromJson<ReplyListBack>(back.back);
        point = info.index;
        // An empty page with a positive cursor asks again at once, so paging keeps going until a
        // page has comments or the cursor is 0 or less.
        if (info.comments.Length <= 0)
        {
            if (point > 0)
                InfoReplySend();
            InitReplyCount();
            return;
        }

        foreach (var comment in info.comments)
        {
            var bean = new Comment1Bean(comment);
            // Each reply is tagged with the cursor of the page it came from.
            bean.reply.set = info.index;
            replyListComment.Add(bean);
        }

        lastNum -= info.comments.Length;
        replyListComment = replyListComment.OrderBy(x => x.reply.time).ToList();
        InitReplyCount();
        // Clean runs before the rebuild; it empties the cells and AllCommentDate, so the whole
        // list is split and drawn again from replyListComment.
        Clean();
        replyList = AllCommentDate.Instance.SplitDate(replyListComment, false);
        InitUILoop(replyList);
        if (init)
            init = false;
    }


    private void SlipperyReplySend()
    {
        // Uses the newest loaded reply time and the "worksId::time" form to ask info_newreply for
        // replies newer than the list.
        var time = replyList.Count > 0
            ? replyList.OrderBy(x => x.comment1Bean.reply.time).Select(x => x.comment1Bean.reply.time).Last()
            : 0;
        NormalInfoSend info = new NormalInfoSend()
        {
            value = 0,
            msg = string.Format("{0}::{1}", feed.worksId, time)
        };
        var str = JsonUtility.ToJson(info);
        NetWork.Instance.NetWortRequest("info_newreply", str, SlipperyReplyBack);
    }

    private void SlipperyReplyBack(BackBean back)
    {
        var info = JsonUtility.FromJson<ReplyListBack>(back.back);
        if (info.comments.Length <= 0)
            return;
        foreach (var comment in info.comments)
        {
            var bean = new Comment1Bean(comment);
            bean.reply.set = info.index;
            replyListComment.Add(bean);
        }

        replyListComment = replyListComment.OrderBy(x => x.reply.time).ToList();
        // Only replyList is rebuilt here, with SplitDate's flag set to true; InitUILoop is not
        // called, so the cells are not redrawn by this method.
        replyList = AllCommentDate.Instance.SplitDate(replyListComment, true);
    }


    /// <summary>
    /// Requests one works by id, replaces feed with the first returned feed, takes the first
    /// account when any is returned, and then runs the optional callback.
    /// </summary>
    private void InitWorksBean(long worksID, Action callback = null)
    {
        NormalListSend info = new NormalListSend()
        {
            value = 1,
            ids = new List<string>()
            {
                worksID.ToString()
            }
        };
        var str = JsonUtility.ToJson(info);
        NetWork.Instance.NetWortRequest("info_works", str,
            back =>
            {
                FeedListBack bean = JsonUtility.FromJson<FeedListBack>(back.back);
                feed = new Feed1Bean(bean.feeds[0]);
                if (bean.accounts.Length != 0)
                {
                    account = bean.accounts[0];
                }

                if (callback != null)
                {
                    callback();
                }
            });
    }

    private void AddCommentSend()
    {
        // 2592000000 ms is 30 days; older works show popup 13092/13093 instead of accepting a
        // reply, the same rule the like and share lists use.
        if (NetWork.Instance.Timestamp - feed.works.time >= 2592000000L)
        {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001, null);
            return;
        }

        var text = GlobalTools.FilterEmoji(inpPost.text);
        if (addReply != null)
        {
            // When the input still starts with the "name " prefix put there by AddReply, the
            // prefix is stripped; for another user's reply it is added back as an italic size-38
            // tag, so "Ann hi" becomes "<i><size=38>Ann</size></i>  hi", while a reply to oneself
            // keeps just "hi".
            if (text.IndexOf(addReply.name) == 0)
            {
                text = text.Remove(0, addReply.name.Length);
                text = text.Trim();
                if (addReply.userId != PlayerData.Instance.UserId)
                {
                    text = text.Insert(0, string.Format("<i><size=38>{0}</size></i>  ", addReply.name));
                }

                // The processed text is written back to the input because AddCommentBack later
                // reads the reply text from inpPost.
                inpPost.text = text;
            }
            else
            {
                text = text.Trim();
                inpPost.text = text;
            }
        }
        else
        {
            text = text.Trim();
            inpPost.text = text;
        }

        var bytes = System.Text.Encoding.UTF8.GetBytes(GlobalTools.FilterEmoji(inpPost.text));
        // The post body is sent Base64-encoded from UTF-8 bytes, with emoji filtered again.
        text = Convert.ToBase64String(bytes);
        // Picks the request type: a nested target with its root parent gives type 10, a top-level
        // target gives type 2, and no target gives type 1, a new top-level comment.
        if (replyParent != null && addReply != null)
        {
            CommentTo3(text);
        }
        else
        {
            if (addReply != null)
            {
                CommentTo2(text);
            }
            else
            {
                CommentTo1(text);
            }
        }
    }

    /// <summary>
    /// A new top-level comment on the works: replyId 0, and authorId is the works owner.
    /// </summary>
    private void CommentTo1(string info)
    {
        ReplyInfoSend bean = new ReplyInfoSend()
        {
            worksId = feed.worksId,
            replyId = 0,
            authorId = feed.works.userId,
            type = 1,
            text = info,
            user = new AccountBean()
            {
                fbId = PlayerData.Instance.FbId,
                name = PlayerData.Instance.UserName,
                head = PlayerData.Instance.UserPhoto,
            }
        };
        var str = JsonUtility.ToJson(bean);
        NetWork.Instance.NetWortRequest("reply_edit", str, AddCommentBack);
    }

    /// <summary>
    /// A reply to a top-level comment: authorId is that comment's author and subAuthorId is the
    /// works owner.
    /// </summary>
    private void CommentTo2(string info)
    {
        ReplyInfoSend bean = new ReplyInfoSend()
        {
            worksId = addReply.worksId,
            replyId = addReply.replyId,
            authorId = addReply.userId,
            subAuthorId = feed.works.userId,
            type = 2,
            text = info,
            user = new AccountBean()
            {
                fbId = PlayerData.Instance.FbId,
                name = PlayerData.Instance.UserName,
                head = PlayerData.Instance.UserPhoto,
            }
        };
        var str = JsonUtility.ToJson(bean);
        NetWork.Instance.NetWortRequest("reply_edit", str, AddCommentBack);
    }

    /// <summary>
    /// A reply under a nested reply: replyId and authorId point at the root comment, subId and
    /// subAuthorId at the reply that was clicked.
    /// </summary>
    private void CommentTo3(string info)
    {
        ReplyInfoSend bean = new ReplyInfoSend()
        {
            worksId = addReply.worksId,
            replyId = replyParent.replyId,
            authorId = replyParent.userId,
            subId = addReply.replyId,
            subAuthorId = addReply.userId,
            type = 10,
            text = info,
            user = new AccountBean()
            {
                fbId = PlayerData.Instance.FbId,
                name = PlayerData.Instance.UserName,
                head = PlayerData.Instance.UserPhoto,
            },
        };
        var str = JsonUtility.ToJson(bean);
        NetWork.Instance.NetWortRequest("reply_edit", str, AddCommentBack);
    }

    private void AddCommentBack(BackBean back)
    {
        var info = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // The server's state value becomes the new reply id; parentId is the root comment when
        // both targets are set, the clicked reply when only addReply is set, and 0 for a top-level
        // comment.
        ReplyBean reply = new ReplyBean()
        {
            replyId = info.state,
            worksId = feed.worksId,
            parentId = addReply != null ? replyParent != null ? replyParent.replyId : addReply.replyId : 0,
            userId = PlayerData.Instance.UserId,
            time = NetWork.Instance.Timestamp,
            text = GlobalTools.FilterEmoji(inpPost.text),
            name = PlayerData.Instance.UserName,
            set = 0
        };
        Comment1Bean comment = new Comment1Bean()
        {
            replyId = info.state,
            subs = 0,
            reply = reply,
            sub = new ReplyBean[0]
        };
        if (addCallback != null)
        {
            if (replyParent != null)
            {
                addCallback(reply, replyParent, comment);
            }
            else
            {
                addCallback(reply, addReply, comment);
            }
            // Nested replies raise only feed.all; top-level comments below also raise feed.reply,
            // which drives the remaining count and AddCellFunc's fetch check.
            feed.all++;
        }
        else
        {
            AllReplyDate time2Date = new AllReplyDate()
            {
                levelReply = 2,
                comment1Bean = comment,
                time2 = comment.reply.time,
                time3 = 0,
                curSubCount = 0,
                replyBean = reply
            };
            replyList = AddLoop(time2Date);
            AllCommentDate.Instance.Init(replyList);
            feed.all++;
            feed.reply++;
        }

        // Must come after the bean is built, because it clears inpPost and the reply target fields
        // that the code above reads.
        OnClickHint();
        PlayerData.Instance.TaskAddNum(6, 1);
        GuideMgr.Instance.LightHint(14016);
    }

    /// <summary>
    /// Arms the input for replying to reply1; when a parent is given it is swapped for the
    /// top-level reply found through its parentId, so deeper replies always attach to the root
    /// comment.
    /// </summary>
    private void AddReply(ReplyBean reply1, ReplyBean ReplyParent, RectTransform rect, long ClickID)
    {
        if (ReplyParent != null)
        {
            ReplyParent = AllCommentDate.Instance.findData(ReplyParent.parentId).replyBean;
        }

        replyParent = ReplyParent;
        this.rect = rect;
        addReply = reply1;
        addCallback = AddFinish;
        clickID = ClickID;
        // Seeds the input with the target name and a space, which AddCommentSend later looks for
        // at the start of the text.
        inpPost.text = addReply.name + " ";
        txtHint.text = addReply.userId != PlayerData.Instance.UserId
            ? string.Format("{0} {1}", TextContentMeta.GetText(11090), addReply.name)
            : string.Format("{0} {1}", TextContentMeta.GetText(11090), TextContentMeta.GetText(11183));
        // Raises the panel's bottom edge by 60 to make room for the hint bar; OnClickHint sets it
        // back to 0.
        hintGo.SetActive(true);
        (transform as RectTransform).offsetMin = new Vector2(0, 60);
    }

    /// <summary>
    /// Builds a level-3 row whose time2 is the parent's time and time3 is its own, inserts it
    /// through AllCommentDate, and redraws the cells after the clicked label.
    /// </summary>
    private void AddFinish(ReplyBean bean, ReplyBean bean2, Comment1Bean comment3)
    {
        AllReplyDate data = new AllReplyDate()
        {
            levelReply = 3,
            time2 = bean2.time,
            time3 = bean.time,
            replyBean = bean,
            curSubCount = 0,
            comment1Bean = comment3
        };
        replyList = AllCommentDate.Instance.Add3Date(data);
        subCount = AllCommentDate.Instance.InitSubCount(clickID, bean.parentId, replyList);
        addReplyIndex = AllCommentDate.Instance.replyIndex;
        InitReply(2);
    }

    private int addReplyIndex;

    /// <summary>
    /// Inserts a batch of nested rows from a label's expand action and redraws the visible cells
    /// from the inserted position.
    /// </summary>
    private void AddReply3(List<AllReplyDate> commentList, RectTransform rect)
    {
        this.rect = rect;
        replyList = AllCommentDate.Instance.Add3Date(commentList);
        addReplyIndex = AllCommentDate.Instance.replyIndex;
        InitReply(3);
    }

    private void DelCommentSend()
    {
    }

    private void DelCommentBack(BackBean back)
    {
    }

    private void DelReply(ReplyBean reply1, RectTransform delRt, Action<ReplyBean> FinishCallback)
    {
    }

    /// <summary>
    /// Redraws visible cells in place starting at the inserted row: type 2 starts after the clicked
    /// label's existing sub-rows, so a label at child 2 with subCount 3 starts at child 5, and type
    /// 3 starts at the next child.
    /// </summary>
    private void InitReply(int type)
    {
        var index = type == 2 ? FindLabelIndex(rect) + subCount : FindLabelIndex(rect) + 1;
        var length = parentRt.childCount;
        ChangeStart(false);
        ChangeMyCell(replyList);
        // Fills at most up to child index 9, reusing existing children and creating cells past the
        // current child count.
        for (int i = addReplyIndex; i < replyList.Count && index < 10; index++, i++)
        {
            RectTransform rt;
            if (index < length)
            {
                rt = parentRt.GetChild(index) as RectTransform;
            }
            else
            {
                rt = Instantiate(cellGo, parentRt).GetComponent<RectTransform>();
            }

            rt.GetComponent<CommentLabel>().Init(replyList[i], feed,
                AddReply, AddReply3, SavePanelDate);
            AddShowCell(rt, index);
        }

        // Loop updates are turned off while the children are reassigned and turned back on
        // afterward.
        ChangeStart(true);
    }


    /// <summary>
    /// Waits in unscaled real time, so a time scale of 0 does not stall the callback.
    /// </summary>
    private IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    public void Clean()
    {
        // The stored callback runs only while MainUI reports IsFirstCenter; the comment-list Init
        // passes null, so that path never triggers it.
        if (callback != null && MainUI.Instance.IsFirstCenter)
        {
            callback();
        }

        feedId = 0;
        inpPost.text = string.Empty;
        btnPost.interactable = false;
        hintGo.SetActive(false);
        addReply = null;
        delReply = null;
        delRt = null;
        replyParent = null;
        addCallback = null;
        delCallback = null;

        // Removes every cell and clears the shared AllCommentDate store, so the next fill starts
        // from an empty list.
        CleanCell();
        AllCommentDate.Instance.Clean();
    }

    public void OnClickMore()
    {
        MusicTool.Instance.PlaySound();
        InfoReplySend();
    }

    public void OnClickPost()
    {
        if (GlobalTools.IsBanned())
            return;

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

    public void OnClickWorks()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPopup<PhotoPanelMgr>(true).Init(feed, account, rawWorks.texture, SavePanelDate);
    }

    public void OnClickHint()
    {
        MusicTool.Instance.PlaySound();
        hintGo.SetActive(false);
        (transform as RectTransform).offsetMin = new Vector2(0, 0);
        replyParent = null;
        addReply = null;
        addCallback = null;
        inpPost.text = string.Empty;
    }

    public void InputChange(string str)
    {
        btnPost.interactable = !string.IsNullOrEmpty(str);
    }

    public void OnClickLikeList()
    {
        MusicTool.Instance.PlaySound();
        if (NetWork.Instance.Timestamp - feed.works.time < 2592000000L)
        {
            // The count callback only raises feed.like, so a smaller count from the list panel
            // never lowers the shown value.
            MainUI.Instance.ShowPanel<LikePanelMgr>().Init(feed.worksId, feed.like, 1, count =>
            {
                if (count > feed.like)
                {
                    feed.like = count;
                }
            }, 0L);
            // Records this panel's state and clears it after the like list is opened.
            SavePanelDate();
        }
        else
        {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001, null);
        }
    }

    public void OnClickShareList()
    {
        MusicTool.Instance.PlaySound();
        if (NetWork.Instance.Timestamp - feed.works.time < 2592000000L)
        {
            MainUI.Instance.ShowPanel<SharePanelMgr>().Init(feed.worksId, feed.share, count =>
            {
                if (count > feed.share)
                {
                    feed.share = count;
                }
            });
            SavePanelDate();
        }
        else
        {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001, null);
        }
    }

    /// <summary>
    /// Snapshots the fields through GlobalTools.DeepCopy together with the content scroll position
    /// under this type, then calls Clean; it is passed as a callback to labels and to the photo,
    /// like and share panels.
    /// </summary>
    private void SavePanelDate()
    {
        CommentPanelDate date = new CommentPanelDate()
        {
            init = GlobalTools.DeepCopy(init),
            point = GlobalTools.DeepCopy(point),
            isArticle = GlobalTools.DeepCopy(isArticle),
            feed = GlobalTools.DeepCopy(feed),
        };
        if (account != null)
            date.account = GlobalTools.DeepCopy(account);
        date.replyList = GlobalTools.DeepCopy(replyList);
        MainUI.Instance.RecordPanelDate(GetType(), ContentRt.anchoredPosition, date);
        Clean();
    }

    /// <summary>
    /// Per-row heights in replyList order, filled by InitCellHeight and used to find a target's
    /// scroll distance.
    /// </summary>
    private List<float> commHeightList;
    private float distancePos;

    /// <summary>
    /// Measures each row by loading it into the hidden template cell, forcing a canvas layout, and
    /// reading the level-2 or level-3 cell height.
    /// </summary>
    private void InitCellHeight()
    {
        commHeightList = new List<float>();
        for (var i = 0; i < replyList.Count; i++)
        {
            commentCell.GetComponent<CommentLabel>().Init(replyList[i]);
            Canvas.ForceUpdateCanvases();
            float height;
            if (replyList[i].levelReply == 2)
            {
                height = rectCell2.sizeDelta.y;
            }
            else
            {
                height = rectCell3.sizeDelta.y;
            }

            commHeightList.Add(height);
        }
    }

    #region 重写工具方法

    /// <summary>
    /// Reuses the recycled cell when the base list passes one, reparenting it under the content
    /// parent; otherwise it creates a new cell, and in both cases it wires the reply, expand and
    /// save callbacks.
    /// </summary>
    protected override RectTransform CreateCellFunc(AllReplyDate cellData, RectTransform parentRt,
        RectTransform lowCellRt)
    {
        RectTransform rect;
        if (lowCellRt == null)
        {
            rect = Instantiate(cellGo, this.parentRt).GetComponent<RectTransform>();
        }
        else
        {
            rect = lowCellRt;
            rect.SetParent(this.parentRt);
        }

        rect.GetComponent<CommentLabel>().Init(cellData, feed,
            AddReply, AddReply3, SavePanelDate);
        return rect;
    }


    /// <summary>
    /// Collects every child of the parentRt field first and then destroys each one; the parameter
    /// of the same name is not used.
    /// </summary>
    protected override void CleanCellFunc(RectTransform parentRt)
    {
        List<GameObject> list = new List<GameObject>();
        foreach (RectTransform rect in this.parentRt)
        {
            list.Add(rect.gameObject);
        }

        for (int i = 0; i < list.Count; i++)
        {
            Destroy(list[i]);
        }
    }


    #endregion

    /// <summary>
    /// Runs when the base list hands over its cell list; if feed.reply is more than the unloaded
    /// count plus the rows held, newer replies are fetched, so reply 30, lastNum 15 and 12 rows
    /// gives 30 &gt; 27 and sends.
    /// </summary>
    protected override void AddCellFunc(List<AllReplyDate> cellList)
    {
        replyList = cellList;
        if (feed.reply > lastNum + replyList.Count)
        {
            SlipperyReplySend();
        }
    }

    void Update()
    {
        // The base loop list does its per-frame scrolling and cell work only through this call.
        BaseUpdate();
    }

    void OnDisable()
    {
        // Cancels the pending downloads keyed on the three images so that their loads stop while
        // the panel is disabled.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawWorks.gameObject);
            RemoteTextureManager.Instance.CancelTask(rawArticle.gameObject);
            RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
        }
    }
}
