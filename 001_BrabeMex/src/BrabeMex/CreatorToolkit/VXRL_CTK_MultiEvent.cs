/*
 * Holds an inspector list of UnityEvents and fires either all of them in order or one chosen by
 * index, so a single event call can fan out to many.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.CreatorToolkit
{
    /// <summary>
    /// Invokes UnityEvents.
    /// </summary>
    [DisallowMultipleComponent]
    public class VXRL_CTK_MultiEvent : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent[] events = System.Array.Empty<UnityEvent>();

        public void VXRL_InvokeAll()
        {
            if (events == null)
            {
                return;
            }

            for (int index = 0; index < events.Length; index++)
            {
                events[index]?.Invoke();
            }
        }

        /// <summary>
        /// Out-of-range indices are ignored: with three events, index 3 or -1 does nothing.
        /// </summary>
        public void VXRL_InvokeSpecificIndex(int index)
        {
            if (events == null || index < 0 || index >= events.Length)
            {
                return;
            }

            events[index]?.Invoke();
        }
    }
}
