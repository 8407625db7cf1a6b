/*
 * Runs the purchase of the player's next gift bag. Init loads the bag with ID action01 + 1 and
 * shows its buy-button sprite and picture. OnClickBuy logs a start record and, when the top-up
 * test flag is set, subscribes to the payment manager's success, cancel and fail events and starts
 * the payment; the shade is shown either way. Each result handler unsubscribes first; on success
 * the order ID is kept and the reward is requested from the server after 5 seconds, with failed
 * replies retried every 3 seconds until reNum runs out. markID, orderId and reNum carry state
 * between these calls.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[ReflectionUse]
[Hotfix]
public class RechargeGiftBag : MonoBehaviour
{
    public Sprite[] imgButton;
    public RawImage imgPanel;
    public Image imgBuyBtn;

    GiftBagMeta giftMeta;
    string orderId;
    int reNum;
    public GameObject shadeGo;

    string markID;
    string itemNum;

    public void Init()
    {
        giftMeta = GiftBagMeta.Get(PlayerData.Instance.action01 + 1);
        RefreshPanel(giftMeta.PriceID);
    }

    public void RefreshPanel(int count)
    {
        // PriceID is 1-based: PriceID 1 picks imgButton[0], so it must lie between 1 and the array
        // length.
        imgBuyBtn.sprite = imgButton[count - 1];
        imgPanel.texture = LoadImg("Acitivty/" + giftMeta.Pic);
    }
    Texture2D LoadImg(string imgName)
    {
        imgName = imgName + ".jpg";
        // Spins until the request finishes, so the texture is returned in the same call.
        WWW www = GlobalTools.GetLocalAsset(imgName);
        while (!www.isDone) ;
        return www.texture;
    }

    public void OnClickBuy()
    {
        MusicTool.Instance.PlaySound();
        // The mark is the user ID and the server time as 14 digits (yyyyMMddHHmmss) joined by '_',
        // and it tags every log record of this purchase.
        markID = string.Format("{0}_{1:yyyyMMddHHmmss}", PlayerData.Instance.UserId, NetWork.Instance.SystemTime);
        string[] strId = giftMeta.GoogleplayId.Split('.').ToArray();
        // itemNum is the last dot-separated segment of the product ID, e.g. "a.b.gift3" gives
        // "gift3".
        itemNum = strId[strId.Length - 1];
        NetWork.Instance.SendError((int)MonitoringClient.GPRecharge, string.Format("{0}:{1}:{2}:{3}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), itemNum), 2);
        if (PlayerData.Instance.isTopUpTest == true)
        {
            // Subscribing before starting the payment ensures a result raised straight away still
            // reaches the handlers.
            AddEvent();
            ZalreVexAndriodMgr.Instance.StartNutsPay(PlayerPrefs.HasKey("debugMall") || !GlobalTools.IsRecharge ? "1" : "0", giftMeta.GoogleplayId, "PAY_GOOGLE", string.Format("activitybuyitem:{0}", giftMeta.ID));
        }
        // The shade stays up until cancel, fail, a successful reward reply, running out of retries
        // or OnClickClose hides it.
        shadeGo.SetActive(true);
    }

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject);
        shadeGo.SetActive(false);
    }

    void RechargeSucceed(string str)
    {
        // Unsubscribing first means each started payment delivers at most one result to this
        // panel.
        DelEvent();
        string[] strSplit = str.Split('-');
        // The order ID is the third '-'-separated field of the result, e.g. "a-b-X" gives "X"; a
        // result with fewer than three fields throws here.
        orderId = strSplit[2];
        // With 5 the reward is requested up to six times: the first request, then ReReward retries
        // at reNum 5, 4, 3, 2 and 1, and the sixth failure finds 0 and gives up.
        reNum = 5;
        NetWork.Instance.SendError((int)MonitoringClient.SuccessRecharge, string.Format("{0}:{1}:{2}:{3}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), orderId), 2);
        if (FirstUIMgr.Instance.isActivityOpen)
        {
            PlayerData.Instance.Precision(giftMeta.Price);
        }
        // Wait uses real time, so the delay is not stretched by the time scale.
        StartCoroutine(Wait(5f, BuyGiftSend));
        if (giftMeta.PriceID == (int)ExclusivePackType.AD)
        {
            FirstUIMgr.Instance.btnGift.SetActive(false);
        }
    }

    void RechargeCancel(string str)
    {
        DelEvent();
        shadeGo.SetActive(false);
        NetWork.Instance.SendError((int)MonitoringClient.RechargeReplyData, string.Format("{0}:{1}:{2}:{3}:{4}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 1, string.Empty), 2);
    }

    void RechargeFail(string str)
    {
        DelEvent();
        NetWork.Instance.SendError((int)MonitoringClient.RechargeFailed, string.Empty, 1);
        shadeGo.SetActive(false);
        NetWork.Instance.SendError((int)MonitoringClient.RechargeReplyData, string.Format("{0}:{1}:{2}:{3}:{4}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 2, str), 2);
        CommonPopupMgr.Instance.ShowPopup((int)InfoID.RechargeNotice, (int)InfoID.PopupDes, (int)InfoID.PopupClose);
    }

    public void BuyGiftSend()
    {
        NormalInfoSend send = new NormalInfoSend();
        send.value = giftMeta.PriceID;
        send.msg = orderId;
        string str = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("action_reward", str, BuyGiftBack);
    }

    private void BuyGiftBack(BackBean back)
    {
        if (back == null || string.IsNullOrEmpty(back.back))
        {
            ReReward();
            return;
        }
        NormalInfoBack receive = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // Any state other than Failed or Succeed leaves the panel and shade as they are.
        if (receive.state == (int)StateCode.Failed)
        {
            ReReward();
        }
        else if (receive.state == (int)StateCode.Succeed)
        {
            // Advancing Action01 makes the next Init load the following bag.
            PlayerData.Instance.Action01++;
            shadeGo.SetActive(false);
            PlayerData.Instance.ReceiveRewardBackdata(receive.reward);
            NetWork.Instance.SendError((int)MonitoringClient.RechargeResponse, string.Format("{0}:{1}:{2}:{3}", orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 1), 2);
            // Closing the award popup logs the close and hides this panel.
            MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(receive.reward, () =>
            {
                NetWork.Instance.SendError((int)MonitoringClient.CloseRechargeAward, string.Format("{0}:{1}:{2}", orderId, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")), 2);
                MainUI.Instance.HidePopup(gameObject);
            }, false);
        }
    }

    void ReReward()
    {
        if (reNum > 0)
        {
            StartCoroutine(Wait(3f, BuyGiftSend));
        }
        else
        {
            NetWork.Instance.SendError((int)MonitoringClient.ClickToReward, string.Empty, 1);
            // The counter is advanced here as well, so the next Init moves on to the following
            // bag.
            PlayerData.Instance.Action01++;
            shadeGo.SetActive(false);
            CommonPopupMgr.Instance.ShowPopup((int)InfoID.RewardNotice, (int)InfoID.PopupDes, (int)InfoID.PopupClose, () =>
            {
                MainUI.Instance.HidePopup(gameObject);
            });
        }
        // reNum is decremented in both branches, so it ends at -1 once the retries are used up.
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
    }

    IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }
}
