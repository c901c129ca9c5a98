// Stands in for UnityEngine.Rendering.GraphicsDeviceType: the graphics API in use; there is none here.
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4 }
}
