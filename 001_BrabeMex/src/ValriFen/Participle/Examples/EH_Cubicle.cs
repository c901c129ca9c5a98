using UnityEngine;
using System;
using System.Collections.Generic;

namespace ValriFen.Participle.Examples
{
	public class EH_Cubicle : MonoBehaviour
	{
		/// <summary>
		/// The point count grows with the cube of this: 5 gives 125 points, 10 gives 1000.
		/// </summary>
		[Tooltip("The number of particles that comprise each side of the cube. The total number of particles will be this number cubed.")]
		public int particleSideLength = 5;

		[Tooltip("The separation distance between particles in the cube.")]
		public float spacing = 1.0f;

		[Tooltip("The color of particles across the cube. Only applies for materials using particle shaders.")]
		public Gradient cubeColor;

		//This value tells us how each particle moves: cycling through the patterns,
		//to the adjacent array member in order, to the opposite side of the cube,
		//by an offset (moveOffset is a public variable),
		//by a random assignment, or in and out.
		public enum MoveType
		{
			Cycle,    //cycle through the others in the same order each time
			Adjacent,  //i_dst = i_ori + 1
			Opposite,  //i_dst = (# of particles) - 1- i_ori
			Offset,    //i_dst = i_ori + moveOffset
			Random,     //i_dst = random assignment of destinations by array index
			InOut         //Target is either inside or outside the particle sphere depending on the state
		}

		[Tooltip("The movement pattern for particles in the effect. The 'Cycle' setting alternates amongst the other patterns.")]
		public MoveType moveSetting = MoveType.Opposite;

		[Tooltip("Used only with the 'Offset' movement pattern. Each particle will exchange positions with another particle at this offset from its own location in the points array.")]
		public int moveOffset = 5;

		[Tooltip("Used only with the 'InOut' movement pattern. The distance particles will move.")]
		public float inOutDistance = 1.0f;

		[Tooltip("A curve that controls the easing of movement between the start and end positions.")]
		public AnimationCurve tweenCurve;

		[Tooltip("The speed of the movement effect.")]
		public float moveSpeed = 1.0f;

		//the data stores the required object for every processed particle
		private class ParticleData : ParticleInfoClientData
		{
			//defines when the target has been reached
			//for each new effect of a gradual travel to a point
			//the start time will be the same for all
			public float moveStartTime;

			//Cache the start position for interpolation
			//For InOut, this will be the initial spawn position
			public Vector3 moveStartPosition;

			//Cache the target position for interpolation
			//For InOut, this will be an offset either toward or away from origin depending upon the state.
			public Vector3 moveTargetPosition;

			//Cache the vector from the start position to the target position
			public Vector3 moveTargetVector;

			//Store the current point index
			public int pointIndex;

			public int inOutState; //1, 2, 3, 4... odd values move in, even values move out
		};


		//working instance of a particle
		private ParticleSystem.Particle workParticle;


		//track the index allocating particles from points[] array
		int placeIndex;
		
		//stores the point positions and color
		private PointData[] points;
		int numPoints;
		private struct PointData
		{
			public Vector3 position;
			public Color color;	
		}

		//Only need this for a random point assignment (also used when cycling), which results in a shuffled list
		List<int> randomIndexes;

		MoveType movePattern;
		void Start ()
		{
			

			//find particle world locations and colors
			numPoints = ( particleSideLength * particleSideLength * particleSideLength);
			points = new PointData[ numPoints ];
			int j = 0;
			float x,y,z;
			float cubeHalfPieces = particleSideLength * spacing / 2;
			x = -cubeHalfPieces;

			for ( int i = 0; i < particleSideLength; i++ )
			{
				y = -cubeHalfPieces;
				for ( int s = 0; s < particleSideLength; s++ )
				{
					z = -cubeHalfPieces;
					for ( int t = 0; t < particleSideLength; t++ )
					{
						points[j].position.x = x;
						points[j].position.y = y;
						points[j].position.z = z;

						//relies upon a reasonable implementation of the Evaluate method
						//any implementation that produces a series of slightly but sequentially different
						//color hues will be satisfactory
						points[j].color = cubeColor.Evaluate( (float)j/(float)(points.Length-1));

						z += spacing;
						j++;
					}
					y += spacing; 
				}
				x += spacing;
			}

			//backs up the incrementor at the start so that
			//it contains a vacant value when the incrementor is called.
			placeIndex = -1;

			//for setup and for single pattern modes, the movement pattern can be stored permanently here
			movePattern = moveSetting;
			if (movePattern == MoveType.Random || movePattern == MoveType.Cycle)
			{
				//shuffle a list containing each index
				randomIndexes = new List<int>(numPoints);
				for (int i = 0; i < numPoints; i++)
				{
					randomIndexes.Add(i);
				}
				ShuffleList(randomIndexes);
			}

		}


