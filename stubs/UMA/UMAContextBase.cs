// Stands in for UMA's UMAContextBase (namespace UMA): the scene's UMA context, found through Instance once it is awake.
using UnityEngine;

namespace UMA
{
    public class UMAContextBase : MonoBehaviour
    {
        static UMAContextBase instance;

        public static UMAContextBase Instance => instance;

        protected virtual void Awake()
        {
            if (instance == null) instance = this;
        }

        protected virtual void OnDestroy()
        {
            if (instance == this) instance = null;
        }
    }
}
