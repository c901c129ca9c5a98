using UnityEngine;

namespace ValriFen.Participle.Examples
{
/// Event Handler for grabbing the velocity of one particle from another particle.
public class EH_GrabVelocity : MonoBehaviour
{
    ParticleSystem.Particle workParticle;

    /// Grabs the velocity off a particle that wasn't triggered and gives it to the one that was.
    /// <param name="eventInfo">Event info.</param>
    public void GrabVelocity(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
    {
        // A single particle has no other particle to copy from, and the loop below would never
        // end.
        if (eventInfo.particleSystem.particleCount > 1)
        {
            int newIndex = eventInfo.index;
            // Draw again until the index differs from the triggered particle; with count at least
            // 2 this ends.
            while(newIndex == eventInfo.index)
            {
                newIndex = Random.Range(0, eventInfo.particleSystem.particleCount);
            }

            workParticle = eventInfo.particles[eventInfo.index];
            workParticle.velocity = eventInfo.particles[newIndex].velocity;
            eventInfo.particles[eventInfo.index] = workParticle;
        }
    }
}
}
