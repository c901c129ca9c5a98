/// <summary>
/// Two shop kinds: ScoopShop is 0 and Retailer is 1.
/// </summary>
public enum ShopType
{
    ScoopShop,
    Retailer
}
