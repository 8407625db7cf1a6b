/*
 * Lists the cash-conversion offers from ShopConvertMeta with Type 1, sorted by By, one CashCell
 * each. A purchase goes from a cell through a confirmation popup, then a buy_normal request, then
 * a reward popup. Init builds the cells only once, and later calls only refresh them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class CashUI : MonoBehaviour
{
    public RectTransform parentRt;

    public GameObject cellGo;

    private List<ShopConvertMeta> convertList;
    private List<CashCell> cellList;

    public void Init()
    {
        // convertList also marks whether the cells exist: it stays null until InitCell runs, so a
        // second Init refreshes the existing cells instead of instantiating a duplicate set under
        // parentRt.
        if (this.convertList == null) {
            this.InitCell();
        } else {
            this.RefreshCell();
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
        this.convertList = ShopConvertMeta.GetAll().Where(meta => meta.Type == 1).OrderBy(meta => meta.By).ToList();
        this.cellList = new List<CashCell>();
        foreach (var convertmeta in convertList)
        {
            GameObject cellGameObject = GameObject.Instantiate(this.cellGo, parentRt);
            CashCell cell = cellGameObject.GetComponent<CashCell>();
            // Buy is handed to each cell as its purchase callback, which takes the ShopConvertMeta
            // to buy.
            cell.Init(convertmeta, this.Buy);
            this.cellList.Add(cell);
        }
    }

    private void RefreshCell()
    {
        foreach (var cell in cellList)
        {
            cell.Refresh();
        }
    }

    private void Buy(ShopConvertMeta meta)
    {
        // The request is sent only from the popup's confirm callback, which captures meta so the
        // confirmed offer is the one sent.
        CommonPopupMgr.Instance.BuyCash(meta.Diamonds, meta.Num, () => { this.BuyNormalSend(meta); });
    }

    private void BuyNormalSend(ShopConvertMeta meta)
    {
        List<string> ids = new List<string>();
        ids.Add(meta.GoodsId.ToString());
        // Sends the single goods id with value 1.
        NormalListSend send = new NormalListSend() { value = 1, ids = ids };
        string back = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("buy_normal", back, this.BuyNormalBack);
    }

    private void BuyNormalBack(BackBean back)
    {
        BuyInfoBack root = JsonUtility.FromJson<BuyInfoBack>(back.back);
        // Applies the added and removed items to player data before the awards popup shows the
        // added part.
        PlayerData.Instance.ReceiveRewardBackdata(root.add, root.del);
        MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(root.add, null);
    }
}
