/// <summary>
/// rank_page values; 0 asks for every board at once.
/// </summary>
public enum RankType
{
    NormalType = 0,
}
