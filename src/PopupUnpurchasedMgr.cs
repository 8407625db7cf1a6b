/*
 * Runs the popup that offers furniture the shop view reports as missing. Init gathers the missing
 * ids from the view's model counts, shows the first one, and looks up the first shop slot that
 * still needs that item. It then moves the view to that slot, either after a short delay or when
 * the popup is closed, depending on the mission id. A buy click is rate-limited and passes through
 * activation and limited-sale checks before BuyOne checks currency and sends the request. On
 * success the callback marks the item owned, updates the view and closes the popup, going on to a
 * share popup or to view.OnFinish.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[XLua.ReflectionUse]
[XLua.Hotfix]
public class PopupUnpurchasedMgr : MonoBehaviour
{
    public RawImage itemImage;
    public Text itemName;
    public Image priceImage;
    public Text priceText;
    public Sprite sprGold;
    public Sprite sprDiamond;
    public GameObject Loading;

    ShopViewCore view;

    List<int> idList;

    public GameObject fingerGroup;

    FurnitureMeta meta;
    Slot slot;
    float oldTime;
    /// <summary>
    /// The order matters: InitUI sets meta, and InitSlot matches slots against meta.FurnitureId.
    /// </summary>
    public void Init(ShopViewCore view)
    {
        this.view = view;
        fingerGroup.SetActive(false);
        InitIdList();
        InitUI();
        InitSlot();
        // Below 30000 the jump to the slot happens here after a delay; at 30000 or above,
        // OnClickBack performs it instead.
        if (view.typeIconMeta.MissionId < 30000)
        {
            StartCoroutine(FindIndex());
        }
    }

    void InitIdList()
    {
        idList = new List<int>();

        var modelCount = view.shopViewModel.modelCount;

        foreach (var item in modelCount)
        {
            // The count is negated, so only negative model counts add entries. A count of -3 adds
            // the id three times, while zero or positive counts add nothing.
            int count = -view.shopViewModel.GetModelCount(item.Key);
            for (int i = 0; i < count; i++)
            {
                idList.Add(item.Key);
            }
        }
    }

    void InitUI()
    {
        // Needs at least one id; only the first id is shown and bought.
        meta = FurnitureMeta.Get(idList[0]);
        if (meta.PriceDiamond1 > 0)
        {
            priceImage.sprite = sprDiamond;
            priceText.text = meta.PriceDiamond1.ToString("N0");
        }
        else
        {
            priceImage.sprite = sprGold;
            priceText.text = meta.PriceDollar1.ToString("N0");
        }

        itemName.text = FurnitureNameMeta.GetName(meta.FurnitureNameId);

        itemImage.texture = null;
        Loading.SetActive(true);
        RemoteTextureManager.Instance.AddFuniturePicTask(meta.FurnitureFileName, itemImage.gameObject, (Texture2D tex) => {
            Loading.SetActive(false);
            itemImage.texture = tex;
        });
        // The finger hint appears only when the works count is below 4 and the player can afford
        // both prices.
        if (PlayerData.Instance.GetWorksCount() < 4 &&
            PlayerData.Instance.Gold >= meta.PriceDollar1 &&
            PlayerData.Instance.Diamond >= meta.PriceDiamond1)
        {
            fingerGroup.SetActive(true);
        }
    }

    void InitSlot()
    {
        foreach (var item in view.slotDic)
        {
            // Takes the first slot in dictionary order that still needs purchase and holds the
            // same furniture id.
            if (item.Value.needPurchase && item.Value.furnitureMeta != null && item.Value.furnitureMeta.FurnitureId == meta.FurnitureId)
            {
                slot = item.Value;
                break;
            }
        }
    }

    IEnumerator FindIndex()
    {
        // Realtime waiting keeps the 0.5 second delay independent of Time.timeScale.
        yield return new WaitForSecondsRealtime(0.5f);
        SkipToSolt();
    }

    //跳转
    void SkipToSolt()
    {
        // The filter is reset first, then the slot's type icon is selected, then the list scrolls
        // to the furniture.
        view.modelList.filtrateMgr.Reset();
        view.SelectSlot(slot.slotMeta.TypeIconId, true);
        view.ScrollToFurniture(slot.furnitureMeta.FurnitureId);
    }

    #region 按钮点击

    //购买home家具
    void BuyOne()
    {
        if (meta.PriceDiamond1 > PlayerData.Instance.Diamond)
        {
            // The popup receives the shortfall, for example a price of 50 against a balance of 30
            // gives 20. Its callback calls BuyOne again, so both balances are rechecked.
            MainUI.Instance.ShowPopup<EnoughDiamondsPopup>(true).Init(meta.PriceDiamond1 - PlayerData.Instance.Diamond, () => BuyOne());
            return;
        }
        if (meta.PriceDollar1 > PlayerData.Instance.Gold)
        {
            MainUI.Instance.ShowPopup<EnoughPopup>(true).Init(meta.PriceDollar1 - PlayerData.Instance.Gold, 0, 0, () => BuyOne(), null);
            return;
        }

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

    /// <summary>
    /// 购买Home家具成功返回
    /// </summary>
    /// <param name="bean"></param>
    private void BuyOneCallback(BackBean bean)
    {
        // Applies the reward data, marks the furniture owned and clears needPurchase on the slot
        // keyed by its type icon id before refreshing the view.
        var info = JsonUtility.FromJson<BuyInfoBack>(bean.back);

        PlayerData.Instance.ReceiveRewardBackdata(info.add, info.del);

        view.modelList.AddOwned(meta.FurnitureId);

        view.slotDic[slot.slotMeta.TypeIconId].needPurchase = false;
        view.UpdateBuddleImage();
        view.SelectSlot(0, true);
        // idList is not shrunk after a purchase, so this compares the count taken at Init. A
        // single missing item leads to the share popup; otherwise view.OnFinish runs once hiding
        // completes.
        if (idList.Count <= 1)
        {
            MainUI.Instance.HidePopup(gameObject, null, true, true);
            var popup = MainUI.Instance.ShowPopup<PopupShareMgr>(true);
            popup.Init(view);
        }
        else
        {
            MainUI.Instance.HidePopup(gameObject, () => {
                view.OnFinish();
            }, true, false);
        }
    }

    void NoActivate()
    {
        // Integer division groups indices 200 to 299, for example 201 / 100 = 2.
        if (meta.LimitedIndex / 100 == 2)
        {
            GuideMgr.Instance.LightHint(14053);
        }
        else
        {
            GuideMgr.Instance.LightHint(14018);
        }
    }

    #endregion

    void CheckLimited()
    {
        // Only 101, 102 and 103 are handled; any other nonzero index ends without buying.
        switch (meta.LimitedIndex)
        {
            case 101:
                CheckLimited101();
                break;
            case 102:
                CheckLimited102();
                break;
            case 103:
                CheckLimited103();
                break;
            default:
                break;
        }
    }

    //限时购买101
    void CheckLimited101()
    {
        long time = meta.GetFurnitureTimeRemaining();
        // A positive remaining time blocks the purchase and shows a hint. For example 90000000 is
        // not below 86400000, so hint 14021 gets 90000000 / 86400000 = 1. A remaining time of zero
        // or below proceeds to BuyOne.
        if (time > 0)
        {
            if (time < 86400000L)
            {
                GuideMgr.Instance.LightHint(string.Format(TextContentMeta.GetText(14020), time / 3600000L));
            }
            else
            {
                GuideMgr.Instance.LightHint(string.Format(TextContentMeta.GetText(14021), time / 86400000L));
            }
            return;
        }
        BuyOne();
    }
    //限时购买102
    void CheckLimited102()
    {
        // This index never buys; only the hint text depends on the id threshold.
        if (meta.FurnitureId >= 900000)
        {
            GuideMgr.Instance.LightHint(14031);
        }
        else
        {
            GuideMgr.Instance.LightHint(14019);
        }
    }
    //限时购买103
    void CheckLimited103()
    {
        // Builds the pool of allowed ids from every furniture-type activity that passes both
        // checks. The purchase goes ahead only if meta.FurnitureId is in that pool.
        var typeList = ActivitySpecialMeta.GetAll().Where(x => x.Type == Constants.ACTIVITY_TYPE_FURNITURE && x.IsFurnitureShelf() && x.IsFurnitureObtained()).ToList();

        if (typeList.Count == 0 )
        {
            GuideMgr.Instance.LightHint(14019);
            return;
        }
        List<int> furList =new List<int>();
        for (int i = 0; i < typeList.Count; i++)
        {
            furList.AddRange(typeList[i].LImitFurnitureID);
        }

        if (!furList.Contains(meta.FurnitureId))
        {
            GuideMgr.Instance.LightHint(14019);
            return;
        }

        BuyOne();
    }

    public void OnClickBuy()
    {
        // oldTime holds the earliest time the next click is accepted. A click at 5.2 sets it to
        // 6.2, so a click at 5.9 is ignored.
        if (Time.time < oldTime)
        {
            return;
        }
        oldTime = Time.time + 1;
        MusicTool.Instance.PlaySound();
        // An IsActivate value of 0 only shows a hint; nothing is bought.
        if (meta.IsActivate == 0)
        {
            NoActivate();
        }
        else
        {
            if(meta.LimitedIndex!= 0) 
            {
                CheckLimited();
            }
            else
            {
                BuyOne();
            }
        }
    }


    public void OnClickBack()
    {
        MusicTool.Instance.PlaySound();
        view.HandShowCtrl();
        MainUI.Instance.HidePopup(gameObject, null, true, true);
        // The counterpart of the delayed jump in Init, used for mission ids of 30000 and above.
        if (view.typeIconMeta.MissionId >= 30000)
        {
            SkipToSolt();
        }
    }

    private void OnDisable()
    {
        // Cancels the large-image task keyed by itemImage's GameObject, and is skipped when no
        // manager instance exists.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(itemImage.gameObject);
        }
    }
}
