/*
 * Shows one account row with photo, frame, name, counters and a follow control, and handles
 * following that account or opening its user center. Init stores the account and callback, then
 * InitUserInfo starts an asynchronous photo load keyed by the photo object, which OnDisable
 * cancels. OnClickFollow sends a "friend_edit" request. FriendAddBack then updates the cache, the
 * local friend data, the follow buttons and the stored history list.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class ShareCell : MonoBehaviour
{
    public RawImage rawPhoto;
    public RawImage rawFrame;
    public Text txtName;
    public Text txtWorks;
    public Text txtHot;
    public Text txtTop;
    public Texture texPhoto;
    public GameObject followGo;
    public GameObject followedGo;

    AccountBean account;
    Action callback;

    public void Init(AccountBean account, Action callback)
    {
        this.account = account;
        this.callback = callback;

        // Each counter's parent object is shown only for a positive value, so a zero works, hot or
        // rec value hides the whole entry.
        txtWorks.transform.parent.gameObject.SetActive(account.works > 0);
        txtWorks.text = account.works.ToString();

        txtHot.transform.parent.gameObject.SetActive(account.hot > 0);
        txtHot.text = account.hot.ToString();


        txtTop.transform.parent.gameObject.SetActive(account.rec > 0);
        txtTop.text = account.rec.ToString();
 
        bool _boolFollowed = PlayerData.Instance.IsFriend(account.userId);
        // On the player's own row both follow objects are hidden. On other rows exactly one of
        // them shows, chosen by friend status.
        followGo.SetActive(!_boolFollowed && account.userId != PlayerData.Instance.UserId);
        followedGo.SetActive(_boolFollowed && account.userId != PlayerData.Instance.UserId);

        InitUserInfo();
    }

    void InitUserInfo()
    {
        string _photoUrl;

        // A null account, or the player's own id, takes the name, photo and frame from PlayerData
        // instead.
        if (account != null && account.userId != PlayerData.Instance.UserId)
        {
            txtName.text = account.name;
            _photoUrl = account.head.ToString();
            rawFrame.gameObject.SetActive(account.frameId > 0);
            if (account.frameId > 0)
            {
                rawFrame.texture = (Texture)GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(account.frameId).FramePic, ".png");
            }
        }
        else
        {
            txtName.text = PlayerData.Instance.UserName;
            _photoUrl = PlayerData.Instance.UserPhoto.ToString();
            rawFrame.gameObject.SetActive(PlayerData.Instance.UserFrame > 0);
            if (PlayerData.Instance.UserFrame > 0)
            {
                rawFrame.texture = (Texture)GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(PlayerData.Instance.UserFrame).FramePic, ".png");
            }
        }
        // The placeholder texture stays until the download returns. A null result, or one named
        // "none", leaves the placeholder in place.
        rawPhoto.texture = texPhoto;

        RemoteTextureManager.Instance.AddPhotoPicTask(_photoUrl, rawPhoto.gameObject, (tex) =>
        {
            if (tex != null && tex.name != "none")
            {
                rawPhoto.texture = tex;
            }
        });
    }

    public void OnClickFollow()
    {
        MusicTool.Instance.PlaySound();

        // At or above the configured friend limit, a popup is shown and no request is sent.
        if (PlayerData.Instance.friendsIDList.Count >= ConfigMeta.Get(1).FriendLimit)
        {
            CommonPopupMgr.Instance.ShowPopup(13045, 13046, 12001, () =>
            {
            });
            return;
        }

        NormalInfoSend send = new NormalInfoSend()
        {
            value = (int)FriendType.Add,
            msg = account.userId.ToString()
        };

        string json = JsonUtility.ToJson(send);

        NetWork.Instance.NetWortRequest("friend_edit", json, FriendAddBack);
    }
    private void FriendAddBack(BackBean back)
    {
        DataCache.Instance.SetPlayerList(account);

        PlayerData.Instance.AddFriends(account.userId);
        followGo.SetActive(false);
        followedGo.SetActive(true);

        // The history list stored under "historyInfo_" plus the player id is rewritten only when
        // it contains the newly followed user, who is removed from it.
        string jsonInfo = PlayerPrefs.GetString("historyInfo_" + PlayerData.Instance.UserId, string.Empty);
        HistoryDataClass historyDataClass = JsonUtility.FromJson<HistoryDataClass>(jsonInfo);
        List<AccountBean> receiveAccountBeanList = historyDataClass != null ? new List<AccountBean>(historyDataClass.accountBeanList) : new List<AccountBean>();
        AccountBean accBean = receiveAccountBeanList.Find(y => y.userId == account.userId);
        if (accBean != null)
        {
            receiveAccountBeanList.Remove(accBean);
            historyDataClass.accountBeanList = receiveAccountBeanList.ToArray();
            jsonInfo = JsonUtility.ToJson(historyDataClass);
            PlayerPrefs.SetString("historyInfo_" + PlayerData.Instance.UserId, jsonInfo);
        }
        // 这里要修改好友的粉丝数
        ModifyAccountAdd();
    }

    // 添加好友的时候需要修改的属性
    private void ModifyAccountAdd()
    {
        // Reads the account back from DataCache by id, as stored at the start of FriendAddBack,
        // and raises its fans count locally without any request.
        account = DataCache.Instance.GetplayerInfo(account.userId);
        account.fans++;
    }

    public void OnClickCenter()
    {
        MusicTool.Instance.PlaySound();
        // Clicking the player's own row does nothing. For other rows the user center opens first
        // and the callback runs after; in ShareUI that callback records the list state and clears
        // the cells.
        if (account != null && account.userId != PlayerData.Instance.UserId)
        {
            MainUI.Instance.ShowPanel<UserCenterMgr>().Init(account);
            callback?.Invoke();
        }
        else
        {
            return;
        }
    }

    private void OnDisable()
    {
        // The manager instance is checked before cancelling, since it can be null here.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
        }
    }
}
