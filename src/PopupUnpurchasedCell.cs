/*
 * Lists one furniture item from a purchase popup: it shows a thumbnail, a shortened name and one
 * price, and buys a single unit when clicked. Init must run first, because it sets the manager and
 * the furniture meta that RefreshPrice, BuyOne and the purchase callback all read.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[XLua.ReflectionUse]
[XLua.Hotfix]
public class PopupUnpurchasedCell : MonoBehaviour
{
    public RawImage rawPhoto;
    public Text txtName;
    public Text txtPrice;
    public GameObject goldGo;
    public GameObject goldRedGo;
    public GameObject diamondGo;
    public GameObject diamondRedGo;
    public GameObject loadingGo;
    PopupUnpurchasedMgr mgr;
    /// <summary>
    /// Set once in Init from the id. Every later price check and request reads it.
    /// </summary>
    FurnitureMeta meta;

    public void Init(PopupUnpurchasedMgr mgr, int id)
    {
        this.mgr = mgr;

        meta = FurnitureMeta.Get(id);

        // The loading marker stays visible until the thumbnail callback hides it and assigns the
        // texture. The image's GameObject is passed as the task key that OnDisable later cancels.
        loadingGo.SetActive(true);
        RemoteTextureManager.Instance.AddFunitureSmallPicTask(meta.FurnitureFileName, rawPhoto.gameObject, (Texture2D tex) => {
            loadingGo.SetActive(false);
            rawPhoto.texture = tex;
        });
        string name = FurnitureNameMeta.GetName(meta.FurnitureNameId);
        // Names shorter than 10 characters are shown whole. Longer ones keep their first 8
        // characters plus "...", so a 12-character name becomes 8 characters and the ellipsis.
        txtName.text = name.Length < 10 ? name : $"{name.Substring(0, 8)}...";
        RefreshPrice();
    }

    public void RefreshPrice()
    {
        // A positive diamond price always wins, and the gold price is shown only when the diamond
        // price is zero or below. Both red variants are always hidden here.
        if (meta.PriceDiamond1 > 0)
        {
            goldGo.SetActive(false);
            goldRedGo.SetActive(false);
            diamondGo.SetActive(true);
            diamondRedGo.SetActive(false);
            txtPrice.text = meta.PriceDiamond1.ToString("N0");
        }
        else
        {
            goldGo.SetActive(true);
            goldRedGo.SetActive(false);
            diamondGo.SetActive(false);
            diamondRedGo.SetActive(false);
            txtPrice.text = meta.PriceDollar1.ToString("N0");
        }
    }

    private void BuyOne()
    {
        // Diamonds are checked before gold. When either balance is short, a popup is shown and the
        // method returns without sending anything; its confirm action opens RechargeMgr on the
        // matching currency.
        if (meta.PriceDiamond1 > PlayerData.Instance.Diamond)
        {
            CommonPopupMgr.Instance.ShowPopup(13062, 13063, 12001, 12002, () => {
                var popup = MainUI.Instance.ShowPopup<RechargeMgr>(true);
                popup.Init();
                popup.OnClickDiam(true);
            }, null);
            return;
        }
        if (meta.PriceDollar1 > PlayerData.Instance.Gold)
        {
            CommonPopupMgr.Instance.ShowPopup(13064, 13065, 12001, 12002, () => {
                var popup = MainUI.Instance.ShowPopup<RechargeMgr>(true);
                popup.Init();
                popup.OnClickCash(true);
            }, null);
            return;
        }
        // The request carries a one-element id list with value 0.
        List<string> ids = new List<string>();
        ids.Add(meta.FurnitureId.ToString());
        NormalListSend send = new NormalListSend
        {
            value = 0,
            ids = ids
        };
        string json = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("buy_normal", json, BuyOneCallback);
    }

    private void BuyOneCallback(BackBean bean)
    {
        // Only the player's balances and items are updated from the add and del lists; no view
        // state changes here.
        var info = JsonUtility.FromJson<BuyInfoBack>(bean.back);

        PlayerData.Instance.ReceiveRewardBackdata(info.add, info.del);
    }

    public void OnClickBuy()
    {
        MusicTool.Instance.PlaySound();
        BuyOne();
    }



    private void OnDisable()
    {
        // The cancel is skipped when no manager instance exists.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
        }
    }
}
