using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// Header of another player's centre: photo, frame, name, level, counts, followers, and the
/// follow / unfollow buttons.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class OtherUserInfoUI : MonoBehaviour
{
    public RawImage rimPhoto;
    public RawImage rimFrame;
    public Text txtLv;
    public Text txtName;
    public Text txtWorks;
    public Text txtHot;
    public Text txtTop;
    public Text txtFollower;
    public Texture texPhoto;
    public GameObject followGo;     // follow button, shown while not followed
    public GameObject followedGo;   // unfollow button, shown while followed

    private AccountBean account;
    private Action callback;

    /// <summary>
    /// The callback saves the centre's state before the player leaves it for the followers list.
    /// </summary>
    public void Init(AccountBean account, Action callback)
    {
        this.account = account;
        this.callback = callback;
        rimPhoto.texture = texPhoto;
        RemoteTextureManager.Instance.AddPhotoPicTask(account.head, rimPhoto.gameObject, delegate (Texture2D tex)
        {
            if (tex != null && tex.name != "none")
            {
                rimPhoto.texture = tex;
            }
        });
        rimFrame.gameObject.SetActive(account.frameId > 0);
        if (account.frameId > 0)
        {
            rimFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(account.frameId).FramePic, ".png");
        }
        txtLv.text = LevelPrizeMeta.GetLv(account.exp).ToString();
        txtName.text = account.name;
        txtWorks.text = account.works.ToString();
        txtHot.text = account.hot.ToString();
        txtTop.text = account.rec.ToString();
        InitFollow();
    }

    void InitFollow()
    {
        bool isFriend = PlayerData.Instance.IsFriend(account.userId);
        followGo.SetActive(!isFriend);
        followedGo.SetActive(isFriend);
        // 0 or 1 takes the singular text, as in the own centre.
        txtFollower.text = $"{account.fans:N0} {((account.fans <= 1) ? TextContentMeta.GetText(11354) : TextContentMeta.GetText(11355))}";
    }

    public void OnClickFollow()
    {
        MusicTool.Instance.PlaySound();
        // At the friend limit a popup shows and nothing is sent.
        if (PlayerData.Instance.friendsIDList.Count >= ConfigMeta.Get(1).FriendLimit)
        {
            CommonPopupMgr.Instance.ShowPopup(13045, 13046, 12001, () => { }, null);
            return;
        }
        NormalInfoSend send = new NormalInfoSend() { value = 0, msg = account.userId.ToString() };
        NetWork.Instance.NetWortRequest("friend_edit", JsonUtility.ToJson(send), FollowBack);
    }

    void FollowBack(BackBean back)
    {
        account.fans++;
        DataCache.Instance.SetPlayerList(account);
        PlayerData.Instance.AddFriends(account.userId);
        // A followed player leaves the history list kept for the current user.
        string jsonStr = PlayerPrefs.GetString("historyInfo_" + PlayerData.Instance.UserId, string.Empty);
        HistoryDataClass data = JsonUtility.FromJson<HistoryDataClass>(jsonStr);
        List<AccountBean> accountList = data != null ? new List<AccountBean>(data.accountBeanList) : new List<AccountBean>();
        if (accountList.RemoveAll(y => y.userId == account.userId) > 0)
        {
            data.accountBeanList = accountList.ToArray();
            PlayerPrefs.SetString("historyInfo_" + PlayerData.Instance.UserId, JsonUtility.ToJson(data));
        }
        InitFollow();
    }

    /// <summary>
    /// Asks first; only the confirm button sends.
    /// </summary>
    public void OnClickUnfollow()
    {
        MusicTool.Instance.PlaySound();
        CommonPopupMgr.Instance.ShowPopup(13043, 13044, 12022, 12002, delegate
        {
            NormalInfoSend send = new NormalInfoSend() { value = 1, msg = account.userId.ToString() };
            NetWork.Instance.NetWortRequest("friend_edit", JsonUtility.ToJson(send), UnfollowBack);
        }, () => { }, null);
    }

    void UnfollowBack(BackBean back)
    {
        account.fans--;
        if (!PlayerData.Instance.friendsIDList.Remove(account.userId))
        {
            PlayerData.Instance.fbIDList.Remove(account.userId);
        }
        InitFollow();
    }

    public void OnClickFollowCount()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPanel<FollowerPanelMgr>().Init(account, null);
        callback?.Invoke();
    }

    private void OnDisable()
    {
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rimPhoto.gameObject);
        }
    }
}
