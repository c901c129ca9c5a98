using UnityEngine;
using System;

namespace ValriFen.Participle.Examples
{
	public class EH_EmitAtPosition : MonoBehaviour
	{
		[Tooltip("Specify an offset from the parent particle position.")]
		public Vector3 offset = Vector3.zero;

		[Tooltip("The particle system from which particles will be emitted.")]
		public ParticleSystem emitSystem;
		
		[Tooltip("Will the emitted particle inherit the event particle's current velocity.")]
		public bool inheritVelocity = false;

		[Tooltip("Treat the offset as +/- random range specifier.")]
		public bool randomizeOffset = false;


		//an emit parameters object to reduce garbage collection
		private ParticleSystem.EmitParams emitParams;

		//Called when the event triggers an emission from the other subsystem.
		//caches the particle position, and builds the EmitParams output object 
		//then sends the emitParams to the emit() method
		public void EmitAtPosition(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
		{
			//Build the offset, randomized within +/- offset if requested
			Vector3 ofst = offset;
			if (randomizeOffset)
			{
				// Range(-a, a) handles negative offset components too, because Unity's Range
				// accepts min > max.
				ofst.x = UnityEngine.Random.Range(-offset.x, offset.x);
				ofst.y = UnityEngine.Random.Range(-offset.y, offset.y);
				ofst.z = UnityEngine.Random.Range(-offset.z, offset.z);
			}

			//copy the particle positions
			emitParams.position = eventInfo.particle.position + ofst;
			if (inheritVelocity)
			{
				// When inheritVelocity is false, the velocity is not reset, so a previously set
				// value stays in emitParams.
				emitParams.velocity = eventInfo.particle.velocity;
			}

			//emit one particle with the emitParameters-- a number can be added to the end if the effect
			//should spawn more than one particle at a time.
			emitSystem.Emit(emitParams, 1);
		}
	}
}
