/// <summary>
/// Values of FurnitureMeta.IsActivate/LimitedIndex and ActivitySpecialMeta.Type.
/// </summary>
public static class Constants
{
    public const int ACTIVATE = 1;
    public const int CAN_SEE_CANNOT_UNLOCK = 0;
    public const int CAN_NOT_OBTAIN = 103;
    public const int ACTIVITY_TYPE_FURNITURE = 1003;
}
