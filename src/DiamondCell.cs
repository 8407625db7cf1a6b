/*
 * Shows one recharge offer: its price, its diamond total, a bonus badge and Tag-driven markers. A
 * click goes to the callback given in Init, so Init must run before Refresh, HideCell or OnClick,
 * all of which read the stored recharge.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class DiamondCell : MonoBehaviour
{
    public Text txtPrize;
    public Text txtName;
    public Text txtValue;
    public GameObject prizeGo;
    public GameObject mostGo;
    public GameObject bestGo;
    public GameObject backGo;

    private ShopRechargeMeta recharge;

    private Action<ShopRechargeMeta> callback;

    private bool isFirst;

    public void Init(ShopRechargeMeta recharge, Action<ShopRechargeMeta> callback)
    {
        this.recharge = recharge;
        this.callback = callback;
        // Prefers a local price cached under GoogleplayId; without one it formats Price as dollars
        // with two decimals, e.g. Price 4.99 gives "US$4.99".
        this.txtValue.text = GlobalTools.GetLocalPrize(recharge.GoogleplayId) == null ? string.Format("US${0:F2}", this.recharge.Price) : GlobalTools.GetLocalPrize(recharge.GoogleplayId);
        // Tag 1 shows mostGo and backGo, Tag 2 shows bestGo, and any other Tag shows none of the
        // three.
        this.mostGo.SetActive(this.recharge.Tag == 1);
        this.bestGo.SetActive(this.recharge.Tag == 2);
        this.backGo.SetActive(this.recharge.Tag == 1);
        this.Refresh();
    }

    public void Refresh()
    {
        // Give 0 hides the bonus badge and shows Diamonds alone; otherwise the name shows the sum,
        // e.g. 1000 + 200 gives "1,200" under an English culture.
        if (this.recharge.Give == 0)
        {
            this.prizeGo.SetActive(false);
            this.txtName.text = string.Format("{0:N0} {1}", this.recharge.Diamonds, TextContentMeta.GetText(11051));
        }
        else
        {
            this.prizeGo.SetActive(true);
            this.txtPrize.text = string.Format("{0} {1}", this.recharge.Ratio, TextContentMeta.GetText(11146));
            this.txtName.text = string.Format("{0:N0} {1}", this.recharge.Diamonds + this.recharge.Give, TextContentMeta.GetText(11051));
        }
    }

    public void HideCell(int diamondsCount)
    {
        // Compares against the total with bonus: for a 1200 total, 1201 hides the cell and 1200
        // keeps it shown.
        if (diamondsCount > recharge.Diamonds + recharge.Give)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    public void OnClick()
    {
        MusicTool.Instance.PlaySound();
        this.callback(this.recharge);
    }
}
