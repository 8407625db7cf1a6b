/*
 * Shows a popup for the first ActivityMeta that is currently running, with one panel for Type 101
 * and another for Type 102, and runs its purchase and reward-claim flows. Init picks the activity,
 * fills in the timer and panel, and subscribes RefreshPanel to PlayerData change events. A
 * purchase registers payment callbacks; on success the order id is sent to the server after a
 * delay, and empty or 9529 replies are retried through ReReward. OnClickReceive claims a step
 * directly. A 9527 reply in BuyGiftBack advances GetActivitySum, re-runs Init and opens the awards
 * popup.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[XLua.ReflectionUse]
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class ActivityMgr : MonoBehaviour
{
    public RawImage imgPanelOne;
    public RawImage imgPanelTwo;
    /// <summary>
    /// Turned on when a purchase starts; turned off on cancel, failure, a 9527 reply, or when
    /// retries run out.
    /// </summary>
    public GameObject shadeGo;

    [SerializeField] Text timeRemaining;
    [SerializeField] Text coinNum;
    [SerializeField] Button purchaseButton;
    [SerializeField] Button receiveButton;

    /// <summary>
    /// Set by Init and left null if no activity is running; the click and refresh methods read it
    /// without a null check.
    /// </summary>
    ActivityMeta acvtivityMeta;
    string orderId;
    /// <summary>
    /// Retries left for BuyGiftSend: set to 5 in RechargeSucceed and counted down in ReReward.
    /// </summary>
    int reNum;
    bool isNow;
    Action callback;
    /// <summary>
    /// Built from the user id and server time to the second; it tags the 801, 802 and 805 reports
    /// of one purchase.
    /// </summary>
    string markID;
    /// <summary>
    /// The last dot-separated part of Para[1], so "a.b.3" gives "3".
    /// </summary>
    string itemNum;

    public void Init(Action callback = null)
    {
        imgPanelOne.gameObject.SetActive(false);
        imgPanelTwo.gameObject.SetActive(false);
        timeRemaining.gameObject.SetActive(false);

        this.callback = callback;
        // Only the first running activity is used; the break stops the search there.
        foreach (var item in ActivityMeta.GetAll())
        {
            if (item.IsActivityNow())
            {
                acvtivityMeta = item;
                if (item.Type == 101)
                {
                    imgPanelOne.gameObject.SetActive(true);
                    timeRemaining.gameObject.SetActive(true);
                }
                else if (item.Type == 102)
                {
                    imgPanelTwo.gameObject.SetActive(true);
                    timeRemaining.gameObject.SetActive(true);
                }
                InitTime();
                RefreshPanel();
                break;
            }
        }

        // Handlers are removed before they may be added again, so repeated Init calls from
        // BuyGiftBack never register RefreshPanel twice.
        PlayerData.Instance.OnGetAccruingCoinChange -= RefreshPanel;
        PlayerData.Instance.OnGetActivitySumChange -= RefreshPanel;
        // With no running or an ended activity, the caller's callback runs at once and only the
        // notice popup is shown.
        if (acvtivityMeta == null || acvtivityMeta.IsActivityEnd())
        {
            if (callback != null)
                callback();
            CommonPopupMgr.Instance.ShowPopup(
                13089, 13090,
                12001,
                () =>
                {
                    MusicTool.Instance.PlaySound();
                });
        }
        else if (!IsAllClaimed())
        {
            // If every step is already claimed, nothing is shown and the callback is not called.
            // Otherwise the panel stays at zero scale until MainUI.ShowPopup runs at the end of
            // the frame.
            gameObject.SetActive(true);
            transform.localScale = Vector3.zero;
            StartCoroutine(updateOneFrame());

            PlayerData.Instance.OnGetAccruingCoinChange += RefreshPanel;
            PlayerData.Instance.OnGetActivitySumChange += RefreshPanel;
        }
    }

    private bool IsAllClaimed()
    {
        // Type 101 has a single claim, so it is done at sum 1. Type 102 has one step per Para
        // entry. Any other Type never counts as fully claimed.
        return (acvtivityMeta.Type == 101 && PlayerData.Instance.GetActivitySum == 1)
            || (acvtivityMeta.Type == 102 && PlayerData.Instance.GetActivitySum >= acvtivityMeta.Para.Length);
    }

    IEnumerator updateOneFrame()
    {
        yield return new WaitForEndOfFrame();
        MainUI.Instance.ShowPopup<ActivityMgr>();
    }

    /// <summary>
    /// The remaining time is in milliseconds: 90,061,000 gives "1d 1h 1m", and seconds are dropped.
    /// The text is only set when Init runs.
    /// </summary>
    void InitTime()
    {
        //通过总毫秒数计算时间  
        long totalTime = acvtivityMeta.GetMissionTimeRemaining();
        int days = (int)(totalTime / (24 * 3600 * 1000));
        int hours = (int)(totalTime % (24 * 3600 * 1000) / (3600 * 1000));
        int minutes = (int)(totalTime % (3600 * 1000) / (60 * 1000));
        timeRemaining.text = string.Format("{0}d {1}h {2}m", days, hours, minutes);

        // These child paths must exist under this object, because Find results are used without
        // checks.
        purchaseButton.image.color = Color.clear;
        receiveButton.image.color = Color.clear;
        transform.Find("PanelOne/PurchaseButton").GetComponent<Button>().image.color = Color.clear;
        transform.Find("PanelOne/PurchaseButton/Text").GetComponent<Text>().color = Color.white;
        transform.Find("PanelTwo/PurchaseButton/Text").GetComponent<Text>().color = Color.white;
        transform.Find("PanelTwo/PurchaseButton/CoinNum").GetComponent<Text>().color = Color.white;
        transform.Find("PanelTwo/ReceiveButton/Text").GetComponent<Text>().color = Color.white;
    }

    /// <summary>
    /// Runs from Init and from the PlayerData change events. GetActivitySum is the index of the
    /// current step in Para and Pic.
    /// </summary>
    void RefreshPanel()
    {
        if (acvtivityMeta.Type == 101 && PlayerData.Instance.GetActivitySum == 0)
        {
            imgPanelOne.texture = LoadImg("Acitivty/" + acvtivityMeta.Pic[0]);
        }
        else if (acvtivityMeta.Type == 101 && PlayerData.Instance.GetActivitySum == 1)
        {
            // Type 101 is finished after one claim, so the popup closes.
            MainUI.Instance.HidePopup(gameObject, callback, true, true);
        }
        else if (acvtivityMeta.Type == 102)  // 领取金币
        {
            // Coin amounts and Para thresholds are in hundredths. With 250 accrued and Para[step]
            // "500", the text reads "$2.5/5.00", and the purchase button shows because 250 < 500.
            float num = (PlayerData.Instance.GetAccruingCoin) / (float)100;
            if (PlayerData.Instance.GetActivitySum < acvtivityMeta.Para.Length)
            {
                if (PlayerData.Instance.GetAccruingCoin
                    >= int.Parse(acvtivityMeta.Para[PlayerData.Instance.GetActivitySum]))
                {
                    purchaseButton.gameObject.SetActive(false);
                    receiveButton.gameObject.SetActive(true);

                }
                else
                {
                    purchaseButton.gameObject.SetActive(true);
                    receiveButton.gameObject.SetActive(false);
                }
                coinNum.text = string.Format("${0}/{1:F2}", num,
                    (float.Parse(acvtivityMeta.Para[PlayerData.Instance.GetActivitySum]) / (float)100));

                // Pic must have at least as many entries as Para, because both use the same step
                // index.
                imgPanelTwo.texture = LoadImg("Acitivty/" + acvtivityMeta.Pic[PlayerData.Instance.GetActivitySum]);
            }
            else
            {
                MainUI.Instance.HidePopup(gameObject, callback, true, true);
            }
        }
    }

    Texture2D LoadImg(string imgName)
    {
        string name = imgName + ".jpg";
        // The loop spins until the request finishes, so the texture is returned within the same
        // call.
        WWW www = GlobalTools.GetLocalAsset(name, true);
        while (!www.isDone)
        {

        }
        return www.texture;
    }

    //购买活动
    public void OnClickBuyOne()
    {
        MusicTool.Instance.PlaySound();
        // There is no else here, so an ended activity still reaches the IsActivityNow check below.
        if (acvtivityMeta.IsActivityEnd())
        {
            CommonPopupMgr.Instance.ShowPopup(
                13089, 13090,
                12001,
                () =>
                {
                    MusicTool.Instance.PlaySound();
                    MainUI.Instance.HidePopup(gameObject, callback, true, true);
                });
        }
        if (acvtivityMeta.IsActivityNow())
        {
            markID = string.Format("{0}_{1:yyyyMMddHHmmss}", PlayerData.Instance.UserId, NetWork.Instance.SystemTime);
            itemNum = acvtivityMeta.Para[1].Split('.').ToArray().Last(); ;
            NetWork.Instance.SendError(801,
                string.Format("{0}:{1}:{2}:{3}", markID, PlayerData.Instance.UserId,
                NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), itemNum));
            // Payment callbacks and the payment call run only when isTopUpTest is set, but the
            // shade is shown either way.
            if (PlayerData.Instance.isTopUpTest)
            {
                AddEvent();

                // The first argument is "1" if the debugMall key exists or IsRecharge is false,
                // otherwise "0". Para[1] is passed as the item to buy.
                ZalreVexAndriodMgr.Instance.StartNutsPay(PlayerPrefs.HasKey("debugMall") || !GlobalTools.IsRecharge ? "1" : "0", acvtivityMeta.Para[1].ToString(), "PAY_GOOGLE",
                    string.Format("activity:{0}", acvtivityMeta.ActivityID));
            }
            shadeGo.SetActive(true);
        }
    }

    //打开储蓄罐购买界面充值
    public void OnClickBuyTwo()
    {
        MusicTool.Instance.PlaySound();
        if (acvtivityMeta.IsActivityEnd())
        {
            CommonPopupMgr.Instance.ShowPopup(13089, 13090, 12001, () =>
            {
                MusicTool.Instance.PlaySound();
                MainUI.Instance.HidePopup(gameObject, callback, true, true);
            });
        }
        else
        {
            // A running activity opens the recharge popup instead of paying here.
            MainUI.Instance.ShowPopup<RechargeMgr>().OnClickDiam(true);
        }
    }

    //领取活动奖励
    public void OnClickReceive()
    {
        // Payment and refresh handlers are removed first; Init adds the refresh handlers again
        // after a 9527 reply.
        DelEvent();

        MusicTool.Instance.PlaySound();
        //判断活动是否过期
        if (acvtivityMeta.IsActivityEnd())
        {
            MainUI.Instance.HidePopup(gameObject, callback, true, true);
            CommonPopupMgr.Instance.ShowPopup(13089, 13091, 12001, () =>
            {
                MusicTool.Instance.PlaySound();
            });
        }
        if (acvtivityMeta.IsActivityNow())
        {
            // The reply goes through BuyGiftBack just like a purchase. Retries here use whatever
            // reNum already holds.
            NetWork.Instance.NetWortRequest("total_reward", JsonUtility.ToJson(new NormalInfoSend
            {
                value = PlayerData.Instance.GetActivitySum,
                msg = acvtivityMeta.ActivityID.ToString()
            }), x =>
            {
                NormalInfoBack data = JsonUtility.FromJson<NormalInfoBack>(x.back);
                BuyGiftBack(x);
            });
        }
    }

    public void OnClickClose()
    {
        // Handlers are removed so PlayerData changes stop refreshing the closed panel.
        PlayerData.Instance.OnGetAccruingCoinChange -= RefreshPanel;
        PlayerData.Instance.OnGetActivitySumChange -= RefreshPanel;
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject, callback, true, true);
    }




    #region 购买储蓄罐处理
    void RechargeSucceed(string str)
    {
        DelEvent();
        // The order id is the third '-'-separated part, so str must have at least three parts.
        string[] temp = str.Split('-');
        orderId = temp[2];
        reNum = 5;
        NetWork.Instance.SendError(802,
            string.Format("{0}:{1}:{2}:{3}", markID, PlayerData.Instance.UserId,
            NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), orderId));
        // Uses the same 5-second real-time wait as the retries, then confirms the order through
        // limit_reward.
        StartCoroutine(Wait(5f, BuyGiftSend));
    }

    void RechargeCancel(string str)
    {
        DelEvent();
        shadeGo.SetActive(false);
        // The fourth field is 1 for a cancel and 2 for a failure, where the fifth field carries
        // the failure text.
        NetWork.Instance.SendError(805,
            string.Format("{0}:{1}:{2}:{3}:{4}", markID, PlayerData.Instance.UserId,
            NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 1, string.Empty));
    }

    void RechargeFail(string str)
    {
        DelEvent();
        NetWork.Instance.SendError(929, string.Empty, 1);
        shadeGo.SetActive(false);
        NetWork.Instance.SendError(805,
            string.Format("{0}:{1}:{2}:{3}:{4}", markID, PlayerData.Instance.UserId,
            NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 2, str));
        CommonPopupMgr.Instance.ShowPopup(13055, 13056, 12001);
    }

    public void BuyGiftSend()
    {
        //更新服务器状态
        NormalInfoSend send = new NormalInfoSend();
        send.value = acvtivityMeta.ActivityID;
        send.msg = orderId;
        string str = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("limit_reward", str, BuyGiftBack);
    }

    /// <summary>
    /// Any state other than 9527 or 9529 is ignored, and the shade stays on.
    /// </summary>
    private void BuyGiftBack(BackBean back)
    {
        if (back == null || string.IsNullOrEmpty(back.back))
        {
            ReReward();
            return;
        }
        NormalInfoBack data = JsonUtility.FromJson<NormalInfoBack>(back.back);
        if (data.state == 9529)
        {
            ReReward();
        }
        else if (data.state == 9527)
        {
            if (acvtivityMeta.Type == 102)  // 领取金币
            {
                purchaseButton.gameObject.SetActive(true);
                receiveButton.gameObject.SetActive(false);
                // For Type 102 the accrued coins reset, so the next step counts from zero.
                PlayerData.Instance.GetAccruingCoin = 0;
            }
            PlayerData.Instance.GetActivitySum += 1;
            shadeGo.SetActive(false);
            // Init runs again to redraw the panel for the new step and re-subscribe RefreshPanel.
            Init(callback);
            PlayerData.Instance.ReceiveRewardBackdata(data.reward);
            NetWork.Instance.SendError(803,
                string.Format("{0}:{1}:{2}:{3}", orderId, PlayerData.Instance.UserId,
                NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 1));
            // After the last step the popup closes first and the awards open in its hide callback;
            // otherwise the awards open over the panel.
            if (PlayerData.Instance.GetActivitySum >= acvtivityMeta.Para.Length)
            {
                MainUI.Instance.HidePopup(gameObject, () =>
                {
                    MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward, () =>
                    {
                        NetWork.Instance.SendError(804,
                            string.Format("{0}:{1}:{2}", orderId, PlayerData.Instance.UserId,
                            NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")));
                    }, false);
                }, true, true);
            }
            else
            {
                MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward,
                    () =>
                    {
                        NetWork.Instance.SendError(804,
                            string.Format("{0}:{1}:{2}", orderId, PlayerData.Instance.UserId,
                            NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")));
                    }, false);
            }
        }
    }

    /// <summary>
    /// Starting at reNum 5, the calls at 5 to 1 each schedule a retry 3 seconds later, and the call
    /// at 0 gives up. That is five retries.
    /// </summary>
    void ReReward()
    {
        if (reNum > 0)
        {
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
        // The count drops on both branches, after the check.
        reNum--;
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
        // The refresh handlers are removed here as well, so every caller of DelEvent also stops
        // panel refreshes.
        PlayerData.Instance.OnGetAccruingCoinChange -= RefreshPanel;
        PlayerData.Instance.OnGetActivitySumChange -= RefreshPanel;
    }

    IEnumerator Wait(float second, Action callback)
    {
        // Uses real time, so Time.timeScale does not stretch or freeze the wait.
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    #endregion
}
