/// <summary>
/// SendError codes of the store purchase steps, as DiamondUI sends them.
/// </summary>
public enum MonitoringClient
{
    GPRecharge = 801,
    SuccessRecharge = 802,
    RechargeResponse = 803,
    CloseRechargeAward = 804,
    RechargeReplyData = 805,
    ClickToReward = 928,
    RechargeFailed = 929,
}
