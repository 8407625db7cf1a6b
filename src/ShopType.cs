/// <summary>
/// Slot indexes for ShopViewCore.SelectSlot.
/// </summary>
public static class ShopType
{
    public const int SPRITE = 0;
}
