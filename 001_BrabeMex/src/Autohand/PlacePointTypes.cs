/*
 * Place point matching by name or tag, and sphere or box shapes.
 */
namespace Autohand
{
    public enum PlacePointNameType
    {
        name, tag
    }

    public enum PlacePointShape
    {
        Sphere, Box
    }
}
