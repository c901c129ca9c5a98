/// <summary>
/// Seven raw materials numbered 0 to 6, with HalfAndHalf first.
/// </summary>
public enum RawMaterial
{
    HalfAndHalf,
    HeavyCream,
    ChocoSugar,
    VanillaSugar,
    Additives,
    ScoopPackaging,
    RetailPackaging,
}
