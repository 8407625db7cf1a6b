/// <summary>
/// ActivitySpecialMeta.Type values.
/// </summary>
public enum ActivitySpecialType
{
    FeaturedAct = 1005,
}
