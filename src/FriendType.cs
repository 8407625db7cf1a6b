/// <summary>
/// friend_edit values.
/// </summary>
public enum FriendType
{
    Add = 0,
}
