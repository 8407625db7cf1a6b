/// <summary>
/// A player's job in a community, as the server sends it.
/// </summary>
public enum CommunityJob
{
    Initiator = 0,
    Vice = 1,
    Menber = 2,
    NoCommunity = 100,
}
