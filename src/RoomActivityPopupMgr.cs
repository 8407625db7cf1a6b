/*
 * Shows an activity panel: a banner image, one item per mission room, a live countdown and a
 * description chosen by the first mission's scene. Init fills these in order, then CheckGuide
 * either plays a one-time tutorial or goes straight to CheckPrize, so the reward request is sent
 * only after the tutorial ends or was already seen. GetRewardBack opens an awards popup when the
 * server returns a non-empty reward. The countdown reschedules itself every real-time second
 * through Wait until the remaining time goes negative.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[XLua.ReflectionUse]
[XLua.Hotfix]
public class RoomActivityPopupMgr : MonoBehaviour
{
    [SerializeField]
    private RawImage rawPanel;
    [SerializeField]
    private Text txtDescription;
    [SerializeField]
    private Text txtCountdown;
    [SerializeField]
    private Image imgCountdown;
    [SerializeField]
    private RoomActivityItem[] roomItems;

    private ActivityMissionMeta actMission;

    public void Init(ActivityMissionMeta actMission)
    {
        this.actMission = actMission;
        // LoadImg reads "Acitivty/<Pic>.jpg" synchronously, so Init does not continue until the
        // image is loaded.
        rawPanel.texture = LoadImg("Acitivty/" + actMission.Pic);
        InitMissionRoom();
        InitCountdown();
        CheckGuide();
        // The callback is empty; the work list result is not used here.
        DataCache.Instance.LoadWorkList(PlayerData.Instance.UserId, feeds => { }, 1, false);
    }

    void CheckGuide()
    {
        // The branch comes from the first mission's first scene: a scene name containing "r07"
        // uses the guide flag at index 31, anything else index 32.
        TypeIconMeta missionScene = TypeIconMeta.Get(MissionMeta.Get(actMission.MissionId[0]).Scene[0]);
        string missionType = missionScene.MissionScene;
        if (missionType.Contains("r07"))
        {
            txtDescription.text = TextContentMeta.GetText(11492);
            if (PlayerData.Instance.guideDate1[31] != '2')
            {
                GuideMgr.Instance.InitFullScreenType(0, false, new List<int> { 20211, 20212, 20213 }, true, false, 0, () =>
                {
                    // Marks the flag as seen by replacing that character with '2', then saves the
                    // combined guide data locally under "Guide"+UserId and to the server before
                    // asking for the reward.
                    string guideDate1 = PlayerData.Instance.guideDate1.Remove(31, 1).Insert(31, "2");
                    PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(guideDate1, 1);
                    PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
                    string guideSend = JsonUtility.ToJson(new NormalInfoSend() { value = 98, msg = PlayerData.Instance.guideDate.ToString() });
                    NetWork.Instance.NetWortRequest("info_guide", guideSend, x => { });
                    CheckPrize();
                });
            }
            else CheckPrize();
        }
        else
        {
            txtDescription.text = TextContentMeta.GetText(11493);
            if (PlayerData.Instance.guideDate1[32] != '2')
            {
                GuideMgr.Instance.InitFullScreenType(0, false, new List<int> { 20214, 20215, 20216 }, true, false, 0, () =>
                {
                    string guideDate1 = PlayerData.Instance.guideDate1.Remove(32, 1).Insert(32, "2");
                    PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(guideDate1, 1);
                    PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
                    string guideSend = JsonUtility.ToJson(new NormalInfoSend() { value = 98, msg = PlayerData.Instance.guideDate.ToString() });
                    NetWork.Instance.NetWortRequest("info_guide", guideSend, x => { });
                    CheckPrize();
                });
            }
            else CheckPrize();
        }
    }

    private void CheckPrize()
    {
        NormalInfoSend send = new NormalInfoSend() { value = 8, msg = string.Empty };
        string info = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("other_reward", info, GetRewardBack);
    }

    private void GetRewardBack(BackBean back)
    {
        NormalInfoBack info = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // PassUpgrade is set from every response, even when no reward popup is shown.
        MainUI.Instance.PassUpgrade = info.showView;
        if (info.state == 9527 && IsRewardNoNull(info.reward))
        {
            PlayerData.Instance.ReceiveRewardBackdata(info.reward, null);
            MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(info.reward, (Action)null, false);
        }
    }

    private bool IsRewardNoNull(RewardBean reward)
    {
        // Returns false for a null reward, or one whose counts are all zero and whose stocks are
        // null or empty.
        bool flag = false;
        if (reward != null)
        {
            flag = reward.badage > 0 || reward.diamond > 0 || reward.gold > 0 || reward.power > 0 || (reward.stocks != null && reward.stocks.Length > 0);
        }
        return flag;
    }

    void InitMissionRoom()
    {
        // Mission i feeds room item i, so MissionId needs at least as many entries as roomItems;
        // RefreshState is handed to every item so any of them can refresh all rooms.
        for (int i = 0; i < roomItems.Length; i++)
        {
            roomItems[i].Init(MissionMeta.Get(actMission.MissionId[i]), RefreshState, transform as RectTransform);
        }       
    }

    void InitCountdown()
    {
        // The value is in milliseconds: 90,061,000 gives "1d 01h 01m 01s".
        long seconds = actMission.GetMissionTimeRemaining();
        if (seconds >= 0)
        {
            long day = seconds / (60 * 60 * 24 * 1000);
            long hour = seconds % (24 * 60 * 60 * 1000) / (60 * 60 * 1000);
            long minutes = seconds % (60 * 60 * 1000) / (60 * 1000);
            long sec = seconds % (60 * 1000) / 1000;
            txtCountdown.text = string.Format("{0}d {1}h {2}m {3}s", day, hour.ToString().PadLeft(2, '0'), minutes.ToString().PadLeft(2, '0'), sec.ToString().PadLeft(2, '0'));
            // Each pass schedules the next one a second later; once the time is negative nothing
            // is scheduled and the text keeps its last value.
            StartCoroutine(Wait(1, InitCountdown));
        }
        // With a day or less left, including expired, the text and its icon take the same warning
        // tint.
        if (seconds <= 1000 * 60 * 60 * 24)
        {
            txtCountdown.color = new Color(0.9764706f, 0.37254903f, 0.38431373f);
            imgCountdown.color = new Color(0.9764706f, 0.37254903f, 0.38431373f);
        }
    }

    void RefreshState()
    {
        for (int i = 0; i < roomItems.Length; i++)
        {
            roomItems[i].InitMissionState();
        }
    }

    Texture2D LoadImg(string imgName)
    {
        string img = imgName + ".jpg";
        WWW www = GlobalTools.GetLocalAsset(img, true);
        // Spins on isDone until the load finishes, so the caller gets a ready texture.
        while (!www.isDone) { }
        return www.texture;
    }

    IEnumerator Wait(float second, Action callback)
    {
        // Real-time seconds keep the countdown ticking even when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        // The object is destroyed only in the hide callback, after HidePopup2 has run.
        MainUI.Instance.HidePopup2(gameObject, null, () =>
        {
            Destroy(gameObject);
        }, true);
    }
}
