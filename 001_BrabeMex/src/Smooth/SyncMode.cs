/*
 * Axis subsets: all three, any pair, a single axis, or NONE.
 */
namespace Smooth
{
    public enum SyncMode
    {
        XYZ,
        XY,
        XZ,
        YZ,
        X,
        Y,
        Z,
        NONE
    }
}
