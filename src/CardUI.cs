using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// Monthly card tab of the recharge screen: the card's days left and its purchase. The card is
/// the recharge goods that the diamond list leaves out (GoodsId 7); buying it runs the same store
/// and reward flow as DiamondUI.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class CardUI : MonoBehaviour
{
    const int CARD_GOODS_ID = 7;

    public Text txtPrize;
    public Text txtDays;
    public GameObject buyGo;
    public GameObject shadeGo;

    private ShopRechargeMeta recharge;
    private string orderId;
    private int reNum;

    public void Init()
    {
        recharge = ShopRechargeMeta.Get(CARD_GOODS_ID);
        Refresh();
    }

    public void ToTop()
    {

    }

    public void Clean()
    {
        // Called even when the tab was never opened.
        DelEvent();
    }

    private void Refresh()
    {
        if (recharge != null)
        {
            txtPrize.text = GlobalTools.GetLocalPrize(recharge.GoogleplayId) ?? string.Format("US${0:F2}", recharge.Price);
        }
        // cardEnd is the last day of the card; no days left means it can be bought again.
        int days = Math.Max(0, PlayerData.Instance.cardEnd - NetWork.Instance.NowDay);
        txtDays.text = days.ToString();
        buyGo.SetActive(days == 0);
    }

    public void OnClickBuy()
    {
        MusicTool.Instance.PlaySound();
        if (recharge == null || !PlayerData.Instance.isTopUpTest)
        {
            return;
        }
        shadeGo.SetActive(true);
        AddEvent();
        ZalreVexAndriodMgr.Instance.StartNutsPay(PlayerPrefs.HasKey("debugMall") || !GlobalTools.IsRecharge ? "1" : "0", recharge.GoogleplayId, "PAY_GOOGLE", string.Format("shoprecharge:{0}", recharge.GoodsId));
    }

    private void RechargeSucceed(string str)
    {
        DelEvent();
        // The order id is the third '-' field of the store reply, as in DiamondUI.
        orderId = str.Split('-')[2];
        reNum = 5;
        StartCoroutine(Wait(5f, RewardSend));
    }

    private void RechargeCancel(string str)
    {
        DelEvent();
        shadeGo.SetActive(false);
    }

    private void RechargeFail(string str)
    {
        DelEvent();
        shadeGo.SetActive(false);
        NetWork.Instance.SendError(929, string.Empty, 1);
        CommonPopupMgr.Instance.ShowPopup(13055, 13056, 12001);
    }

    private void RewardSend()
    {
        NormalInfoSend send = new NormalInfoSend() { value = recharge.GoodsId, msg = orderId };
        NetWork.Instance.NetWortRequest("recharge_reward", JsonUtility.ToJson(send), RewardBack);
    }

    private void RewardBack(BackBean back)
    {
        NormalInfoBack root = back == null || string.IsNullOrEmpty(back.back) ? null : JsonUtility.FromJson<NormalInfoBack>(back.back);
        // An empty reply or state 9529 retries every 3 s, five times, then shows the error popup.
        if (root == null || root.state == 9529)
        {
            if (reNum-- > 0)
            {
                StartCoroutine(Wait(3f, RewardSend));
            }
            else
            {
                NetWork.Instance.SendError(928, string.Empty, 1);
                shadeGo.SetActive(false);
                CommonPopupMgr.Instance.ShowPopup(13057, 13058, 12001);
            }
            return;
        }
        shadeGo.SetActive(false);
        MainUI.Instance.PassUpgrade = root.showView;
        PlayerData.Instance.buyCardTimes++;
        PlayerData.Instance.ReceiveRewardBackdata(root.reward, null);
        MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(root.reward, () => { MainUI.Instance.CheckPassUpgrade(); });
        Refresh();
    }

    private void AddEvent()
    {
        ZalreVexAndriodMgr.Instance.OnStartNutsPaySucceed += RechargeSucceed;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayCancel += RechargeCancel;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayFail += RechargeFail;
    }

    private void DelEvent()
    {
        if (ZalreVexAndriodMgr.Instance == null) return;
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
