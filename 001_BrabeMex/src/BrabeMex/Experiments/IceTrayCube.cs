/*
 * Sets a cube's steam and bubble emission rates to a range that ends at the given value and starts
 * somewhere in its upper half.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace BrabeMex.Experiments
{
    public class IceTrayCube : MonoBehaviour
    {
        public ParticleSystem steam;
        public ParticleSystem bubbles;

        public void SetSteamEmission(float newVal)
        {
            var em = steam.emission;
            // The lower bound is drawn once per call; for newVal 10 it falls between 5 and 10 with
            // 10 as the upper bound, and 0 gives the range 0 to 0.
            em.rateOverTime =
                new ParticleSystem.MinMaxCurve(newVal - Random.Range(0f, newVal / 2f), newVal);
        }
        
        public void SetBubbleEmission(float newVal)
        {
            var em = bubbles.emission;
            em.rateOverTime =
                new ParticleSystem.MinMaxCurve(newVal - Random.Range(0f, newVal / 2f), newVal);
        }
    }
}
