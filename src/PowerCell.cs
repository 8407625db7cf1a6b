/*
 * Shows one diamond-for-energy exchange offer. When clicked, it either hands the offer to the
 * owner's purchase callback or, if the player has too few diamonds, opens a shortfall popup that
 * can retry the click. Init must run before OnClick, since OnClick reads the stored offer and
 * callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// 恢复能量钻石兑换
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class PowerCell : MonoBehaviour
{

    public Text txtName;
    public Text txtValue1;
    public Text txtValue2;
    public GameObject value1Go;
    public GameObject value2Go;

    private ShopConvertMeta convert;
    private Action<ShopConvertMeta> callback;

    public void Init(ShopConvertMeta convert, Action<ShopConvertMeta> callback)
    {
        this.convert = convert;
        this.callback = callback;
        // N0 adds group separators and no decimals, e.g. Num 1500 shows as "1,500" followed by the
        // localized label in an English culture.
        txtName.text = string.Format("{0:N0} {1}", convert.Num, TextContentMeta.GetText(11053));
        txtValue1.text = convert.Diamonds.ToString("N0");
        // Both value texts get the same price; Refresh decides which holder is visible.
        txtValue2.text = convert.Diamonds.ToString("N0");
        Refresh();
    }

    public void Refresh()
    {
        // Refresh always shows the first value holder and hides the second, whatever the offer.
        value1Go.SetActive(true);
        value2Go.SetActive(false);
    }

    public void OnClick()
    {
        MusicTool.Instance.PlaySound();
        if (PlayerData.Instance.Diamond >= convert.Diamonds)
        {
            callback(convert);
        }
        else
        {
            // The popup gets the missing amount, e.g. a price of 300 with 120 held passes 180. Its
            // callback re-runs OnClick, which checks the balance again.
            MainUI.Instance.ShowPopup<EnoughDiamondsPopup>(true).Init(convert.Diamonds - PlayerData.Instance.Diamond, () =>
            {
                OnClick();
            });
        }
    }

}
