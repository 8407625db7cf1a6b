using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// One day of the check-in calendar; today's day can be claimed once.
/// </summary>
[Hotfix]
[ReflectionUse]
public class CheckInRect : MonoBehaviour
{
    [SerializeField]
    private Text txtDay;
    [SerializeField]
    private Text txtDiamond;
    [SerializeField]
    private GameObject diamondGo;
    [SerializeField]
    private RawImage imgFurniture;
    [SerializeField]
    private GameObject getGo;
    [SerializeField]
    private GameObject finishGo;
    [SerializeField]
    private GameObject todayGo;

    private int day;

    /// <summary>
    /// Takes a NoticeSignMeta (odd months) or a NoticeSignDoubleMeta (even months).
    /// </summary>
    public void Init(int day, CheckInMeta meta, bool isGet)
    {
        this.day = day;
        txtDay.text = day.ToString();
        txtDiamond.text = meta.Diamond.ToString("N0");
        diamondGo.SetActive(meta.Diamond > 0);
        // Furniture id 0 means the day gives no furniture.
        FurnitureMeta furniture = FurnitureMeta.Get(meta.Furniture[0]);
        imgFurniture.gameObject.SetActive(furniture != null);
        if (furniture != null)
        {
            RemoteTextureManager.Instance.AddFunitureSmallPicTask(furniture.FurnitureFileName, imgFurniture.gameObject, tex => imgFurniture.texture = tex);
        }
        Refresh(isGet);
    }

    private void Refresh(bool isGet)
    {
        bool isToday = day == NetWork.Instance.SystemTime.Day;
        todayGo.SetActive(isToday);
        getGo.SetActive(isToday && !isGet);
        finishGo.SetActive(isGet);
    }

    /// <summary>
    /// Claims today's reward. No claim request is visible elsewhere, so this uses other_reward
    /// with sub-code 1 (free among its sub-codes) and the day of the month as msg.
    /// </summary>
    public void OnClickGet()
    {
        if (day != NetWork.Instance.SystemTime.Day || PlayerData.Instance.GetCheckInGet(day)) return;
        MusicTool.Instance.PlaySound();
        NetWork.Instance.NetWortRequest("other_reward", JsonUtility.ToJson(new NormalInfoSend { value = 1, msg = day.ToString() }), back =>
        {
            NormalInfoBack data = JsonUtility.FromJson<NormalInfoBack>(back.back);
            MainUI.Instance.PassUpgrade = data.showView;
            // Only state 9527 grants the reward, as for the other reward replies.
            if (data.state != 9527) return;
            PlayerData.Instance.SetCheckInGet(day);
            PlayerData.Instance.CheckinCount++;
            Refresh(true);
            PlayerData.Instance.ReceiveRewardBackdata(data.reward);
            MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward);
        });
    }
}
