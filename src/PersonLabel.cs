/*
 * Fills one account's card in a friend list and handles its follow, unfollow, profile and star
 * buttons. Init stores the account in saveBean, which every handler reads, so Init must run before
 * any button is used. A follow sends friend_edit with value 0, and FollowBack then updates local
 * friend data, removes the account from a per-user history list kept as JSON in PlayerPrefs, and
 * may play a fade animation. An unfollow is confirmed through a popup, sends value 1, drops the id
 * from the friend or FB list, and appends the account to that history list, which is capped at 20.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class PersonLabel : MonoBehaviour
{
    [SerializeField] private RawImage headImg = null;
    [SerializeField] private RawImage frameImg = null;
    [SerializeField] private Text nameText = null;
    [SerializeField] private Text expText = null;
    [SerializeField] private GameObject worksGroup = null;
    [SerializeField] private Text worksText = null;
    [SerializeField] private GameObject hotGroup = null;
    [SerializeField] private Text hotText = null;
    [SerializeField] private GameObject recommendGroup = null;
    [SerializeField] private Text recommendText = null;
    [SerializeField] private GameObject unfollowGroup = null;
    [SerializeField] private GameObject followGroup = null;
    [SerializeField] private GameObject haveFollowedGroup = null;
    [SerializeField] private Texture2D defultHeadImg = null;
    [SerializeField] private GameObject FBImg = null;
    [SerializeField] private GameObject followMeGo = null;

    [SerializeField] private Text levelText = null;
    [SerializeField] private Text starTxt = null;

    private AccountBean saveBean;

    private bool isAnim;
    private bool isPlaying;


    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="bean"></param>
    /// <param name="showGroup">
    /// 1-未关注
    /// 2-临时关注
    /// 3-好友
    /// 4-FB好友
    /// </param>
    public void Init(AccountBean bean, int showGroup, bool isAnim = false)
    {
        saveBean = bean;
        this.isAnim = isAnim;
        // The default texture is set first, so a reused label does not keep the previous avatar
        // while the download is pending.
        headImg.texture = defultHeadImg;
        if (bean.frameId > 0)
        {
            frameImg.gameObject.SetActive(true);
            frameImg.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(bean.frameId).FramePic, ".png");
        }
        else
        {
            frameImg.gameObject.SetActive(false);
        }
        // A head value of "0" means no download is queued, and the default texture stays.
        if (bean.head != "0")
        {
            // The task is keyed by headImg's GameObject, the same key OnDisable cancels. The
            // callback only swaps in a non-null texture whose name is not "none".
            RemoteTextureManager.Instance.AddPhotoPicTask(bean.head, headImg.gameObject, tex =>
            {
                if (tex != null && tex.name != "none")
                    headImg.texture = tex;
            });
        }
        nameText.text = bean.name;
        expText.text = bean.exp.ToString();
        // Each count group is hidden when its value is zero or less, but its text is still
        // written.
        worksGroup.SetActive(bean.works > 0);
        worksText.text = bean.works.ToString();
        hotGroup.SetActive(bean.hot > 0);
        hotText.text = bean.hot.ToString();
        recommendGroup.SetActive(bean.rec > 0);
        recommendText.text = bean.rec.ToString();
        // Score is held in hundredths: a score of 456 becomes 4.56 and is shown as "4.56".
        starTxt.text = string.Format("{0:F2}", (bean.score * 0.01));
        followMeGo.SetActive(bean.following == 1);
        ShowGroup(showGroup);
        levelText.text = LevelPrizeMeta.GetLv(bean.exp).ToString();
    }

    /// <summary>
    /// 显示类型
    /// </summary>
    /// <param name="index"></param>
    private void ShowGroup(int index)
    {
        // One group is active for an index from 1 to 4, and any other index hides all four.
        unfollowGroup.SetActive(index == 1);
        followGroup.SetActive(index == 2);
        haveFollowedGroup.SetActive(index == 3);
        FBImg.SetActive(index == 4);
    }

    /// <summary>
    /// 关注按钮
    /// </summary>
    public void FollowButton()
    {
        MusicTool.Instance.PlaySound();
        // The click sound plays even when the click is ignored because the follow animation is
        // still running.
        if (isPlaying)
            return;
        
        // The limit comes from config row 1 and is checked against friendsIDList only.
        if (PlayerData.Instance.friendsIDList.Count >= ConfigMeta.Get(1).FriendLimit)
        {
            // 好友数量已达上限
            CommonPopupMgr.Instance.ShowPopup(13045, 13046, 12001, ()=> {}, null);
            return;
        }

        // An id already in the local friend list skips the request and runs the success path
        // directly, with a null response.
        if (PlayerData.Instance.friendsIDList.Contains(saveBean.userId))
        {
            GuideMgr.Instance.LightHint(TextContentMeta.GetText(14050));
            FollowBack();
            return;
        }
        // The user id is sent as text in msg, and FollowBack runs on the response.
        NetWork.Instance.NetWortRequest("friend_edit", JsonUtility.ToJson(new NormalInfoSend(){value = 0, msg = saveBean.userId.ToString()}),
            FollowBack);
    }

    private void FollowBack(BackBean back = null)
    {
        DataCache.Instance.SetPlayerList(saveBean);
        PlayerData.Instance.AddFriends(saveBean.userId);
        // ShowGroup(3) hides followGroup, so it is turned back on to be the object the animation
        // fades and hides. When no animation runs, it stays visible.
        ShowGroup(3);
        followGroup.SetActive(true);

        #region 刷新历史群体

        // History is keyed per user as "historyInfo_" plus the player's UserId. An empty or
        // missing string gives a null object here.
        string messageStr = PlayerPrefs.GetString("historyInfo_" + PlayerData.Instance.UserId, string.Empty);
        HistoryDataClass historyDataClass = JsonUtility.FromJson<HistoryDataClass>(messageStr);
        List<AccountBean> list = historyDataClass != null
            ? new List<AccountBean>(historyDataClass.accountBeanList)
            : new List<AccountBean>();
        AccountBean accountBean = list.Find(y => y.userId == saveBean.userId);
        // The history UI is refreshed only when an entry was actually removed. The animation
        // always runs for an account that was not in history, but only when isAnim is set for one
        // that was.
        if (accountBean != null)
        {
            list.Remove(accountBean);
            historyDataClass.accountBeanList = list.ToArray();
            messageStr = JsonUtility.ToJson(historyDataClass);
            PlayerPrefs.SetString("historyInfo_" + PlayerData.Instance.UserId, messageStr);
            //刷新到历史列表
            FriendSystemMgr.Instance.FreshHistoryGroup();
            if (isAnim)
                StartCoroutine(FollowButtonAnimation());
        }
        else
        {
            StartCoroutine(FollowButtonAnimation());
        }
        #endregion
    }

    IEnumerator FollowButtonAnimation()
    {
        isPlaying = true;
        Image temp = followGroup.GetComponent<Image>();
        // Each fixed step adds 0.6 × fixedDeltaTime to x scale and removes 3 × fixedDeltaTime of
        // alpha. With a step of 0.02 and a start scale of 1, about 17 steps reach 1.2, and by then
        // alpha has fallen by about 1.
        while (followGroup.transform.localScale.x < 1.2f)
        {
            followGroup.transform.localScale += new Vector3(0.2f * Time.fixedDeltaTime * 3, 0, 0);
            temp.color -= new Color(0, 0, 0, 1 * Time.fixedDeltaTime * 3);
            yield return new WaitForFixedUpdate();
        }
        followGroup.SetActive(false);
        // Colour and scale are restored so that the next animation starts from full size and
        // opacity.
        temp.color = new Color(1, 1, 1, 1);
        followGroup.transform.localScale = new Vector3(1, 1, 1);
        isPlaying = false;
    }

    /// <summary>
    /// 取消关注按钮
    /// </summary>
    public void UnFollowButton()
    {
        MusicTool.Instance.PlaySound();
        // The request is sent only after the popup is confirmed, and cancelling does nothing.
        CommonPopupMgr.Instance.ShowPopup(13043, 13044, 12022, 12002, () =>
        {
            NetWork.Instance.NetWortRequest("friend_edit", JsonUtility.ToJson(new NormalInfoSend(){value = 1, msg = saveBean.userId.ToString()}), x =>
            {
                // The friend list is checked first, and the FB list is touched only when the id is
                // not a friend.
                if (PlayerData.Instance.friendsIDList.Contains(saveBean.userId))
                {
                    PlayerData.Instance.friendsIDList.Remove(saveBean.userId);
                }
                else if (PlayerData.Instance.fbIDList.Contains(saveBean.userId))
                {
                    PlayerData.Instance.fbIDList.Remove(saveBean.userId);
                }
                FriendSystemMgr.Instance.FreshFollowGroup();
                    
                #region 插入历史列表
                string messageStr = PlayerPrefs.GetString("historyInfo_" + PlayerData.Instance.UserId, string.Empty);
                HistoryDataClass historyDataClass = JsonUtility.FromJson<HistoryDataClass>(messageStr);
                if (historyDataClass == null)
                    historyDataClass = new HistoryDataClass();
                List<AccountBean> list = historyDataClass.accountBeanList!=null? new List<AccountBean>(historyDataClass.accountBeanList) : new List<AccountBean>();
                AccountBean accountBean = list.Find(y => y.userId == saveBean.userId);
                // An account already in history returns here without saving, but FreshFollowGroup
                // has already run.
                if (accountBean != null)
                    return;
                // At 20 entries, the oldest entry at index 0 is dropped before the new one is
                // appended, so the list stays at 20.
                if (list.Count == 20)
                    list.RemoveAt(0);
                list.Add(saveBean);
                historyDataClass.accountBeanList = list.ToArray();
                messageStr = JsonUtility.ToJson(historyDataClass);
                PlayerPrefs.SetString("historyInfo_" + PlayerData.Instance.UserId, messageStr);
                //刷新到历史列表
                FriendSystemMgr.Instance.FreshHistoryGroup();
                #endregion
            });
        }, () => { });
    }

    /// <summary>
    /// 查看详情按钮
    /// </summary>
    public void ToCenter()
    {
        MusicTool.Instance.PlaySound();
        // The player's own card opens the user centre with null instead of the account.
        MainUI.Instance.ShowPanel<UserCenterMgr>().Init(saveBean.userId == PlayerData.Instance.UserId ? null : saveBean);
    }

    public void Star()
    {
        MusicTool.Instance.PlaySound();
        // The popup only informs, and its confirm action just plays the click sound.
        CommonPopupMgr.Instance.ShowPopup(13098, 13099, 12003, () =>
        {
            MusicTool.Instance.PlaySound();
        }, null);
    }

    private void OnDisable()
    {
        // Cancels the avatar download queued in Init under the same GameObject key, and is skipped
        // when no manager instance exists.
        if (RemoteTextureManager.Instance != null)
            RemoteTextureManager.Instance.CancelTask(headImg.gameObject);
    }
}
