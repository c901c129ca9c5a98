using UnityEngine;
using System;
using ValriFen.Participle.Utilities;

namespace ValriFen.Participle.Examples
{
	public class EH_Circle : MonoBehaviour
	{
		[Tooltip("The radius of the circle.")]
		public float radius = 1.0f;

		[Tooltip("The direction of travel around the circle.")]
		public CircleDirection direction;

		public enum CircleDirection
		{
			Clockwise,
			CounterClockwise,
			Random,
		}

		//This script has particle data that persists.
		private class CircleData : ParticleInfoClientData
		{
			public Vector3 center;
			public float speed;
			public int direction;
		}

		private CircleData workCircleData;

		private ParticleSystem.Particle workParticle;

		private Vector3 workPosition;

		//The InitCircle event handler locates the circle center as wherever the particle spawns.
		//It also sets the initial position on the circle. It also determines whether to use a
		//clockwise or counterclockwise direction. As this event handler uses client data to store these
		//values, it creates and passes the data object to the dispatcher.
		public void InitCircle(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
		{
			//create a new object to store client data
			workCircleData = new CircleData();

			//set the speed as the current velocity
			workCircleData.speed = Vector3.Magnitude(eventInfo.particle.velocity);

			//the center is where the particle is currently
			workCircleData.center = eventInfo.particle.position;


			//handle the setting of clockwise, counterclockwise, or random direction
			if (direction == CircleDirection.Random)
			{
				// RandomSign gives ±1, and the sign decides the direction of the angle.
				workCircleData.direction = ParticleHelper.RandomSign();
			}
			else if (direction == CircleDirection.Clockwise)
			{
				workCircleData.direction = -1;
			}
			else if (direction == CircleDirection.CounterClockwise)
			{
				workCircleData.direction = 1;
			}


			//Set the particle's position
			workParticle = eventInfo.particles[eventInfo.index];
			// The angle comes from global Time.time rather than the particle's age, so the
			// starting point on the circle depends on when the particle spawns. With speed 2 at t
			// = 3, the angle is 6 radians.
			workParticle.position = GetCirclePosition(workCircleData.center, radius, Time.time * workCircleData.speed * workCircleData.direction);
			eventInfo.particles[eventInfo.index] = workParticle;

			//store the client data
			//this is the first time it is stored, and will need to be stored each time it's changed
			//(but only if it's actually going to be used again)
			//This is because client data is a reference object, but unlike particles, clients must
			//explicitly copy it back to the dispatcher, so that the internal reference has the correct data.
			eventInfo.dispatcher.SetClientData(eventInfo.particleID, workCircleData);
		}


		//Sets the position for a circle travel path. 
		//Here, you need to convert the time to an angle, using time and the speed component of the
		//client data. The speed and direction are stored per particle, while the radius is shared by
		//the whole particle system.
		public void SetPosition(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
		{
			//retrieve the cached client data
			workCircleData = eventInfo.dispatcher.GetClientData(eventInfo.particleID) as CircleData;

			//set the position
			workParticle = eventInfo.particles[eventInfo.index];
			// Speed is applied as an angular rate in radians per second, not a linear speed.
			workParticle.position = GetCirclePosition(workCircleData.center, radius, Time.time * workCircleData.speed * workCircleData.direction);
			eventInfo.particles[eventInfo.index] = workParticle;
		}

		private Vector3 GetCirclePosition(Vector3 center, float radius, float angle)
		{
			// The circle always lies in the XY plane of the particle space, whatever the emitter's
			// orientation.
			workPosition.z = center.z;
			workPosition.x = center.x + radius * Mathf.Cos(angle);
			workPosition.y = center.y + radius * Mathf.Sin(angle);

			return workPosition;
		}
	}
}
