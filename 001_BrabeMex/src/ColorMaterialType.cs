/// <summary>
/// The material slot of a created hadron's mesh that takes the rim material: Blue for a neutron,
/// Red for a proton (ExtraParticleAttributes.ApplyRimMaterial takes the slot index).
/// </summary>
public static class ColorMaterialType
{
    public const int Blue = 0;
    public const int Red = 1;
}
