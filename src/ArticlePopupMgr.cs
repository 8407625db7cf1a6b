/*
 * Shows one feed article as a popup, with up to four article images fetched through
 * RemoteTextureManager and sized to the screen, plus an author panel. The author panel is filled
 * from the given account, or from PlayerData when there is no account or it is the local player.
 * Init must run first, because it stores the feed, account and callback that every later step
 * reads. Each image callback bumps a shared counter, and once all requests have reported,
 * LoadArticleFinish reveals the panel, opens the popup and runs the callback. Follow and unfollow
 * send a friend_edit request; their reply handlers update friend lists, the buttons and a
 * per-player history list kept in PlayerPrefs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[ReflectionUse, Hotfix(HotfixFlag.Stateless)]
public class ArticlePopupMgr : MonoBehaviour
{
    [SerializeField]
    private RawImage[] rimArticle;
    [SerializeField]
    private RawImage rimPhoto, rimFrame;
    [SerializeField]
    private Image imgExp;
    [SerializeField]
    private Text txtLv, txtStar, txtName, txtExp, txtWorks, txtHot, txtTop;
    [SerializeField]
    private Image imgHot, imgTop;
    [SerializeField]
    private Sprite sprHot, sprTop, sprHot0, sprTop0;
    [SerializeField]
    private Texture texPhoto;
    [SerializeField]
    private RectTransform contentRt, userInfoGo;
    [SerializeField]
    private GameObject followGo, unFollowGo, loadGo;

    private Feed1Bean feed;
    private AccountBean account;
    private Action callback;
    /// <summary>
    /// Accounts whose userId is in this array never get the author panel: InitUserInfo returns
    /// early and LoadArticleFinish keeps userInfoGo hidden.
    /// </summary>
    private long[] whiteList = { 34361856 };

    public void Init(Feed1Bean feed, AccountBean account, Action callback)
    {
        NetWork.Instance.SendMsg("viewarticle");
        this.feed = feed;
        this.account = account;
        this.callback = callback;
        // Resets the scroll content to its top with a 1080 height before the new images lay it
        // out.
        contentRt.anchoredPosition = Vector2.zero;
        contentRt.sizeDelta = new Vector2(0, 1080);

        // Stays hidden until LoadArticleFinish has heard back from every image request.
        userInfoGo.gameObject.SetActive(false);

        LoadArticle();
        InitUserInfo();
    }

    private void LoadArticle()
    {
        loadGo.SetActive(true);
        int num = 0;
        // At most four images are requested, keyed "{worksId}_{i}", and feed.good caps the count,
        // so good = 2 fetches parts 0 and 1.
        for (int i = 0; i < feed.good && i < 4; i++)
        {
            // A per-iteration copy is needed because a C# for loop shares one i across iterations,
            // so the callbacks would otherwise all read its final value.
            int index = i;
            rimArticle[index].texture = null;
            RemoteTextureManager.Instance.AddArticlesInfoPicTask(string.Format("{0}_{1}", feed.worksId, i), rimArticle[index].gameObject, (tex) =>
            {
                LayoutElement transform = rimArticle[index].GetComponent<LayoutElement>();
                // Zeroed first so that a failed or "none" texture collapses its slot instead of
                // keeping an old height.
                transform.preferredHeight = 0;
                if (tex != null && tex.name != "none")
                {
                    rimArticle[index].texture = tex;
                    // Full-width layout: a 1000x2000 texture with GameWidth 1080 gets height
                    // 2000/1000*1080 = 2160.
                    if (RateAdaptation.Instance.Rate == 1)
                    {
                        transform.preferredWidth = RateAdaptation.Instance.GameWidth;
                        transform.preferredHeight = (float)tex.height / (float)tex.width * transform.preferredWidth;
                    }
                    else
                    {
                        // Otherwise the height is computed against a fixed 1920 width, so the same
                        // 1000x2000 texture gets 3840.
                        transform.preferredHeight = (float)tex.height / (float)tex.width * 1920f;
                    }
                }
                // num is shared by all callbacks, so it counts finished requests in whatever order
                // they return, failed ones included.
                ++num;
                LoadArticleFinish(num);
            });
        }
        // With no images, no callback will ever run, so finishing is triggered directly.
        if (feed.good <= 0)
            LoadArticleFinish(0);
    }

    private void LoadArticleFinish(int num)
    {
        // Passes once num reaches the number of requests made, for example 4 when good is 7; with
        // good 0 the threshold is 0 and it passes at once.
        if (num >= Math.Min(feed.good, 4))
        {
            loadGo.SetActive(false);
            userInfoGo.gameObject.SetActive(!(account != null && Array.IndexOf(whiteList, account.userId) >= 0));
            if (RateAdaptation.Instance.Rate == 1)
            {
                // Scales the panel with screen width, so GameWidth 1080 gives 1080/1920 = 0.5625.
                float value = RateAdaptation.Instance.GameWidth / 1920f;
                userInfoGo.localScale = new Vector3(value, value, 1);
            }
            else
            {
                userInfoGo.localScale = new Vector3(1, 1, 1);
            }

            // The popup is shown only after every image slot has been sized, and the caller's
            // callback runs right after.
            MainUI.Instance.ShowPopup<ArticlePopupMgr>();
            callback();
        }
    }

    private void InitUserInfo()
    {
        // Accounts in whiteList leave the panel contents untouched.
        if (account != null && Array.IndexOf(whiteList, account.userId) >= 0)
            return;
        // For another player's account, the panel shows that account's stored stats and a follow
        // or unfollow button based on current friendship; a null account or the local player's own
        // falls to the else branch.
        if (account != null && account.userId != PlayerData.Instance.UserId)
        {
            rimFrame.gameObject.SetActive(account.frameId > 0);
            if (account.frameId > 0)
                rimFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(account.frameId).FramePic);
            InitPhoto(account.head, account.name, account.exp, account.score);
            txtWorks.text = account.works.ToString();
            InitBadge(imgHot, sprHot, sprHot0, txtHot, (int)account.hot);
            InitBadge(imgTop, sprTop, sprTop0, txtTop, (int)account.rec);
            bool isFriend = PlayerData.Instance.IsFriend(account.userId);
            followGo.SetActive(!isFriend);
            unFollowGo.SetActive(isFriend);
        }
        else
        {
            // The local player's data comes from PlayerData, and both follow buttons are hidden.
            rimFrame.gameObject.SetActive(PlayerData.Instance.UserFrame > 0);
            if (PlayerData.Instance.UserFrame > 0)
                rimFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(PlayerData.Instance.UserFrame).FramePic);
            InitPhoto(PlayerData.Instance.UserPhoto, PlayerData.Instance.UserName, PlayerData.Instance.Exp, PlayerData.Instance.Star);
            txtWorks.text = PlayerData.Instance.GetWorksCount().ToString();
            InitBadge(imgHot, sprHot, sprHot0, txtHot, PlayerData.Instance.HotCount);
            InitBadge(imgTop, sprTop, sprTop0, txtTop, PlayerData.Instance.RecCount);
            followGo.SetActive(false);
            unFollowGo.SetActive(false);
        }
    }

    private void InitPhoto(string photo, string name, int exp, int star)
    {
        // The default texture stays until the download returns; a null or "none" result leaves it
        // in place.
        rimPhoto.texture = texPhoto;
        RemoteTextureManager.Instance.AddPhotoPicTask(photo, rimPhoto.gameObject, (tex) =>
        {
            if (tex != null && tex.name != "none")
            {
                rimPhoto.texture = tex;
            }
        });

        int lv = LevelPrizeMeta.GetLv(exp);
        // Level 1 counts from 0 exp; higher levels start at their own meta Exp and end at the next
        // level's.
        var thisExp = lv == 1 ? 0 : LevelPrizeMeta.GetMeta(lv).Exp;
        var needExp = LevelPrizeMeta.GetMeta(lv + 1).Exp;
        txtLv.text = lv.ToString();
        // Gives progress within the current level: with thisExp 100, needExp 300 and exp 200, the
        // bar is (200-100)/(300-100) = 0.5.
        imgExp.fillAmount = (exp - thisExp) * 1.0f / (needExp - thisExp);
        txtExp.text = string.Format("{0} {1:N0}", TextContentMeta.GetText(11199), exp);
        txtName.text = name;
        // star is held in hundredths, so 345 shows as "3.45".
        txtStar.text = string.Format("{0:F2}", star * 0.01);
    }

    private void InitBadge(Image imgBadge, Sprite sprBadge, Sprite sprBadge0, Text txtBadge, int count)
    {
        // A positive count uses the active sprite and teal text; zero or below uses the grey
        // sprite and grey text.
        if (count > 0)
        {
            imgBadge.sprite = sprBadge;
            txtBadge.color = new Color(2.0f / 255, 190.0f / 255, 196.0f / 255);
            txtBadge.text = count.ToString();
        }
        else
        {
            imgBadge.sprite = sprBadge0;
            txtBadge.color = new Color(202.0f / 255, 202.0f / 255, 202.0f / 255);
            txtBadge.text = count.ToString();
        }
    }

    private void FollowSend()
    {
        // At the configured friend limit, a notice popup is shown and nothing is sent.
        if (PlayerData.Instance.friendsIDList.Count >= ConfigMeta.Get(1).FriendLimit)
        {
            CommonPopupMgr.Instance.ShowPopup(13045, 13046, 12001, () => { }, null);
            return;
        }
        // value 0 marks the friend_edit request whose reply, FollowBack, adds the friend; the
        // target userId travels as text in msg.
        NormalInfoSend tNormalInfoSend = new NormalInfoSend
        {
            value = 0,
            msg = account.userId.ToString()
        };
        string tJsonString = JsonUtility.ToJson(tNormalInfoSend);
        NetWork.Instance.NetWortRequest("friend_edit", tJsonString, FollowBack);
    }

    private void FollowBack(BackBean back)
    {
        // Caches the account, then records it in PlayerData's friends.
        DataCache.Instance.SetPlayerList(account);
        PlayerData.Instance.AddFriends(account.userId);
        followGo.SetActive(false);
        unFollowGo.SetActive(true);

        // History is stored in PlayerPrefs under a key per local user, and a newly followed
        // account is taken out of it; when nothing parses, the list starts empty and nothing is
        // removed.
        string historyString = PlayerPrefs.GetString("historyInfo_" + PlayerData.Instance.UserId, string.Empty);
        HistoryDataClass historyClass = JsonUtility.FromJson<HistoryDataClass>(historyString);
        var HistoryList = historyClass != null ? new System.Collections.Generic.List<AccountBean>(historyClass.accountBeanList) : new System.Collections.Generic.List<AccountBean>();
        AccountBean accountBean = HistoryList.Find(y => y.userId == account.userId);
        if (accountBean != null)
        {
            HistoryList.Remove(accountBean);
            historyClass.accountBeanList = HistoryList.ToArray();
            historyString = JsonUtility.ToJson(historyClass);
            PlayerPrefs.SetString("historyInfo_" + PlayerData.Instance.UserId, historyString);
        }
    }

    private void UnFollowSend()
    {
        // The value 1 friend_edit request is sent only from the action passed to the confirmation
        // popup.
        CommonPopupMgr.Instance.ShowPopup(13043, 13044, 12022, 12002, () =>
        {
            var tNormalInfoSend = new NormalInfoSend
            {
                value = 1,
                msg = account.userId.ToString()
            };
            string tJsonString = JsonUtility.ToJson(tNormalInfoSend);
            NetWork.Instance.NetWortRequest("friend_edit", tJsonString, UnFollowBack);
        });
    }

    private void UnFollowBack(BackBean back)
    {
        // Removes the id from friendsIDList, or failing that from fbIDList; at most one list is
        // changed.
        if (PlayerData.Instance.friendsIDList.Contains(account.userId))
        {
            PlayerData.Instance.friendsIDList.Remove(account.userId);
        }
        else if (PlayerData.Instance.fbIDList.Contains(account.userId))
        {
            PlayerData.Instance.fbIDList.Remove(account.userId);
        }
        followGo.SetActive(true);
        unFollowGo.SetActive(false);

        string historyString = PlayerPrefs.GetString("historyInfo_" + PlayerData.Instance.UserId, string.Empty);
        HistoryDataClass historyClass = JsonUtility.FromJson<HistoryDataClass>(historyString);
        if (historyClass == null)
        {
            historyClass = new HistoryDataClass();
        }
        var HistoryList = historyClass.accountBeanList != null ? new System.Collections.Generic.List<AccountBean>(historyClass.accountBeanList) : new System.Collections.Generic.List<AccountBean>();
        // The unfollowed account is added to history only once; at exactly 20 entries, the oldest
        // entry at index 0 is dropped first so the new one goes at the end.
        if (!HistoryList.Exists(x => x.userId == account.userId))
        {
            if (HistoryList.Count == 20)
            {
                HistoryList.RemoveAt(0);
            }
            HistoryList.Add(account);
            historyClass.accountBeanList = HistoryList.ToArray();
            historyString = JsonUtility.ToJson(historyClass);
            PlayerPrefs.SetString("historyInfo_" + PlayerData.Instance.UserId, historyString);
        }
    }

    /// <summary>
    /// Drops image references so the next Init starts blank.
    /// </summary>
    private void Clear()
    {
        for (int i = 0; i < rimArticle.Length; i++)
            rimArticle[i].texture = null;
        rimPhoto.texture = null;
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

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        // CheckPassUpgrade is passed as HidePopup's callback, while Clear runs straight after the
        // call.
        MainUI.Instance.HidePopup(gameObject, () =>
        {
            MainUI.Instance.CheckPassUpgrade();
        });
        Clear();
    }

    private void OnDisable()
    {
        // Cancels the tasks tied to each article slot and the photo; the null check covers a
        // missing manager instance.
        if (RemoteTextureManager.Instance != null)
        {
            for (int i = 0; i < rimArticle.Length; i++)
            {
                RemoteTextureManager.Instance.CancelTask(rimArticle[i].gameObject);
            }
            RemoteTextureManager.Instance.CancelTask(rimPhoto.gameObject);
        }
    }
}
