using UnityEngine;
using BrabeMex.Startup;

namespace BrabeMex.VRSpace
{
    /// <summary>
    /// Unregisters a callback listener when the object hosting it is destroyed.
    /// </summary>
    internal sealed class VXRLCallbackLifetime : MonoBehaviour
    {
        private IVXRLCallbacks listener;

        private void OnDestroy()
        {
            if (listener != null)
                VXRLCallbackDispatch.UnregisterListener(listener);
        }

        // Adds a lifetime hook next to a MonoBehaviour listener.
        internal static void EnsureHook(IVXRLCallbacks callback)
        {
            // Components can only be added in play mode, so editor-time registrations get no hook.
            if (!Application.isPlaying) return;
            // Manager-style listeners have no behaviour to host a component.
            if (!(callback is MonoBehaviour behaviour)) return;
            // One hook per callback.
            foreach (var existing in behaviour.GetComponents<VXRLCallbackLifetime>())
                if (existing.listener == callback) return;

            var hook = behaviour.gameObject.AddComponent<VXRLCallbackLifetime>();
            hook.listener = callback;
            // Hidden from the inspector and never saved, so the hook exists only for the current
            // play session.
            hook.hideFlags = HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
        }
    }
}
