/// <summary>
/// Six spritzer liquids numbered 0 to 5, with Ninhydrin first.
/// </summary>
public enum SpritzerLiquidType
{
    Ninhydrin,
    Isopropanol_Alcohol,
    DFO,
    Fixative,
    DI1234,
    SuperGlue
}
