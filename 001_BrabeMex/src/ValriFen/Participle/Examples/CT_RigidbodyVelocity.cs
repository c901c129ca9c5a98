using UnityEngine;
using System;

namespace ValriFen.Participle.Examples
{
	/*
		This script provides a particle color based upon a rigidbody velocity.
		The rigidbody belongs to the emitter from which the particles will spawn.
		Maintain references of the rigidbody.
	*/
    public class CT_RigidbodyVelocity : MonoBehaviour
    {
		//This struct holds speed threshold values with associated colors.
		//It can be set in the editor.
		//This array should always be sorted from smallest speed value to largest.
		//All public fields in the editor can be inspected and modified in the Unity editor.
		[Serializable]
		public struct TriggerValues
		{
			public float speed;
			public Color color;
		}

		[Tooltip("The threshold values that cause an event to trigger.")]
		public TriggerValues[] triggerSpeeds;

		private Rigidbody rigidBody;

		//Keep a working copy of any buffer objects such as a particle. This helps
		//eliminate garbage collection.
		private ParticleSystem.Particle workParticle;

		//Each of these scripts can have one client data attached for each particle.
		//This class defines a client data struct. This data can only be accessed from
		//this script. There are public methods to get the speed index for the
		//current rigidbody velocity, which helps to minimize exposure of this data.
		private class ParticleData : ParticleInfoClientData
		{
			public Color speedColor;
			public int currentSpeedIndex;
		};
		private ParticleData workParticleData;

		//Getting references to components in Awake() is preferred if possible-- otherwise Start()
		//is a valid alternative.
		public void Awake()
		{
			rigidBody = this.GetComponent<Rigidbody>();
		}

		//event handler for a particle birth
		//this initial event handler sets the particle color and stores the speed index and associated
		//color in a client data
		public void InitParticle(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
		{
			//construct a client data
			workParticleData = new ParticleData();


			//Register an initial color
			Color curColor = Color.black;
			// -1 means the speed exceeds no threshold; the particle then starts black.
			int speedIndex = GetSpeedIndex(); 
			if (speedIndex >= 0)
			{
				curColor = triggerSpeeds[speedIndex].color;
			}

			//set the particle's color to the color associated with this index
			workParticle = eventInfo.particles[eventInfo.index];
			workParticle.startColor = curColor;
			eventInfo.particles[eventInfo.index] = workParticle;

			//set the client data
			workParticleData.speedColor = curColor;
			workParticleData.currentSpeedIndex = speedIndex;

			//Update the dispatcher with the client data.
			eventInfo.dispatcher.SetClientData(eventInfo.particleID, workParticleData);
		}

		//EvaluateTrigger determines if a trigger connected to this event handler should trigger the
		//connected ParticleConditionalEventHandler.
		public void EvaluateTrigger(ParticleEventDispatcher.CustomTriggerInfo triggerInfo)
		{
			//reset the trigger state
			triggerInfo.doTrigger = false;

			//retrieve the client data
			workParticleData = triggerInfo.dispatcher.GetClientData(triggerInfo.particleID) as ParticleData;

			// The trigger fires only when the speed band changes, not every frame.
			int curSpeedIndex = GetSpeedIndex();

			//Trigger if the speed index has changed, otherwise fall through
			if (workParticleData.currentSpeedIndex != curSpeedIndex)
			{
				triggerInfo.doTrigger = true;

				//Update the velocity color for the new speed index
				if (curSpeedIndex >= 0)
				{
					workParticleData.speedColor = triggerSpeeds[curSpeedIndex].color;
				}
				else 
				{
					//at less than the threshold values, revert to basic color
					workParticleData.speedColor = Color.black;
				}

				//Store the new speed index
				workParticleData.currentSpeedIndex = curSpeedIndex;
			}
		}

		//Handles a trigger event by setting the color of the particle
		public void EH_SetColor(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
		{
			//retrieve the client data
			workParticleData = eventInfo.dispatcher.GetClientData(eventInfo.particleID) as ParticleData;


			//set the particle's color to the velocity color
			workParticle = eventInfo.particles[eventInfo.index];
			workParticle.startColor = workParticleData.speedColor;
			eventInfo.particles[eventInfo.index] = workParticle;
		}

		//Returns the speed index associated with the current rigidbody velocity
		public int GetSpeedIndex()
		{
			// Uses linearVelocity, so the Rigidbody must be on the same GameObject and found in
			// Awake.
			float curSpeed = Vector3.Magnitude(rigidBody.linearVelocity);

			//store the index of the current speed index
			int ret = -1;

			// With speeds {2, 5, 8}: speed 6 returns 1, speed 9 returns 2, speed 1 returns -1.
			// Equality fails both tests, so a speed of exactly 5 matches neither band 0 nor band
			// 1.
			for (int i = 0; i < triggerSpeeds.Length; i++)
			{
				if (curSpeed > triggerSpeeds[i].speed)
				{
					// Without this guard the lookahead would read past the end of the array.
					if (i < triggerSpeeds.Length-1)
					{
						//Caution: Never access the array out of bounds
						//once we reached the end of the array, that's the highest velocity,
						//otherwise we have to examine the next index up to find out if we are in range.
						if (curSpeed < triggerSpeeds[i + 1].speed)
						{
							ret = i;
							break;
						}
					}
					else
					{
						// No break is needed here because this is the last iteration.
						ret = i;
					}
				}
			}
			return ret;
		}
    }
}
