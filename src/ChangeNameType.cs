/// <summary>
/// edit_face values that set the player name.
/// </summary>
public enum ChangeNameType
{
    GUIDE = 0,
}
