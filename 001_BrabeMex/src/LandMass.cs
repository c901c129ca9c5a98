/// <summary>
/// Three land masses numbered 0 to 2 in declaration order.
/// </summary>
public enum LandMass
{
    LM1,
    LM2,
    LM3,
}
