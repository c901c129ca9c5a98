/*
 * An inspector button sends the configured key and event type straight to the assigned victim's
 * Interact, so simulation events can be fired by hand.
 */
using UnityEngine;
using NaughtyAttributes;

namespace BrabeMex.MassCasualty
{
    public class CallaTixDebugTool : MonoBehaviour
    {
        public Victim victim;
        public string key;
        public SimulationEvent.Type type;

        [Button]
        public void DoSimEvent()
        {
            victim.Interact(key, type);
        }
    }
}
