using UnityEngine;

namespace ValriFen.Participle.Examples
{
/// Event Handler for killing a particle.
public class EH_KillParticle : MonoBehaviour
{
    ParticleSystem.Particle workParticle;

    public void Start()
    {
    }
    
    /// Kills the triggered particle.
    /// <param name="eventInfo">Event info.</param>
    public void KillParticle(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
    {
            // Particle is a struct; copy it, change it, write it back.
            workParticle = eventInfo.particles[eventInfo.index];
            // Zero remaining lifetime makes the particle system remove the particle on its next
            // update.
            workParticle.remainingLifetime = 0;
            eventInfo.particles[eventInfo.index] = workParticle;
    }
}
}
