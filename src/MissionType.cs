/// <summary>
/// MissionMeta ids.
/// </summary>
public static class MissionType
{
    public const int TXT_END = 19999;
}
