/*
 * Shows the player's own community (name, id, owner, member counts, notice and a chat area) and
 * handles leaving it. Init either draws data cached in CommunityPanelMgr or fetches it with a
 * "community_info" request, whose reply updates the manager and then fills the panel. Quitting
 * goes through confirmation popups chosen by job and a "community_edit" request whose reply state
 * decides where the manager navigates. Chat auto-refresh is stopped while a quit popup is open and
 * is restarted on most dismiss paths.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

[XLua.ReflectionUse] [XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class MyCommunityPanel : MonoBehaviour
{
    [SerializeField] private Text communityName;
    [SerializeField] private Text communityID;
    [SerializeField] private Text lordName;
    [SerializeField] private Text communityMembers;
    [SerializeField] private Text placard;
    [SerializeField] private GameObject settingGo;
    [SerializeField] private GameObject quitGo;
    [SerializeField] private ChatUI chatUI;

    private int tarNum;
    private int curNum;
    int job = -1;
    bool isInit = false;
    CommunityBean communityBean;
    AccountBean accountLord;

    CommunityPanelMgr mgr;
    List<ChatBean> chatList;

    public void Init(CommunityPanelMgr mgr)
    {
        // A fresh list is made each time so the server path appends to an empty list; the cached
        // path replaces it with the manager's list.
        chatList = new List<ChatBean>();
        this.mgr = mgr;
        communityBean = mgr.MyCommunityBean;
        job = mgr.MyJob;
        // isInit is set by InitPanel and is not cleared by Clean, so after the first display every
        // later Init fetches from the server; a cached community id of 0 also forces a fetch.
        if (isInit || communityBean.communityId == 0)
        {
            CommunityInfoSend();
        }
        else
        {
            CleanText();
            chatList = mgr.ChatBeans;
            InitPanel();
        }
    }

    void InitPanel()
    {
        isInit = true;
        communityName.text = communityBean.CommunityName;
        communityID.text = string.Format("{0} {1}", TextContentMeta.GetText(11423), communityBean.communityId);
        accountLord = communityBean.proprieter;
        lordName.text = accountLord.name;
        tarNum = communityBean.tarNum;
        curNum = communityBean.curNum;
        communityMembers.text = string.Format("{0} {1}/{2}", TextContentMeta.GetText(11426), curNum, tarNum);
        placard.text = communityBean.CommunityAffiche;
        // Only job 0 gets the settings button, while the quit button is shown for every job.
        settingGo.SetActive(job == 0);
        quitGo.SetActive(true);
        chatUI.Init(mgr, chatList);
    }

    #region 获取社团信息
    private void CommunityInfoSend()
    {
        NormalInfoSend normalInfo = new NormalInfoSend();
        normalInfo.value = 0;
        normalInfo.msg = "0";
        string jsonInfo = JsonUtility.ToJson(normalInfo);
        NetWork.Instance.NetWortRequest("community_info", jsonInfo, CommunityInfoBack);
    }

    void CommunityInfoBack(BackBean back)
    {
        CommunityInfoBack info = JsonUtility.FromJson<CommunityInfoBack>(back.back);
        // 社团已解散
        if (info.job == 100)
        {
            // A reply job of 100 leaves the panel undrawn; confirming the popup records job 100 in
            // the manager and returns to the community list.
            CommonPopupMgr.Instance.ShowPopup(13085, 13120, 12001, () =>
            {
                mgr.SetMyJob(100);
                mgr.SkipToCommunityList();
            });
        }
        // 请求数据
        else
        {
            // Server data replaces the local copy and also the manager's cached job and community
            // before drawing, so a later Init from cache sees the same values.
            communityBean = info.communityBean;
            job = info.job;
            mgr.SetMyJob(job);
            mgr.SetMyCommunity(communityBean);
            // Chats are appended in reply order to chatList, which ChatUI receives in InitPanel.
            for (int i = 0; i < info.chats.Length; i++)
            {
                chatList.Add(info.chats[i]);
            }
            InitPanel();
        }
    }
    #endregion

    #region 申请退社
    private void ApplyQuitSend()
    {
        NormalInfoSend info = new NormalInfoSend();
        // The edit request carries value 1 and the community id; the reply's state, 0 to 4, picks
        // one of the branches below, and any other state does nothing.
        info.value = 1;
        info.msg = communityBean.communityId.ToString();
        string infoJson = JsonUtility.ToJson(info);
        NetWork.Instance.NetWortRequest("community_edit", infoJson, ApplyQuitBack);
    }

    void ApplyQuitBack(BackBean back)
    {
        NormalInfoBack info = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // 退社成功
        if (info.state == 0)
        {
            mgr.SetMyJob(100);
            mgr.SkipToCommunityList();
            // State 0 is the only branch that also removes the community from the manager; state 1
            // only records job 100 and navigates.
            mgr.DelCommunity(communityBean);
        }
        // 成功放弃转让
        else if (info.state == 1)
        {
            mgr.SetMyJob(100);
            mgr.SkipToCommunityList();
        }
        // 解散倒计时内
        else if (info.state == 2)
        {
            CommonPopupMgr.Instance.ShowPopup(13085, 13122, 12001);
        }
        // 社长解散成功
        else if (info.state == 3)
        {
            CommonPopupMgr.Instance.ShowPopup(13085, 13120, 12001, () =>
            {
                mgr.SetMyJob(100);
                mgr.SkipToCommunityList();
            });
        }
        // 转让成功
        else if (info.state == 4)
        {
            // State 4 sets job 2 and clears the manager's cached community before switching to the
            // my-community view.
            mgr.SetMyJob(2);
            mgr.SetMyCommunity(null);
            mgr.SkipToMyCommunity();
        }
    }
    #endregion

    /// <summary>
    /// Callback given to the settings popup; it only rewrites the notice text and does not touch
    /// communityBean.
    /// </summary>
    private void RefreshPanel(string info)
    {
        placard.text = info;
    }

    public void OnClickNotice()
    {
        // Only job 0 may open the settings popup from the notice, which matches settingGo
        // visibility; OnClickSetting has no such check and relies on its button being hidden.
        if (job != 0)
        {
            return;
        }
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPopup<PopupSettingCommunityMgr>().Init(mgr, RefreshPanel);
    }

    public void OnClickSetting()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPopup<PopupSettingCommunityMgr>().Init(mgr, RefreshPanel);
    }

    public void OnClickQuit()
    {
        MusicTool.Instance.PlaySound();
        // Auto-refresh is stopped before any popup; cancel paths and the job 0 notice popup
        // restart it, while quit confirmations, the job 100 path and any other job leave it off.
        chatUI.isRefresh = false;
        if (job == 2 || job == 1)
        {
            // ExitCommCool divided by 3600 is formatted into the confirmation text.
            CommonPopupMgr.Instance.ShowPopup(13085, string.Format(TextContentMeta.GetText(13113), ConfigMeta.Get(1).ExitCommCool / 3600), 12001, 12002, () =>
            {
                ApplyQuitSend();
            }, () =>
            {
                chatUI.isRefresh = true;
                chatUI.AutoRefresh();
            });
        }
        else if (job == 0)
        {
            // 社团人数>1时
            if (communityBean.curNum >= 2)
            {
                // With two or more members, job 0 only gets a notice popup and no request is sent;
                // a sole member can confirm and send the edit request.
                CommonPopupMgr.Instance.ShowPopup(13085, 13122, 12001, () =>
                {
                    chatUI.isRefresh = true;
                    chatUI.AutoRefresh();
                });
            }
            else
            {
                CommonPopupMgr.Instance.ShowPopup(13085, 13117, 12001, 12002, () =>
                {
                    ApplyQuitSend();
                }, () =>
                {
                    chatUI.isRefresh = true;
                    chatUI.AutoRefresh();
                });
            }
        }
        else if (job == 100)
        {
            CommonPopupMgr.Instance.ShowPopup(13085, 13120, 12001, () =>
            {
                mgr.SetMyJob(100);
                mgr.SkipToCommunityList();
            });
        }
    }

    public void ToTop()
    {

    }

    public void Clean()
    {
        // Resets data and the chat view but keeps isInit and the texts shown on screen.
        tarNum = 0;
        curNum = 0;
        job = -1;
        communityBean = null;
        accountLord = null;
        mgr = null;
        chatUI.Clean();
    }

    void CleanText()
    {
        communityName.text = string.Empty;
        communityID.text = TextContentMeta.GetText(11423);
        lordName.text = string.Empty;
        communityMembers.text = TextContentMeta.GetText(11426);
        placard.text = string.Empty;
    }

}
