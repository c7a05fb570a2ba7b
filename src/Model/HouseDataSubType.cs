namespace HouseClient
{
    /// <summary>
    /// The kind of property. The order is relied on: Unknow comes before Standard, and the
    /// shop-like kinds from Shop on come after the residential ones.
    /// </summary>
    public enum HouseDataSubType
    {
        Unknow,
        Standard,
        Villa,
        CommunityBuy,
        Shop,
        Office,
        MixedUse,
        Factory,
        Storehouse
    }
}
