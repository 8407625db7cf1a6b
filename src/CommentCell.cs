/*
 * Shows one top-level comment on a feed: its text, like state, relative age, author and up to
 * three of its newest sub-replies. Init stores the beans and callbacks and then builds each part
 * of the view. Adding or deleting a sub-reply goes out through the owner's callbacks, and the
 * matching finish method then updates the count, the list and the shared bean before rebuilding
 * the reply rows. Likes, author lookups and the author's photo go through network requests or the
 * texture manager. The view is redrawn when their responses arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix]
[ReflectionUse]
public class CommentCell : MonoBehaviour
{
    public RawImage rawMainPhoto = null;
    public RawImage rawMyPhoto = null;
    public Text txtName = null;
    public Text txtInfo = null;
    public Text txtTime = null;
    public Text txtMore = null;
    public Text txtLikeCount = null;
    public Text txtLikeBtn = null;
    public Texture texPhoto = null;
    public RectTransform parentRt = null;
    public GameObject cellGo = null;
    public GameObject moreGo = null;
    public GameObject likeGo = null;
    public GameObject ReplyGo = null;
    public GameObject likeListGo = null;

    Feed1Bean feed;
    Comment1Bean reply;
    List<ReplyBean> replyList;
    Action<ReplyBean, ReplyBean, Action<ReplyBean>> addReplyCallback;
    Action<ReplyBean, RectTransform, Action<ReplyBean>> delReplyCallback;
    AccountBean account = null;

    /// <summary>
    /// Maximum number of sub-replies drawn inline; the rest are reached through the "more" panel.
    /// </summary>
    readonly int showCount = 3;
    /// <summary>
    /// Optional hook invoked after this cell opens another panel.
    /// </summary>
    Action callback = null;

    public void Init(Feed1Bean feed, Comment1Bean reply, Action<ReplyBean, ReplyBean, Action<ReplyBean>> addReplyCallback, Action<ReplyBean, RectTransform, Action<ReplyBean>> delReplyCallback, Action callback = null)
    {
        this.feed = feed;
        this.reply = reply;
        // Negating time sorts newest first, so replyList[0] is always the latest sub-reply.
        this.replyList = reply.sub.OrderBy(bean => -bean.time).ToList();
        this.addReplyCallback = addReplyCallback;
        this.delReplyCallback = delReplyCallback;
        this.callback = callback;
        // May be null when the author is not cached; OnClickPhoto then fetches it on demand.
        this.account = DataCache.Instance.GetplayerInfo(reply.reply.userId);

        txtInfo.text = reply.reply.text;
        likeListGo.SetActive(reply.like > 0);
        // Grey marks a comment the player has not liked, teal one they have.
        txtLikeBtn.color = (reply.liked == 0) ? new Color32(74, 74, 74, 255) : new Color32(2, 190, 196, 255);
        txtLikeCount.text = reply.like.ToString();

        InitTime();
        InitReplyCount();
        InitReply();
        InitUserInfo();
    }

    private void InitTime()
    {
        // Timestamps are milliseconds since the Unix epoch, as AddMilliseconds below shows.
        long timeDis = NetWork.Instance.Timestamp - reply.reply.time;

        if (timeDis <= 60000)
        {
            txtTime.text = string.Format("1{0}", TextContentMeta.GetText(11081));
        }
        else if (timeDis < 3600000)
        {
            // Whole minutes by integer division, e.g. 150000 ms gives "2" followed by text 11082.
            txtTime.text = string.Format("{0}{1}", timeDis / 60000, TextContentMeta.GetText(11082));
        }
        else if (timeDis < 7200000)
        {
            txtTime.text = string.Format("1{0}", TextContentMeta.GetText(11083));
        }
        else if(timeDis < 86400000)
        {
            // Reached only from 7200000 ms, so the hour count runs 2 through 23.
            txtTime.text = string.Format("{0}{1}", timeDis / 3600000,TextContentMeta.GetText(11084));
        }
        else
        {            
            // Older than a day: the absolute time is built in UTC and formatted as e.g. "Mar 05 at
            // 14:30", without conversion to local time.
            DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);            
            DateTime dateTime = startTime.AddMilliseconds(reply.reply.time);

            string date = dateTime.ToString("MMM dd");
            string time = (startTime.AddMilliseconds(reply.reply.time)).ToString("HH:mm");
            txtTime.text = string.Format("{0} at {1}", date, time);
        }
    }

    private void InitReplyCount()
    {
        // Counts the replies not shown inline, e.g. subs = 5 gives 2; for 3 or fewer the value is
        // zero or negative but the row is hidden.
        txtMore.text = string.Format(TextContentMeta.GetText(12057), reply.subs - showCount);
        moreGo.SetActive(reply.subs > 3);
    }

    /// <summary>
    /// Reuses existing child rows and instantiates cellGo only when more are needed. Moving each
    /// handled row to the front leaves the unhandled original child at index i on the next pass.
    /// The newest reply therefore ends at the bottom and the oldest shown at the top.
    /// </summary>
    private void InitReply()
    {
        int rtChildCount = parentRt.childCount;
        int i = 0;
        for(i = 0; i < replyList.Count && i < showCount; i++)
        {
            GameObject cell;
            if (i < rtChildCount)
            {
                cell = parentRt.GetChild(i).gameObject;
            }
            else
            {
                cell = Instantiate(cellGo, parentRt);
            }

            cell.GetComponent<Comment2Cell>().Init(replyList[i], feed, reply, AddReply, DelReply, callback);
            cell.transform.SetAsFirstSibling();
        }

        // Removes leftover rows from earlier renders beyond the i rows just filled, e.g. after a
        // delete.
        DestroyCell(parentRt, i);
    }

    private void AddReply(ReplyBean reply2)
    {        
        // Passes this comment's reply as the parent and the tapped sub-reply as the target.
        // AddFinish runs once the owner has created the new reply.
        addReplyCallback(this.reply.reply, reply2, AddFinish);
    }

    private void AddFinish(ReplyBean bean)
    {
        reply.subs++;
        replyList.Insert(0, bean);
        // Writes the updated list back so the shared bean matches what this cell shows.
        this.reply.sub = replyList.ToArray();
        InitReplyCount();
        InitReply();
    }

    private void DelReply(ReplyBean reply2, RectTransform delRt)
    {
        delReplyCallback(reply2, delRt, DelFinish);
    }

    private void DelFinish(ReplyBean bean)
    {
        reply.subs--;
        // Matches on replyId, so every entry with the deleted id is dropped.
        replyList.RemoveAll(x => x.replyId == bean.replyId);
        this.reply.sub = replyList.ToArray();
        InitReplyCount();
        InitReply();
    }

    private void DestroyCell(Transform parent, int index)
    {
        // Gathers rows from index onward first and destroys them afterwards; when index equals
        // childCount nothing is removed.
        List<GameObject> deleteList = new List<GameObject>();

        for (; index < parent.childCount; index++)
        {
            deleteList.Add(parent.GetChild(index).gameObject);
        }

        for (int i = 0; i < deleteList.Count; i++)
        {
            Destroy(deleteList[i]);
        }
    }

    private void InfoUserSend()
    {
        List<string> infoList = new List<string>();
        infoList.Add(reply.reply.userId.ToString());
        NormalListSend send = new NormalListSend
        {
            value = 0,
            ids = infoList
        };

        string info = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("info_user", info, InfoUserBack);
    }

    private void InitUserInfo()
    {
        // Other users show the name and head stored on the reply. The player's own comment uses
        // the current profile name and photo instead.
        if(reply.reply.userId != PlayerData.Instance.UserId)
        {
            txtName.text = reply.reply.name;
            // The placeholder texture stays visible until the download returns a usable texture; a
            // null texture or one named "none" is ignored.
            rawMainPhoto.texture = texPhoto;
            RemoteTextureManager.Instance.AddPhotoPicTask(reply.reply.head, rawMainPhoto.gameObject, (tex) => 
            {
                if (tex != null && tex.name != "none")
                {
                    rawMainPhoto.texture = tex;
                }
            });
        }
        else
        {
            this.txtName.text = PlayerData.Instance.UserName;
            rawMainPhoto.texture = texPhoto;
            RemoteTextureManager.Instance.AddPhotoPicTask(PlayerData.Instance.UserPhoto, rawMainPhoto.gameObject, (tex) =>
            {
                if (tex != null && tex.name != "none")
                {
                    this.rawMainPhoto.texture = tex;
                }
            });
        }   
    }

    private void InfoUserBack(BackBean back)
    {
        AccountListBack accountList = JsonUtility.FromJson<AccountListBack>(back.back);
        // Uses the first returned user and caches it, so later photo taps open the user panel
        // directly.
        account = accountList.users[0];
        DataCache.Instance.SetPlayerList(account);

        MainUI.Instance.ShowPanel<UserCenterMgr>().Init(account);

        if(callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Called back from the more panel with its full list, whose length becomes the new sub-reply
    /// count.
    /// </summary>
    private void RefreshCell(List<Comment1Bean> list)
    {        
        reply.subs = list.Count;
        replyList = list.OrderBy(bean => -bean.reply.time).Select(bean => bean.reply).ToList();
        InitReplyCount();
        InitReply();
    }

    public void OnClickReply()
    {
        MusicTool.Instance.PlaySound();
        // A null target means replying directly to this comment rather than to a sub-reply.
        addReplyCallback(this.reply.reply, null, AddFinish);
    }

    public void OnClickDelete()
    {
        MusicTool.Instance.PlaySound();
        // Deletes this comment itself; no finish callback is given, so this cell does not update
        // its own state.
        delReplyCallback(reply.reply, this.transform as RectTransform, null);
    }

    public void OnClickLike()
    {
        MusicTool.Instance.PlaySound();
        LikeSend();
    }

    public void OnClickLikeList()
    {
        MusicTool.Instance.PlaySound();
        if (NetWork.Instance.Timestamp - feed.works.time < 2592000000)
        {
            // The like-list callback only raises the stored count, so a smaller reported count
            // never lowers it.
            MainUI.Instance.ShowPanel<LikePanelMgr>().Init(feed.worksId, reply.like, 2, (count) => { if (count > reply.like) reply.like = count; }, reply.replyId);
        }
        else
        {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001);
        }
    }

    public void OnClickMore()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPanel<Comment2Mgr>().Init(feed, reply, account, RefreshCell);
        if (callback != null)
        {
            callback();
        }
    }

    public void OnClickPhoto()
    {
        MusicTool.Instance.PlaySound();
        // Uses the cached author when present. Otherwise it requests the author only for other
        // users, so tapping one's own uncached photo does nothing.
        if (account != null)
        {
            MainUI.Instance.ShowPanel<UserCenterMgr>().Init(account);
            if (callback != null)
            {
                callback();
            }
        }
        else if (reply.reply.userId != PlayerData.Instance.UserId)
        {
            InfoUserSend();
        }
    }

    private void LikeSend()
    {
        ReplyInfoSend arg = new ReplyInfoSend
        {
            worksId = feed.worksId,
            replyId = reply.replyId,
            authorId = account == null ? reply.reply.userId : account.userId,
            type = 8,
            text = feed.works.time.ToString()
        };
        string json = JsonUtility.ToJson(arg);
        NetWork.Instance.NetWortRequest("reply_edit", json, LikeBack);
    }

    private void LikeBack(BackBean back)
    {
        NormalInfoBack request = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // A state of 0 leaves the view unchanged. Any other state toggles locally, e.g. like 4 and
        // liked 0 become like 5 and liked 1.
        if (request.state != 0)
        {
            if(reply.liked != 0)
            {
                reply.liked = 0;
                reply.like--;
                txtLikeBtn.color = new Color32(74, 74, 74, 255);
                txtLikeCount.text = reply.like.ToString();
            }
            else
            {
                reply.liked = 1;
                reply.like++;
                txtLikeBtn.color = new Color32(2, 190, 196, 255); ;
                txtLikeCount.text = reply.like.ToString();

                PlayerData.Instance.TaskAddNum(6, 1);
            }
            // The like-list entry is hidden again once the count drops to zero.
            likeListGo.SetActive(reply.like > 0);
        }
    }

    private void OnDisable()
    {
        // Cancels the pending photo download tied to this image's GameObject, so a late result is
        // not applied to a disabled cell.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawMainPhoto.gameObject);
        }
    }
}
