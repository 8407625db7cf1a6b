/// <summary>
/// Text ids (TextContentMeta) of shop labels.
/// </summary>
public static class MenuDisplayEnum
{
    public const int LevelPrizeTips = 11359;
}
