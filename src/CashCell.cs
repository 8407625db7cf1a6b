using System;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// One diamond-to-coin exchange offer of the cash tab.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class CashCell : MonoBehaviour
{
    public Text txtName;
    public Text txtValue;

    private ShopConvertMeta convert;
    private Action<ShopConvertMeta> callback;

    public void Init(ShopConvertMeta convert, Action<ShopConvertMeta> callback)
    {
        this.convert = convert;
        this.callback = callback;
        Refresh();
    }

    public void Refresh()
    {
        // Coins received on the name, the diamond price on the button.
        txtName.text = string.Format("{0:N0} {1}", convert.Num, TextContentMeta.GetText(11052));
        txtValue.text = convert.Diamonds.ToString("N0");
    }

    public void OnClick()
    {
        MusicTool.Instance.PlaySound();
        // As PowerCell: a short balance opens the top-up popup for the missing diamonds, then retries.
        if (PlayerData.Instance.Diamond >= convert.Diamonds)
        {
            callback(convert);
        }
        else
        {
            MainUI.Instance.ShowPopup<EnoughDiamondsPopup>(true).Init(convert.Diamonds - PlayerData.Instance.Diamond, () => { OnClick(); });
        }
    }
}
