/*
 * Runs a special-offer gift popup. Init fills the price labels, image and timer from an
 * ActivitySpecialMeta. One frame later it shows the popup, starts a countdown that ticks each
 * second and asks the store manager for a localized SKU price. A buy tap logs an event, subscribes
 * to the payment callbacks and starts payment. On success it waits five seconds, then posts
 * "special_reward" and retries every three seconds on an empty or 9529 reply. A 9527 reply applies
 * the reward, hides this popup and opens the awards popup. Handlers are subscribed just before
 * each store request and unsubscribed first thing in each handler.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 礼包
/// </summary>
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class ActivitySpecialMgr : MonoBehaviour
{
    //背景图片
    [SerializeField]
    private RawImage panelImg;
    //购买价格
    [SerializeField]
    private Text enterText;
    //总价
    [SerializeField]
    private Text totalText;
    //活动剩余时间
    [SerializeField]
    private Text timeLabel;
    //活动剩余时间背景
    [SerializeField]
    private Image timeImg;
    //遮罩
    [SerializeField]
    private GameObject shadeGo;

    //活动参数
    [SerializeField]
    private ActivitySpecialMeta specialMeta;

    /// <summary>
    /// Retry budget for the reward request: set to 5 on payment success and lowered by one on every
    /// ReReward call.
    /// </summary>
    private int reNum;
    /// <summary>
    /// Third '-'-separated field of the payment success string; sent as the reward request message
    /// and in events 802, 803 and 804.
    /// </summary>
    private string orderId;
    /// <summary>
    /// Run when the popup closes through CloseBtn, through the activity-ended popup or after a
    /// reward; if it is null after a reward, CheckPassUpgrade runs instead.
    /// </summary>
    private System.Action callback;

    /// <summary>
    /// Trace id "UserId_yyyyMMddHHmmss", rebuilt on each active buy tap and sent in events 801, 802
    /// and 805.
    /// </summary>
    private string markID;
    /// <summary>
    /// Last '.'-segment of the SKU id, e.g. "a.b.gift3" gives "gift3".
    /// </summary>
    private string itemNum;

    //默认价格
    private string defultPrice;

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="callback"></param>
    public void Init(ActivitySpecialMeta meta, System.Action callback = null)
    {
        this.callback = callback;

        specialMeta = meta;
        this.gameObject.SetActive(true);
        // Para[0] is a price in cents: "499" gives "US$4.99".
        defultPrice = string.Format("US${0:F2}", (float.Parse(specialMeta.Para[0]) * 0.01f));
        //获取本地化商品价格
        enterText.text = (GlobalTools.GetLocalPrize(specialMeta.Para[1]) == null ? defultPrice : GlobalTools.GetLocalPrize(specialMeta.Para[1]));
        // The label still equals the fallback only when no localized price was cached, and only
        // then is the total line shown.
        if (enterText.text == defultPrice)
        {
            totalText.gameObject.SetActive(true);
            // TotalValue is in cents as well, so 1999 shows as text 11315 followed by "$19.99".
            totalText.text = string.Format("{0} ${1:F2}", TextContentMeta.GetText(11315), specialMeta.TotalValue * 0.01f);
        }
        else
        {
            totalText.gameObject.SetActive(false);
        }
        //读取本地图片
        panelImg.texture = LoadImg("Acitivty/" + specialMeta.Pic);

        //计时器颜色重置
        timeLabel.color = new Color(0.2901961f, 0.2901961f, 0.2901961f);
        // Grey reset undoes the red last-day color that an earlier showing may have set.
        timeImg.color = new Color(0.2901961f, 0.2901961f, 0.2901961f);
        // Zero scale keeps the panel invisible until ShowPopup runs in the coroutine.
        this.transform.localScale = Vector3.zero;
        StartCoroutine(updateOneFrame());
    }

    /// <summary>
    /// 一帧后显示窗口
    /// </summary>
    /// <returns></returns>
    private IEnumerator updateOneFrame()
    {
        // Showing is deferred to the end of the frame, after all of Init's setup.
        yield return new WaitForEndOfFrame();
        MainUI.Instance.ShowPopup<ActivitySpecialMgr>();

        InitTime();
        // Only fills the GlobalTools price cache; the label set in Init is not refreshed, so a
        // newly fetched price shows on a later Init.
        InitLocalPrize();
    }

    /// <summary>
    /// 倒计时
    /// </summary>
    private void InitTime()
    {
        // Remaining time in milliseconds; when it is negative the label is left as it was and no
        // further tick is scheduled.
        long ms = specialMeta.GetMissionTimeRemaining(PlayerData.Instance.SpecLoginTime);
        if (ms >= 0)
        {
            // Example: 90,061,000 ms is 1 day with 3,661,000 left, which is 1 hour with 61,000
            // left, so the label reads "1d 01h 01m 01s".
            long day = ms / (1000 * 60 * 60 * 24);
            long hour = ms % (1000 * 60 * 60 * 24) / (1000 * 60 * 60);
            long minute = ms % (1000 * 60 * 60) / (1000 * 60);
            long second = ms % (1000 * 60) / (1000);
            timeLabel.text = String.Format("{0}d {1}h {2}m {3}s",day, hour.ToString().PadLeft(2, '0'), minute.ToString().PadLeft(2, '0'), second.ToString().PadLeft(2, '0'));
            // Re-runs itself after one real-time second for as long as time remains.
            StartCoroutine(Wait(1, InitTime));
        }
        // At 86,400,000 ms or less, including negative values after the end, the timer and its
        // background turn red.
        if (ms<=(60 * 60 * 24 * 1000))
        {
            //改变颜色
            timeLabel.color = new Color(0.9764706f, 0.37254903f, 0.38431373f);
            timeImg.color = new Color(0.9764706f, 0.37254903f, 0.38431373f);
        }
    }

    /// <summary>
    /// 加载图片
    /// </summary>
    private Texture2D LoadImg(string imgName)
    {
        // The ".jpg" extension is added here, so callers pass the path without it.
        string fileName = imgName + ".jpg";
        WWW iTunesAccountAssethttp = GlobalTools.GetLocalAsset(fileName,true);
        // Spins on isDone so that the texture exists before returning; the calling frame waits for
        // the load.
        while (!iTunesAccountAssethttp.isDone) { }
        return iTunesAccountAssethttp.texture;
    }

    //初始化本地化价格
    private void InitLocalPrize()
    {
        //订阅本地化价格回调
        AddEventPrize();

        //本地化价格
        string id = specialMeta.Para[1];
        // The answer arrives through LocalPrizeSuccess or LocalPrizeFail, which were subscribed
        // just above.
        ZalreVexAndriodMgr.Instance.QuerySkuLocalPrice(id);
    }

    //获取价格成功
    private void LocalPrizeSuccess(string str)//data = 价格 : id - 价格 : id
    {
        DelEventPrize();
        // Payload is "price:id" pairs joined by '-'; e.g. "$4.99:sku.a-$9.99:sku.b" caches two
        // prices keyed by SKU id.
        string[] strs = str.Split('-').ToArray<string>();
        for(int i = 0; i < strs.Length; i++)
        {
            string[] ids = strs[i].Split(':').ToArray<string>();
            GlobalTools.SetLocalPrize(ids[1], ids[0]);
        }      
    }

    //获取价格失败
    private void LocalPrizeFail(string str)
    {
        DelEventPrize();
    }

    /// <summary>
    /// 购买
    /// </summary>
    public void OnClickBuy()
    {
        MusicTool.Instance.PlaySound();
        // Payment starts only inside the activity window. After the end, a popup offers to close
        // this one. The shade below is turned on in every case.
        if (specialMeta.IsActivityNow(PlayerData.Instance.SpecLoginTime))
        {
            //购买打点markID,域名pid,时间time,物品item
            markID = string.Format("{0}_{1:yyyyMMddHHmmss}", PlayerData.Instance.UserId, NetWork.Instance.SystemTime);
            string[] ids = specialMeta.Para[1].Split('.').ToArray();
            itemNum = ids[ids.Length - 1];

            // Event 801 records markID, user, time and itemNum before payment starts.
            NetWork.Instance.SendError(801, string.Format("{0}:{1}:{2}:{3}"
                            , markID
                            , PlayerData.Instance.UserId
                            , NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")//时间
                            , itemNum
                            ), 2);

            AddEvent();
            // The first argument is "1" when the debugMall pref exists or GlobalTools.IsRecharge
            // is false, otherwise "0". The last argument tags the order with the activity id.
            ZalreVexAndriodMgr.Instance.StartNutsPay((PlayerPrefs.HasKey("debugMall") || !GlobalTools.IsRecharge) ? "1" : "0", specialMeta.Para[1] + "", "PAY_GOOGLE", string.Format("activityspecial:{0}", specialMeta.ActivityID));
        }
        else if (specialMeta.IsActivityEnd(PlayerData.Instance.SpecLoginTime))
        {
            CommonPopupMgr.Instance.ShowPopup(13089, 13090, 12001, () => {
                //返回地图界面
                MusicTool.Instance.PlaySound();
                MainUI.Instance.HidePopup(gameObject, (Action)callback, true);
            });
        }
        // The shade blocks input while payment is pending; the cancel and fail handlers and the
        // reward paths hide it again.
        shadeGo.SetActive(true);
    }

    //充值成功
    private void RechargeSucceed(string str)
    {
        DelEvent();

        // The success string is '-'-separated, with the order id as its third field.
        string[] strs = str.Split('-');
        orderId = strs[2];
        reNum = 5;
        NetWork.Instance.SendError(802, string.Format("{0}:{1}:{2}:{3}"
                    , markID
                    , PlayerData.Instance.UserId
                    , NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")//时间
                        , orderId
                    ), 2);
        if (FirstUIMgr.Instance.isActivityOpen)
        {
            // Para[0], the price in cents, is added to GetAccruingCoin only while FirstUIMgr
            // reports the activity as open.
            PlayerData.Instance.GetAccruingCoin += int.Parse(specialMeta.Para[0]);
        }
        // The first reward request goes out 5 seconds after payment success.
        StartCoroutine(Wait(5, BuyGiftSend));
    }

    //充值取消
    private void RechargeCancel(string str)
    {
        DelEvent();
        shadeGo.SetActive(false);
        NetWork.Instance.SendError(805, string.Format("{0}:{1}:{2}:{3}:{4}"
                        , markID
                        , PlayerData.Instance.UserId
                        , NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")//时间
                        , 1
                        , string.Empty
                        ), 2);
    }

    //充值失败
    private void RechargeFail(string str)
    {
        DelEvent();
        //商店价格获取次数
        NetWork.Instance.SendError(929, string.Empty, 1);
        shadeGo.SetActive(false);
        NetWork.Instance.SendError(805, string.Format("{0}:{1}:{2}:{3}:{4}"
                        , markID
                        , PlayerData.Instance.UserId
                        , NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")//时间
                        , 2
                        , str
                        ), 2);
        //没有匹配到商品
        CommonPopupMgr.Instance.ShowPopup(13055, 13056);
    }

    /// <summary>
    /// 加钱
    /// </summary>
    public void BuyGiftSend()
    {
        // The body sends ActivityID as value and the order id as msg.
        NormalInfoSend sendValue = new NormalInfoSend
        {
            value = specialMeta.ActivityID,
            msg = orderId
        };
        string postData = JsonUtility.ToJson(sendValue);
        NetWork.Instance.NetWortRequest("special_reward", postData, BuyGiftBack);
    }

    /// <summary>
    /// 加钱返回
    /// </summary>
    private void BuyGiftBack(BackBean back)
    {
        // A missing or empty reply is handled like state 9529: another attempt through ReReward.
        if (back == null || string.IsNullOrEmpty(back.back))
        {
            ReReward();
        }
        else
        {
            NormalInfoBack data = JsonUtility.FromJson<NormalInfoBack>(back.back);
            // PassUpgrade is taken from every parsed reply, before the state is checked.
            MainUI.Instance.PassUpgrade = data.showView;
            if (data.state == 9529)
            {
                ReReward();
            }
            else if (data.state == 9527)
            {
                shadeGo.SetActive(false);

                // SpecReceiveNum is set to 1 on a 9527 reply, before the reward is applied.
                PlayerData.Instance.SpecReceiveNum = 1;
                PlayerData.Instance.ReceiveRewardBackdata(data.reward);

                NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}"
                        , orderId
                        , PlayerData.Instance.UserId
                        , NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")//时间
                        , 1
                        ), 2);

                // The awards popup opens inside the hide completion. The callback or
                // CheckPassUpgrade then runs right away, not when the awards popup closes. Event
                // 804 is sent from the callback given to AwardsPopupMgr.Init.
                MainUI.Instance.HidePopup(this.gameObject, () =>
                {
                    //领取奖励
                    MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward, () =>
                    {
                        NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}"
                                    , orderId
                                    , PlayerData.Instance.UserId
                                    , NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")//时间
                                    ), 2);
                    },false);
                    if (callback != null)
                    {
                        callback();
                    }
                    else
                    {
                        MainUI.Instance.CheckPassUpgrade();
                    }
                }, true);
            }
        }
    }
    private void ReReward()
    {
        // Trace: success sets 5, so ReReward retries while reNum is 5, 4, 3, 2 and 1. That gives
        // six requests in total; at 0 it gives up with event 928 and a popup that closes this one
        // without the callback.
        if (reNum > 0)
        {
            StartCoroutine(Wait(3, BuyGiftSend));
        }
        else
        {
            //充值成功未领取奖励次数 上报
            NetWork.Instance.SendError(928, string.Empty, 1);
            shadeGo.SetActive(false);
            CommonPopupMgr.Instance.ShowPopup(13057, 13058, 12001, () =>
            {
                MainUI.Instance.HidePopup(this.gameObject, null, true);
            });
            
        }
        reNum--;
    }

    /// <summary>
    /// 关闭
    /// </summary>
    public void CloseBtn()
    {
        MusicTool.Instance.PlaySound();

        // Drops the price handlers in case the query has not answered yet.
        DelEventPrize();
        MainUI.Instance.HidePopup(this.gameObject, callback, true);
    }

    /// <summary>
    /// 订阅
    /// </summary>
    private void AddEvent()
    {
        // Subscribed right before StartNutsPay; each of the three handlers removes all three
        // before doing anything else.
        ZalreVexAndriodMgr.Instance.OnStartNutsPaySucceed += new ZalreVexAndriodMgr.FinishCallbackStr(RechargeSucceed);
        ZalreVexAndriodMgr.Instance.OnStartNutsPayCancel += new ZalreVexAndriodMgr.FinishCallbackStr(RechargeCancel);
        ZalreVexAndriodMgr.Instance.OnStartNutsPayFail += new ZalreVexAndriodMgr.FinishCallbackStr(RechargeFail);
    }

    /// <summary>
    /// 取消订阅
    /// </summary>
    private void DelEvent()
    {
        // Removing a newly created delegate works because delegates with the same target and
        // method compare equal.
        ZalreVexAndriodMgr.Instance.OnStartNutsPaySucceed -= new ZalreVexAndriodMgr.FinishCallbackStr(RechargeSucceed);
        ZalreVexAndriodMgr.Instance.OnStartNutsPayCancel -= new ZalreVexAndriodMgr.FinishCallbackStr(RechargeCancel);
        ZalreVexAndriodMgr.Instance.OnStartNutsPayFail -= new ZalreVexAndriodMgr.FinishCallbackStr(RechargeFail);
    }

    /// <summary>
    /// 时间控制器
    /// </summary>
    private IEnumerator Wait(float second, System.Action callback)
    {
        // A real-time wait, so the countdown and retries are unaffected by Time.timeScale.
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    //订阅本地化价格
    private void AddEventPrize()
    {
        //获取本地化价格
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceSucceed += new ZalreVexAndriodMgr.FinishCallbackStr(LocalPrizeSuccess);
        //获取本地化价格失败
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceFail += new ZalreVexAndriodMgr.FinishCallbackStr(LocalPrizeFail);
    }

    //取消本地化价格
    private void DelEventPrize()
    {
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceSucceed -= new ZalreVexAndriodMgr.FinishCallbackStr(LocalPrizeSuccess);
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceFail -= new ZalreVexAndriodMgr.FinishCallbackStr(LocalPrizeFail);
    }
}
