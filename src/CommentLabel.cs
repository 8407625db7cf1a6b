/*
 * Drives one comment row in a feed's comment list, showing it as either a two-level entry (a top
 * comment with its reply count and a 'view more' control) or a three-level entry (a sub-reply),
 * chosen by the levelReply value passed to Init. Init stores the row data and the parent's
 * callbacks, and those callbacks are then used by the reply buttons and by 'view more' to hand new
 * rows back to the parent. Avatar taps, like toggles and 'view more' each send a request through
 * NetWork and update the row's fields and labels in the matching callback. Paging state for
 * sub-replies lives in point3 and in the shared AllCommentDate counts, and OnDisable cancels any
 * avatar download still pending for the visible layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using DG.Tweening;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class CommentLabel : MonoBehaviour {
    //两级回复
    [SerializeField] GameObject cellGo2;
    //三级回复
    [SerializeField] GameObject cellGo3;
    // 查看更多GO
    [SerializeField] GameObject moreGo3;
    [SerializeField] Text moreText;
    [SerializeField] Texture texPhoto;
    [SerializeField] Font regularFont;
    [SerializeField] Font boldFont;
    // 闪烁动画
    [SerializeField] Animation anFlicker;
    [SerializeField] GameObject flickerGo;

    //两级回复 主楼
    [SerializeField] RawImage rawMainPhoto2;
    [SerializeField] RawImage rawFrame2;
    [SerializeField] Text txtName2;
    [SerializeField] Text txtInfo2;
    [SerializeField] Text txtTime2;
    [SerializeField] Text txtLikeCount2;
    [SerializeField] Text txtLikeBtn2;
    [SerializeField] GameObject likeGo2;
    [SerializeField] GameObject ReplyGo2;
    [SerializeField] GameObject likeListGo2;
    Comment1Bean comment2;
    /// <summary>
    /// Number of sub-replies already shown under the top comment. It starts at 3 and is overwritten
    /// from AllCommentDate by InitReplyCount.
    /// </summary>
    int showCount2 = 3;

    //三级回复
    [SerializeField] RawImage rawPhoto3;
    [SerializeField] RawImage rawFrame3;
    [SerializeField] Text txtName3;
    [SerializeField] Text txtInfo3;
    [SerializeField] Text txtTime3;
    [SerializeField] Text txtLikeCount3;
    [SerializeField] Text txtLikeBtn3;
    [SerializeField] GameObject likeGo3;
    [SerializeField] GameObject replyGo3;
    [SerializeField] GameObject likeListGo3;

    ReplyBean reply3;
    Comment1Bean comment3;

    /// <summary>
    /// Paging cursor for sub-replies. It starts at 0, is sent inside the info_reply message and is
    /// replaced by the index returned with each reply batch.
    /// </summary>
    int point3;

    int cellCount;
    AllReplyDate allDate;
    Feed1Bean feed;
    Action callBack;
    // 临时数据
    AccountBean accountLocal;
    /// <summary>
    /// The reply whose author is looked up when the avatar is tapped: the top comment's reply in a
    /// two-level row, or the sub-reply in a three-level row.
    /// </summary>
    ReplyBean replyLocal;
    // 评论数据
    List<Comment1Bean> replyList;
    // 父object传入创建回调
    Action<ReplyBean, ReplyBean, RectTransform, long> addReplyCallback;
    /// <summary>
    /// Receives the sub-reply rows built after 'view more' loads a batch, together with this row's
    /// RectTransform so the parent knows where to insert them.
    /// </summary>
    Action<List<AllReplyDate>, RectTransform> addReplyCallback3;
    RectTransform rect;

    #region 初始化数据
    /// <summary>
    /// Only a levelReply of exactly 2 selects the two-level layout. Any other value runs InitCell3,
    /// and cellGo3 is switched on only when the value is exactly 3, so other values fill the
    /// three-level fields while both cell objects stay hidden.
    /// </summary>
    public void Init(AllReplyDate allDate, Feed1Bean feed, Action<ReplyBean, ReplyBean, RectTransform, long> addReplyCallback, Action<List<AllReplyDate>, RectTransform> addReplyCallback3, Action callBack = null) {
        this.allDate = allDate;
        this.feed = feed;
        this.addReplyCallback = addReplyCallback;
        this.addReplyCallback3 = addReplyCallback3;
        this.callBack = callBack;
        cellCount = allDate.levelReply;
        cellGo2.SetActive(cellCount == 2);
        cellGo3.SetActive(cellCount == 3);
        rect = gameObject.GetComponent<RectTransform>();
        if (cellCount == 2) {
            InitCell2();
        } else {
            InitCell3();
        }
    }

    /// <summary>
    /// Light refresh that rewrites only the body text and the 'view more' visibility. It does not
    /// replace the stored allDate or callbacks, and it does not redraw likes, time or user info.
    /// </summary>
    public void Init(AllReplyDate allDate) {
        cellCount = allDate.levelReply;
        if (cellCount == 2) {
            comment2 = allDate.comment1Bean;
            txtInfo2.text = comment2.reply.text;
            // Uses the showCount2 value already held from the last InitReplyCount call.
            moreGo3.SetActive(comment2.subs > 3 && comment2.subs - showCount2 > 0);

        } else {
            reply3 = allDate.replyBean;
            txtInfo3.text = reply3.text;
        }
    }

    void InitCell2() {
        comment2 = allDate.comment1Bean;
        txtInfo2.text = comment2.reply.text;
        likeListGo2.SetActive(comment2.like > 0);
        // Gray with the regular font means not liked; teal with the bold font means liked. The
        // like callbacks set the same pairs.
        txtLikeBtn2.color = comment2.liked == 0 ? new Color32(124, 124, 124, 255) : new Color32(2, 190, 196, 255);
        txtLikeBtn2.font = comment2.liked == 0 ? regularFont : boldFont;
        txtLikeCount2.text = comment2.like.ToString();
        replyLocal = allDate.comment1Bean.reply;
        // 时间
        InitTime(txtTime2, comment2.reply);
        //昵称
        InitUserInfo(comment2.reply, txtName2, rawMainPhoto2, rawFrame2);
        // 回复数显示
        InitReplyCount();
    }

    void InitCell3() {
        reply3 = allDate.replyBean;
        comment3 = allDate.comment1Bean;
        txtInfo3.text = reply3.text;
        likeListGo3.SetActive(reply3.like > 0);
        txtLikeBtn3.color = reply3.liked == 0 ? new Color32(124, 124, 124, 255) : new Color32(2, 190, 196, 255);
        txtLikeBtn3.font = reply3.liked == 0 ? regularFont : boldFont;
        txtLikeCount3.text = reply3.like.ToString();
        replyLocal = allDate.replyBean;
        moreGo3.SetActive(false);
        //time
        InitTime(txtTime3, reply3);
        //昵称
        InitUserInfo(reply3, txtName3, rawPhoto3, rawFrame3);
    }

    void InitTime(Text txt, ReplyBean replyBean) {
        long dateTime;
        // Elapsed time is the current network timestamp minus the reply time, and both values are
        // passed to the formatter.
        dateTime = NetWork.Instance.Timestamp - replyBean.time;
        txt.text = GlobalTools.InitTime2(replyBean.time, dateTime);
    }

    /// <summary>
    /// 设置昵称与头像信息
    /// </summary>
    void InitUserInfo(ReplyBean replyBean, Text name, RawImage mainPhoto, RawImage frameImg) {
        // 从他人处
        if (replyBean.userId != PlayerData.Instance.UserId) {
            // Other users' replies use the name, frame and head carried in the reply. The branch
            // below uses the local player's current profile instead.
            name.text = replyBean.name;
            // The default photo is shown first and is replaced only if the remote texture arrives
            // non-null and is not named "none".
            mainPhoto.texture = texPhoto;
            // A frameId of 0 or less hides the frame object and skips loading a frame image.
            frameImg.gameObject.SetActive(replyBean.frameId > 0);
            if (replyBean.frameId > 0)
                frameImg.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(replyBean.frameId).FramePic,".png");

            RemoteTextureManager.Instance.AddPhotoPicTask(replyBean.head, mainPhoto.gameObject, (tex) => {
                if (tex != null && tex.name != "none") {
                    mainPhoto.texture = tex;
                }
            });
        }
        else {
            name.text = PlayerData.Instance.UserName;
            mainPhoto.texture = texPhoto;
            frameImg.gameObject.SetActive(PlayerData.Instance.UserFrame > 0);
            if (PlayerData.Instance.UserFrame > 0)
                frameImg.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(PlayerData.Instance.UserFrame).FramePic, ".png");

            RemoteTextureManager.Instance.AddPhotoPicTask(PlayerData.Instance.UserPhoto, mainPhoto.gameObject, (tex) => {
                if (tex != null && tex.name != "none") {
                    mainPhoto.texture = tex;
                }
            });
        }
    }
    #endregion
    #region 用户信息
    /// <summary>
    /// 请求个人信息
    /// </summary>
    void InfoUserSend() {
        List<string> list;
        NormalListSend send;
        string sendStr;
        list = new List<string>();
        // Requests a single user, the author of replyLocal.
        list.Add(replyLocal.userId.ToString());
        send = new NormalListSend {
            value = 0,
            ids = list
        };
        sendStr = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("info_user", sendStr, InfoUserBack);
    }
    /// <summary>
    /// 请求个人信息回调
    /// </summary>
    /// <param name="back"></param>
    void InfoUserBack(BackBean back) {
        AccountListBack listBack;
        listBack = JsonUtility.FromJson<AccountListBack>(back.back);
        // Only the first returned user is used. It is cached before the panel opens, and the
        // profile panel and the row callback fire only when that user is not the local player.
        accountLocal = listBack.users[0];
        DataCache.Instance.SetPlayerList(accountLocal);
        if (accountLocal != null && accountLocal.userId != PlayerData.Instance.UserId) {
            MainUI.Instance.ShowPanel<UserCenterMgr>().Init(accountLocal, null);
            if (callBack != null) callBack.Invoke();
        }
    }
    /// <summary>
    /// 查询用户信息
    /// </summary>
    public void OnClickPhoto() {
        MusicTool.Instance.PlaySound();
        // Tapping your own avatar plays the sound but sends no request.
        if (replyLocal.userId != PlayerData.Instance.UserId) {
            InfoUserSend();
        }
    }
    #endregion
    #region 查看更多
    /// <summary>
    /// 请求子回复数据
    /// </summary>
    void InfoReplySend() {
        long location;
        // 评论锚点
        location = AllCommentDate.Instance.lastTime(comment2.reply.replyId);
        NormalInfoSend send = new NormalInfoSend {
            value = 1,
            msg = string.Format("{0}:{1}:{2}", comment2.reply.replyId, point3, location)
        };
        string sendStr = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("info_reply", sendStr, InfoReplyBack);
    }
    /// <summary>
    /// 请求子回复数据回调
    /// </summary>
    /// <param name="back"></param>
    void InfoReplyBack(BackBean back) {
        ReplyListBack listBack;
        Comment1Bean comment1;
        List<AllReplyDate> replyListLocal;
        listBack = JsonUtility.FromJson<ReplyListBack>(back.back);
        point3 = listBack.index;
        // An empty batch with a positive index sends the request again using the new cursor, so
        // empty pages are skipped until replies arrive or the index reaches 0. In that case
        // nothing changes and no rows are added.
        if (listBack.comments.Length <= 0) {
            if (point3 > 0) {
                InfoReplySend();
            }
            return;
        }
        else {
            replyList = new List<Comment1Bean>();
            foreach (CommentBean comment in listBack.comments) {
                comment1 = new Comment1Bean(comment);
                // Every reply in the batch is tagged with the index of the page it came from.
                comment1.reply.set = listBack.index;
                replyList.Add(comment1);
            }
        }

        // Sorts ascending by reply time, so the oldest sub-replies come first in the rows handed
        // to the parent.
        replyList = replyList.OrderBy(x => x.reply.time).ToList();
        //更新子评论已展示数量
        AllCommentDate.Instance.SetCurSubCount(comment2.replyId, replyList.Count);

        replyListLocal = new List<AllReplyDate>();
        replyListLocal = AllCommentDate.Instance.Split3Date(replyList, comment2);
        // Must run after SetCurSubCount, because it reads that count back to relabel or hide 'view
        // more'.
        InitReplyCount();
        // 加载数据完毕后刷新通知父接口
        addReplyCallback3(replyListLocal, rect);
    }
    /// <summary>
    /// 修改'查看更多' 显示数量
    /// </summary>
    void InitReplyCount() {
        showCount2 = AllCommentDate.Instance.GetCurSubCount(comment2.replyId);
        // Remaining count is subs minus shown. For example, subs 10 and shown 3 gives "7", and the
        // control is visible because 10 > 3 and 7 > 0. With subs at 3 or fewer the control stays
        // hidden whatever the shown count is.
        moreText.text = TextContentMeta.GetText(12057).Replace("{0}", (comment2.subs - showCount2).ToString());
        moreGo3.SetActive(comment2.subs > 3 && comment2.subs - showCount2 > 0);
    }
    #endregion
    #region 两级评论点赞或者回复
    /// <summary>
    /// 回复
    /// </summary>
    public void OnClickReply2() {
        MusicTool.Instance.PlaySound();
        // Passes no sub-reply, because the reply targets the top comment itself.
        addReplyCallback(comment2.reply, null, rect, comment2.reply.replyId);
    }

    /// <summary>
    /// 点赞或取消 
    /// </summary>
    public void OnClickLike2() {
        MusicTool.Instance.PlaySound();
        // Liking is allowed only while less than 2592000000 timestamp units have passed since the
        // work's time. Otherwise a popup is shown and no request is sent.
        if (NetWork.Instance.Timestamp - feed.works.time < 2592000000L) {
            LikeSend2();
        } else {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001);
        }
    }

    /// <summary>
    /// 请求点赞
    /// </summary>
    void LikeSend2() {
        ReplyInfoSend send;
        string sendStr;
        send = new ReplyInfoSend {
            worksId = feed.worksId,
            replyId = comment2.replyId,
            authorId = comment2.reply.userId,
            type = 8,
            text = feed.works.time.ToString()
        };
        sendStr = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("reply_edit", sendStr, LikeBack2);
    }
    /// <summary>
    /// 点赞回调
    /// </summary>
    /// <param name="back"></param>
    void LikeBack2(BackBean back) {
        NormalInfoBack normal;
        // 解析
        normal = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // A non-zero state is treated as success, and only then is the local liked flag flipped.
        // The count moves by one and the label is capped at "999+".
        if (normal.state != 0) {
            if (comment2.liked != 0) {
                comment2.liked = 0;
                comment2.like--;
                txtLikeBtn2.color = new Color32(124, 124, 124, 255);
                txtLikeBtn2.font = regularFont;
                txtLikeCount2.text = comment2.like > 999 ? "999+" : comment2.like.ToString();
            } else {
                comment2.liked = 1;
                comment2.like++;
                txtLikeBtn2.color = new Color32(2, 190, 196, 255);
                txtLikeBtn2.font = boldFont;
                txtLikeCount2.text = comment2.like > 999 ? "999+" : comment2.like.ToString();
                // Task progress is added only when liking, never when unliking.
                PlayerData.Instance.TaskAddNum(6, 1);
            }
            likeListGo2.SetActive(comment2.like > 0);
        }
    }
    /// <summary>
    /// 点赞列表
    /// </summary>
    public void OnClickLikeList2() {
        MusicTool.Instance.PlaySound();
        if (NetWork.Instance.Timestamp - feed.works.time < 2592000000L) {
            MainUI.Instance.ShowPanel<LikePanelMgr>().Init(feed.worksId, comment2.like, 2, (int count) => {
                // The like list can only raise the stored count, never lower it.
                if (count > comment2.like) {
                    comment2.like = count;
                }
            }, comment2.replyId);
            if (callBack != null) callBack.Invoke();
        } else {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001);
        }
    }
    #endregion
    #region 三级评论点赞或者回复
    /// <summary>
    /// 回复
    /// </summary>
    public void OnClickReply3() {
        MusicTool.Instance.PlaySound();
        // The parent reply comes from the stored allDate, and the target is reply3, which the
        // light Init overload can replace on its own.
        addReplyCallback(allDate.replyBean, reply3, rect, reply3.replyId);
    }
    /// <summary>
    /// 点赞或取消 
    /// </summary>
    public void OnClickLike3() {
        MusicTool.Instance.PlaySound();
        if (NetWork.Instance.Timestamp - feed.works.time < 2592000000L) {
            LikeSend3();
        } else {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001);
        }
    }

    /// <summary>
    /// 请求点赞
    /// </summary>
    void LikeSend3() {
        ReplyInfoSend send;
        string sendStr;
        send = new ReplyInfoSend {
            worksId = feed.worksId,
            subId = reply3.replyId,
            subAuthorId = reply3.userId,
            type = 9,
            text = feed.works.time.ToString()
        };
        sendStr = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("reply_edit", sendStr, LikeBack3);
    }
    /// <summary>
    /// 点赞回调
    /// </summary>
    /// <param name="back"></param>
    void LikeBack3(BackBean back) {
        NormalInfoBack normal;
        // 解析
        normal = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // Same toggle as LikeBack2, applied to the sub-reply's own fields and labels.
        if (normal.state != 0) {
            if (reply3.liked != 0) {
                reply3.liked = 0;
                reply3.like--;
                txtLikeBtn3.color = new Color32(124, 124, 124, 255);
                txtLikeBtn3.font = regularFont;
                txtLikeCount3.text = reply3.like > 999 ? "999+" : reply3.like.ToString();
            } else {
                reply3.liked = 1;
                reply3.like++;
                txtLikeBtn3.color = new Color32(2, 190, 196, 255);
                txtLikeBtn3.font = boldFont;
                txtLikeCount3.text = reply3.like > 999 ? "999+" : reply3.like.ToString();
                PlayerData.Instance.TaskAddNum(6, 1);
            }
            likeListGo3.SetActive(reply3.like > 0);
        }
    }
    /// <summary>
    /// 点赞列表
    /// </summary>
    public void OnClickLikeList3() {
        MusicTool.Instance.PlaySound();
        if (NetWork.Instance.Timestamp - feed.works.time < 2592000000L) {
            MainUI.Instance.ShowPanel<LikePanelMgr>().Init(feed.worksId, reply3.like, 2, (int count) => {
                if (count > reply3.like) {
                    reply3.like = count;
                }
            }, reply3.replyId);
            if (callBack != null) callBack.Invoke();
        } else {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001);
        }
    }
    #endregion

    /// <summary>
    /// 点击'查看更多'
    /// </summary>
    public void OnClickMore3() {
        MusicTool.Instance.PlaySound();
        // Each tap fetches the next page starting from the current point3.
        InfoReplySend();
    }

    /// <summary>
    /// 初始化文字颜色
    /// </summary>
    public void InitLabelColor(Action callback = null) {
        // The flicker object is switched on and left on. The callback runs 2 seconds later in real
        // time, so the game's time scale does not affect the delay.
        flickerGo.SetActive(true);
        anFlicker.Play("An_Flicker");
        StartCoroutine(Wait(2f, () => {
            if (callback != null) callback();
        }));
    }

    /// <summary>
    /// 对比两个评论ID
    /// </summary>
    /// <param name="replyID"></param>
    /// <returns></returns>
    public bool CompareReplyID(long replyID) {
        // Only two-level rows can match. Three-level rows always return false.
        if (cellCount == 2) {
            return replyID == comment2.replyId;
        } else {
            return false;
        }
    }
    /// <summary>
    /// Uses realtime seconds, so the wait still ends while timeScale is 0.
    /// </summary>
    IEnumerator Wait(float second, Action callback) {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    private void OnDisable() {
        if (RemoteTextureManager.Instance != null) {
            // Cancels the pending download for the avatar of the layout that was initialised. A
            // row never initialised has cellCount 0 and takes the rawPhoto3 branch.
            if (cellCount == 2) {
                RemoteTextureManager.Instance.CancelTask(rawMainPhoto2.gameObject);
            } else {
                RemoteTextureManager.Instance.CancelTask(rawPhoto3.gameObject);
            }
        }

    }
}
