/// <summary>
/// The premium tiers, in rising order.
/// </summary>
public enum PremiumType
{
    None,
    Standart,
    Epic,
    Legendary
}
