// Stands in for Autohand's AutoHandExtensions: the GameObject helper that finds the object's Grabbable.
using UnityEngine;

namespace Autohand
{
    public static class AutoHandExtensions
    {
        public static bool HasGrabbable(this GameObject obj, out Grabbable grabbable)
        {
            grabbable = obj.GetComponent<Grabbable>();
            return grabbable != null;
        }
    }
}