		//Getting everything set up to operate within the particle effect
		//Things to do: set start position, set color, set target position for the particle
		public void InitParticle(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
		{
			//get a target point
			//the location itself will then get translated to the particle system space and moved toward the move target
			//In this movement mode, the point assigned can be thought of as a home marker, as the particle will
			//always return to this point eventually unless the state changes/
			int pointIndex = GetPointIndex();
			// Particles beyond numPoints wrap around and share earlier points.
			PointData pointData = points[pointIndex];
			
			//set the starting position
			//this operation will happen on launch, so there is no need to worry about the particle transparency setting
		    //or where to put the particle when it is born for a (reasonable) delay.
			workParticle = eventInfo.particles[eventInfo.index];
			workParticle.position = pointData.position;
			
			//set the particle to the calculated color
			workParticle.startColor = pointData.color;

			eventInfo.particles[eventInfo.index] = workParticle;		




			//create a client data to store information for this particle
			ParticleData particleData = new ParticleData();

			//log the movement event
			particleData.moveStartPosition = particleData.moveTargetPosition = workParticle.position;
			particleData.moveTargetVector = Vector3.zero;
			particleData.moveStartTime = Time.time;

			//store the target id in the particle
			particleData.pointIndex = pointIndex;

			//used to only for InOut mode, but doesn't hurt to always store
			particleData.inOutState = 1;

	
			//store the client data in the dispatcher
			eventInfo.dispatcher.SetClientData(eventInfo.particleID, particleData);
		}


		//Locates a point object
		public void StartMove(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
		{
			//fetch the index, first, by retrieving the client data
			ParticleData particleData = (ParticleData)eventInfo.clientData;

			//handle cyclical movesetting, switching which form of movement occurs next between the particles
			if (eventInfo.index == 0 && moveSetting == MoveType.Cycle)
			{
				//each particle can conceivably reference into the client data.
				//for a cyclical movetype, set the overall movement pattern within the first (index 0) particle.
				//only set this on the way out (odd values of inOutState), so the two states are complimentary
				if (movePattern != MoveType.InOut || particleData.inOutState % 2 == 1)
				{
					// Cycle excludes Cycle itself: after InOut it wraps to Adjacent.
					movePattern++;
					if (movePattern > MoveType.InOut)
						movePattern = MoveType.Adjacent;
				}
			}

			
			//Update the movement indexes according to the movement setting
			if (movePattern == MoveType.Opposite)
			{
				// Opposite mirrors through the centre: with 125 points, index 0 maps to 124 and
				// back again.
				particleData.pointIndex = points.Length - 1 - particleData.pointIndex;
				particleData.moveTargetPosition = points[particleData.pointIndex].position;
			}
			else if (movePattern == MoveType.Adjacent)
			{
				particleData.pointIndex++;
				particleData.pointIndex = particleData.pointIndex % points.Length;
				particleData.moveTargetPosition = points[particleData.pointIndex].position;
			}
			else if (movePattern == MoveType.Offset)
			{
				particleData.pointIndex += moveOffset;
				particleData.pointIndex = particleData.pointIndex % points.Length;
				particleData.moveTargetPosition = points[particleData.pointIndex].position;
			}
			else if (movePattern == MoveType.Random)
			{
				// The shuffled list is a permutation, so repeated steps follow fixed cycles. It
				// exists only when moveSetting is Random or Cycle.
				particleData.pointIndex = randomIndexes[particleData.pointIndex];
				particleData.moveTargetPosition = points[particleData.pointIndex].position;
			}
			else if (movePattern == MoveType.InOut)
			{
				//presumably the target isn't directly in the center... stay constant
				Vector3 vectorToMove = Vector3.Normalize(points[particleData.pointIndex].position);

				//pingpong to between a first and second state
				if (particleData.inOutState % 2 == 1)
				{
					//don't go directly to the center of the particle effect
					particleData.moveTargetPosition = points[particleData.pointIndex].position - (inOutDistance * vectorToMove);
				}
				else //% 2 == 0
				{
					particleData.moveTargetPosition = points[particleData.pointIndex].position + (inOutDistance * vectorToMove);
				}
				
				//increment so we can know whether to go in or out
				//this increment won't affect the movement mode if we are cycling between them (which 
				//uses array index 0 only)
				particleData.inOutState++;
			}


			//current log for interpolating the moveStart to moveTarget
			particleData.moveStartTime = Time.time;
			// Starting from the particle's current position avoids a jump if the previous move did
			// not finish.
			particleData.moveStartPosition = eventInfo.particle.position;

			//cache the difference between the start and the end vector so it's only calculated once
			particleData.moveTargetVector = particleData.moveTargetPosition - particleData.moveStartPosition;
		}

		//Interpolates the particle from its move start position toward its move target position.
		public void Move(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
		{
			ParticleData particleData = (ParticleData)eventInfo.clientData;
			workParticle = eventInfo.particles[eventInfo.index];
			
			//Apply easing through the tween curve
			//interpolate between the start position in the client data and the target position
			workParticle.position = particleData.moveStartPosition + tweenCurve.Evaluate(((Time.time-particleData.moveStartTime)*moveSpeed)) * particleData.moveTargetVector;

			eventInfo.particles[eventInfo.index] = workParticle;
		}

		//
		//Utility Functions
		//

		//Gets the index of the next available point in the points array
		int GetPointIndex()
		{

			//Increments the point array index by one, wrapping around at the end of the array.
			placeIndex++;
			if (placeIndex == points.Length)
			{ 
				placeIndex = 0;
			}
			return placeIndex;
		}

		//in-line method for shuffling a list of indexes
		public void ShuffleList(List<int> list)
		{
			// A new unseeded Random on each call; this is a Fisher–Yates shuffle.
			System.Random rng = new System.Random();
			for (int i = list.Count - 1; i > 0; i--) {
		    	int j = rng.Next(i + 1);
		    	var temp = list[i];
		    	list[i] = list[j];
		    	list[j] = temp;
		    }
		}
	}
}
