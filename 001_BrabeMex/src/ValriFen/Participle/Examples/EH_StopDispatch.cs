/*
 * Turns off dispatcher events for the one particle whose conditional event called StopDispatch.
 */
using UnityEngine;

namespace ValriFen.Participle.Examples
{
    public class EH_StopDispatch : MonoBehaviour
    {
        public void StopDispatch(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
        {
            eventInfo.dispatcher.SetEventDispatch(eventInfo.particleID, false);
        }
    }
}
