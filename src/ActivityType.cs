/// <summary>
/// ActivitySpecialMeta.Type values.
/// </summary>
public enum ActivityType
{
    LimitFurniture = 1003,
}
