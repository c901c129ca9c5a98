using UnityEngine;

namespace ValriFen.Participle.Examples
{
/// Event Handler for setting the velocity of a particle.
public class EH_SetVelocity : MonoBehaviour
{
    /// The new velocity to set for the event particle.
    [Tooltip("The new velocity to set for the event particle.")]
    public Vector3 targetVelocity = Vector3.zero;

    ParticleSystem.Particle workParticle;

    /// Sets a particle's velocity.
    /// <param name="eventInfo">Event info.</param>
    public void SetVelocity(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
    {
            // Particle is a struct; the change needs to be written back.
            workParticle = eventInfo.particles[eventInfo.index];
            workParticle.velocity = targetVelocity;
            eventInfo.particles[eventInfo.index] = workParticle;
    }
}
}
