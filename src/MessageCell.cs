/*
 * Renders one notification row from a MsgNewBean and, when clicked, fetches the related post and
 * opens a detail panel. Init stores the message, sets the frame and avatar, and picks sprites,
 * colours and fonts from msg.state. InitMsg then picks an icon and four localized templates by
 * msg.type, and DisplayTxt1 chooses one of them by how many names msg.ids holds. FormatMsg1 and
 * FormatMsg2 fill the chosen template with rich-text names. OnClickLictener marks the message read
 * and sends "notice_edit"; the reply stores the feed, comments and account, opens CommentMgr or
 * Comment2Mgr, and redraws the cell in its read style.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class MessageCell : MonoBehaviour
{
	public RawImage rawPhoto;
	public RawImage rawFrame;
	public Texture texPhoto;
	public Image imgType;
	public Text txtMsg;
	public Text txtTime;
	public Button btnSkip;
	public Sprite sprComment;
	public Sprite sprCommentGray;
	public Sprite sprShare;
	public Sprite sprShareGray;
	public Sprite sprLike;
	public Sprite sprLikeGray;
	public Image sprMessage;
	public Sprite messageWhite;
	public Sprite messageGray;
	public Font fontBold;
	public Font fontRegular;
	private MsgNewBean msg;
	/// <summary>
	/// Length of msg.ids, set once in Init; it picks the template in DisplayTxt1 and how many
	/// arguments FormatMsg1/FormatMsg2 pass.
	/// </summary>
	private int nameNum;
	/// <summary>
	/// replyId and lastNum are copied from the notice_edit reply and handed unchanged to whichever
	/// panel opens.
	/// </summary>
	private long replyId;
	private int lastNum;
	/// <summary>
	/// Set only by the handlers for types 6, 10, 11 and 12, and passed only to Comment2Mgr; other
	/// types leave the earlier value, which is null at first.
	/// </summary>
	private string txtDetail;
	private string authorName;
	private Feed1Bean feed;
	private AccountBean account;
	private Comment1Bean comment;
	private List<Comment1Bean> comments;

	public void Init(MsgNewBean msg)
	{
		this.msg = msg;
		nameNum = msg.ids.Length;
		authorName = msg.authorName;
		{
			// Non-positive frameId hides the frame, so a reused cell does not keep showing an
			// earlier message's frame.
			rawFrame.gameObject.SetActive((msg.frameId > 0));
		}
		if (msg.frameId > 0)
		{
			rawFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(msg.frameId).FramePic, ".png");
		}

		// The placeholder goes in first so a reused cell never shows the previous avatar while the
		// download runs; the callback replaces it only with a non-null texture not named "none".
		rawPhoto.texture = texPhoto;
		RemoteTextureManager.Instance.AddPhotoPicTask(msg.head, rawPhoto.gameObject, (Texture2D tex) =>
		{
			if (tex != null && tex.name != "none")
			{
				rawPhoto.texture = tex;
			}
		});
		// State 0 gets the highlighted look (white sprite, teal time, bold fonts); any other value
		// gets the gray look that RefreshCell also applies after a click.
		sprMessage.sprite = msg.state == 0 ? messageWhite : messageGray;
		txtTime.color = (msg.state == 0 ? new Color32(2, 190, 196, 255) : new Color32(74, 74, 74, 255));
		txtMsg.font = msg.state == 0 ? fontBold : fontRegular;
		txtTime.font = msg.state == 0 ? fontBold : fontRegular;
		InitMsg();
		InitTime();
	}

	private void InitMsg()
	{
		// Types 5 to 12 each map to one handler; any other type leaves the icon and message text
		// as they were.
		if (msg.type == 5)
		{
			Comment2_To_Works();
		}
		else if (msg.type == 6)
		{
			Comment3_To_Comment2();
		}
		else if (msg.type == 7)
		{
			Like_To_Works();
		}
		else if (msg.type == 8)
		{
			Share_To_Works();
		}
		else if (msg.type == 9)
		{
			Like_To_Comment2();
		}
		else if (msg.type == 10)
		{
			Like_To_Comment3();
		}
		else if (msg.type == 11)
		{
			Comment3_To_Comment3();
		}
		else if (msg.type == 12)
		{
			Comment3_To_Works();
		}
	}

	private void Comment2_To_Works()
	{
		imgType.sprite = msg.state == 0 ? sprComment : sprCommentGray;
		DisplayTxt1(TextContentMeta.GetText(11372), TextContentMeta.GetText(11373), TextContentMeta.GetText(11374), TextContentMeta.GetText(11375), false);
	}

	private void Comment3_To_Comment2()
	{
		imgType.sprite = msg.state == 0 ? sprComment : sprCommentGray;
		// The author name fills {0} here; the result is shown later by Comment2Mgr, not in this
		// cell.
		txtDetail = string.Format(TextContentMeta.GetText(11399), authorName);
		DisplayTxt1(TextContentMeta.GetText(11380), TextContentMeta.GetText(11381), TextContentMeta.GetText(11382), TextContentMeta.GetText(11383), true);
	}

	private void Like_To_Works()
	{
		imgType.sprite = msg.state == 0 ? sprLike : sprLikeGray;
		DisplayTxt1(TextContentMeta.GetText(11368), TextContentMeta.GetText(11369), TextContentMeta.GetText(11370), TextContentMeta.GetText(11371), false);
	}

	private void Share_To_Works()
	{
		imgType.sprite = msg.state == 0 ? sprShare : sprShareGray;
		DisplayTxt1(TextContentMeta.GetText(11404), TextContentMeta.GetText(11405), TextContentMeta.GetText(11406), TextContentMeta.GetText(11407), false);
	}

	private void Like_To_Comment2()
	{
		imgType.sprite = msg.state == 0 ? sprLike : sprLikeGray;
		DisplayTxt1(TextContentMeta.GetText(11376), TextContentMeta.GetText(11377), TextContentMeta.GetText(11378), TextContentMeta.GetText(11379), false);
	}

	private void Like_To_Comment3()
	{
		imgType.sprite = msg.state == 0 ? sprLike : sprLikeGray;
		txtDetail = TextContentMeta.GetText(11400);
		DisplayTxt1(TextContentMeta.GetText(11388), TextContentMeta.GetText(11389), TextContentMeta.GetText(11390), TextContentMeta.GetText(11391), false);
	}

	private void Comment3_To_Comment3()
	{
		imgType.sprite = msg.state == 0 ? sprComment : sprCommentGray;
		// Only the literal "{1}" token is replaced, so any other braces in this text stay as
		// written.
		txtDetail = TextContentMeta.GetText(11401).Replace("{1}", authorName);
		DisplayTxt1(TextContentMeta.GetText(11392), TextContentMeta.GetText(11393), TextContentMeta.GetText(11394), TextContentMeta.GetText(11395), false);
	}

	private void Comment3_To_Works()
	{
		imgType.sprite = msg.state == 0 ? sprComment : sprCommentGray;
		txtDetail = TextContentMeta.GetText(11400);
		DisplayTxt1(TextContentMeta.GetText(11384), TextContentMeta.GetText(11385), TextContentMeta.GetText(11386), TextContentMeta.GetText(11387), true);
	}

	/// <summary>
	/// txt1 is for one name, txt2 for two, and txt3 or txt4 for three. With three names and
	/// msg.count 5, txt4 is chosen and FormatMsg fills {2} with 5 - 2 = 3. A nameNum of 0 or above
	/// 3 leaves the text unchanged. isMention adds authorName as an extra argument.
	/// </summary>
	private void DisplayTxt1(string txt1, string txt2, string txt3, string txt4, bool isMention)
	{
		if (nameNum == 1)
		{
			txtMsg.text = isMention ? FormatMsg2(txt1) : FormatMsg1(txt1);
		}
		else if (nameNum == 2)
		{
			txtMsg.text = isMention ? FormatMsg2(txt2) : FormatMsg1(txt2);
		}
		else if (nameNum == 3)
		{
			txtMsg.text = msg.count > 3 ?
						  isMention ? FormatMsg2(txt4) : FormatMsg1(txt4) :
						  isMention ? FormatMsg2(txt3) : FormatMsg1(txt3);
		}
	}

	/// <summary>
	/// Names come out gray and plain once DataCache reports the message read, and teal and bold
	/// before that. With three names only ids[0] and ids[1] appear, and {2} is the remaining count,
	/// e.g. count 4 gives 2.
	/// </summary>
	private string FormatMsg1(string msgFoot)
	{
		string str;
		if (nameNum == 1)
		{
			str = string.Format(msgFoot, DataCache.Instance.GetReadState(msg) ? string.Concat("<color=#4a4a4aff>", msg.ids[0], "</color>")
																			  : string.Concat("<color=#02bec4ff><b>", msg.ids[0], "</b></color>"));
		}
		else if (nameNum == 2)
		{
			str = string.Format(msgFoot, DataCache.Instance.GetReadState(msg) ? string.Concat("<color=#4a4a4aff>", msg.ids[0], "</color>")
																			  : string.Concat("<color=#02bec4ff><b>", msg.ids[0], "</b></color>"),
										 DataCache.Instance.GetReadState(msg) ? string.Concat("<color=#4a4a4aff>", msg.ids[1], "</color>")
																			  : string.Concat("<color=#02bec4ff><b>", msg.ids[1], "</b></color>"));
		}
		else
		{
			str = string.Format(msgFoot, DataCache.Instance.GetReadState(msg) ? string.Concat("<color=#4a4a4aff>", msg.ids[0], "</color>")
																			  : string.Concat("<color=#02bec4ff><b>", msg.ids[0], "</b></color>"),
										 DataCache.Instance.GetReadState(msg) ? string.Concat("<color=#4a4a4aff>", msg.ids[1], "</color>")
																			  : string.Concat("<color=#02bec4ff><b>", msg.ids[1], "</b></color>"),
										 msg.count - 2);
		}
		return str;
	}

	/// <summary>
	/// Like FormatMsg1 but with authorName as the last argument: {1} for one name, {2} for two, {3}
	/// for three.
	/// </summary>
	private string FormatMsg2(string msgFoot)
	{
		string str;
		if (nameNum == 1)
		{
			str = string.Format(msgFoot, DataCache.Instance.GetReadState(msg) ? string.Concat("<color=#4a4a4aff>", msg.ids[0], "</color>")
																			  : string.Concat("<color=#02bec4ff><b>", msg.ids[0], "</b></color>"),
										 DataCache.Instance.GetReadState(msg) ? string.Concat("<color=#4a4a4aff>", authorName, "</color>")
																			  : string.Concat("<color=#02bec4ff><b>", authorName, "</b></color>"));
		}
		else if (nameNum == 2)
		{
			str = string.Format(msgFoot, DataCache.Instance.GetReadState(msg) ? string.Concat("<color=#4a4a4aff>", msg.ids[0], "</color>")
																			  : string.Concat("<color=#02bec4ff><b>", msg.ids[0], "</b></color>"),
										 DataCache.Instance.GetReadState(msg) ? string.Concat("<color=#4a4a4aff>", msg.ids[1], "</color>")
																			  : string.Concat("<color=#02bec4ff><b>", msg.ids[1], "</b></color>"),
										 DataCache.Instance.GetReadState(msg) ? string.Concat("<color=#4a4a4aff>", authorName, "</color>")
																			  : string.Concat("<color=#02bec4ff><b>", authorName, "</b></color>"));
		}
		else
		{
			str = string.Format(msgFoot, DataCache.Instance.GetReadState(msg) ? string.Concat("<color=#4a4a4aff>", msg.ids[0], "</color>")
																			  : string.Concat("<color=#02bec4ff><b>", msg.ids[0], "</b></color>"),
										 DataCache.Instance.GetReadState(msg) ? string.Concat("<color=#4a4a4aff>", msg.ids[1], "</color>")
																			  : string.Concat("<color=#02bec4ff><b>", msg.ids[1], "</b></color>"),
										 msg.count - 2,
										 DataCache.Instance.GetReadState(msg) ? string.Concat("<color=#4a4a4aff>", authorName, "</color>")
																			  : string.Concat("<color=#02bec4ff><b>", authorName, "</b></color>"));
		}
		return str;
	}

	public void OnClickLictener()
	{
		MusicTool.Instance.PlaySound();
		// Marked read before the request, so RefreshCell's rerun of InitMsg formats the names in
		// the read colours.
		DataCache.Instance.SetReadState(msg);
		PlayerData pd = PlayerData.Instance;
		pd.MsgTime = pd.MsgTime;
		InfoPanelData();
	}

	private void RefreshCell()
	{
		InitMsg();
		sprMessage.sprite = messageGray;
		txtTime.color = new Color32(74, 74, 74, 255);
		txtMsg.font = fontRegular;
		txtTime.font = fontRegular;
	}

	/// <summary>
	/// Sends msg.sign as the key; everything after the request runs later in the callback, and it
	/// overwrites the feed, comments and account left from any earlier click.
	/// </summary>
	private void InfoPanelData()
	{
		var send = new NormalInfoSend()
		{
			value = 0,
			msg = msg.sign,
		};
		var sendStr = JsonUtility.ToJson(send);
		NetWork.Instance.NetWortRequest("notice_edit", sendStr, (back) =>
		{
			var data = JsonUtility.FromJson<NoticeEditBack>(back.back);
			replyId = data.replyId;
			lastNum = data.num;
			feed = new Feed1Bean(data.feed);
			comments = new List<Comment1Bean>();
			account = new AccountBean();
			foreach (var com in data.comments)
			{
				var comment1 = new Comment1Bean(com);
				comments.Add(comment1);
			}
			// Types 5, 7, 8 and 9 open the feed-level CommentMgr; every other type opens
			// Comment2Mgr with the single comment. In both cases a userId of 0 becomes a null
			// account.
			if (msg.type == 5 || msg.type == 7 || msg.type == 8 || msg.type == 9)
			{
				account = data.account.userId != 0 ? data.account : null;
				OpenCommentPanel();
			}
			else
			{
				account = data.account.userId != 0 ? data.account : null;
				comment = new Comment1Bean(data.comment);
				OpenComment2Panel();
			}
		});
	}

	private void OpenCommentPanel()
	{
		var commentMgr = MainUI.Instance.ShowPanel<CommentMgr>();
		commentMgr.Init(feed, account, comments, replyId, lastNum);
		// Redraws in read style whatever msg.state holds; msg.state itself is not changed here.
		RefreshCell();
	}

	private void OpenComment2Panel()
	{
		var comment2Panel = MainUI.Instance.ShowPanel<Comment2Mgr>();
		comment2Panel.Init(feed, comment, account, comments, replyId, lastNum, txtDetail);
		RefreshCell();
	}

	private void InitTime()
	{
		// Times are in milliseconds. Up to 60 s gives text 11186, and under 1 h gives whole
		// minutes (150000 gives 2). Under 2 h gives a fixed "1" with text 11083, and under 24 h
		// whole hours (18000000 gives 5). Anything older gets a date. A negative delta falls into
		// the first case.
		var delta = NetWork.Instance.Timestamp - msg.time;
		if (delta <= 60 * 1000)
		{
			txtTime.text = TextContentMeta.GetText(11186);
		}
		else if (delta < 60 * 60 * 1000)
		{
			txtTime.text = string.Format("{0}{1}", delta / (60 * 1000), TextContentMeta.GetText(11082));
		}
		else if (delta < 60 * 60 * 2 * 1000)
		{
			txtTime.text = string.Format("1{0}", TextContentMeta.GetText(11083));
		}
		else if (delta < 60 * 60 * 24 * 1000)
		{
			txtTime.text = string.Format("{0}{1}", delta / (60 * 60 * 1000), TextContentMeta.GetText(11084));
		}
		else
		{
			// The epoch is UTC, so the date and clock time are shown in UTC; the month name
			// follows the current culture.
			var date = DateTime.SpecifyKind(new DateTime(1970, 1, 1), DateTimeKind.Utc);
			var str = date.AddMilliseconds(msg.time).ToString("MMM dd");
			var time = date.AddMilliseconds(msg.time).ToString("HH:mm");

			txtTime.text = string.Format("{0} at {1}", str, time);
		}
	}

	/// <summary>
	/// Cancels the avatar task keyed by this cell's photo GameObject while the cell is disabled;
	/// the null check covers the manager already being gone.
	/// </summary>
	private void OnDisable()
	{
		if (RemoteTextureManager.Instance != null)
		{
			RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
		}
	}
}
