// Stands in for UnityEngine.Experimental.Rendering, which a part imports; GraphicsFormat is its texture format enum.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0 }
}
