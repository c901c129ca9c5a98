/*
 * Acts as a conditional event handler that bends a particle's velocity by a bounded random angle
 * and picks a random start size.
 */
using UnityEngine;
using System;

namespace ValriFen.Participle.Examples
{
	public class EH_BendVelocity : MonoBehaviour
	{
		[Tooltip("The maximum amount the velocity angle will be bent.")]
		public float maxBendAngle = 45.0f;

		[Tooltip("The minimum size for the particle size change.")]
		public float minParticleSize = 1.0f;

		[Tooltip("The maximum size for the particle size change.")]
		public float maxParticleSize = 1.0f;

		private ParticleSystem.Particle workParticle;
		private float maxBendAngleInRadians;

		public void Start()
		{
			maxBendAngleInRadians = Mathf.Deg2Rad * maxBendAngle;
		}

		public void BendVelocity(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
		{
			workParticle = eventInfo.particles[eventInfo.index];

			// The target is a random XY-plane vector scaled by the current speed; a magnitude
			// delta of 0 keeps the speed unchanged while the direction turns at most
			// maxBendAngleInRadians.
			workParticle.velocity = Vector3.RotateTowards(workParticle.velocity, UnityEngine.Random.insideUnitCircle * Vector3.Magnitude(workParticle.velocity), maxBendAngleInRadians, 0);
			workParticle.startSize = UnityEngine.Random.Range(minParticleSize, maxParticleSize);

			eventInfo.particles[eventInfo.index] = workParticle;
		}
	}
}
