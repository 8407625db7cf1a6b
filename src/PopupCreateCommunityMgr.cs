/*
 * Popup form for creating a community, with a name, a description, a required join level and a
 * pair of approval toggles. Create checks the trimmed, emoji-filtered text and the diamond
 * balance, asks for confirmation, then sends the text Base64-encoded in a "community_create"
 * request. A state 0 reply passes the reply's del to PlayerData, stores the new community and job
 * 0 in CommunityPanelMgr, clears chat and navigates before closing the popup; state 1 shows a
 * hint.
 */
using UnityEngine.UI;
using UnityEngine;
using System;

[XLua.ReflectionUse] [XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class PopupCreateCommunityMgr : MonoBehaviour
{
    [SerializeField] private InputField inpName;
    [SerializeField] private InputField inpDescription;
    [SerializeField] private Toggle togAuto;
    [SerializeField] private Text txtRequiredLv;
    [SerializeField] private Text txtDiam;

    private CommunityPanelMgr mgr;

    string createName, createDescription;
    int autoState;
    int requiredLv;

    public void Init(CommunityPanelMgr mgr)
    {
        this.mgr = mgr;
        inpName.text = string.Empty;
        inpDescription.text = string.Empty;
        txtRequiredLv.text = "1";
        txtDiam.text = ConfigMeta.Get(1).CommunityDia.ToString();
        // Sends a synthetic pointer click to togAuto rather than setting autoState directly, so
        // autoState is written by whichever toggle handler that click fires.
        togAuto.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        requiredLv = 1;
    }

    /// <summary>
    /// Returns true when every character is a space, newline, carriage return or tab, and also for
    /// an empty string; a null string would throw on Length.
    /// </summary>
    bool IsNull(string str)
    {
        bool flag = true;
        for (int i = 0; i < str.Length; i++)
        {
            if (str[i] != ' ' && str[i] != '\n' && str[i] != '\r' && str[i] != '\t')
            {
                flag = false;
                break;
            }
        }
        return flag;
    }

    #region 检查创建社团信息

    void CheckCreateInfo()
    {
        // The trimmed, emoji-filtered results are kept in fields because CreateSend runs later,
        // from the confirmation popup.
        createName = GlobalTools.FilterEmoji(inpName.text.Trim());
        createDescription = GlobalTools.FilterEmoji(inpDescription.text.Trim());
        if (IsNull(createName))
        {
            GuideMgr.Instance.LightHint(14041);
        }
        else if (IsNull(createDescription))
        {
            GuideMgr.Instance.LightHint(14039);
        }
        else if (PlayerData.Instance.Diamond < ConfigMeta.Get(1).CommunityDia)
        {
            // The shortfall is cost minus balance, e.g. a cost of 500 with 320 held shows 180; the
            // callback reruns the whole check, which re-reads both input fields.
            MainUI.Instance.ShowPopup<EnoughDiamondsPopup>().Init(ConfigMeta.Get(1).CommunityDia - PlayerData.Instance.Diamond, () =>
            {
                CheckCreateInfo();
            });
        }
        else
        {
            CommonPopupMgr.Instance.ShowPopup(13085, 13111, 12001, 12002, CreateSend);
        }
    }
    #endregion

    #region  网络请求创建社团
    void CreateSend()
    {
        // 名称与公告编码
        var bytes = System.Text.Encoding.UTF8.GetBytes(createName);
        // The fields now hold Base64 text; CheckCreateInfo rebuilds them from the inputs before
        // each confirmation.
        createName = Convert.ToBase64String(bytes);
        bytes = System.Text.Encoding.UTF8.GetBytes(createDescription);
        createDescription = Convert.ToBase64String(bytes);

        CommunityInfoSend info = new CommunityInfoSend();
        info.name = createName;
        info.affiche = createDescription;
        info.applyLevel = requiredLv;
        info.auditState = autoState;
        string infoJson = JsonUtility.ToJson(info);
        NetWork.Instance.NetWortRequest("community_create", infoJson, CreateBack);
    }

    void CreateBack(BackBean back)
    {
        CommunityCreateBack info = JsonUtility.FromJson<CommunityCreateBack>(back.back);
        if (info.state == 0)
        {
            PlayerData.Instance.ReceiveRewardBackdata(null, info.del);
            mgr.SetMyJob(0);
            mgr.SetMyCommunity(info.communityBean);
            mgr.CleanChat();
            mgr.AddCommunity(info.communityBean);
            mgr.SkipToMyCommunity();
            MainUI.Instance.HidePopup(this.gameObject);
        }
        // 名字重复
        else if (info.state == 1)
        {
            GuideMgr.Instance.LightHint(14033);
        }
    }
    #endregion


    public void OnToggleAuto(bool isOn)
    {
        if (isOn)
        {
            MusicTool.Instance.PlaySound();
            // The auto toggle gives autoState 0 and the other gives 1; off events are ignored, so
            // only the toggle being turned on writes the value.
            autoState = 0;
        }
    }

    public void OnToggleNoAuto(bool isOn)
    {
        if (isOn)
        {
            MusicTool.Instance.PlaySound();
            autoState = 1;
        }
    }

    public void OnClickAddLv()
    {
        MusicTool.Instance.PlaySound();
        // The level stays between 1 and the config LevelLimit; e.g. with a limit of 3, pressing
        // add at 3 leaves it at 3 but still plays the sound.
        if (requiredLv < ConfigMeta.Get(1).LevelLimit)
        {
            requiredLv++;
            txtRequiredLv.text = requiredLv.ToString();
        }
    }

    public void OnClickDelLv()
    {
        MusicTool.Instance.PlaySound();
        if (requiredLv > 1)
        {
            requiredLv--;
            txtRequiredLv.text = requiredLv.ToString();
        }
    }

    public void OnClickInput(int type)
    {
        MusicTool.Instance.PlaySound();
        // When GlobalTools.IsBanned is true both fields are made non-interactive and nothing gets
        // focus; otherwise type 0 focuses the name and any other value focuses the description.
        if (GlobalTools.IsBanned())
        {
            inpName.interactable = false;
            inpDescription.interactable = false;
            return;
        }
        // 名称
        if (type == 0)
        {
            inpName.interactable = true;
            inpName.ActivateInputField();
        }
        // 公告
        else
        {
            inpDescription.interactable = true;
            inpDescription.ActivateInputField();
        }
    }

    public void OnClickCreate()
    {
        MusicTool.Instance.PlaySound();
        CheckCreateInfo();
    }

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(this.gameObject);
    }
}
