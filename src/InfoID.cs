/// <summary>
/// Text ids of the notice popups (TextContentMeta); titles match the literal ids of the same popups.
/// </summary>
public enum InfoID
{
    PopupClose = 12001,
    RechargeNotice = 13055,
    RewardNotice = 13057,
    ActivityEndTips = 13089,
    PopupDes = 13090,
}
