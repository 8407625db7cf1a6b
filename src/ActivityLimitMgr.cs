/*
 * Drives a limited-time purchase popup, from showing its offer through payment to claiming the
 * reward. Init fills the price text and images and shows the popup at the end of the frame; a
 * countdown then runs, and a query for the store's local price starts. Tapping buy subscribes to
 * ZalreVexAndriodMgr payment events and starts the payment. A successful payment stores an order
 * id, waits, then asks the server for the reward, retrying a bounded number of times. Event
 * subscriptions are added right before each request and removed in every callback, so each
 * response is handled once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Linq;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class ActivityLimitMgr : MonoBehaviour
{
    [SerializeField]
    private RawImage panelImg;
    [SerializeField]
    private RawImage enterBtnImg;
    [SerializeField]
    private Text enterText;
    [SerializeField]
    private Text timeLabel;
    [SerializeField]
    private Image timeImg;
    [SerializeField]
    private GameObject shadeGo;
    [SerializeField]
    private ActivitySpecialMeta specialMeta;

    /// <summary>
    /// Retry budget for the reward request, set to 5 by RechargeSucceed and counted down by
    /// ReReward.
    /// </summary>
    private int reNum;
    /// <summary>
    /// Third dash-separated field of the payment success string; sent with the reward request and
    /// later reports.
    /// </summary>
    private string orderId;

    private Action callback;

    /// <summary>
    /// User id plus the time of the buy tap, which ties reports 801, 802 and 805 to one purchase
    /// attempt.
    /// </summary>
    private string markID;
    private string itemNum;


    public void Init(ActivitySpecialMeta meta, Action callback = null)
    {
        this.callback = callback;
        specialMeta = meta;
        gameObject.SetActive(true);
        // Uses the cached local price for the SKU in Para[1] if there is one, otherwise treats
        // Para[0] as cents: "499" becomes 4.99 and shows as "US$4.99".
        enterText.text = GlobalTools.GetLocalPrize(specialMeta.Para[1]) == null ? string.Format("US${0:F2}", float.Parse(specialMeta.Para[0]) * 0.01f) : GlobalTools.GetLocalPrize(specialMeta.Para[1]);
        panelImg.texture = LoadImg("Acitivty/" + specialMeta.Pic);
        enterBtnImg.texture = LoadImg("Acitivty/" + specialMeta.BtnPic);
        timeLabel.color = new Color(74 / 255f, 74 / 255f, 74 / 255f);
        timeImg.color = new Color(74 / 255f, 74 / 255f, 74 / 255f);
        // The popup stays at zero scale until updateOneFrame shows it through MainUI at the end of
        // the frame.
        transform.localScale = Vector3.zero;
        StartCoroutine(updateOneFrame());
    }

    IEnumerator updateOneFrame()
    {
        yield return new WaitForEndOfFrame();
        MainUI.Instance.ShowPopup<ActivityLimitMgr>();
        InitTime();
        InitLocalPrize();
    }

    void InitTime()
    {
        long result = specialMeta.GetMissionTimeRemaining(PlayerData.Instance.LimitOpenTime);
        if (result >= 0)
        {
            // result is in milliseconds; 90061000 ms is 90061 s, which shows as "1d 01h 01m 01s".
            long days = result / 1000 / 86400;
            long hours = result / 1000 / 3600 % 24;
            long minutes = result / 1000 / 60 % 60;
            long seconds = result / 1000 % 60;
            timeLabel.text = string.Format("{0}d {1}h {2}m {3}s", days, hours.ToString().PadLeft(2, '0'), minutes.ToString().PadLeft(2, '0'), seconds.ToString().PadLeft(2, '0'));
            // Reschedules itself every real-time second while time remains; once result goes
            // negative, the countdown stops.
            StartCoroutine(Wait(1.0f, InitTime));
        }
        // Turns the label red when one day or less is left, including after the time has run out.
        if (result <= 86400 * 1000)
        {
            timeLabel.color = new Color(249 / 255f, 95 / 255f, 98 / 255f);
            timeImg.color = new Color(249 / 255f, 95 / 255f, 98 / 255f);
        }
    }

    Texture2D LoadImg(string imgName)
    {
        string imgStr = imgName + ".png";
        WWW www = GlobalTools.GetLocalAsset(imgStr, true);
        // Spins on the main thread until the WWW load finishes, so the call returns only with a
        // loaded texture.
        while (!www.isDone) { }
        return www.texture;
    }

    void InitLocalPrize()
    {
        AddEventPrize();
        string str = specialMeta.Para[1];
        // The answer arrives through the price events subscribed just above, so the subscription
        // must come before the query.
        ZalreVexAndriodMgr.Instance.QuerySkuLocalPrice(str);
    }

    void LocalPrizeSuccess(string str)
    {
        DelEventPrize();
        // Expects pairs like "x:y-z:w"; each pair is stored with its second part as the first
        // argument, so "x:y" calls SetLocalPrize("y", "x").
        string[] prize = str.Split('-').ToArray();
        for (int i = 0; i < prize.Length; i++)
        {
            string[] mini = prize[i].Split(':').ToArray();
            GlobalTools.SetLocalPrize(mini[1], mini[0]);
        }

    }

    void LocalPrizeFail(string str)
    {
        DelEventPrize();
    }

    public void OnClickBuy()
    {
        MusicTool.Instance.PlaySound();
        if (specialMeta.IsActivityNow(PlayerData.Instance.LimitOpenTime))
        {
            // The marker is user id plus "_" plus the time as yyyyMMddHHmmss.
            markID = string.Format("{0}_{1:yyyyMMddHHmmss}", PlayerData.Instance.UserId, NetWork.Instance.SystemTime);
            string[] str = specialMeta.Para[1].Split('.').ToArray();
            // Takes the last dot-separated part of the SKU, so "a.b.c" gives "c".
            itemNum = str[str.Length - 1];
            NetWork.Instance.SendError(801, string.Format("{0}:{1}:{2}:{3}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), itemNum), 2);
            // Subscribes before starting the payment so no result callback is missed.
            AddEvent();
            // The first argument is "1" when the debugMall pref exists or recharge is off, else
            // "0".
            ZalreVexAndriodMgr.Instance.StartNutsPay(PlayerPrefs.HasKey("debugMall") || !GlobalTools.IsRecharge ? "1" : "0", specialMeta.Para[1], "PAY_GOOGLE",
                string.Format("activityspecial:{0}", specialMeta.ActivityID));
        }
        else if (specialMeta.IsActivityEnd(PlayerData.Instance.LimitOpenTime))
        {
            CommonPopupMgr.Instance.ShowPopup(13089, 13090, 12001, () =>
            {
                MusicTool.Instance.PlaySound();
                MainUI.Instance.HidePopup(gameObject, callback);
            });
        }
        // The shade is turned on after every branch, including the one where the activity has
        // ended.
        shadeGo.SetActive(true);
    }

    void RechargeSucceed(string str)
    {
        DelEvent();

        string[] strs = str.Split('-');
        orderId = strs[2];
        // Allows five retries after the first reward request, six requests in all.
        reNum = 5;
        NetWork.Instance.SendError(802, string.Format("{0}:{1}:{2}:{3}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), orderId), 2);

        if (FirstUIMgr.Instance.isActivityOpen)
        {
            PlayerData.Instance.GetAccruingCoin += int.Parse(specialMeta.Para[0]);
        }

        // The first reward request goes out five real-time seconds after the payment succeeds.
        StartCoroutine(Wait(5f, BuyGiftSend));
    }

    void RechargeCancel(string str)
    {
        DelEvent();

        shadeGo.SetActive(false);
        NetWork.Instance.SendError(805, string.Format("{0}:{1}:{2}:{3}:{4}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 1, string.Empty), 2);
    }

    void RechargeFail(string str)
    {
        DelEvent();

        NetWork.Instance.SendError(929, string.Empty, 1);
        shadeGo.SetActive(false);
        NetWork.Instance.SendError(805, string.Format("{0}:{1}:{2}:{3}:{4}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"),2,str), 2);
        CommonPopupMgr.Instance.ShowPopup(13055, 13056, 12001);
    }

    public void BuyGiftSend()
    {
        NormalInfoSend info = new NormalInfoSend
        {
            value = specialMeta.ActivityID,
            msg = orderId
        };
        string json = JsonUtility.ToJson(info);
        NetWork.Instance.NetWortRequest("special_reward", json, BuyGiftBack);
    }

    void BuyGiftBack(BackBean back)
    {
        // A missing or empty response counts as a failure and uses up one retry.
        if (back == null || string.IsNullOrEmpty(back.back))
        {
            ReReward();
            return;
        }
        NormalInfoBack data = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // PassUpgrade is set from any parsed response, before the state is checked; states other
        // than FAIL and SUCCESS do nothing further.
        MainUI.Instance.PassUpgrade = data.showView;
        if (data.state == (long)ESTATE.FAIL)
        {
            ReReward();
        }
        else if (data.state == (long)ESTATE.SUCCESS)
        {
            shadeGo.SetActive(false);
            PlayerData.Instance.LimitReceiveNum = 1;
            PlayerData.Instance.ReceiveRewardBackdata(data.reward);
            NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}", orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 1), 2);
            // The rewards popup opens only after this popup has hidden; then the caller's callback
            // runs, or, if there is none, the pass upgrade check.
            MainUI.Instance.HidePopup(gameObject, () =>
            {
                MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward, () =>
                {
                    NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}", orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")), 2);
                }, false);
                if (callback != null)
                {
                    callback.Invoke();
                }
                else
                {
                    MainUI.Instance.CheckPassUpgrade();
                }
            });
        }
    }

    private void ReReward()
    {
        // With reNum at 5 this retries on the values 5 through 1 and gives up when a request fails
        // at 0, leaving reNum at -1.
        if (reNum > 0)
        {
            // Retries wait three real-time seconds.
            StartCoroutine(Wait(3f, BuyGiftSend));
        }
        else
        {
            NetWork.Instance.SendError(928, string.Empty, 1);
            shadeGo.SetActive(false);
            CommonPopupMgr.Instance.ShowPopup(13057, 13058, 12001, () =>
            {
                MainUI.Instance.HidePopup(gameObject);
            });
        }
        reNum--;
    }

    public void CloseBtn()
    {
        MusicTool.Instance.PlaySound();
        // Removes the price subscriptions in case the query never answered.
        DelEventPrize();
        MainUI.Instance.HidePopup(gameObject, callback);
    }

    void AddEvent()
    {
        ZalreVexAndriodMgr.Instance.OnStartNutsPaySucceed += RechargeSucceed;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayCancel += RechargeCancel;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayFail += RechargeFail;
    }

    void DelEvent()
    {
        ZalreVexAndriodMgr.Instance.OnStartNutsPaySucceed -= RechargeSucceed;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayCancel -= RechargeCancel;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayFail -= RechargeFail;
    }

    IEnumerator Wait(float second, Action callback)
    {
        // Real-time seconds, so a timeScale of zero does not stall the countdown or the retries.
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    void AddEventPrize()
    {
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceSucceed += LocalPrizeSuccess;
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceFail += LocalPrizeFail;
    }

    void DelEventPrize()
    {
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceSucceed -= LocalPrizeSuccess;
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceFail -= LocalPrizeFail;
    }
}
