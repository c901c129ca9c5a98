// Stands in for Autohand's AutoHandExtensions: the helpers that find the object's Grabbable or another component.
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

        public static bool CanGetComponent<T>(this Component component, out T found)
        {
            found = component.GetComponent<T>();
            return found != null;
        }
    }
}
