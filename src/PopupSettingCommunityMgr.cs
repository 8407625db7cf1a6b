/*
 * Lets a community manager edit the community's join approval mode, required level and
 * announcement in a popup. Init must run first: it copies the manager's current community into the
 * toggles, level text and input field, and stores the manager and callback that the other handlers
 * read. The toggle and level handlers change only the pending autoState and requiredLv.
 * OnClickSubmit cleans the text, decides whether the announcement changed, Base64-encodes it and
 * sends a "community_edit" request. A reply with state 0 pushes a rebuilt CommunityBean to the
 * manager, may call the announcement callback, then hides the popup and clears all state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix]
[ReflectionUse]
public class PopupSettingCommunityMgr : MonoBehaviour
{
    //公告描述输入框
    [SerializeField]
    private InputField inpDescription;
    //开关1
    [SerializeField]
    private Toggle togAutomatic;
    //开关2
    [SerializeField]
    private Toggle togCondition;
    //验证等级文本
    [SerializeField]
    private Text txtRequiredLv;

    //验证状态
    private int autoState = -1;
    //验证等级
    private int requiredLv = -1;
    //更改公告标志
    private bool isAffiche = false;

    /// <summary>
    /// Holds the emoji-filtered, trimmed announcement during submit, then the Base64 string of its
    /// UTF-8 bytes, which is what gets sent.
    /// </summary>
    private string info = null;

    //社团信息
    private CommunityBean community;
    //社团管理器
    private CommunityPanelMgr mgr;

    /// <summary>
    /// Receives the plain, unencoded announcement text, and only after a successful edit that
    /// changed it.
    /// </summary>
    private Action<string> afficheCallback = null;

    //初始化信息
    public void Init(CommunityPanelMgr mgr, Action<string> afficheCallback)
    {
        this.mgr = mgr;
        community = mgr.MyCommunityBean;
        this.afficheCallback = afficheCallback;

        requiredLv = community.applyLevel;

        // An auditState of 0 turns on the first toggle and 1 turns on the second; any other value
        // leaves both off, while autoState still copies the value.
        togAutomatic.isOn = community.auditState == 0 ? true : false;
        togCondition.isOn = community.auditState == 1 ? true : false;
        autoState = community.auditState;
        inpDescription.text = community.CommunityAffiche;

        txtRequiredLv.text = requiredLv.ToString();
    }

    //提交社团信息更改
    private void SumbitSend()
    {
        // Kind 3 adds a fourth field with the encoded announcement and kind 2 leaves it out. For
        // example, community 12, level 5, state 1 and unchanged text gives value 2 and msg
        // "12:5:1".
        NormalInfoSend info = new NormalInfoSend()
        {
            value = isAffiche ? 3 : 2,
            msg = isAffiche ?
                string.Format("{0}:{1}:{2}:{3}", community.communityId, requiredLv, autoState, this.info) :
                string.Format("{0}:{1}:{2}", community.communityId, requiredLv, autoState),
        };
        string json = JsonUtility.ToJson(info);
        NetWork.Instance.NetWortRequest("community_edit", json, SumbitBack);
    }

    //提交社团信息更改返回
    private void SumbitBack(BackBean back)
    {
        NormalInfoBack info = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // On any non-zero state nothing changes, so the popup stays open with its pending values.
        if (info.state == 0)
        {
            // Rebuilt from the cached bean plus the pending level and state; affiche takes the
            // encoded text held in info.
            CommunityBean newCommunity = new CommunityBean
            {
                communityId = community.communityId,
                name = community.name,
                affiche = this.info,
                tarNum = community.tarNum,
                curNum = community.curNum,
                applyLevel = requiredLv,
                auditState = autoState,
                proprieter = community.proprieter,
            };
            mgr.SetMyCommunity(newCommunity);

            if (isAffiche)
            {
                afficheCallback(inpDescription.text);
            }

            MainUI.Instance.HidePopup(gameObject);
            Clean();
        }
    }

    //自动通过状态
    public void OnToggleAuto(bool isOn)
    {
        // Only a toggle being switched on writes autoState, so the value comes from whichever
        // toggle was turned on last.
        if (isOn)
        {
            MusicTool.Instance.PlaySound();
            autoState = 0;
        }
    }

    //条件验证状态
    public void OnToggleCondition(bool isOn)
    {
        if (isOn)
        {
            MusicTool.Instance.PlaySound();
            autoState = 1;
        }
    }

    //点击增加等级
    public void OnClickAddLv()
    {
        MusicTool.Instance.PlaySound();
        // The upper bound comes from config entry 1's LevelLimit; OnClickDelLv keeps the lower
        // bound at 1.
        if (requiredLv < ConfigMeta.Get(1).LevelLimit)
        {
            ++requiredLv;
            txtRequiredLv.text = requiredLv.ToString();
        }
    }

    //点击减少等级
    public void OnClickDelLv()
    {
        MusicTool.Instance.PlaySound();
        if (requiredLv > 1)
        {
            --requiredLv;
            txtRequiredLv.text = requiredLv.ToString();
        }
    }

    //点击公告文本框
    public void OnClickInput()
    {
        MusicTool.Instance.PlaySound();
        if (GlobalTools.IsBanned())
        {
            inpDescription.interactable = false;
            return;
        }

        inpDescription.interactable = true;
        inpDescription.ActivateInputField();
    }

    //点击提交
    public void OnClickSubmit()
    {
        MusicTool.Instance.PlaySound();
        info = GlobalTools.FilterEmoji(inpDescription.text);
        info = info.Trim();
        inpDescription.text = info;

        // Text that is empty after filtering and trimming shows a hint, and nothing is sent.
        if (string.IsNullOrEmpty(info))
        {
            GuideMgr.Instance.LightHint(14039);
            return;
        }

        // Compared before encoding, so only a real text change selects message kind 3.
        isAffiche = info != community.CommunityAffiche;

        byte[] info_bytes = System.Text.Encoding.UTF8.GetBytes(inpDescription.text);
        info = Convert.ToBase64String(info_bytes);

        SumbitSend();
    }

    //点击关闭
    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject);
        Clean();
    }

    //状态清理
    private void Clean()
    {
        // Resets everything to sentinels and nulls community and mgr, so Init must run again
        // before the handlers are used.
        inpDescription.text = string.Empty;
        info = string.Empty;
        isAffiche = false;
        autoState = -1;
        requiredLv = -1;
        afficheCallback = null;
        community = null;
        mgr = null;
    }
}
