/*
 * Shows one reply row under a feed comment and handles its buttons. The six-argument Init stores
 * the reply, feed, comment and callbacks, then fills the text, time, like state and author name,
 * frame and photo. The like state and count shown here are read from and written back to the
 * shared comment object, not the reply. A like click sends a reply_edit request, and LikeBack
 * flips the like state only after a nonzero server state. A photo click opens the user center,
 * fetching the account first when it is not cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class Comment2Cell : MonoBehaviour
{
	public RawImage rawPhoto;

	public RawImage rawFrame;

	public Text txtName;

	public Text txtInfo;

	public Text txtTime;

	public Text txtLikeCount;

	public Text txtLikeBtn;

	public GameObject likeGo;

	public GameObject replyGo;

	public GameObject likeListGo;

	public GameObject flickerGo;

	public Texture texPhoto;

	public Font boldFont;

	public Font regularFont;

	public Animation anFlicker;

	private ReplyBean reply;

	private Action<ReplyBean> addReplyCallback;

	private Action<ReplyBean, RectTransform> delReplyCallback;

	private AccountBean account;

	private Feed1Bean feed;

	private Comment1Bean comment;

	private Action callback;

	public void Init(ReplyBean reply, Feed1Bean feed, Comment1Bean comment, Action<ReplyBean> addReplyCallback, Action<ReplyBean, RectTransform> delReplyCallback, Action callback)
	{
		this.reply = reply;
		this.feed = feed;
		this.comment = comment;
		this.addReplyCallback = addReplyCallback;
		this.delReplyCallback = delReplyCallback;
		this.callback = callback;
		// The cached account may be null; OnClickPhoto then requests it through InfoUserSend.
		account = DataCache.Instance.GetplayerInfo(reply.userId);
		txtInfo.text = reply.text;
		// The like-list entry shows only when the count is above zero, and LikeBack re-checks this
		// after each toggle.
		likeListGo.SetActive(comment.like > 0);
		// A liked state uses color (2,190,196) with the bold font, and an unliked state uses grey
		// with the regular font; LikeBack sets the same pairs.
		txtLikeBtn.color = ((comment.liked == 0) ? new Color32(124, 124, 124, byte.MaxValue) : new Color32(2, 190, 196, byte.MaxValue));
		txtLikeBtn.font = ((comment.liked == 0) ? regularFont : boldFont);
		txtLikeCount.text = comment.like.ToString();
		InitTime();
		InitUserInfo();
	}

	/// <summary>
	/// Replaces only the displayed text; it stores no reply, feed or callbacks, so the click
	/// handlers still depend on the full Init.
	/// </summary>
	public void Init(ReplyBean reply)
	{
		txtInfo.text = reply.text;
	}

	private void InitTime()
	{
		// The elapsed time is the network timestamp minus the reply time, passed to the formatter
		// together with the raw time.
		long num = NetWork.Instance.Timestamp - reply.time;
		txtTime.text = GlobalTools.InitTime2(reply.time, num);
	}

	private void InitUserInfo()
	{
		// The player's own replies take the name, frame and photo from the local player data
		// rather than from the reply fields.
		if (reply.userId != PlayerData.Instance.UserId)
		{
			txtName.text = reply.name;
			// The default texture is set first so a placeholder shows while the download runs; the
			// callback replaces it only for a non-null texture not named "none".
			rawPhoto.texture = texPhoto;
			rawFrame.gameObject.SetActive(reply.frameId > 0);
			if (reply.frameId > 0)
			{
				rawFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(reply.frameId).FramePic, ".png");
			}
			// The task is keyed on the photo's GameObject, the same key OnDisable uses to cancel
			// it.
			RemoteTextureManager.Instance.AddPhotoPicTask(reply.head, rawPhoto.gameObject, delegate (Texture2D tex)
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
				rawFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(PlayerData.Instance.UserFrame).FramePic, ".png");
			}
			RemoteTextureManager.Instance.AddPhotoPicTask(PlayerData.Instance.UserPhoto, rawPhoto.gameObject, delegate (Texture2D tex)
			{
				if (tex != null && tex.name != "none")
				{
					rawPhoto.texture = tex;
				}
			});
		}
	}

	private void InfoUserSend()
	{
		List<string> list = new List<string>();
		list.Add(reply.userId.ToString());
		NormalListSend normalListSend = new NormalListSend();
		normalListSend.@value = 0;
		normalListSend.ids = list;
		string jsonStr = JsonUtility.ToJson(normalListSend);
		NetWork.Instance.NetWortRequest("info_user", jsonStr, InfoUserBack);
	}

	private void InfoUserBack(BackBean back)
	{
		AccountListBack accountListBack = JsonUtility.FromJson<AccountListBack>(back.back);
		// Only the first returned user is used, and storing it in account lets later photo clicks
		// skip this request.
		account = accountListBack.users[0];
		DataCache.Instance.SetPlayerList(account);
		MainUI.Instance.ShowPanel<UserCenterMgr>().Init(account, null);
		if (callback != null)
		{
			callback();
		}
	}

	public void OnClickReply()
	{
		MusicTool.Instance.PlaySound();
		addReplyCallback(reply);
	}

	public void OnClickDelete()
	{
		MusicTool.Instance.PlaySound();
		delReplyCallback(reply, transform as RectTransform);
	}

	public void OnClickLike()
	{
		MusicTool.Instance.PlaySound();
		LikeSend();
	}

	public void OnClickLikeList()
	{
		MusicTool.Instance.PlaySound();
		// The like panel opens only when the feed's works time is within the fixed limit of the
		// current timestamp; otherwise a popup is shown.
		if (NetWork.Instance.Timestamp - feed.works.time < 2592000000L)
		{
			MainUI.Instance.ShowPanel<LikePanelMgr>().Init(feed.worksId, comment.like, 3, delegate (int count)
			{
				// The count can only grow here: with like 4, a count of 6 sets 6, while a count of
				// 3 leaves 4; the label is not redrawn.
				if (count > comment.like)
				{
					comment.like = count;
				}
			}, reply.replyId);
			if (callback != null)
			{
				callback();
			}
		}
		else
		{
			CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001, null, null);
		}
	}

	public void OnClickPhoto()
	{
		MusicTool.Instance.PlaySound();
		// Nothing happens for the player's own reply, whether or not account is cached.
		if (account != null && account.userId != PlayerData.Instance.UserId)
		{
			MainUI.Instance.ShowPanel<UserCenterMgr>().Init(account, null);
			if (callback != null)
			{
				callback();
			}
		}
		else if (reply.userId != PlayerData.Instance.UserId)
		{
			InfoUserSend();
		}
	}

	private void LikeSend()
	{
		ReplyInfoSend replyInfoSend = new ReplyInfoSend();
		replyInfoSend.worksId = reply.worksId;
		replyInfoSend.subId = reply.replyId;
		replyInfoSend.subAuthorId = reply.userId;
		replyInfoSend.@type = 9;
		// The feed's works time travels as the text field of the like request.
		replyInfoSend.text = feed.works.time.ToString();
		ReplyInfoSend obj = replyInfoSend;
		string jsonStr = JsonUtility.ToJson(obj);
		NetWork.Instance.NetWortRequest("reply_edit", jsonStr, LikeBack);
	}

	private void LikeBack(BackBean back)
	{
		NormalInfoBack normalInfoBack = JsonUtility.FromJson<NormalInfoBack>(back.back);
		// A zero state leaves the local like state and labels untouched.
		if (normalInfoBack.state == 0)
		{
			return;
		}
		// Toggle example: with liked 0 and like 3, this sets liked 1 and like 4 and adds 1 to task
		// counter 6; unliking only decrements.
		if (comment.liked != 0)
		{
			comment.liked = 0;
			comment.like--;
			txtLikeBtn.color = new Color32(124, 124, 124, byte.MaxValue);
			txtLikeBtn.font = regularFont;
			txtLikeCount.text = comment.like.ToString();
		}
		else
		{
			comment.liked = 1;
			comment.like++;
			txtLikeBtn.color = new Color32(2, 190, 196, byte.MaxValue);
			txtLikeBtn.font = boldFont;
			txtLikeCount.text = comment.like.ToString();
			PlayerData.Instance.TaskAddNum(6, 1);
		}
		likeListGo.SetActive(comment.like > 0);
	}

	/// <summary>
	/// The callback runs 2 seconds later in real time, so Time.timeScale does not delay it.
	/// </summary>
	public void InitLabelColor(Action callback = null)
	{
		flickerGo.SetActive(true);
		anFlicker.Play("An_Flicker");
		StartCoroutine(Wait(2f, delegate
		{
			if (callback != null)
			{
				callback();
			}
		}));
	}

	public bool CompareReplyID(long replyID)
	{
		return replyID == reply.replyId;
	}

	private IEnumerator Wait(float second, Action callback)
	{
		yield return new WaitForSecondsRealtime(second);
		callback();
	}

	private void OnDisable()
	{
		// This cancels any pending photo task on disable; the instance check avoids a call when
		// the manager no longer exists.
		if (RemoteTextureManager.Instance != null)
		{
			RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
		}
	}
}
