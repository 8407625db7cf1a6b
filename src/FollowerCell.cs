/*
 * Fills one user row of a follower list from an AccountBean. Init sets the counters and the follow
 * and followed markers, then shows the name, frame and photo. OnClickFollow checks the friend
 * limit and sends a "friend_edit" request. Its reply handler, FriendAddBack, updates the caches,
 * swaps the markers, removes the user from the locally stored history and raises the cached fan
 * count. Init must run before any click handler, because they all read the stored account.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class FollowerCell : MonoBehaviour
{
    public RawImage rawPhoto;  //头像
    public RawImage rawFrame;  //头像框
    public Text txtName;  //名字
    public Text txtWorks;  //作品数量
    public Text txtHot;  //热门数量
    public Text txtTop;  //精选数量
    public Texture texPhoto;  //黑底白字的预设头像
    public GameObject followGo;
    public GameObject followedGo;

    private AccountBean account;  //用户账号信息
    private Action callback;

    public void Init(AccountBean account,Action callback)
    {
        this.account = account;
        this.callback = callback;

        // Each counter's parent row appears only for a count above zero, so an account with works
        // 0 hides the whole works row.
        txtWorks.transform.parent.gameObject.SetActive(account.works > 0);
        txtWorks.text = account.works.ToString();
        txtHot.transform.parent.gameObject.SetActive(account.hot > 0);
        txtHot.text = account.hot.ToString();
        txtTop.transform.parent.gameObject.SetActive(account.rec > 0);
        txtTop.text = account.rec.ToString();

        bool isFriend = PlayerData.Instance.IsFriend(account.userId);
        // When the row is the local player's own account, both markers are hidden; otherwise
        // exactly one shows, chosen by friend status.
        followGo.SetActive(!isFriend && account.userId != PlayerData.Instance.UserId);
        followedGo.SetActive(isFriend && account.userId != PlayerData.Instance.UserId);

        InitUserInfo();
    }
    //初始化用户信息
    void InitUserInfo()
    {
        string userHead;  //用来记录用户的头像地址
        // A null account or the local player's own id takes the else branch, which reads the name,
        // photo and frame from PlayerData.
        if (account != null && account.userId != PlayerData.Instance.UserId)
        {
            txtName.text = account.name;  //1.昵称
            userHead = account.head.ToString();  //头像地址
            //头像框.
            rawFrame.gameObject.SetActive(account.frameId > 0);
            // A frame id of 0 or less hides the frame and leaves its texture unchanged.
            if (account.frameId > 0)
                rawFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(account.frameId).FramePic, ".png");
        }
        else
        {
            txtName.text = PlayerData.Instance.UserName;
            userHead = PlayerData.Instance.UserPhoto.ToString();  //头像地址
            //头像框.
            rawFrame.gameObject.SetActive(PlayerData.Instance.UserFrame > 0);
            if (PlayerData.Instance.UserFrame > 0)
                rawFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(PlayerData.Instance.UserFrame).FramePic, ".png");
        }

        // The placeholder stays visible until the download callback replaces it; a null texture or
        // one named "none" keeps it.
        rawPhoto.texture = texPhoto;  //黑底白字的预设头像
        //头像
        RemoteTextureManager.Instance.AddPhotoPicTask(userHead, rawPhoto.gameObject,
            delegate (Texture2D tex)
            {
                if (tex != null && tex.name != "none")
                    rawPhoto.texture = tex;
            });
    }
    //点击添加好友
    public void OnClickFollow()
    {
        MusicTool.Instance.PlaySound();
        #region 好友数量上限提示
        // The limit comes from config entry 1; at or above it, only a popup is shown and no
        // request is sent.
        if (PlayerData.Instance.friendsIDList.Count >= ConfigMeta.Get(1).FriendLimit)
        {
            CommonPopupMgr.Instance.ShowPopup(13045, 13046, 12001, () => { }, null);
            return;
        }
        #endregion

        // The target user's id travels as a string in msg.
        NormalInfoSend normalInfoSend = new NormalInfoSend()
        {
            value = 0,
            msg = account.userId.ToString(),
        };
        string jsonString = JsonUtility.ToJson(normalInfoSend);

        // FriendAddBack runs as the response handler and does not inspect the BackBean it
        // receives.
        NetWork.Instance.NetWortRequest("friend_edit", jsonString, FriendAddBack);
    }
    //添加好友后
    void FriendAddBack(BackBean back)
    {
        DataCache.Instance.SetPlayerList(account);
        PlayerData.Instance.AddFriends(account.userId);

        followGo.SetActive(false);
        followedGo.SetActive(true);

        #region 还要删除详情中的信息
        // History is kept per local user under "historyInfo_" plus that user's id; if parsing
        // yields null, the list below starts empty.
        string oldhistoryInfo = PlayerPrefs.GetString("historyInfo_" + PlayerData.Instance.UserId, string.Empty);
        HistoryDataClass historyData = JsonUtility.FromJson<HistoryDataClass>(oldhistoryInfo);

        //详情列表
        List<AccountBean> accountBeanList = historyData != null ? new List<AccountBean>(historyData.accountBeanList) : new List<AccountBean>();
        // Only the first matching entry is removed, and PlayerPrefs is written only when a match
        // exists.
        AccountBean accountBean = accountBeanList.Find(y => y.userId == account.userId);  //匹配详情信息
        if (accountBean != null)
        {
            accountBeanList.Remove(accountBean);
            historyData.accountBeanList = accountBeanList.ToArray();
            //储存数据到本地
            string jsonstring = JsonUtility.ToJson(historyData);
            PlayerPrefs.SetString("historyInfo_" + PlayerData.Instance.UserId, jsonstring);
        }
        #endregion

        ModifyAccountAdd();
    }
    //改变账户关注和粉丝
    void ModifyAccountAdd()
    {
        // The account is replaced by DataCache's entry for the same id, which was stored just
        // before, and then its fan count goes up by one.
        account = DataCache.Instance.GetplayerInfo(account.userId);
        account.fans++;
    }
    //进入个人中心
    public void OnClickCenter()
    {
        MusicTool.Instance.PlaySound();
        // Clicking your own row does nothing; the callback fires only after another user's center
        // panel opens.
        if (account != null && account.userId != PlayerData.Instance.UserId)  //这里是跳转到其他人的个人中心
        {
            MainUI.Instance.ShowPanel<UserCenterMgr>().Init(account, null);
            callback?.Invoke();
        }
    }

    //关闭或销毁时取消头像加载
    private void OnDisable()
    {
        // Cancelling by the photo object stops a late download from writing into a disabled cell.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
        }
    }
}
