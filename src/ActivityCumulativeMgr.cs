/*
 * Shows the room event's reward tiers as a popup and lets the player claim each reached tier once.
 * Init picks the first type 1004 activity running now and stores it in meta, which Refresh and
 * OnClickReceive both read, so Init must run before any click. A claim runs through
 * OnClickReceive, then the total_reward request, then ReceiveBack, which records the tier, grants
 * the reward and redraws through Refresh.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// The room event (special activity type 1004): designs submitted during the event are counted,
/// and each count in Para opens one reward tier. Tier i's claim flag is PlayerData's room flag i.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ActivityCumulativeMgr : MonoBehaviour
{
    [SerializeField] private Text timeLabel;
    [SerializeField] private Text countText;
    [SerializeField] private GameObject shadeGo;
    //每档：可领取、已领取
    [SerializeField] private GameObject[] getGos;
    [SerializeField] private GameObject[] gotGos;

    private ActivitySpecialMeta meta;
    private Action callback;

    public void Init(Action callback = null)
    {
        this.callback = callback;
        meta = null;
        foreach (var item in ActivitySpecialMeta.GetAll())
        {
            if (item.Type == 1004 && item.IsActivityNow())
            {
                meta = item;
                break;
            }
        }
        // No running event: the callback runs and the "event over" notice shows instead, as in
        // ActivityThemeMgr.
        if (meta == null)
        {
            if (callback != null) callback();
            CommonPopupMgr.Instance.ShowPopup(13089, 13090, 12001, () => { MusicTool.Instance.PlaySound(); });
            return;
        }
        gameObject.SetActive(true);
        // The panel starts at scale zero and is only shown as a popup by updateOneFrame, one frame
        // later.
        transform.localScale = Vector3.zero;
        timeLabel.text = GlobalTools.InitTime(meta.GetMissionTimeRemaining());
        Refresh();
        StartCoroutine(updateOneFrame());
    }

    IEnumerator updateOneFrame()
    {
        yield return new WaitForEndOfFrame();
        MainUI.Instance.ShowPopup<ActivityCumulativeMgr>();
    }

    private void Refresh()
    {
        int count = PlayerData.Instance.GetRoomCount;
        // The denominator is the last Para entry, the highest tier: with Para {5,10,20} and 12
        // designs the text reads 12/20.
        countText.text = string.Format("{0}/{1}", count, meta.Para[meta.Para.Length - 1]);
        for (int i = 0; i < meta.Para.Length; i++)
        {
            bool got = PlayerData.Instance.GetRoomRecNum(i);
            // A tier is claimable when it is unclaimed and the count has reached its Para value;
            // with 12 designs and Para {5,10,20}, tiers 0 and 1 light up if unclaimed. Tiers past
            // the end of a marker array are skipped.
            if (i < getGos.Length) getGos[i].SetActive(!got && count >= int.Parse(meta.Para[i]));
            if (i < gotGos.Length) gotGos[i].SetActive(got);
        }
    }

    //领取第index档奖励
    public void OnClickReceive(int index)
    {
        MusicTool.Instance.PlaySound();
        if (meta.IsActivityEnd())
        {
            MainUI.Instance.HidePopup(gameObject, callback, true, true);
            CommonPopupMgr.Instance.ShowPopup(13089, 13091, 12001, () => { MusicTool.Instance.PlaySound(); });
            return;
        }
        // A click on a tier that is already claimed or not yet reached does nothing, by the same
        // test Refresh uses for the claim marker.
        if (PlayerData.Instance.GetRoomRecNum(index) || PlayerData.Instance.GetRoomCount < int.Parse(meta.Para[index]))
        {
            return;
        }
        // The shade stays up until ReceiveBack hides it.
        shadeGo.SetActive(true);
        // Claimed like ActivityMgr's tiers: the tier in value, the event in msg.
        NormalInfoSend send = new NormalInfoSend() { value = index, msg = meta.ActivityID.ToString() };
        NetWork.Instance.NetWortRequest("total_reward", JsonUtility.ToJson(send), back => ReceiveBack(index, back));
    }

    private void ReceiveBack(int index, BackBean back)
    {
        shadeGo.SetActive(false);
        NormalInfoBack data = JsonUtility.FromJson<NormalInfoBack>(back.back);
        MainUI.Instance.PassUpgrade = data.showView;
        // Only state 9527 records the claim; any other state just hides the shade and leaves the
        // tier claimable.
        if (data.state == 9527)
        {
            PlayerData.Instance.ReRoomCount(index);
            PlayerData.Instance.ReceiveRewardBackdata(data.reward, null);
            MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(data.reward, () => { MainUI.Instance.CheckPassUpgrade(); });
            // Redrawing after the PlayerData updates lets this tier's markers show the new state.
            Refresh();
        }
    }

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject, callback, true, true);
    }
}
