/*
 * Split choice: none, per object, or per material.
 */
namespace Dummiesman
{
    public enum SplitMode
    {
        None,
        Object,
        Material
    }
}
