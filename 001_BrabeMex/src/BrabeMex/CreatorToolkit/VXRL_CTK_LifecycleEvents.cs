/*
 * Forwards Unity's enable, disable, update, late update and fixed update messages to UnityEvents
 * set in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.CreatorToolkit
{
    [DisallowMultipleComponent]
    public class VXRL_CTK_LifecycleEvents : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent onEnable = new UnityEvent();
        [SerializeField]
        private UnityEvent onDisable = new UnityEvent();
        [SerializeField]
        private UnityEvent onUpdate = new UnityEvent();
        [SerializeField]
        private UnityEvent onLateUpdate = new UnityEvent();
        [SerializeField]
        private UnityEvent onFixedUpdate = new UnityEvent();

        private void OnEnable()
        {
            // Outside play mode the enable and disable events are not raised.
            if (!Application.isPlaying)
                return;

            onEnable.Invoke();
        }

        private void OnDisable()
        {
            if (!Application.isPlaying)
                return;

            onDisable.Invoke();
        }

        private void Update()
        {
            if (HasListeners(onUpdate))
                onUpdate.Invoke();
        }

        private void LateUpdate()
        {
            if (HasListeners(onLateUpdate))
                onLateUpdate.Invoke();
        }

        private void FixedUpdate()
        {
            if (HasListeners(onFixedUpdate))
                onFixedUpdate.Invoke();
        }

        /// <summary>
        /// Counts only persistent listeners set in the inspector, so the update loops never invoke
        /// an event whose listeners were all added at runtime through AddListener. A null event
        /// also counts as having no listeners.
        /// </summary>
        private static bool HasListeners(UnityEventBase unityEvent) => unityEvent != null && unityEvent.GetPersistentEventCount() > 0;
    }
}
