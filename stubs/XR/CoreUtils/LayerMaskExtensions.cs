// Stands in for Unity.XR.CoreUtils.LayerMaskExtensions: whether a layer's bit is set in a mask.
using UnityEngine;

namespace Unity.XR.CoreUtils
{
    public static class LayerMaskExtensions
    {
        public static bool Contains(this LayerMask mask, int layer)
        {
            return (mask.value & (1 << layer)) != 0;
        }
    }
}
