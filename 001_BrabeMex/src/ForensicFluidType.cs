/// <summary>
/// Fluid kinds with None at zero, followed by Blood, Saliva and Mucus.
/// </summary>
public enum ForensicFluidType
{
    None,
    Blood,
    Saliva,
    Mucus
}
