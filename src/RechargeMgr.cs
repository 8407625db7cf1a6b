/*
 * Switches the recharge panel between four tabs (card, diamond, gold exchange and energy
 * exchange), each pairing a toggle, a panel GameObject and a sub-UI. Each OnClick handler receives
 * its toggle's new state. Turning an off tab on shows only that tab's panel and calls its sub-UI's
 * Init, while turning on a tab that is already on calls ToTop. In every case the stored flag and
 * the toggle take the new value. Init clears all four flags and opens the diamond tab, and
 * OnClickClose cleans every sub-UI before hiding the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// 充值面板
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class RechargeMgr : MonoBehaviour
{

    //标签开关
    public Toggle togCard;
    public Toggle togDiam;
    public Toggle togCash;
    public Toggle togPower;
    //界面
    public CardUI cardUI;
    public DiamondUI diamondUI;
    public CashUI cashUI;
    public PowerUI powerUI;
    //特效
    public GameObject cardRed;
    //面板
    public GameObject cardGo;
    public GameObject diamondGo;
    public GameObject cashGo;
    public GameObject powerGo;
    //开关状态
    private bool isOnCard;
    /// <summary>
    /// One flag per tab, remembering whether that tab was last reported on, so a repeated on can be
    /// told apart from a switch.
    /// </summary>
    private bool isOnDiam;
    private bool isOnCash;
    private bool isOnPower;

    public void Init()
    {
        // Clearing the flags first makes the following OnClickDiam(true) count as an off-to-on
        // change, so the diamond sub-UI runs Init each time the panel is opened.
        isOnCard = false;
        isOnDiam = false;
        isOnCash = false;
        isOnPower = false;
        OnClickDiam(true);
    }

    //<-----点击卡片(开关)
    public void OnClickCard(bool isOn)
    {
        // A call with isOn false changes no panel; it only clears the flag and toggle, so the
        // newly chosen tab's handler does the hiding.
        if (!isOnCard && isOn)
        {
            MusicTool.Instance.PlaySound();
            cardGo.SetActive(true);
            diamondGo.SetActive(false);
            cashGo.SetActive(false);
            powerGo.SetActive(false);
            cardUI.Init();
        }
        else if (isOnCard && isOn)
        {
            cardUI.ToTop();
        }
        isOnCard = isOn;
        togCard.isOn = isOn;
    }

    //<-----点击钻石
    public void OnClickDiam(bool isOn)
    {
        // The card tab's marker is refreshed from IsGetCard whenever the diamond, gold or energy
        // tab reports a change; OnClickCard does not touch it.
        cardRed.SetActive(PlayerData.Instance.IsGetCard);
        
        if (!isOnDiam && isOn)
        {
            MusicTool.Instance.PlaySound();
            cardGo.SetActive(false);
            diamondGo.SetActive(true);
            cashGo.SetActive(false);
            powerGo.SetActive(false);
            diamondUI.Init();
        }
        else if (isOnDiam && isOn)
        {
            diamondUI.ToTop();
        }
        isOnDiam = isOn;
        togDiam.isOn = isOn;
    }

    //<-----点击钻石兑换金币
    public void OnClickCash(bool isOn)
    {
        cardRed.SetActive(PlayerData.Instance.IsGetCard);
        
        if (!isOnCash && isOn)
        {
            MusicTool.Instance.PlaySound();
            cardGo.SetActive(false);
            diamondGo.SetActive(false);
            cashGo.SetActive(true);
            powerGo.SetActive(false);
            cashUI.Init();
        }
        else if (isOnCash && isOn)
        {
            cashUI.ToTop();
        }
        isOnCash = isOn;
        togCash.isOn = isOn;
    }

    //<-----点击钻石兑换能量
    public void OnClickPower(bool isOn)
    {
        cardRed.SetActive(PlayerData.Instance.IsGetCard);
        
        if (!isOnPower && isOn)
        {
            MusicTool.Instance.PlaySound();
            cardGo.SetActive(false);
            diamondGo.SetActive(false);
            cashGo.SetActive(false);
            powerGo.SetActive(true);
            powerUI.Init();
        }
        else if (isOnPower && isOn)
        {
            powerUI.ToTop();
        }
        isOnPower = isOn;
        togPower.isOn = isOn;
    }

    //<-----点击关闭按钮
    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        cardUI.Clean();
        diamondUI.Clean();
        cashUI.Clean();
        powerUI.Clean();
        MainUI.Instance.HidePopup(gameObject, null, true, true);
    }

    //---->点击帮助
    public void OnClickHelp()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowFaq(10801);
    }
    
} 
