/*
 * Fills one account row with work, hot and rec counters, follow state, name, avatar and portrait
 * frame, and lets the user follow that account or open its profile. Init stores the account and an
 * optional callback, then InitUserInfo fills the name and frame and starts a remote avatar
 * download that OnDisable cancels. Following sends a "friend_edit" request. FriendAddBack then
 * updates the cached player list and the friend list, swaps the follow buttons, drops the account
 * from the locally stored history and adds one to the cached fan count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless), ReflectionUse]
public class LikeCell : MonoBehaviour {

    public RawImage rawPhoto;
    public RawImage rawFrame;
    public Text txtName, txtWorks, txtHot, txtTop;
    public Texture texPhoto;
    public GameObject followGo, followedGo;

    private AccountBean account;
    private Action callback;

    #region Init
    /// <summary>
    /// 配置内容
    /// </summary>
    public void Init(AccountBean account, Action callback = null)
    {
        this.account = account;
        this.callback = callback;

        // Each badge's parent object is shown only for a positive value, so a zero count hides the
        // whole badge rather than showing "0".
        txtWorks.transform.parent.gameObject.SetActive(account.works > 0);
        txtWorks.text = account.works.ToString();
        txtHot.transform.parent.gameObject.SetActive(account.hot > 0);
        txtHot.text = account.hot.ToString();
        txtTop.transform.parent.gameObject.SetActive(account.rec > 0);
        txtTop.text = account.rec.ToString();

        var flag = PlayerData.Instance.IsFriend(account.userId);
        // On the player's own row neither follow button shows; on any other row exactly one shows,
        // chosen by friendship.
        followGo.SetActive(!flag && account.userId != PlayerData.Instance.UserId);
        followedGo.SetActive(flag && account.userId != PlayerData.Instance.UserId);

        InitUserInfo();
    }

    /// <summary>
    /// 初始化头像、名字、头像框
    /// </summary>
    void InitUserInfo()
    {
        string photoUrl;
        // The player's own row takes its name, photo and frame from PlayerData instead of the
        // account, as does a null account.
        if (account != null && account.userId != PlayerData.Instance.UserId)
        {
            txtName.text = account.name;
            photoUrl = account.head.ToString();
            rawFrame.gameObject.SetActive(account.frameId > 0);
            if (account.frameId > 0)
            {
                rawFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(account.frameId).FramePic, ".png");
            }
        }
        else
        {
            txtName.text = PlayerData.Instance.UserName;
            photoUrl = PlayerData.Instance.UserPhoto.ToString();
            rawFrame.gameObject.SetActive(PlayerData.Instance.UserFrame > 0);
            if (PlayerData.Instance.UserFrame > 0)
            {
                rawFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(PlayerData.Instance.UserFrame).FramePic, ".png");
            }
        }

        // The placeholder texture shows until the download returns; a null result or one named
        // "none" leaves the placeholder in place.
        rawPhoto.texture = texPhoto;
        RemoteTextureManager.Instance.AddPhotoPicTask(photoUrl, rawPhoto.gameObject, (tex) =>
        {
            if (tex != null && tex.name != "none")
            {
                rawPhoto.texture = tex;
            }
        });
    }
    #endregion

    public void OnClickFollow()
    {
        MusicTool.Instance.PlaySound();
        // Once the friend list holds the limit from config entry 1, a popup is shown and no
        // request is sent.
        if(PlayerData.Instance.friendsIDList.Count >= ConfigMeta.Get(1).FriendLimit)
        {
            CommonPopupMgr.Instance.ShowPopup(13045, 13046, 12001, () => { });
            return;
        }

        // The request body is value 0 with the target's userId as text.
        var send = new NormalInfoSend() { value = 0, msg = account.userId.ToString() };
        string sendjson = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("friend_edit", sendjson, FriendAddBack);
    }

    void FriendAddBack(BackBean back)
    {
        DataCache.Instance.SetPlayerList(account);
        PlayerData.Instance.AddFriends(account.userId);
        followGo.SetActive(false);
        followedGo.SetActive(true);

        // 保存历史记录
        var data = PlayerPrefs.GetString("historyInfo_" + PlayerData.Instance.UserId, string.Empty);
        var hisagitem = JsonUtility.FromJson<HistoryDataClass>(data);
        var historylist = hisagitem != null ? new List<AccountBean>(hisagitem.accountBeanList) : new List<AccountBean>();
        var bean = historylist.Find(y => y.userId == account.userId);
        if(bean != null)
        {
            historylist.Remove(bean);
            hisagitem.accountBeanList = historylist.ToArray();
            data = JsonUtility.ToJson(hisagitem);
            PlayerPrefs.SetString("historyInfo_" + PlayerData.Instance.UserId, data);
        }

        ModifyAccountAdd();
    }

    void ModifyAccountAdd()
    {
        // Reloads the account from DataCache after SetPlayerList stored it, then adds one to fans
        // on that object, so this row now refers to the cached account.
        account = DataCache.Instance.GetplayerInfo(account.userId);
        account.fans += 1;
    }

    public void OnClickCenter()
    {
        MusicTool.Instance.PlaySound();
        // Clicking the player's own row does nothing; for any other row the user center opens
        // before the callback runs, which LikeUI sets to save its panel state.
        if (account != null && account.userId != PlayerData.Instance.UserId)
        {
            MainUI.Instance.ShowPanel<UserCenterMgr>().Init(account);
            callback?.Invoke();
            return;
        }
    }

    private void OnDisable()
    {
        // The manager instance is checked first, so a cell can be disabled when no
        // RemoteTextureManager is present.
        if(RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
        }
    }
}
