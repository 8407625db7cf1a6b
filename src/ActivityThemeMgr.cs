/*
 * Shows a two-button purchase panel for currently active furniture-type special activities and
 * runs the in-app payment and reward claim that follows a tap. Init keeps the matching metas,
 * fills both buttons from entries 0 and 1, starts the countdown and a store price query, then
 * updateOneFrame reports the open and shows the popup. OnClickBuy subscribes to the pay events and
 * starts a payment. On success, indexBtn, markID and orderId carry the attempt through
 * RechargeSucceed, BuyGiftSend, BuyGiftBack and ReReward until the reward arrives or the retries
 * run out. Each event handler unsubscribes itself when it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// 档期活动
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ActivityThemeMgr : MonoBehaviour
{

    [SerializeField]
    private RawImage panelImg;
    /// <summary>
    /// Fields ending in 1 and 2 belong to the two purchase buttons, filled from specialMetaList[0]
    /// and specialMetaList[1].
    /// </summary>
    [SerializeField]
    private RawImage enterBtnImg1;
    [SerializeField]
    private RawImage enterBtnImg2;
    [SerializeField]
    private Text enterText1;
    [SerializeField]
    private Text enterText2;
    [SerializeField]
    private Text totalText1;
    [SerializeField]
    private Text totalText2;
    [SerializeField]
    private Text timeLabel;
    [SerializeField]
    private Image timeImg;
    /// <summary>
    /// Shown after a buy tap; hidden on cancel, on failure, when a reward arrives, or when the
    /// reward retries run out.
    /// </summary>
    [SerializeField]
    private GameObject shadeGo;
    /// <summary>
    /// Shown only when type is 1, together with checkTog, which mirrors character 6 of guideDate4.
    /// </summary>
    [SerializeField]
    private GameObject checkLabel;
    [SerializeField]
    private Toggle checkTog;

    /// <summary>
    /// Rebuilt on every Init from ActivitySpecialMeta.GetAll(), so inspector values are replaced.
    /// </summary>
    [SerializeField]
    List<ActivitySpecialMeta> specialMetaList;

    /// <summary>
    /// Remaining reward-request retries: set to 5 in RechargeSucceed and decremented in ReReward.
    /// </summary>
    int reNum;
    string orderId;
    Action callback;
    /// <summary>
    /// Button index 0 or 1; it selects the meta used for payment, coin accrual and the reward
    /// request.
    /// </summary>
    int indexBtn;
    bool IsHaveActivity;

    int type;//0开始，1结束
    /// <summary>
    /// UserId, an underscore and the server time as yyyyMMddHHmmss; it links the 801, 802 and 805
    /// records of one purchase attempt.
    /// </summary>
    string markID;
    /// <summary>
    /// Last '.'-separated part of the product id, e.g. "a.b.pack3" gives "pack3".
    /// </summary>
    string itemNum;
    /// <summary>
    /// The callback runs at once when nothing is active; otherwise it runs when the panel closes or
    /// after a reward.
    /// </summary>
    public void Init(int type,Action callback=null)
    {
        IsHaveActivity = false;
        this.callback = callback;
        this.type = type;
        specialMetaList = new List<ActivitySpecialMeta>();
        // Order follows GetAll; only metas active now and of the furniture activity type are kept.
        foreach (var temp in ActivitySpecialMeta.GetAll())
        {
            if (temp.IsActivityNow() && temp.Type == Constants.ACTIVITY_TYPE_FURNITURE)
            {
                specialMetaList.Add(temp);
                IsHaveActivity = true;
            }
        }
        // No active meta: the panel is not shown, and a notice popup appears instead.
        if (specialMetaList.Count == 0)
        {
            IsHaveActivity = false;
            if (callback != null) callback();
            CommonPopupMgr.Instance.ShowPopup(13089, 13090, 12001, () => { MusicTool.Instance.PlaySound(); });
        }
        else
        {
            gameObject.SetActive(true);
            // Starts at zero scale; updateOneFrame hands it to MainUI.ShowPopup at the end of the
            // frame.
            transform.localScale = Vector3.zero;

            StartCoroutine(updateOneFrame());
        }
     
        if (IsHaveActivity)
        {
            checkLabel.SetActive(false);
            panelImg.texture = LoadImg("Acitivty/" + specialMetaList[0].Pic);
            // Uses the cached local price for product id Para[1] when there is one; otherwise
            // Para[0] is read as cents, e.g. "499" gives "US$4.99".
            enterText1.text = GlobalTools.GetLocalPrize(specialMetaList[0].Para[1]) == null ? string.Format("US${0:F2}", float.Parse(specialMetaList[0].Para[0]) * 0.01f) : GlobalTools.GetLocalPrize(specialMetaList[0].Para[1]);
            enterText2.text = GlobalTools.GetLocalPrize(specialMetaList[1].Para[1]) == null ? string.Format("US${0:F2}", float.Parse(specialMetaList[1].Para[0]) * 0.01f) : GlobalTools.GetLocalPrize(specialMetaList[1].Para[1]);

            enterBtnImg1.texture = LoadImg("Acitivty/" + specialMetaList[0].BtnPic);
            enterBtnImg2.texture = LoadImg("Acitivty/" + specialMetaList[1].BtnPic);

            totalText1.text = string.Format("{0} {1} {2}", TextContentMeta.GetText(11315), specialMetaList[0].TotalValue, TextContentMeta.GetText(11051));
            totalText2.text = string.Format("{0} {1} {2}", TextContentMeta.GetText(11315), specialMetaList[1].TotalValue, TextContentMeta.GetText(11051));


            // The countdown starts dark gray; InitTime turns it red once a day or less remains.
            timeLabel.color = new Color(74 / 255f, 74 / 255f, 74 / 255f);
            timeImg.color = new Color(74 / 255f, 74 / 255f, 74 / 255f);
            if (type == 1)
            {
                checkLabel.SetActive(true);
                // The toggle is on unless character 6 is '0'.
                checkTog.isOn = PlayerData.Instance.guideDate4[6] == '0' ? false : true;
            }

            // InitLocalPrize stores results through GlobalTools.SetLocalPrize; the price labels
            // set above are not refreshed by it.
            InitTime();
            InitLocalPrize();
        }
    }
    /// <summary>
    /// Sends the open message (1 for type 0, 4 otherwise) and then shows this popup.
    /// </summary>
    private System.Collections.IEnumerator updateOneFrame()
    {
        yield return new WaitForEndOfFrame();
        if (type == 0)
        {
            NetWork.Instance.SendMsg("activity", 1);
        }
        else
        {
            NetWork.Instance.SendMsg("activity", 4);
        }

        MainUI.Instance.ShowPopup<ActivityThemeMgr>();
    }
    /// <summary>
    /// Remaining milliseconds come from meta 0. While the value is at least 0 the method
    /// reschedules itself every second. Example: 90061000 ms gives 1d 01h 01m 01s.
    /// </summary>
    void InitTime()
    {
        long time = specialMetaList[0].GetMissionTimeRemaining(specialMetaList[0].FormatChange(specialMetaList[0].StartDate));
        if (time >= 0)
        {
            long day = time / (24 * 3600 * 1000);
            long hour = time % (24 * 3600 * 1000) / (3600 * 1000);
            long min = time % (3600 * 1000) / (60 * 1000);
            long sec = time % (60 * 1000) / 1000;
            timeLabel.text = string.Format("{0}d {1}h {2}m {3}s", day, hour.ToString().PadLeft(2, '0'), min.ToString().PadLeft(2, '0'), sec.ToString().PadLeft(2, '0'));
            StartCoroutine(Wait(1, InitTime));
        }
        // At 86,400,000 ms or less, negative values included, both the label and the image turn
        // red.
        if (time <= 1 * 24 * 3600 * 1000)
        {
            timeLabel.color = new Color(249 / 255f, 95 / 255f, 98 / 255f);
            timeImg.color = new Color(249 / 255f, 95 / 255f, 98 / 255f);
        }
    }
    /// <summary>
    /// Appends ".png", gets a WWW from GlobalTools.GetLocalAsset and loops on isDone inside the
    /// calling frame before returning the texture.
    /// </summary>
    Texture2D LoadImg(string imgName)
    {
        string bundleName1 = imgName + ".png";
        WWW www = GlobalTools.GetLocalAsset(bundleName1, true);
        while (!www.isDone)
        {
        }
        return www.texture;
    }

    /// <summary>
    /// Subscribes before querying so the reply finds its handlers; the query id joins both product
    /// ids with '-'.
    /// </summary>
    void InitLocalPrize()
    {
        AddEventPrize();
        string proId = specialMetaList[0].Para[1] + "-" + specialMetaList[1].Para[1];
        ZalreVexAndriodMgr.Instance.QuerySkuLocalPrice(proId);
    }

    /// <summary>
    /// Reads '-'-separated "x:y" pairs and calls SetLocalPrize("y", "x") for each, second part
    /// first.
    /// </summary>
    void LocalPrizeSuccess(string str)
    {
        DelEventPrize();
        string[] arr2 = str.Split('-').ToArray();
        for (int i = 0; i < arr2.Length; i++)
        {
            string[] arr3 = arr2[i].Split(':').ToArray();
            GlobalTools.SetLocalPrize(arr3[1], arr3[0]);
        }
    }

    /// <summary>
    /// Only unsubscribes; cached prices are left unchanged.
    /// </summary>
    void LocalPrizeFail(string str)
    {
        DelEventPrize();
    }

    /// <summary>
    /// Both buttons use meta 0's timing to decide whether the purchase can go ahead.
    /// </summary>
    public void OnClickBuy(int index)
    {
        MusicTool.Instance.PlaySound();
        indexBtn = index;
        if (specialMetaList[0].IsActivityNow())
        {
            markID = string.Format("{0}_{1:yyyyMMddHHmmss}", PlayerData.Instance.UserId, NetWork.Instance.SystemTime);
            string[] temp = specialMetaList[indexBtn].Para[1].Split('.').ToArray();
            itemNum = temp[temp.Length - 1];
            NetWork.Instance.SendError(801, string.Format("{0}:{1}:{2}:{3}",
              markID,
              PlayerData.Instance.UserId,
              NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"),
              itemNum), 2);
         
            // Subscribes before StartNutsPay so that the result event is handled.
            AddEvent();

            if (type == 0)
            {
                // Button 0 reports 2 (type 0) or 5 (type 1); button 1 reports 3 or 6.
                NetWork.Instance.SendMsg("activity", indexBtn == 0 ? 2 : 3);
            }
            else
            {
                NetWork.Instance.SendMsg("activity", indexBtn == 0 ? 5 : 6);
            }
            // The first argument is "1" when the debugMall pref key exists or IsRecharge is false,
            // and "0" otherwise; the last argument tags the order with the activity id.
            ZalreVexAndriodMgr.Instance.StartNutsPay(PlayerPrefs.HasKey("debugMall")||!GlobalTools.IsRecharge ? "1" : "0",
                 specialMetaList[indexBtn].Para[1].ToString(),
                 "PAY_GOOGLE",
                 string.Format("activityspecial:{0}", specialMetaList[indexBtn].ActivityID));

        }
        else if (specialMetaList[0].IsActivityEnd())
        {
            MainUI.Instance.HidePopup(gameObject, () => {
                callback(); CommonPopupMgr.Instance.ShowPopup(13089, 13090, 12001, () => { MusicTool.Instance.PlaySound(); });
            });
        }
        // Runs after every branch above, including when the activity is neither running nor ended.
        shadeGo.SetActive(true);
    }

    /// <summary>
    /// Expects at least three '-' fields, the third being the order id. It resets the retries to 5
    /// and waits 5 real-time seconds before the first reward request.
    /// </summary>
    void RechargeSucceed(string str)
    {
        DelEvent();
        string[] strArr = str.Split('-');
        orderId = strArr[2];
        reNum = 5;
        NetWork.Instance.SendError(802, string.Format("{0}:{1}:{2}:{3}",
             markID,
             PlayerData.Instance.UserId,
             NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"),
             orderId), 2);

        // Para[0] of the chosen meta is added to the accrued coin only while FirstUIMgr reports
        // the activity open.
        if (FirstUIMgr.Instance.isActivityOpen) {

            PlayerData.Instance.GetAccruingCoin +=int.Parse (specialMetaList [indexBtn].Para [0]);
        }


        StartCoroutine(Wait(5, () => { BuyGiftSend(); }));
    }

    /// <summary>
    /// Reports code 805 with reason 1 and an empty detail.
    /// </summary>
    void RechargeCancel(string str)
    {
        DelEvent();
        shadeGo.SetActive(false);
        NetWork.Instance.SendError(805, string.Format("{0}:{1}:{2}:{3}:{4}",
               markID,
               PlayerData.Instance.UserId,
               NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"),
               1,
               string.Empty), 2);
    }

    /// <summary>
    /// Reports 929, then 805 with reason 2 and the failure text, then shows a popup.
    /// </summary>
    void RechargeFail(string str)
    {
        DelEvent();
        NetWork.Instance.SendError(929, string.Empty, 1);
        shadeGo.SetActive(false);

        NetWork.Instance.SendError(805, string.Format("{0}:{1}:{2}:{3}:{4}",
                     markID,
                     PlayerData.Instance.UserId,
                     NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"),
                     2,
                     str), 2);

        CommonPopupMgr.Instance.ShowPopup(13055, 13056, 12001);
    }

    /// <summary>
    /// Sends the activity id and the order id as JSON to "special_reward"; BuyGiftBack handles the
    /// reply.
    /// </summary>
    public void BuyGiftSend()
    {
        NormalInfoSend NIS = new NormalInfoSend
        {
            value = specialMetaList[indexBtn].ActivityID,
            msg = orderId
        };
        string JsonStr = JsonUtility.ToJson(NIS);
       
        NetWork.Instance.NetWortRequest("special_reward", JsonStr, BuyGiftBack);
    }
    void BuyGiftBack(BackBean back)
    {
        // A null or empty reply is treated like state 9529 and retried.
        if (back == null||string.IsNullOrEmpty(back.back))
        {
            ReReward();
            return;
        }
        NormalInfoBack data = JsonUtility.FromJson<NormalInfoBack>(back.back);

        // Set before the state check, so it applies whatever state comes back.
        MainUI.Instance.PassUpgrade = data.showView;

        // States other than 9529 and 9527 leave the panel and the shade as they are.
        if (data.state == 9529)
        {
            ReReward();
        }
        else if (data.state == 9527)
        {
            shadeGo.SetActive(false);

            // The reward is applied to player data before the awards popup opens; closing that
            // popup reports 804.
            PlayerData.Instance.ReceiveRewardBackdata(data.reward);

            NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}",
                orderId,
                PlayerData.Instance.UserId,
                NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"),
                1), 2);

            MainUI.Instance.HidePopup(gameObject, () =>
            {
                MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward, () =>
                {
                    NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}",
                            orderId,
                            PlayerData.Instance.UserId,
                            NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")), 2);
                });
                // Without a callback, MainUI checks the PassUpgrade flag set above.
                if (callback != null)
                    callback();
                else
                    MainUI.Instance.CheckPassUpgrade();

            });

        }
    }

    /// <summary>
    /// Retries every 3 seconds while reNum is above 0, decrementing after each check. Starting from
    /// 5, that allows five retries (six requests in all); at 0 it reports 928, shows a popup and
    /// closes the panel.
    /// </summary>
    void ReReward()
    {
        if (reNum > 0)
        {
            StartCoroutine(Wait(3, () => { BuyGiftSend(); }));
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


    /// <summary>
    /// Stops listening for price replies before the panel closes.
    /// </summary>
    public void CloseBtn()
    {
        MusicTool.Instance.PlaySound();
        DelEventPrize();
        MainUI.Instance.HidePopup(gameObject, () =>
        {
            if (type == 1)
            {
                // For type 1 with the flag at '1', sends activity message 7 after the hide.
                if (PlayerData.Instance.guideDate4[6] == '1')
                {
                    NetWork.Instance.SendMsg("activity", 7);
                }
            }
            if (callback != null) callback();
        });

    }

    /// <summary>
    /// 是否开启
    /// </summary>
    /// <param name="isOn"></param>
    public void OnCLickToggle(bool isOn)
    {
        // Writes '1' or '0' at position 6 of guideDate4 (e.g. "0000000" becomes "0000001"),
        // rebuilds guideDate through ConnetGuideData with 4, and saves it under "Guide" plus
        // UserId.
        MusicTool.Instance.PlaySound();
        if (isOn)
        {
            string guideStr = PlayerData.Instance.guideDate4.Remove(6, 1).Insert(6, "1");
            PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(guideStr, 4);

            PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
        }
        else
        {
            string guideStr = PlayerData.Instance.guideDate4.Remove(6, 1).Insert(6, "0");
            PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(guideStr, 4);

            PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
        }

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

    /// <summary>
    /// Counts real-time seconds, so Time.timeScale does not slow the countdown or the retries.
    /// </summary>
    System.Collections.IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    void AddEventPrize()
    {
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceSucceed += LocalPrizeSuccess;
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceFail += LocalPrizeFail;
    }

    /// <summary>
    /// Called from both price handlers and from CloseBtn, so a late price reply after closing is
    /// ignored.
    /// </summary>
    void DelEventPrize()
    {
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceSucceed -= LocalPrizeSuccess;
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceFail -= LocalPrizeFail;
    }
}
