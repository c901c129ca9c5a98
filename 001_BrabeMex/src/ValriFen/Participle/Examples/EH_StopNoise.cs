/*
 * On a conditional event, disables the noise module of the whole particle system, which affects
 * every particle in it, not only the triggering one.
 */
using UnityEngine;

namespace ValriFen.Participle.Examples
{
    public class EH_StopNoise : MonoBehaviour
    {
        ParticleSystem.NoiseModule noise;

        public void StopNoise(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
        {
            noise = eventInfo.particleSystem.noise;

            if (noise.enabled)
            {
                noise.enabled = false;
            }
        }
    }
}
