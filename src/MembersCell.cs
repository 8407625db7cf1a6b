/*
 * Renders one community member row and handles its follow, unfollow, manage and avatar clicks.
 * Init stores the manager, member and callback, then fills the avatar, frame, name, experience,
 * star score, level, counters, role icon, last-online text and buttons from the member and its
 * account. Follow and unfollow send a "friend_edit" request, and the response handler animates the
 * buttons and swaps them after half a second. The handler also adjusts the fan count, updates the
 * local friend lists and edits a per-user history list stored in PlayerPrefs. Init must run before
 * any click handler, because those handlers read the fields it sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649

[XLua.ReflectionUse]
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class MembersCell : MonoBehaviour
{
    [SerializeField]
    private RawImage rawPhoto;

    [SerializeField]
    private RawImage rawFrame;

    [SerializeField]
    private Text nameTxt;

    [SerializeField]
    private Text expTxt;

    [SerializeField]
    private Text starTxt;

    [SerializeField]
    private Text lvTxt;

    [SerializeField]
    private Text worksCountTxt;

    [SerializeField]
    private Text hotCountTxt;

    [SerializeField]
    private Text RecomCountTxt;

    [SerializeField]
    private GameObject worksGo;

    [SerializeField]
    private GameObject hotGo;

    [SerializeField]
    private GameObject recomGo;

    [SerializeField]
    private Texture texPhoto;

    [SerializeField]
    private Image imgJob;

    [SerializeField]
    private Sprite sprJob1;

    [SerializeField]
    private Sprite sprJob2;

    [SerializeField]
    private Text txtTime;

    [SerializeField]
    private GameObject manageGo;

    [SerializeField]
    private GameObject followGo;

    [SerializeField]
    private GameObject unfollowGo;

    [SerializeField]
    private Animation anFollow;

    [SerializeField]
    private Animation anUnfollow;

    [SerializeField]
    private CanvasGroup cgFollow;

    [SerializeField]
    private CanvasGroup cgUnfollow;

    [SerializeField]
    private GameObject followBackGo;

    [SerializeField]
    private GameObject unfollowBackGo;

    [SerializeField]
    private GameObject mask;

    [SerializeField]
    private LayoutElement cellElement;

    [SerializeField]
    private RectTransform headRect;
    [SerializeField]
    private RectTransform badgeRect;
    [SerializeField]
    private RectTransform jobRect;
    [SerializeField]
    private RectTransform timeRect;
    [SerializeField]
    private RectTransform btnsRect;

    private CommunityPanelMgr mgr;

    private MemberBean member;

    private AccountBean accountMem;

    private System.Action<MemberBean, RectTransform> callback;

    private void Awake()
    {
        InitRate();
    }

    /// <summary>
    /// When Rate equals 1, the cell widens by the screen width beyond 1920; GameWidth 2340 gives
    /// 1890 + 420 = 2310. The head moves 20 right while the badge, job, time and button groups move
    /// 20 left. Any other rate keeps a fixed 1890. It is called only from Awake, so the shifts
    /// happen once per instance; a second call would add another 20.
    /// </summary>
    private void InitRate()
    {
        if (RateAdaptation.Instance.Rate == 1)
        {
            cellElement.preferredWidth = 1890f + (RateAdaptation.Instance.GameWidth - 1920f);
            //头像最大间距20
            headRect.anchoredPosition = new Vector2(headRect.anchoredPosition.x + 20f, headRect.anchoredPosition.y);
            badgeRect.anchoredPosition = new Vector2(badgeRect.anchoredPosition.x - 20f, badgeRect.anchoredPosition.y);
            jobRect.anchoredPosition = new Vector2(jobRect.anchoredPosition.x - 20f, jobRect.anchoredPosition.y);
            timeRect.anchoredPosition = new Vector2(timeRect.anchoredPosition.x - 20f, timeRect.anchoredPosition.y);
            btnsRect.anchoredPosition = new Vector2(btnsRect.anchoredPosition.x - 20f, btnsRect.anchoredPosition.y);
        }
        else
        {
            cellElement.preferredWidth = 1890f;
        }
    }

    /// <summary>
    /// The fields are assigned before the Init helpers because every helper reads them.
    /// member.account must be non-null, since every helper except InitJob dereferences it.
    /// </summary>
    public void Init(CommunityPanelMgr mgr, MemberBean member, System.Action<MemberBean, RectTransform> callback)
    {
        this.callback = callback;
        this.mgr = mgr;
        this.member = member;
        accountMem = member.account;
        InitUserInfo();
        InitJob();
        InitOnlineTime();
        InitBtns();
    }

    private void InitUserInfo()
    {
        // The frame shows only for a positive frameId, and its image is loaded from the PassPic
        // folder by the meta's FramePic name.
        rawFrame.gameObject.SetActive(accountMem.frameId > 0);
        if (accountMem.frameId > 0)
        {
            rawFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(accountMem.frameId).FramePic, ".png");
        }
        // The serialized placeholder is shown first. The remote result replaces it only when the
        // texture is non-null and not named "none". The task is keyed by the photo GameObject,
        // which is what OnDisable cancels.
        rawPhoto.texture = texPhoto;
        RemoteTextureManager.Instance.AddPhotoPicTask(accountMem.head, rawPhoto.gameObject, delegate (Texture2D tex)
        {
            if (tex != null && tex.name != "none")
            {
                rawPhoto.texture = tex;
            }
        });
        nameTxt.text = accountMem.name;
        expTxt.text = accountMem.exp.ToString("N0");
        // The score is shown divided by 100 with two decimals, so 456 displays as 4.56.
        starTxt.text = $"{accountMem.score * 0.01:F2}";
        lvTxt.text = LevelPrizeMeta.GetLv(accountMem.exp).ToString();
        // Each counter group is hidden when its value is zero or less, but its text is still
        // written.
        worksGo.SetActive(accountMem.works > 0);
        worksCountTxt.text = accountMem.works.ToString();
        hotGo.SetActive(accountMem.hot > 0);
        hotCountTxt.text = accountMem.hot.ToString();
        recomGo.SetActive(accountMem.rec > 0);
        RecomCountTxt.text = accountMem.rec.ToString();
    }

    private void InitJob()
    {
        // Jobs 0 and 1 select the two serialized sprites; any other value clears the icon.
        if (member.job == 0)
        {
            imgJob.sprite = sprJob1;
        }
        else if (member.job == 1)
        {
            imgJob.sprite = sprJob2;
        }
        else
        {
            imgJob.sprite = null;
        }
    }

    private void InitOnlineTime()
    {
        string txt;
        // The gap is measured in milliseconds, in the units the existing comments give for the
        // thresholds. A zero or negative gap falls into the first branch.
        long intervalMic = NetWork.Instance.Timestamp - member.last;
        if (intervalMic <= 120000) // 2分钟内
        {
            txt = TextContentMeta.GetText(11437);
        }
        else if (intervalMic <= 3600000) // 1小时内
        {
            txt = TextContentMeta.GetText(11438);
        }
        else if (intervalMic <= 7200000) // 2小时内
        {
            txt = TextContentMeta.GetText(11457);
        }
        else if (intervalMic <= 86400000) // 1天内
        {
            // Hours are truncated by integer division; a gap of 10,800,000 ms shows 3.
            txt = string.Format(TextContentMeta.GetText(11439), intervalMic / 3600000);
        }
        else if (intervalMic <= 172800000) // 2天内
        {
            txt = TextContentMeta.GetText(11458);
        }
        else
        {
            // Whole days are truncated and capped, so a gap of 259,200,000 ms shows 3 and a 40-day
            // gap shows 30.
            long day = intervalMic / 86400000;
            if (day > 30) day = 30;
            txt = string.Format(TextContentMeta.GetText(11440), day);
        }
        txtTime.text = txt;
    }

    private void InitBtns()
    {
        // A viewer whose MyJob is not 2 sees only the manage button. A viewer with job 2 sees
        // follow or unfollow, depending on whether the member is already a friend.
        if (mgr.MyJob != 2)
        {
            followGo.SetActive(false);
            unfollowGo.SetActive(false);
            manageGo.SetActive(true);
        }
        else
        {
            manageGo.SetActive(false);
            bool isFriend = PlayerData.Instance.IsFriend(accountMem.userId);
            followGo.SetActive(!isFriend);
            unfollowGo.SetActive(isFriend);
        }
        // On the viewer's own row, every button and the time text are hidden, overriding the
        // branch above. Every visibility is set on each run, so UserCenterMgr can call this again
        // safely.
        if (PlayerData.Instance.UserId == accountMem.userId)
        {
            followGo.SetActive(false);
            unfollowGo.SetActive(false);
            manageGo.SetActive(false);
            txtTime.gameObject.SetActive(false);
        }
        else
        {
            txtTime.gameObject.SetActive(true);
        }
    }

    private void FollowSend()
    {
        // Once the friend count reaches FriendLimit from config 1, a popup appears and no request
        // is sent.
        if (PlayerData.Instance.friendsIDList.Count >= ConfigMeta.Get(1).FriendLimit)
        {
            CommonPopupMgr.Instance.ShowPopup(13045, 13046, 12001, () => { }, null);
            return;
        }
        // value 0 asks to follow and value 1, in UnFollowSend, asks to unfollow; the target id
        // travels as a string in msg.
        var normalInfo = new NormalInfoSend()
        {
            value = 0,
            msg = accountMem.userId.ToString(),
        };
        var info = JsonUtility.ToJson(normalInfo);
        NetWork.Instance.NetWortRequest("friend_edit", info, FollowBack);
    }

    private void FollowBack(BackBean back)
    {
        // The mask covers the row while followBtn3 plays. After 0.5 real seconds, the follow
        // group's alpha and scale are reset so it looks normal the next time it is shown.
        mask.SetActive(true);
        anFollow.Play("followBtn3");
        StartCoroutine(Wait(0.5f, delegate
        {
            mask.SetActive(false);
            followGo.SetActive(false);
            unfollowGo.SetActive(true);
            cgFollow.alpha = 1f;
            ((RectTransform)cgFollow.transform).localScale = Vector3.one;
            followBackGo.SetActive(false);
        }));
        // The fan count and friend data change at once, without waiting for the animation.
        accountMem.fans++;

        DataCache.Instance.SetPlayerList(accountMem);
        PlayerData.Instance.AddFriends(accountMem.userId);
        string jsonStr = PlayerPrefs.GetString("historyInfo_" + PlayerData.Instance.UserId, string.Empty);
        var data = JsonUtility.FromJson<HistoryDataClass>(jsonStr);
        // A missing history gives an empty list, so find stays null and nothing is written.
        var accountList = data != null
            ? new List<AccountBean>(data.accountBeanList)
            : new List<AccountBean>();
        // The followed account is dropped from the history, and the list is saved only when that
        // account was present.
        var find = accountList.Find(y => y.userId == accountMem.userId);
        if (find != null)
        {
            accountList.Remove(find);
            data.accountBeanList = accountList.ToArray();
            jsonStr = JsonUtility.ToJson(data);
            PlayerPrefs.SetString("historyInfo_" + PlayerData.Instance.UserId, jsonStr);
        }
    }

    private void UnFollowSend()
    {
        // The request is sent only from the popup's confirm delegate; cancelling does nothing.
        CommonPopupMgr.Instance.ShowPopup(13043, 13044, 12022, 12002,
            delegate
            {
                var normalInfo = new NormalInfoSend()
                {
                    value = 1,
                    msg = accountMem.userId.ToString(),
                };
                var info = JsonUtility.ToJson(normalInfo);
                NetWork.Instance.NetWortRequest("friend_edit", info, UnFollowBack);
            },
            () => { }, null);
    }

    private void UnFollowBack(BackBean back)
    {
        mask.SetActive(true);
        anUnfollow.Play("unfollowBtn3");
        StartCoroutine(Wait(0.5f, delegate
        {
            mask.SetActive(false);
            unfollowGo.SetActive(false);
            followGo.SetActive(true);
            cgUnfollow.alpha = 1f;
            ((RectTransform)cgUnfollow.transform).localScale = Vector3.one;
            unfollowBackGo.SetActive(false);
        }));
        accountMem.fans--;
        // The id is removed from friendsIDList if present there, and from fbIDList only otherwise.
        if (PlayerData.Instance.friendsIDList.Contains(accountMem.userId))
        {
            PlayerData.Instance.friendsIDList.Remove(accountMem.userId);
        }
        else if (PlayerData.Instance.fbIDList.Contains(accountMem.userId))
        {
            PlayerData.Instance.fbIDList.Remove(accountMem.userId);
        }

        string jsonStr = PlayerPrefs.GetString("historyInfo_" + PlayerData.Instance.UserId, string.Empty);
        var data = JsonUtility.FromJson<HistoryDataClass>(jsonStr);
        // A missing or unparsed history starts a fresh object, so the unfollowed account can
        // always be recorded.
        if (data == null)
        {
            data = new HistoryDataClass();
        }

        var accountList = data.accountBeanList != null
            ? new List<AccountBean>(data.accountBeanList)
            : new List<AccountBean>();
        // The account is appended only if absent. When the list already holds 20 entries, the
        // oldest one at index 0 is dropped first, so a full list stays at 20.
        if (!accountList.Exists(y => y.userId == accountMem.userId))
        {
            if (accountList.Count == 20)
            {
                accountList.RemoveAt(0);
            }
            accountList.Add(accountMem);
            data.accountBeanList = accountList.ToArray();
            jsonStr = JsonUtility.ToJson(data);
            PlayerPrefs.SetString("historyInfo_" + PlayerData.Instance.UserId, jsonStr);
        }
    }

    private IEnumerator Wait(float second, System.Action callback)
    {
        // WaitForSecondsRealtime counts unscaled time, so the swap still happens when
        // Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    public void OnClickFollow()
    {
        MusicTool.Instance.PlaySound();
        FollowSend();
    }

    public void OnClickUnFollow()
    {
        MusicTool.Instance.PlaySound();
        UnFollowSend();
    }

    public void OnClickManage()
    {
        MusicTool.Instance.PlaySound();
        // Hands the member and the manage button's parent to the callback from Init. The parent is
        // null if that parent is not a RectTransform.
        callback(member, manageGo.transform.parent as RectTransform);
    }

    public void OnClickPhoto()
    {
        // Clicks on the viewer's own avatar are ignored. Other members open UserCenterMgr with
        // InitBtns as the callback, so this row's buttons can be refreshed from there.
        if (accountMem.userId != PlayerData.Instance.UserId)
        {
            MusicTool.Instance.PlaySound();
            MainUI.Instance.ShowPanel<UserCenterMgr>().Init(accountMem, InitBtns);
        }
    }

    private void OnDisable()
    {
        // Cancels the avatar download keyed by the photo object; the null check skips this when
        // the texture manager instance is gone.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
        }
    }
}
