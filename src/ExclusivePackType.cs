/// <summary>
/// GiftBagMeta.PriceID values.
/// </summary>
public enum ExclusivePackType
{
    AD = 1,
}
