using UnityEngine;
using System;

namespace ValriFen.Participle.Examples
{
	public class EH_BounceParticle : MonoBehaviour
	{
		[Tooltip("The minimum time for the time lived trigger to add.")]
		public float minTimeLived = 1f;

		[Tooltip("The maximum time for the time lived trigger to add.")]
		public float maxTimeLived = 20f;

		private float targetTime;
		private ParticleSystem.Particle workParticle;

		//Adds a repeating time lived trigger that flips the particle's velocity
		//each time the particle has lived another random interval (in seconds).
		public void AddTrigger(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
		{
			targetTime = UnityEngine.Random.Range(minTimeLived, maxTimeLived);

			//Time lived trigger, starting at the target time and repeating by the same increment
			eventInfo.dispatcher.AddParticleTimeLivedRepeatByIncrement(eventInfo.particleID, 0.1f, targetTime, targetTime, 0, FlipVelocity,
				"Flip Particle Velocity");
		}

		public void FlipVelocity(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
		{
			//get the existing position and velocity 
			workParticle = eventInfo.particles[eventInfo.index];

			workParticle.velocity = -workParticle.velocity;

			eventInfo.particles[eventInfo.index] = workParticle;
		}
	}
}
