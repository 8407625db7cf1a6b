/*
 * Shows a popup of diamond recharge packs when the player lacks diamonds, and carries one purchase
 * from the button press to the reward display. Init builds the cells once from the recharge table
 * and asks ZalreVexAndriodMgr for localized prices. Later calls only refresh those cells. Buy
 * subscribes to the pay events and starts the payment. RechargeSucceed then waits five seconds and
 * posts the order to the server, and ReReward repeats that request while reNum allows. The
 * recharge and orderId fields hold the pending order across these asynchronous steps.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


using XLua;

/// <summary>
/// 钻石不足弹窗（表情用）
/// </summary>
[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class EnoughDiamondsPopup : MonoBehaviour
{
    public Text missTxt;                       //剩余钻石文本
    public DiamondUI diamondUI;                //钻石实例
    public RectTransform parentRt;             //Cell父节点
    public GameObject cellGo;                  //Cell实例
    public GameObject shadeGo;                 //遮罩实例
    public RectTransform content;              //内容节点

    private int diamondsCount;                 //钻石的数量
    private Action callback;                   //回调接口
    private string markID;                     //订单类型
    private string itemNum;                    //商品编号
    private ShopRechargeMeta recharge;         //充值对象
    private string orderId;                    //订单
    /// <summary>
    /// Set to 5 by RechargeSucceed and lowered by each ReReward call, so it bounds how many times
    /// the reward request is repeated.
    /// </summary>
    private int reNum;                         //重试次数
    private List<DiamondCell> cellList;        //Cell列表对象
    /// <summary>
    /// Holds the "a:b" segments of the last successful price query; it is only read inside
    /// LocalPrizeSuccess.
    /// </summary>
    private List<string> prizeInfoList;        //价格信息对象
    private List<ShopRechargeMeta> rechargeList;        //充值列表对象

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="diamonsCount">剩余钻石数量</param>
    public void Init(int diamonsCount, Action callback = null)
    {
        this.diamondsCount = diamonsCount;
        this.callback = callback;
        missTxt.text = diamonsCount.ToString();
        // rechargeList is null only before the first Init on this instance, so cells are created
        // and prices queried once; later opens reuse the cells and only refresh them against the
        // new shortfall.
        if (rechargeList == null)
        {
            prizeInfoList = new List<string>();
            InitCell();
            InitLocalPrize();
        }
        else
        {
            RefreshCell();
        }
        // Resets the content to a fixed offset on every open, so a previously scrolled list starts
        // from the same place.
        content.anchoredPosition = new Vector2(0, -84);
    }

    /// <summary>
    /// 初始化Cell
    /// </summary>
    private void InitCell()
    {
        // Drops the pack with GoodsId 7 and sorts the rest ascending by By; cells, price ids and
        // everything indexed later follow this order.
        rechargeList = ShopRechargeMeta.GetAll().Where((ShopRechargeMeta meta) => { return meta.GoodsId != 7; }).OrderBy((ShopRechargeMeta meta) => { return meta.By; }).ToList();
        cellList = new List<DiamondCell>();
        for (int i = 0; i < rechargeList.Count; i ++)
        {
            GameObject go = Instantiate(cellGo, parentRt);
            DiamondCell cell = go.GetComponent<DiamondCell>();
            // Each cell gets Buy as its click handler, so every pack purchase enters through the
            // same method.
            cell.Init(rechargeList[i], Buy);
            cellList.Add(cell);
            // Hands each cell the shortfall passed to Init.
            cell.HideCell(diamondsCount);
        }
    }

    /// <summary>
    /// 刷新
    /// </summary>
    private void RefreshCell()
    {
        foreach (DiamondCell cell in cellList)
        {
            cell.Refresh();
            cell.HideCell(diamondsCount);
        }
    }

    /// <summary>
    /// 初始化价格
    /// </summary>
    private void InitLocalPrize()
    {
        AddEventPrize();
        // Joins all GoogleplayIds with '-': ids a, b, c become "a-b-c". Index 0 is read directly,
        // so the filtered table must have at least one entry.
        string str = rechargeList[0].GoogleplayId;
        for (int i = 1; i < rechargeList.Count; i++)
        {
            str = str + "-" + rechargeList[i].GoogleplayId;
        }
        ZalreVexAndriodMgr.Instance.QuerySkuLocalPrice(str);
    }

    /// <summary>
    /// 查询价格成功
    /// </summary>
    /// <param name="str">本地化价格</param>
    private void LocalPrizeSuccess(string str)
    {
        // Unsubscribes first, so one query answer is handled only once.
        DelEventPrize();
        // Splits on '-' and then each segment on ':'; index 1 is passed first and index 0 second,
        // so "x:y" calls SetLocalPrize("y", "x").
        prizeInfoList = str.Split('-').ToList();
        for (int i = 0; i < prizeInfoList.Count; i++)
        {
            string[] infoStrArray = prizeInfoList[i].Split(':').ToArray();
            GlobalTools.SetLocalPrize(infoStrArray[1], infoStrArray[0]);
        }
    }

    /// <summary>
    /// 查询价格失败
    /// </summary>
    /// <param name="str"></param>
    private void LocalPrizeFail(string str)
    {
        // A failed query only removes the handlers; cells keep whatever price text they already
        // had.
        DelEventPrize();
    }

    /// <summary>
    /// 购买按钮
    /// </summary>
    /// <param name="meta">充值对象</param>
    private void Buy(ShopRechargeMeta meta)
    {
        shadeGo.SetActive(true);
        recharge = meta;
        // markID is the user id, '_' and a 14-digit timestamp, e.g. user 42 gives "42_" followed
        // by yyyyMMddHHmmss; it tags every later report of this purchase.
        markID = string.Format("{0}_{1:yyyyMMddHHmmss}", PlayerData.Instance.UserId, NetWork.Instance.SystemTime);
        string[] recharges = meta.GoogleplayId.Split('.').ToArray();
        // Keeps the last dot-separated part of the GoogleplayId, e.g. "a.b.pack3" gives "pack3".
        itemNum = recharges[recharges.Length - 1];
        NetWork.Instance.SendError(801, string.Format("{0}:{1}:{2}:{3}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), itemNum), 2);
        // The pay events are subscribed and the payment is started only when isTopUpTest is set.
        if (PlayerData.Instance.isTopUpTest)
        {
            AddEvent();
            // The first argument is "1" when a "debugMall" pref key exists or IsRecharge is false,
            // otherwise "0".
            ZalreVexAndriodMgr.Instance.StartNutsPay(PlayerPrefs.HasKey("debugMall") || !GlobalTools.IsRecharge ? "1" : "0", meta.GoogleplayId, "PAY_GOOGLE", string.Format("shoprecharge:{0}", meta.GoodsId));
        }
    }

    /// <summary>
    /// 充值成功
    /// </summary>
    /// <param name="str">"0-0/1-{1}-{2}", SubscriptionPhase, MarketingOptinPhase, OrderID</param>
    private void RechargeSucceed(string str)
    {
        // Removing all three pay handlers first means each Buy is answered by at most one of
        // success, cancel or fail.
        DelEvent();
        string[] strArr = str.Split('-');
        // Takes the third '-'-separated field, e.g. "0-1-ABC" gives order id "ABC".
        orderId = strArr[2];
        reNum = 5;
        NetWork.Instance.SendError(802, string.Format("{0}:{1}:{2}:{3}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), orderId), 2);
        if(FirstUIMgr.Instance.isActivityOpen)
        {
            PlayerData.Instance.Precision(recharge.Price);
        }
        // Waits 5 seconds of real time before the first reward request; failures after that go
        // through ReReward.
        StartCoroutine(Wait(5f, BuyDiamondSend));
    }

    /// <summary>
    /// 充值取消
    /// </summary>
    /// <param name="str">error message</param>
    private void RechargeCancel(string str)
    {
        shadeGo.SetActive(false);
        DelEvent();
        // Cancel reports reason 1 with an empty message, while RechargeFail reports reason 2 with
        // the store's error text.
        NetWork.Instance.SendError(805, string.Format("{0}:{1}:{2}:{3}:{4}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 1, string.Empty), 2);
    }

    /// <summary>
    /// 充值失败
    /// </summary>
    /// <param name="str">error message</param>
    private void RechargeFail(string str)
    {
        shadeGo.SetActive(false);
        NetWork.Instance.SendError(929, string.Empty, 1);
        DelEvent();
        NetWork.Instance.SendError(805, string.Format("{0}:{1}:{2}:{3}:{4}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 2, str), 2);
        CommonPopupMgr.Instance.ShowPopup(13055, 13056, 12001);
    }

    /// <summary>
    /// 发送购买钻石
    /// </summary>
    private void BuyDiamondSend()
    {
        // The server matches the grant by pack GoodsId and store order id, both kept from Buy and
        // RechargeSucceed.
        NormalInfoSend info = new NormalInfoSend
        {
            value = recharge.GoodsId,
            msg = orderId
        };
        string json = JsonUtility.ToJson(info);
        NetWork.Instance.NetWortRequest("recharge_reward", json, BuyDiamondBack);
    }

    /// <summary>
    /// 返回购买钻石
    /// </summary>
    /// <param name="back">返回信息</param>
    private void BuyDiamondBack(BackBean back)
    {
        // A null or empty reply counts as a failure and goes to ReReward like state 9529.
        if (back == null || string.IsNullOrEmpty(back.back))
        {
            ReReward();
        }
        else
        {
            NormalInfoBack data = JsonUtility.FromJson<NormalInfoBack>(back.back);

            MainUI.Instance.PassUpgrade = data.showView;
            // State 9529 retries, 9527 takes the normal reward path, and any other value goes to
            // FirstRecharge, which treats the state as a diamond amount.
            if (data.state == 9529)
            {
                ReReward();
            }
            else if(data.state == 9527)
            {
                shadeGo.SetActive(false);

                // Shift binds looser than subtraction, so this is 1 << (GoodsId - 1): GoodsId 3
                // gives 4, binary 100, marking that pack as bought in rech.
                long rInt = 1 << recharge.GoodsId - 1;
                PlayerData.Instance.rech |= rInt;
                PlayerData.Instance.GiftCount = 0;
                PlayerData.Instance.ReceiveRewardBackdata(data.reward);

                // 钻石
                NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}", orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 1), 2);
                // The popup is hidden first, then the award popup is shown; closing it runs the
                // caller's callback, such as EnoughPopup retrying its buy, or else
                // CheckPassUpgrade.
                MainUI.Instance.HidePopup(gameObject, () => 
                {
                    MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward, () =>
                    {
                        NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}", orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")), 2);
                        if (callback != null)
                        {
                            callback();
                        }
                        else
                        {
                            MainUI.Instance.CheckPassUpgrade();
                        }
                    }, false);
                });
            }
            else
            {
                FirstRecharge(data);
            }
        }
    }

    /// <summary>
    /// 重试
    /// </summary>
    private void ReReward()
    {
        // Trace: reNum starts at 5, so calls with 5 to 1 schedule a retry 3 s later and the next
        // failure, at 0, gives up; that is at most six requests per order.
        if (reNum > 0)
        {
            StartCoroutine(Wait(3f, BuyDiamondSend));
        }
        else
        {
            NetWork.Instance.SendError(928, string.Empty, 1);
            shadeGo.SetActive(false);

            // Giving up still marks the pack bit and clears GiftCount, then shows a notice instead
            // of a reward.
            long rInt = 1 << recharge.GoodsId - 1;
            PlayerData.Instance.rech |= rInt;
            PlayerData.Instance.GiftCount = 0;
            CommonPopupMgr.Instance.ShowPopup(13057, 13058, 12001);
        }
        reNum--;
    }

    private void FirstRecharge(NormalInfoBack data)
    {
        shadeGo.SetActive(false);
        long rInt = 1 << recharge.GoodsId - 1;
        PlayerData.Instance.rech |= rInt;
        PlayerData.Instance.GiftCount = 0;
        // The server state, nonzero here, is granted as a diamond-only reward before data.reward
        // is handled.
        RewardBean reward = new RewardBean { diamond = (int)data.state };
        PlayerData.Instance.ReceiveRewardBackdata(reward);

        // With a nonzero state the diamond award is shown first and data.reward is granted and
        // shown when it closes; with state 0 data.reward is granted at once and shown alone.
        if (data.state != 0)
        {
            NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}", orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 1), 2);
            MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(reward, () =>
            {
                NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}", orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")), 2);
                PlayerData.Instance.ReceiveRewardBackdata(data.reward);
                MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward, null, false);
            }, false);
        }
        else
        {
            PlayerData.Instance.ReceiveRewardBackdata(data.reward);

            NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}", orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 1), 2);
            MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward, () =>
            {
                NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}", orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")), 2);
            }, false);
        }
    }

    /// <summary>
    /// 添加事件
    /// </summary>
    private void AddEvent()
    {
        ZalreVexAndriodMgr.Instance.OnStartNutsPaySucceed += RechargeSucceed;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayCancel += RechargeCancel;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayFail += RechargeFail;
    }

    /// <summary>
    /// 移除事件
    /// </summary>
    private void DelEvent()
    {
        ZalreVexAndriodMgr.Instance.OnStartNutsPaySucceed -= RechargeSucceed;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayCancel -= RechargeCancel;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayFail -= RechargeFail;
    }

    /// <summary>
    /// 协程等待
    /// </summary>
    /// <param name="second">等待秒数</param>
    /// <param name="callback">回调</param>
    private IEnumerator Wait(float second, Action callback)
    {
        // Real-time wait, so the delay is unaffected by Time.timeScale.
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    /// <summary>
    /// 关闭按钮
    /// </summary>
    public void CloseBtn()
    {
        // Only the price-query handlers are removed here; the pay handlers are removed by
        // whichever pay callback arrives.
        DelEventPrize();
        MainUI.Instance.HidePopup(gameObject);
    }

    /// <summary>
    /// 添加事件
    /// </summary>
    private void AddEventPrize()
    {
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceSucceed += LocalPrizeSuccess;
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceFail += LocalPrizeFail;
    }

    /// <summary>
    /// 移除事件
    /// </summary>
    private void DelEventPrize()
    {
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceSucceed -= LocalPrizeSuccess;
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceFail -= LocalPrizeFail;
    }
}
