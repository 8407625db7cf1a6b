/*
 * Fills the pass panel from a PassInfoBack and runs the purchase of a pass. Init works out the
 * level from the points and shows progress toward the next level row, the clovers and the season
 * time left. It then builds one cell for each level up to the season cap and calls the caller's
 * callback. OnClickBuy records buyMeta and markID, subscribes the three pay handlers and starts
 * the store payment. Each handler unsubscribes first, so one purchase is answered once. OnDestroy
 * unsubscribes as well.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// The pass panel: season time, level and points, clovers, the level list, and buying the pass.
/// </summary>
[Hotfix]
[ReflectionUse]
public class PassPanelMgr : MonoBehaviour
{
    [SerializeField]
    private Text txtLevel;
    [SerializeField]
    private Text txtPoint;
    [SerializeField]
    private Text txtClover;
    [SerializeField]
    private Text txtTime;
    [SerializeField]
    private Image imgProgress;
    [SerializeField]
    private GameObject buyGo;
    [SerializeField]
    private GameObject shadeGo;
    [SerializeField]
    private Transform levelContent;
    [SerializeField]
    private GameObject levelCell;

    private ActivityPassMeta passMeta;
    private PassBuyMeta buyMeta;
    private string markID;
    private string orderId;

    public void Init(PassInfoBack info, Action callback)
    {
        passMeta = ActivityPassMeta.Get(FirstUIMgr.Instance.SeasonId);
        int level = PassLevelMeta.GetLv(info.point);
        // Level rows are keyed 1001, 1002...; the season shows up to its level cap.
        var levels = PassLevelMeta.GetAll().Where(x => x.LevelID % 1000 <= passMeta.limitLevel).OrderBy(x => x.LevelID).ToList();
        // Rows are keyed 1000 + level, so 1001 + level is the row of the next level: at level 3 it
        // is 1004, whose Point is the target. Null means no next row, and then only the points
        // show with a full bar.
        PassLevelMeta next = PassLevelMeta.Get(1001 + level);
        txtLevel.text = level.ToString();
        txtPoint.text = next != null ? string.Format("{0}/{1}", info.point, next.Point) : info.point.ToString();
        // For example, 150 points toward a 200-point row gives 0.75. Clamp01 keeps points beyond
        // the target at 1.
        imgProgress.fillAmount = next != null ? Mathf.Clamp01((float)info.point / next.Point) : 1f;
        txtClover.text = info.clover.ToString("N0");
        // Outside the pass period the time text is text 11526 instead of a countdown.
        txtTime.text = passMeta.IsPassNow() ? GlobalTools.InitTime(passMeta.GetPassTimeRemaining()) : TextContentMeta.GetText(11526);
        buyGo.SetActive(!info.unlock);
        shadeGo.SetActive(false);
        foreach (PassLevelMeta meta in levels)
        {
            int lv = meta.LevelID % 1000;
            Transform cell = Instantiate(levelCell, levelContent).transform;
            cell.Find("txtLevel").GetComponent<Text>().text = lv.ToString();
            cell.Find("txtPoint").GetComponent<Text>().text = meta.Point.ToString("N0");
            // lockGo marks levels above the current one. highLockGo is on for every cell while the
            // pass is not unlocked.
            cell.Find("lockGo").gameObject.SetActive(lv > level);
            cell.Find("freeDoneGo").gameObject.SetActive(IsDone(info.state1, lv));
            cell.Find("highDoneGo").gameObject.SetActive(IsDone(info.state2, lv));
            cell.Find("highLockGo").gameObject.SetActive(!info.unlock);
        }
        callback();
    }

    // The state lists hold one entry a level, level 1 first; nonzero means claimed.
    private bool IsDone(List<int> states, int lv)
    {
        // lv <= Count guards the index. Level 1 reads states[0], and a null or short list reads as
        // not claimed.
        return states != null && lv <= states.Count && states[lv - 1] != 0;
    }

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePassPanel(gameObject);
    }

    /// <summary>
    /// Buys the ordinary or the advanced pass through the store; a paid order is redeemed with
    /// pass_reward.
    /// </summary>
    public void OnClickBuy(bool advanced)
    {
        MusicTool.Instance.PlaySound();
        buyMeta = PassBuyMeta.Get(advanced ? passMeta.BuyAdvancedPass : passMeta.BuyOrdinaryPass);
        // markID is the user id and the system time to the second, "userId_yyyyMMddHHmmss". The
        // 801, 802 and 805 reports all carry it, which ties them to one purchase.
        markID = string.Format("{0}_{1:yyyyMMddHHmmss}", PlayerData.Instance.UserId, NetWork.Instance.SystemTime);
        NetWork.Instance.SendError(801, string.Format("{0}:{1}:{2}:{3}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), buyMeta.BuyID), 2);
        if (PlayerData.Instance.isTopUpTest)
        {
            // The handlers are subscribed before the payment starts, since the result only arrives
            // through these events.
            AddEvent();
            // The shade stays up during payment. Cancel and fail hide it, while success leaves it
            // until the panel is hidden.
            shadeGo.SetActive(true);
            // The order tag "pass:BuyID" names the bought pass. The first argument is "1" when the
            // debugMall key exists or IsRecharge is false, otherwise "0".
            ZalreVexAndriodMgr.Instance.StartNutsPay(PlayerPrefs.HasKey("debugMall") || !GlobalTools.IsRecharge ? "1" : "0", buyMeta.GoogleID[0], "PAY_GOOGLE", string.Format("pass:{0}", buyMeta.BuyID));
        }
    }

    private void RechargeSucceed(string str)
    {
        DelEvent();
        // The order id is the third '-'-separated part, so "a-b-c" gives "c". A string with fewer
        // than three parts throws here.
        orderId = str.Split('-')[2];
        NetWork.Instance.SendError(802, string.Format("{0}:{1}:{2}:{3}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), orderId), 2);
        // The redeem waits 5 seconds of real time, unaffected by timeScale. Then BuyPassActSend
        // redeems it with BuyID and the order id, and the panel is hidden.
        StartCoroutine(Wait(5f, () =>
        {
            MainUI.Instance.BuyPassActSend(buyMeta.BuyID, orderId);
            MainUI.Instance.HidePassPanel(gameObject);
        }));
    }

    private void RechargeCancel(string str)
    {
        DelEvent();
        shadeGo.SetActive(false);
        // A cancel is reported as reason 1 with no message.
        NetWork.Instance.SendError(805, string.Format("{0}:{1}:{2}:{3}:{4}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 1, string.Empty), 2);
    }

    private void RechargeFail(string str)
    {
        DelEvent();
        shadeGo.SetActive(false);
        NetWork.Instance.SendError(929, string.Empty, 1);
        // A failure is reported as reason 2 with the store's message, after the separate 929
        // report.
        NetWork.Instance.SendError(805, string.Format("{0}:{1}:{2}:{3}:{4}", markID, PlayerData.Instance.UserId, NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 2, str), 2);
        CommonPopupMgr.Instance.ShowPopup(13055, 13056, 12001);
    }

    private void AddEvent()
    {
        ZalreVexAndriodMgr.Instance.OnStartNutsPaySucceed += RechargeSucceed;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayCancel += RechargeCancel;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayFail += RechargeFail;
    }

    private void DelEvent()
    {
        ZalreVexAndriodMgr.Instance.OnStartNutsPaySucceed -= RechargeSucceed;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayCancel -= RechargeCancel;
        ZalreVexAndriodMgr.Instance.OnStartNutsPayFail -= RechargeFail;
    }

    private void OnDestroy()
    {
        // The manager may already be gone. Removing a handler that was never added to a C# event
        // does nothing.
        if (ZalreVexAndriodMgr.Instance != null) DelEvent();
    }

    IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }
}
