/// <summary>
/// buy_normal values.
/// </summary>
public enum SHOP_DOT
{
    AWARD = 4,
}
