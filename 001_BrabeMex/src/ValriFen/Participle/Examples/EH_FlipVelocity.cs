using UnityEngine;


namespace ValriFen.Participle.Examples
{
	public class EH_FlipVelocity : MonoBehaviour
	{
		private ParticleSystem.Particle workParticle;

		//This event handler reverses a particle velocity. This could be called via a trigger or an event handler.
		//It also uses a cached version of the particle.
		public void FlipVelocity(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
		{
			//get the existing position and velocity 
			workParticle = eventInfo.particles[eventInfo.index];

			// Negating keeps the speed and reverses the direction; the start of the flip comes
			// from whichever trigger calls this handler.
			workParticle.velocity = -workParticle.velocity;

			eventInfo.particles[eventInfo.index] = workParticle;
		}
	}
}
