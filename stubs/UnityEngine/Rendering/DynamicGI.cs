// Stands in for UnityEngine.DynamicGI (realtime global illumination): nothing is lit here, so a refresh does nothing.
namespace UnityEngine
{
    public static class DynamicGI
    {
        public static void UpdateEnvironment() { }
    }
}
