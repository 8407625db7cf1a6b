/// <summary>
/// Guide point indexes sent by GuideMgr.SendPoint.
/// </summary>
public enum EventID
{
    CI_ROOM_DECORATE = 25,
}
