/*
 * Fetches notices from the server with the "system_post" request and shows them in a popup.
 * NoticeMgr works in one of two modes set by `type`: mode 0 shows one post at a time, and any
 * other value lists several posts, one per NoticRect row. A post counts as read once PlayerPrefs
 * holds a key made of the user id and the post's start value, and each row's red point marks an
 * unread post. Clicking a row goes through NoticeMgr.Instance.ChangeButton, which swaps the
 * highlight to that row and shows its text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NoticRect : MonoBehaviour
{
	[SerializeField]
	private Text title;
	[SerializeField]
	private Text timeText;
	[SerializeField]
	private Image backGround;
	[SerializeField]
	private GameObject arrow;
	[SerializeField]
	private GameObject backImg;
	[SerializeField]
	private GameObject redPoint;
	[SerializeField]
	private List<Sprite> backImgList;
    [SerializeField]
    private Font regularFont;
    [SerializeField]
    private Font boldFont;

    private PostBean saveBean;

    public bool redPointOn => redPoint.activeSelf;

    /// <summary>
    /// `contain` turns the red point on, so callers pass true for an unread post.
    /// </summary>
    public void Init(PostBean pb, bool contain)
    {
        saveBean = pb;
        title.text = saveBean.title;
        redPoint.SetActive(contain);
        updateTime();
    }

    public void updateTime()
    {
        if (saveBean == null)
        {
            return;
        }
        // `saveBean.start` is read as milliseconds since the Unix epoch. `t2` is how far the
        // server clock is from the local clock, and subtracting it moves the post time onto the
        // local clock. For example, if the server runs 5 minutes ahead, a post is shown 5 minutes
        // earlier.
        DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(saveBean.start);
        TimeSpan t2 = NetWork.Instance.SystemTime - DateTime.Now;
        var date = start - t2;
        // Only the day-of-month numbers are compared. A match shows the hour and minute, and
        // anything else shows the month and day.
        if (date.Day != DateTime.Now.Day)
        {
            timeText.text = date.ToString("MMM dd");
        }
        else
        {
            timeText.text = date.ToString("H:mm");
        }
    }

    public void ButtonFunc()
    {
        MusicTool.Instance.PlaySound();
        NoticeMgr.Instance.ChangeButton(this, saveBean);
        // Writing the key with value 1 marks this post read, which is what IsActiveRedPoint and
        // ccc check for.
        PlayerPrefs.SetInt(PlayerData.Instance.UserId + "_" + saveBean.start, 1);
        PlayerPrefs.Save();
        MainUI.Instance.firstUIMgr.noticeRed.gameObject.SetActive(NoticeMgr.Instance.IsActiveRedPoint());
    }

    /// <summary>
    /// Index 0 is the normal look and 1 the selected look. `backImgList` needs a sprite at each
    /// index used. Selecting a row also clears its red point.
    /// </summary>
    public void ChangeImg(int index)
    {
        backGround.sprite = backImgList[index];
        arrow.SetActive(index == 1);
        backImg.SetActive(index == 1);
        if (index == 1)
        {
            redPoint.SetActive(false);
        }
        var color = index == 0 ? new Color32(69, 128, 200, 255) : new Color32(2, 190, 196, 255);
        title.color = color;
        timeText.color = color;
        title.font = index == 0 ? regularFont : boldFont;
    }
}

public class NoticeMgr : MonoBehaviour
{
	public static NoticeMgr Instance { get; private set; }

	[SerializeField]
	private int type;
	[SerializeField]
	private Text content;
	[SerializeField]
	private Text title;
	[SerializeField]
	private Text txtBtn;
	[SerializeField]
	private List<NoticRect> rectList;

    private Action CallBack;

    /// <summary>
    /// The state comes from the last server reply. In mode 0, a value of 4 changes the button label
    /// and makes closing fetch another post.
    /// </summary>
    private int state;
    private NoticRect saveRect;
    private List<PostBean> saveList = new List<PostBean>();

    /// <summary>
    /// This flag makes the first list-mode Init send a request even when the notice times already
    /// match.
    /// </summary>
    private bool first = true;

    public void Init(Action callBack = null)
    {
        CallBack = callBack;
        if (type == 0)
        {
            NormalInfoSend send = new NormalInfoSend
            {
                value = 0,
                msg = "0"
            };
            NetWork.Instance.NetWortRequest("system_post", JsonUtility.ToJson(send), (x) =>
            {
                NetWork.Instance.SendError(904, string.Format("Y:{0}", NetWork.Instance.Error904Num), 0);
                state = x.state;
                PostListBack p = JsonUtility.FromJson<PostListBack>(x.back);
                // A postId of -1 means there is nothing to show, so the callback runs right away
                // and the popup stays hidden.
                if (p.post.postId == -1)
                {
                    if (CallBack != null)
                    {
                        CallBack();
                    }
                    return;
                }
                txtBtn.text = x.state == 4 ? TextContentMeta.GetText(12011) : TextContentMeta.GetText(12001);
                gameObject.SetActive(true);
                content.text = p.post.text;
                title.text = p.post.title;
            });
        }
        else
        {
            // When the notice time has not changed since the last fetch, the request is skipped
            // and only the row times are refreshed.
            if (PlayerData.Instance.noticeTime == PlayerData.Instance.noticeTempTime && !first)
            {
                if (rectList == null)
                {
                    return;
                }
                for (int i = 0; i < rectList.Count; i++)
                {
                    rectList[i].updateTime();
                }
                return;
            }
            NormalInfoSend send = new NormalInfoSend
            {
                value = 1,
                msg = "0"
            };
            NetWork.Instance.NetWortRequest("system_post", JsonUtility.ToJson(send), ccc);
        }
    }

    public void CloseButtonFunc()
    {
        MusicTool.Instance.PlaySound();
        if (type == 0)
        {
            gameObject.SetActive(false);
            if (state != 4)
            {
                if (CallBack != null)
                {
                    CallBack();
                }
            }
            else
            {
                // While the state is 4, closing loads the next post. CallBack runs only once a
                // reply comes back with some other state.
                Init(CallBack);
            }
        }
        else
        {
            MainUI.Instance.HidePopup(gameObject, null, true, true);
        }
    }

    public void ChangeButton(NoticRect rect,PostBean useBean)
    {
        MusicTool.Instance.PlaySound();
        // Puts the previously selected row back to its normal look before highlighting the new
        // one.
        if (saveRect != null)
        {
            saveRect.ChangeImg(0);
        }
        saveRect = rect;
        rect.ChangeImg(1);
        content.text = useBean.text;
        title.text = useBean.title;
    }

    /// <summary>
    /// Returns true if any post from the last list has no read key. It stores flag 1 when something
    /// is unread and flag 2 otherwise, and an empty list gives false.
    /// </summary>
    public bool IsActiveRedPoint()
    {
        foreach (PostBean item in saveList)
        {
            if (!PlayerPrefs.HasKey(PlayerData.Instance.UserId + "_" + item.start))
            {
                PlayerPrefs.SetInt(PlayerData.Instance.UserId + "_HaveNoticeRed", 1);
                return true;
            }
        }
        PlayerPrefs.SetInt(PlayerData.Instance.UserId + "_HaveNoticeRed", 2);
        PlayerPrefs.Save();
        return false;
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Handles the list reply in the non-zero mode.
    /// </summary>
    private void ccc(BackBean x)
    {
        state = x.state;
        PostListBack p = JsonUtility.FromJson<PostListBack>(x.back);
        first = false;
        // Recording the time here makes later Init calls skip the request until the notice time
        // changes.
        PlayerData.Instance.noticeTime = PlayerData.Instance.noticeTempTime;
        PlayerPrefs.SetString(PlayerData.Instance.UserId + "_notice", PlayerData.Instance.noticeTime.ToString());
        PlayerPrefs.Save();
        for (int i = 0; i < rectList.Count; i++)
        {
            rectList[i].gameObject.SetActive(false);
            rectList[i].GetComponent<NoticRect>().ChangeImg(0);
        }
        // With no posts, every row stays hidden, the popup is not activated and `saveList` keeps
        // its old contents.
        if (p.posts.Count == 0)
        {
            return;
        }
        saveList = p.posts;
        gameObject.SetActive(true);
        // One row is used per post, so `rectList` must hold at least as many rows as the reply has
        // posts.
        for (int i = 0; i < p.posts.Count; i++)
        {
            rectList[i].gameObject.SetActive(true);
            // PlayerPrefs.GetInt returns 0 for a missing key, so any post without a read key is
            // shown as unread.
            rectList[i].Init(p.posts[i],PlayerPrefs.GetInt(PlayerData.Instance.UserId + "_" + p.posts[i].start) == 0);
        }
        content.text = p.posts[0].text;
        title.text = p.posts[0].title;
        // The first post is opened automatically and marked read before the badge is worked out.
        rectList[0].GetComponent<NoticRect>().ChangeImg(1);
        PlayerPrefs.SetInt(PlayerData.Instance.UserId + "_" + p.posts[0].start, 1);
        PlayerPrefs.Save();
        saveRect = rectList[0];
        MainUI.Instance.firstUIMgr.noticeRed.gameObject.SetActive(IsActiveRedPoint());
    }
}
