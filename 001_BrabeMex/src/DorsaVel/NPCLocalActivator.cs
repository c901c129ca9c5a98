/*
 * Forwards a bool to the listener: true enters range, false exits; with no listener, nothing
 * happens.
 */
using UnityEngine;

namespace DorsaVel
{
    public class NPCLocalActivator : MonoBehaviour
    {
        [SerializeField] private NPCListener listener;
        public void ToggleListening(bool toggle)
        {
            if (listener == null) return;
            if (toggle) listener.EnterRange();
            else listener.ExitRange();
        }
    }
}
