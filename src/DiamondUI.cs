/*
 * Runs the diamond recharge shop: one DiamondCell per ShopRechargeMeta except GoodsId 7, a local
 * store price lookup on first open, and purchases driven from a cell click through the
 * ZalreVexAndriodMgr payment events to the server's recharge_reward request. The fields recharge,
 * markID, itemNum, orderId and reNum hold a single purchase at a time, so a new Buy overwrites
 * them. shadeGo is turned on in Buy and turned off on cancel, fail, final retry or a handled
 * reward. Each stage reports a numbered SendError event with the mark or order id, the user id and
 * the server time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using DG.Tweening;
using XLua;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class DiamondUI : MonoBehaviour
{
    public RectTransform parentRt;

    public GameObject cellGo;

    public GameObject shadeGo;

    private List<ShopRechargeMeta> rechargeList;

    private List<DiamondCell> cellList;

    private ShopRechargeMeta recharge;

    private string orderId;

    private int reNum;

    private string markID;

    private string itemNum;

    public void Init()
    {
        // rechargeList stays null until the first Init; InitLocalPrize must follow InitCell
        // because it reads rechargeList.
        if (this.rechargeList == null)
        {
            this.InitCell();
            this.InitLocalPrize();
        }
        else
        {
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
        // Offers are sorted by By, so cell order under parentRt follows By.
        this.rechargeList = ShopRechargeMeta.GetAll().Where(meta => meta.GoodsId != 7).OrderBy(meta => meta.By).ToList();
        this.cellList = new List<DiamondCell>();
        for (int i = 0; i < this.rechargeList.Count; i++)
        {
            GameObject cellGameObject = GameObject.Instantiate(this.cellGo, this.parentRt);
            DiamondCell cell = cellGameObject.GetComponent<DiamondCell>();
            cell.Init(this.rechargeList[i], Buy);
            this.cellList.Add(cell);
        }
    }

    /// <summary>
    /// 初始化本地化货币价格
    /// </summary>
    private void InitLocalPrize()
    {
        this.AddEventPrize();
        // Joins all GoogleplayIds with "-", e.g. a, b, c gives "a-b-c"; reading index 0 requires a
        // non-empty list. The handlers are attached before the query is issued.
        string str = this.rechargeList[0].GoogleplayId;
        for (int i = 1; i < rechargeList.Count; i++)
        {
            str += "-" + this.rechargeList[i].GoogleplayId;
        }

        ZalreVexAndriodMgr.Instance.QuerySkuLocalPrice(str);
    }

    private void LocalPrizeSuccess(string str)
    {
        this.DelEventPrize();
        // Expects "-"-separated "x:y" pairs; each pair is stored with the part after the colon as
        // the first argument and the part before it as the second. Handlers are removed first so
        // only one reply is processed.
        string[] arr = str.Split('-').ToArray();
        for (int i = 0; i < arr.Length; i++)
        {
            string[] temStr = arr[i].Split(':').ToArray();
            GlobalTools.SetLocalPrize(temStr[1], temStr[0]);
        }
    }

    private void LocalPrizeFail(string str)
    {
        this.DelEventPrize();
    }

    private void RefreshCell()
    {
        foreach (var cell in cellList)
        {
            cell.Refresh();
        }
    }

    private void Buy(ShopRechargeMeta meta)
    {
        this.shadeGo.SetActive(true);
        this.recharge = meta;
        // markID is the user id, "_" and the server time as 14 digits, and it tags every report
        // for this purchase.
        this.markID = string.Format("{0}_{1:yyyyMMddHHmmss}", PlayerData.Instance.UserId, NetWork.Instance.SystemTime);
        string[] strs = meta.GoogleplayId.Split('.').ToArray();
        // itemNum is the last dot-separated segment of GoogleplayId, e.g. "x.y.100" gives "100".
        this.itemNum = strs[strs.Length - 1];
        NetWork.Instance.SendError(801, string.Format("{0}:{1}:{2}:{3}", this.markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), this.itemNum), 2);
        // Payment is started, and its handlers attached, only when isTopUpTest is true.
        if (PlayerData.Instance.isTopUpTest)
        {
            this.AddEvent();
            // The first argument is "1" when a debugMall pref key exists or IsRecharge is false,
            // otherwise "0"; the last argument is "shoprecharge:" followed by GoodsId.
            ZalreVexAndriodMgr.Instance.StartNutsPay(PlayerPrefs.HasKey("debugMall") || !GlobalTools.IsRecharge ? "1" : "0", meta.GoogleplayId, "PAY_GOOGLE", string.Format("shoprecharge:{0}", meta.GoodsId));
        }
    }

    private void RechargeSucceed(string str)
    {
        // Detaching first means each payment result is handled once.
        this.DelEvent();
        string[] res = str.Split('-');
        // The order id is the third "-"-separated segment of the success string.
        this.orderId = res[2];
        // Retry budget for the reward request, which is first sent after a 5 second wait.
        this.reNum = 5;
        NetWork.Instance.SendError(802, string.Format("{0}:{1}:{2}:{3}", this.markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), this.orderId), 2);
        if (FirstUIMgr.Instance.isActivityOpen)
        {
            PlayerData.Instance.Precision(recharge.Price);
        }
        StartCoroutine(Wait(5f, BuyDiamondSend));
    }

    private void RechargeCancel(string str)
    {
        this.shadeGo.SetActive(false);
        this.DelEvent();
        NetWork.Instance.SendError(805, string.Format("{0}:{1}:{2}:{3}:{4}", this.markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 1, string.Empty), 2);
    }

    private void RechargeFail(string str)
    {
        this.shadeGo.SetActive(false);
        NetWork.Instance.SendError(929, string.Empty, 1);
        this.DelEvent();
        NetWork.Instance.SendError(805, string.Format("{0}:{1}:{2}:{3}:{4}", this.markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 2, str), 2);
        CommonPopupMgr.Instance.ShowPopup(13055, 13056, 12001);
    }

    private void BuyDiamondSend()
    {
        // Sends the goods id and the store order id for the server to settle.
        NormalInfoSend send = new NormalInfoSend() { value = recharge.GoodsId, msg = orderId };
        string back = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("recharge_reward", back, this.BuyDiamondBack);
    }

    private void BuyDiamondBack(BackBean back)
    {
        // A missing or empty reply counts as a failed attempt and goes to the retry logic.
        if (back==null||string.IsNullOrEmpty(back.back))
        {
            this.ReReward();
            return;
        }
        NormalInfoBack root = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // showView is stored before branching so CheckPassUpgrade, run when the awards popup
        // closes, can read it.
        MainUI.Instance.PassUpgrade = root.showView;
        switch (root.state)
        {
            // 9529 retries and 9527 grants root.reward; any other state goes to FirstRecharge,
            // which treats the state as a diamond amount.
            case 9529:
                ReReward();
                break;
            case 9527:
                this.shadeGo.SetActive(false);
                // Marks this goods id as bought by setting bit GoodsId-1, since subtraction binds
                // tighter than the shift: GoodsId 3 gives 1 << 2 = 4. The shift is done in int and
                // then widened to long.
                long flag = (long)(1 << recharge.GoodsId - 1);
                PlayerData.Instance.rech = PlayerData.Instance.rech | flag;
                PlayerData.Instance.GiftCount = 0;
                PlayerData.Instance.ReceiveRewardBackdata(root.reward, null);
                NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}", this.orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 1), 2);
                // The 804 report and CheckPassUpgrade run only when the awards popup invokes its
                // callback.
                MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(root.reward, (() =>
                {
                    NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}", this.orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")), 2);
                    MainUI.Instance.CheckPassUpgrade();
                }));
                this.RefreshCell();
                break;
            default:
                FirstRecharge(root);
                break;
        }
    }

    private void ReReward()
    {
        // Trace: reNum is 5 after payment success, and each call with reNum above zero schedules
        // another request after 3 seconds. That gives up to five retries (reNum 5, 4, 3, 2, 1)
        // after the first request. At 0 it stops, marks the goods as bought locally without a
        // server reward and shows a popup.
        if (reNum > 0)
        {
            StartCoroutine(Wait(3f, BuyDiamondSend));
        }
        else
        {
            NetWork.Instance.SendError(928, string.Empty, 1);
            this.shadeGo.SetActive(false);
            long flag = (long)(1 << recharge.GoodsId - 1);
            PlayerData.Instance.rech = PlayerData.Instance.rech | flag;
            PlayerData.Instance.GiftCount = 0;
            this.RefreshCell();
            CommonPopupMgr.Instance.ShowPopup(13057, 13058, 12001);
        }
        // The decrement runs in both branches, so after giving up reNum ends at -1.
        reNum--;
    }

    private void FirstRecharge(NormalInfoBack data)
    {
        this.shadeGo.SetActive(false);
        long flag = (long)(1 << recharge.GoodsId - 1);
        PlayerData.Instance.rech = PlayerData.Instance.rech | flag;
        PlayerData.Instance.GiftCount = 0;
        this.RefreshCell();
        // 根据礼包返回钻石
        RewardBean rb = new RewardBean() { diamond = (int)data.state };
        PlayerData.Instance.ReceiveRewardBackdata(rb, null);
        // A nonzero state shows the diamond popup first and grants data.reward only when it
        // closes, chaining a second popup; with zero, the reward is granted at once and shown in a
        // single popup.
        if (data.state != 0L)
        {
            NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}", this.orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 1), 2);
            MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(rb, (() =>
            {
                NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}", this.orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")), 2);
                PlayerData.Instance.ReceiveRewardBackdata(data.reward, null);
                MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(data.reward, null);
            }));
        }
        else
        {
            PlayerData.Instance.ReceiveRewardBackdata(data.reward, null);
            NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}", this.orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 1), 2);
            MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(data.reward, (() =>
            {
                NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}", this.orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")), 2);
            }));
        }
    }

    private void AddEvent()
    {
        ZalreVexAndriodMgr.Instance.OnStartNutsPaySucceed += this.RechargeSucceed;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayCancel += this.RechargeCancel;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayFail += this.RechargeFail;
    }

    private void DelEvent()
    {
        ZalreVexAndriodMgr.Instance.OnStartNutsPaySucceed -= this.RechargeSucceed;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayCancel -= this.RechargeCancel;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayFail -= this.RechargeFail;
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale; a coroutine started here stops if this
    /// GameObject is deactivated, so a pending request would not be sent.
    /// </summary>
    IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    #region 保底价格

    private void AddEventPrize()
    {
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceSucceed += this.LocalPrizeSuccess;
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceFail += this.LocalPrizeFail;
    }

    private void DelEventPrize()
    {
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceSucceed -= this.LocalPrizeSuccess;
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceFail -= this.LocalPrizeFail;
    }

    /// <summary>
    /// Detaching on disable keeps a price reply that arrives after the shop is hidden from reaching
    /// this instance.
    /// </summary>
    private void OnDisable()
    {
        this.DelEventPrize();
    }
    #endregion
}
