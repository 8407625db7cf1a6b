/*
 * Builds the energy exchange list once from the shop exchange table and turns a chosen offer into
 * a server purchase. The first Init creates one PowerCell per offer, and later calls only refresh
 * the existing cells. Each cell reports clicks to Buy, which asks for confirmation through the
 * shared purchase popup. Confirming sends a buy_normal request, and its reply updates player data
 * and shows the rewards. ToTop and Clean are empty, so tab switches and closing leave this panel's
 * cells in place.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XLua;

/// <summary>
/// 能量兑换面板
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class PowerUI : MonoBehaviour
{

    public RectTransform parentRt;
    public GameObject cellGo;
    private List<ShopConvertMeta> convertList;
    private List<PowerCell> cellList;

    public void Init()
    {
        // convertList doubles as the built-once flag, since it is null only before the first
        // InitCell.
        if (convertList == null)
        {
            InitCell();
        }
        else
        {
            RefreshCell();
        }
    }

    public void ToTop()
    {
        
    }

    public void Clean()
    {
        
    }

    private void InitCell()
    {
        // Only entries with Type 2 are kept, sorted ascending by By, which sets the order of the
        // cells under parentRt.
        convertList = ShopConvertMeta.GetAll().Where(meta => meta.Type == 2).OrderBy(meta => meta.By).ToList();
        cellList = new List<PowerCell>();
        foreach (ShopConvertMeta meta in convertList)
        {
            GameObject go = Instantiate(cellGo, parentRt);
            PowerCell cell = go.GetComponent<PowerCell>();
            cell.Init(meta, Buy);
            cellList.Add(cell);
        }
    }

    private void RefreshCell()
    {
        foreach (PowerCell cell in cellList)
        {
            cell.Refresh();
        }
    }
    
    private void Buy(ShopConvertMeta meta)
    {
        CommonPopupMgr.Instance.BuyPower(
            meta.Diamonds, meta.Num, 
            () => { BuyNormalSend(meta); },
            null);
    }

    private void BuyNormalSend(ShopConvertMeta meta)
    {
        List<string> list = new List<string>();
        list.Add(meta.GoodsId.ToString());
        // Requests a quantity of 1 of this single goods id.
        NormalListSend dataSend = new NormalListSend
        {
            value = 1,
            ids = list
        };
        string dataJson = JsonUtility.ToJson(dataSend);
        NetWork.Instance.NetWortRequest("buy_normal", dataJson, BuyNormalBack);
    }

    private void BuyNormalBack(BackBean back)
    {
        BuyInfoBack data = JsonUtility.FromJson<BuyInfoBack>(back.back);
        // The reply's add and del lists go into the player data before the rewards popup shows the
        // added items.
        PlayerData.Instance.ReceiveRewardBackdata(data.add,data.del);
        MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(data.add, null, false);
    }
    
}
