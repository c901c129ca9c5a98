/*
 * Options for dissolve style, global property slot, global or local shader, and the shape used by
 * an effect.
 */
namespace INab.WorldAlchemy
{
    public enum DissolveType
    {
        Burn,
        Smooth,
        DisplacementOnly
    }

    public enum GlobalPropertiesID
    {
        _1,
        _2
    }

    public enum ShaderType
    {
        Global,
        Local
    }

    public enum Type
    {
        Plane,
        Box,
        Sphere,
        Ellipse,
        SolidAngle,
        RoundCone
    }
}
