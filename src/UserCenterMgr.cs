using System;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// The user centre panel: the player's own centre (no account) or another player's, with the
/// works list below the header. The list and the headers are DesignBlogUI's work.
/// </summary>
[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class UserCenterMgr : MonoBehaviour, IPanelUIBase
{
    public Button btnClose;
    public Button btnBack;
    public DesignBlogUI designBlogUI;
    [SerializeField] GameObject typeGo;       // works type tabs, shown in the own centre only
    [SerializeField] Toggle[] typeToggles;    // tab i selects works type i + 1
    /// <summary>
    /// Works type of the own centre: 1 all works, 2 mission works, 3 the rest; 0 is not yet chosen
    /// and reads as 1.
    /// </summary>
    public int type;
    Action callback;

    public void Init()
    {
        Init(null, null);
    }

    /// <summary>
    /// A null account, or the player's own, opens the own centre. The callback runs when the panel
    /// is left by going back, so the caller can refresh what the centre may have changed.
    /// </summary>
    public void Init(AccountBean account, Action callback = null)
    {
        if (account != null && account.userId == PlayerData.Instance.UserId)
        {
            account = null;
        }
        this.callback = callback;
        RefreshTypeGo(type, account);
        designBlogUI.Init(account);
    }

    /// <summary>
    /// Forgets the works list shown, so the next Init loads it again.
    /// </summary>
    public void CleanData()
    {
        designBlogUI.Clean();
    }

    public void RefreshTypeGo(int type, AccountBean account)
    {
        this.type = type;
        typeGo.SetActive(account == null);
        for (int i = 0; i < typeToggles.Length; i++)
        {
            typeToggles[i].isOn = i + 1 == Mathf.Max(type, 1);
        }
    }

    /// <summary>
    /// A works type tab; the tab already shown does nothing.
    /// </summary>
    public void OnClickType(int type)
    {
        if (type == Mathf.Max(this.type, 1))
        {
            return;
        }
        MusicTool.Instance.PlaySound();
        RefreshTypeGo(type, null);
        designBlogUI.ChangeWorkType(type);
    }

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePanel();
    }

    public void SkipShow(bool isBack)
    {
        btnClose.gameObject.SetActive(!isBack);
        btnBack.gameObject.SetActive(isBack);
    }

    public void SkipHide()
    {
    }

    public void BackShow(bool isBack)
    {
        btnClose.gameObject.SetActive(!isBack);
        btnBack.gameObject.SetActive(isBack);
    }

    public void BackHide()
    {
        designBlogUI.Clean();
        callback?.Invoke();
    }
}
