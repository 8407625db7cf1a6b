/*
 * Shows a featured-activity purchase popup. Init loads its images, price and total text, starts a
 * countdown that refreshes every second, and asks ZalreVexAndriodMgr for a localized SKU price. A
 * buy click subscribes to the pay events and starts a payment. On success the order id is kept and
 * the reward is claimed from the server after a delay, with retries on failure while reNum lasts.
 * Handlers are added right before each plugin request and removed in that request's result
 * handlers, so each handler runs once per request.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix]
[ReflectionUse]
public class ActivityFeaturedMgr : MonoBehaviour
{
    [SerializeField] private RawImage rawPanel;
    [SerializeField] private RawImage rawButton;
    [SerializeField] private Text txtCountdown;
    [SerializeField] private Text enterText;
    [SerializeField] private Text totalText;
    [SerializeField] private Image imgCountdown;
    [SerializeField] private GameObject shadeGo;

    private ActivitySpecialMeta specialMeta;

    /// <summary>
    /// Reward-claim retries left for the current order: set to 5 by RechargeSucceed and decremented
    /// by each ReReward call.
    /// </summary>
    private int reNum;
    private string orderId;
    /// <summary>
    /// User id plus server time, written by OnClickBuy and sent in every logged record of one
    /// purchase attempt, so those records can be matched up.
    /// </summary>
    private string markID;
    private string itemNum;
    private Action callback;

    public void Init(ActivitySpecialMeta specialMeta, Action callback = null)
    {
        this.specialMeta = specialMeta;
        this.callback = callback;

        rawPanel.texture = LoadImg("Acitivty/" + specialMeta.Pic, ".jpg");
        rawButton.texture = LoadImg("Acitivty/" + specialMeta.BtnPic, ".png");

        // Uses a cached local price for the SKU in Para[1] when there is one. Otherwise Para[0] is
        // read as cents, so "499" becomes 4.99 and shows as "US$4.99".
        enterText.text = GlobalTools.GetLocalPrize(specialMeta.Para[1]) == null ? "US$" + (float.Parse(specialMeta.Para[0]) * 0.01f).ToString("F2") : GlobalTools.GetLocalPrize(specialMeta.Para[1]);
        totalText.text = TextContentMeta.GetText(11315) + " " + specialMeta.TotalValue + " " + TextContentMeta.GetText(11051);

        gameObject.SetActive(true);
        // Starts at zero scale. The popup is shown only after updateOneFrame waits for the end of
        // the frame.
        transform.localScale = Vector3.zero;
        StartCoroutine(updateOneFrame());

        InitCountdown();
        InitLocalPrize();
    }

    Texture2D LoadImg(string imgName, string type)
    {
        var purl = imgName + type;
        var www = GlobalTools.GetLocalAsset(purl);
        // Polls isDone until the asset finishes loading, which holds the calling frame until then.
        while (!www.isDone)
        {
        }
        return www.texture;
    }

    IEnumerator updateOneFrame()
    {
        yield return new WaitForEndOfFrame();
        NetWork.Instance.SendMsg("featuredAct", 2);
        MainUI.Instance.ShowPopup<ActivityFeaturedMgr>();
    }

    void InitCountdown()
    {
        long ms = specialMeta.GetMissionTimeRemaining();

        // Splits the remaining milliseconds into fields. For example, 90,061,000 ms gives 1 day, 1
        // hour, 1 minute and 1 second, shown as "1d 01h 01m 01s". While time remains, the method
        // schedules itself again one second later.
        if (ms >= 0)
        {
            long day = ms / (1000 * 60 * 60 * 24);
            long hour = ms % (1000 * 60 * 60 * 24) / (1000 * 60 * 60);
            long min = ms % (1000 * 60 * 60) / (1000 * 60);
            long sec = ms % (1000 * 60) / 1000;

            txtCountdown.text = day + "d " + hour.ToString().PadLeft(2, '0') + "h " + min.ToString().PadLeft(2, '0') + "m " + sec.ToString().PadLeft(2, '0') + "s";

            StartCoroutine(Wait(1, InitCountdown));
        }

        // The test also holds for negative values, so an expired timer gets the highlight color as
        // well as the last day.
        if (ms <= 1000 * 60 * 60 * 24)
        {
            txtCountdown.color = new Color(249.0f / 255.0f, 95.0f / 255.0f, 98.0f / 255.0f);
            imgCountdown.color = new Color(249.0f / 255.0f, 95.0f / 255.0f, 98.0f / 255.0f);
        }

    }

    void InitLocalPrize()
    {
        // Handlers are attached before the query so that a quick reply still reaches this
        // instance.
        AddEventPrize();
        var productid = specialMeta.Para[1];
        ZalreVexAndriodMgr.Instance.QuerySkuLocalPrice(productid);
    }

    void LocalPrizeSuccess(string str)
    {
        DelEventPrize();
        // Expects pairs joined by '-', each split on ':'. For example, "a:b-c:d" calls
        // SetLocalPrize(b, a) and then SetLocalPrize(d, c).
        string[] fiStrs = str.Split(new char[] { '-' }).ToArray();

        for (int i = 0; i < fiStrs.Length; i++)
        {
            string[] seStrs = fiStrs[i].Split(new char[] { ':' }).ToArray();
            GlobalTools.SetLocalPrize(seStrs[1], seStrs[0]);
        }
    }

    void LocalPrizeFail(string str)
    {
        DelEventPrize();
    }

    public void OnClickBuy()
    {
        MusicTool.Instance.PlaySound();

        if (specialMeta.IsActivityNow())
        {
            NetWork.Instance.SendMsg("featuredAct", 3);

            // The same timestamp format is reused in every following log line, so the records of
            // one attempt share this prefix.
            markID = PlayerData.Instance.UserId + "_" + NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss");
            string[] strs = specialMeta.Para[1].Split(new char[] { '.' }).ToArray();
            // Keeps the last dot-separated segment of the SKU, so "x.y.z" gives "z".
            itemNum = strs[strs.Length - 1];

            NetWork.Instance.SendError(801, markID + ":" + PlayerData.Instance.UserId + ":" + NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss") + ":" + itemNum, 2);

            // Subscribing before StartNutsPay lets RechargeSucceed, RechargeCancel or RechargeFail
            // receive the result. Each of them calls DelEvent.
            AddEvent();
            // The first argument is "1" when the debugMall pref key exists or
            // GlobalTools.IsRecharge is false, and "0" otherwise.
            ZalreVexAndriodMgr.Instance.StartNutsPay((PlayerPrefs.HasKey("debugMall") || !GlobalTools.IsRecharge) ? "1" : "0", ((object)specialMeta.Para[1]).ToString(), "PAY_GOOGLE", string.Format("activityspecial:{0}", specialMeta.ActivityID));
            // The shade stays up until cancel, fail, a 9527 claim reply or giving up on retries
            // hides it.
            shadeGo.SetActive(true);
        }
        else
        {
            // When the activity is not running, the popup closes, the callback runs and a notice
            // is shown, which destroys this object once dismissed.
            MainUI.Instance.HidePopup2(gameObject, null, () =>
            {
                if (callback != null)
                {
                    callback();
                }
                CommonPopupMgr.Instance.ShowPopup(13089, 13090, 12001, () =>
                {
                    MusicTool.Instance.PlaySound();
                    Destroy(gameObject);
                });
            });
        }
    }

    void RechargeSucceed(string str)
    {
        DelEvent();

        // Takes the third '-' separated piece as the order id, so "a-b-c" gives "c".
        string[] strs = str.Split(new char[] { '-' });
        orderId = strs[2];
        reNum = 5;
        NetWork.Instance.SendError(802, markID + ":" + PlayerData.Instance.UserId + ":" + NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss") + ":" + orderId, 2);

        if (FirstUIMgr.Instance.isActivityOpen)
        {
            PlayerData.Instance.GetAccruingCoin += int.Parse(specialMeta.Para[0]);
        }

        // The first reward claim goes out 5 seconds after payment succeeds.
        StartCoroutine(Wait(5.0f, ReceiveAwardSend));
    }

    void RechargeCancel(string str)
    {
        DelEvent();
        shadeGo.SetActive(false);
        NetWork.Instance.SendError(805, markID + ":" + PlayerData.Instance.UserId + ":" + NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss") + ":" + 1 + ":" + string.Empty, 2);
    }

    void RechargeFail(string str)
    {
        DelEvent();
        NetWork.Instance.SendError(929, string.Empty, 1);
        shadeGo.SetActive(false);
        NetWork.Instance.SendError(805, markID + ":" + PlayerData.Instance.UserId + ":" + NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss") + ":" + 2 + ":" + str, 2);
        CommonPopupMgr.Instance.ShowPopup(13055, 13056, 12001);
    }

    void ReceiveAwardSend()
    {
        NormalInfoSend send = new NormalInfoSend
        {
            value = specialMeta.ActivityID,
            msg = orderId
        };

        string str = JsonUtility.ToJson(send);

        NetWork.Instance.NetWortRequest("special_reward", str, ReceiveAwardBack);
    }

    void ReceiveAwardBack(BackBean back)
    {
        // A missing or empty reply is treated like state 9529 and goes to ReReward. Other states
        // do nothing here.
        if (back == null || string.IsNullOrEmpty(back.back))
        {
            ReReward();
        }
        else
        {
            NormalInfoBack data = JsonUtility.FromJson<NormalInfoBack>(back.back);
            MainUI.Instance.PassUpgrade = data.showView;

            if (data.state == 9529)
            {
                ReReward();
            }
            else if (data.state == 9527)
            {
                shadeGo.SetActive(false);
                // The reward is applied before any log or callback, whichever branch of extra
                // follows.
                PlayerData.Instance.ReceiveRewardBackdata(data.reward);

                if (!string.IsNullOrEmpty(data.extra))
                {
                    string[] strs = data.extra.Split(new char[] { ':' });
                    // Compares the second ':' field of extra with this activity's id. A match logs
                    // result 1, sets actFeaturedOpen and runs the callback. A mismatch logs result
                    // 2.
                    if (strs[1] == specialMeta.ActivityID.ToString())
                    {
                        NetWork.Instance.SendError(803, orderId + ":" + PlayerData.Instance.UserId + ":" + NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss") + ":" + 1, 2);

                        NetWork.Instance.SendMsg("featuredAct", 4);

                        PlayerData.Instance.actFeaturedOpen = 1;

                        if (callback != null)
                        {
                            callback();
                        }
                        else
                        {
                            MainUI.Instance.CheckPassUpgrade();
                        }
                    }
                    else
                    {
                        NetWork.Instance.SendError(803, orderId + ":" + PlayerData.Instance.UserId + ":" + NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss") + ":" + 2, 2);
                        MainUI.Instance.CheckPassUpgrade();
                    }
                }
                else
                {
                    NetWork.Instance.SendError(803, orderId + ":" + PlayerData.Instance.UserId + ":" + NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss") + ":" + 1, 2);
                    MainUI.Instance.CheckPassUpgrade();
                }

                // After the popup hides, the awards popup shows data.reward, and closing it logs
                // 804 and checks the pass upgrade again.
                MainUI.Instance.HidePopup(gameObject, () =>
                {
                    MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward, () =>
                    {
                        NetWork.Instance.SendError(804, orderId + ":" + PlayerData.Instance.UserId + ":" + NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 2);
                              MainUI.Instance.CheckPassUpgrade();
                    });
                });
            }
        }
    }

    void ReReward()
    {
        // With reNum at 5, failures retry at reNum values of 5, 4, 3, 2 and 1, each after 3
        // seconds. That makes six requests in total before the give-up popup appears at 0.
        if (reNum > 0)
        {
            StartCoroutine(Wait(3.0f, ReceiveAwardSend));
        }
        else
        {
            NetWork.Instance.SendError(928, string.Empty, 1);
            shadeGo.SetActive(false);

            CommonPopupMgr.Instance.ShowPopup(13057, 13058, 12001, () =>
          {
              MainUI.Instance.HidePopup2(gameObject, null, () =>
              {
                  // The callback runs only if the activity has already ended. OnClickClose uses
                  // the same rule.
                  if (specialMeta.IsActivityEnd() && callback != null)
                  {
                      callback();
                  }

                  Destroy(gameObject);
              });
          });
        }

        reNum--;
    }

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        // Closing removes only the price handlers. The pay handlers are removed by the pay result
        // methods.
        DelEventPrize();
        MainUI.Instance.HidePopup2(gameObject, null, () =>
        {
            if (specialMeta.IsActivityEnd() && callback != null)
            {
                callback();
            }

            Destroy(gameObject);
        });
    }

    IEnumerator Wait(float second, Action callback)
    {
        // Uses realtime seconds, so both the countdown and the claim delays ignore Time.timeScale.
        yield return new WaitForSecondsRealtime(second);

        callback();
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
