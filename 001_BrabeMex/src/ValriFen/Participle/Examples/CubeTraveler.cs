using UnityEngine;
using ValriFen.Participle.Utilities;

namespace ValriFen.Participle.Examples
{
	public class CubeTraveler : MonoBehaviour
	{
		[Tooltip("The side length of the cube.")]
		public float sideLength = 10;

		//the transforms for each of the eight vertices of the cube.
		Transform[] cubeVertices;

		//Each vertex has three adjacent vertices. The array indexes match the vertex
		//children that are looked up via FindDeepChild(), e.g. vertex 0 is adjacent to 1, 3 and 5.
		private int[,] vertexAdjacency = { {1, 3, 5}, //0
											{0, 2, 6}, //1
											{1, 3, 7}, //2
											{0, 2, 4}, //3
											{3, 5, 7}, //4
											{0, 4, 6}, //5
											{1, 5, 7}, //6
											{2, 4, 6}  //7 
										 };

		//A working copy of a buffer object to reduce the need for garbage collection
		ParticleSystem.Particle workParticle;

		//client data used only in this script, this device restricts the exposure of properties
		//and methods to only the client data class (in this case only CubeTraveler)
		private class CubeTravelerData : ParticleInfoClientData
		{
			public int vertex;
			public float speed;
		}

		//the particle system cube is initialized (set to true by script)
		bool cubeInitialized = false;

		//Gets references to the eight transforms representing the cube vertices.
		//The access here is handled here via the extension method FindDeepChild(), which
		//lets us search deeper than the immediate children.
		public void Start()
		{
			// Vertex lookup depends on the exact child names "V (0)" to "V (7)".
			cubeVertices = new Transform[8];
			cubeVertices[0] = transform.FindDeepChild("V (0)");
			cubeVertices[1] = transform.FindDeepChild("V (1)");
			cubeVertices[2] = transform.FindDeepChild("V (2)");
			cubeVertices[3] = transform.FindDeepChild("V (3)");
			cubeVertices[4] = transform.FindDeepChild("V (4)");
			cubeVertices[5] = transform.FindDeepChild("V (5)");
			cubeVertices[6] = transform.FindDeepChild("V (6)");
			cubeVertices[7] = transform.FindDeepChild("V (7)");
			bool missingVertex = false;
			for (int i = 0; i < cubeVertices.Length; i++)
			{
				if (cubeVertices[i] == null)
					missingVertex = true;
			}
			// Without all eight, initialization is abandoned and InitDestination does nothing,
			// leaving particles unmanaged.
			if (missingVertex)
			{
				Debug.LogWarning("CubeTraveler: " + this.name + " must have exactly eight Transform children.");
				cubeInitialized = false;
				return;
			}

			//Positions the cube vertices in world space around this transform.
			float sideHalf = sideLength / 2;
			Vector3 pos = transform.position;
			pos.x -= sideHalf;
			pos.y += sideHalf;
			pos.z -= sideHalf;
			cubeVertices[0].position = pos;

			pos = transform.position;
			pos.x -= sideHalf;
			pos.y += sideHalf;
			pos.z += sideHalf;
			cubeVertices[1].position = pos;
			pos = transform.position;

			pos.x += sideHalf;
			pos.y += sideHalf;
			pos.z += sideHalf;
			cubeVertices[2].position = pos;

			pos = transform.position;
			pos.x += sideHalf;
			pos.y += sideHalf;
			pos.z -= sideHalf;
			cubeVertices[3].position = pos;

			pos = transform.position;
			pos.x += sideHalf;
			pos.y -= sideHalf;
			pos.z -= sideHalf;
			cubeVertices[4].position = pos;

			pos = transform.position;
			pos.x -= sideHalf;
			pos.y -= sideHalf;
			pos.z -= sideHalf;
			cubeVertices[5].position = pos;

			pos = transform.position;
			pos.x -= sideHalf;
			pos.y -= sideHalf;
			pos.z += sideHalf;
			cubeVertices[6].position = pos;

			pos = transform.position;
			pos.x += sideHalf;
			pos.y -= sideHalf;
			pos.z += sideHalf;
			cubeVertices[7].position = pos;

			cubeInitialized = true;

		}

		//Resets the particle's velocity so that it appears to travel to a 
		//destination vertex. Distance-based one-shot triggers are used to both add new destinations
		//and to reset the particle position back to the origin.
		public void InitDestination(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
		{
			//Don't run until the cube has been setup.
			if (!cubeInitialized)
				return;

			//choose a random vertex to start
			//this demonstrates how a client script may maintain local random variables
			//rather than relying upon client data
			int dest = UnityEngine.Random.Range(0, cubeVertices.Length);

			//configure the one-shot trigger to fire when the particle gets close to the destination
			//ArriveDestination() is a conditional event handler that will be triggered when the particle enters the
			//distance band around the destination
			eventInfo.dispatcher.AddParticleDistanceToOneShot(eventInfo.particleID, 0.1f, 0.0f, 
				cubeVertices[dest], ArriveDestination, "Arrive Destination");

			//Cache the current velocity
			workParticle = eventInfo.particle;
			// The spawn speed is kept and only the direction changes, so the particle reaches the
			// vertex at its emitted speed.
			float speed = Vector3.Magnitude(workParticle.velocity);

			//Construct a direction vector from the particle to the destination
			//Since the particle position and velocity are in particle space it is important to convert
			//the target vertex to particle space before constructing the direction vector
			Vector3 direction = ParticleHelper.WorldPositionToParticleSpace(eventInfo.particleSystem, cubeVertices[dest].position) - eventInfo.particle.position;

			//normalize the direction vector, then resize it based upon the original speed
			workParticle.velocity = Vector3.Normalize(direction);
			// A particle spawned exactly on the vertex has a zero direction, and Normalize returns
			// zero, which leaves it stationary.
			workParticle.velocity *= speed;

			//store changes to the particle
			eventInfo.particles[eventInfo.index] = workParticle;


			//construct a client data
			CubeTravelerData cubeTravelerData = new CubeTravelerData();
			cubeTravelerData.vertex = dest;
			cubeTravelerData.speed = speed; //cache the velocity so it can be restored later

			//store the client data
			eventInfo.dispatcher.SetClientData(eventInfo.particleID, cubeTravelerData);
		}

		//Handles the arrival of the particle at its destination vertex.
		//This method moves the particle back to that vertex, sends it toward a random adjacent vertex,
		//then adds a new one-shot trigger for the new destination and removes the trigger that just fired.
		public void ArriveDestination(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
		{
			//retrieve the cached client data
			CubeTravelerData cubeTravelerData = (CubeTravelerData)eventInfo.clientData;

			//store the next destination
			int newDest = vertexAdjacency[cubeTravelerData.vertex, UnityEngine.Random.Range(0, 3)];

			//cache the particle
			workParticle = eventInfo.particle;

			//Move the particle back to the origin vertex
			workParticle.position = ParticleHelper.WorldPositionToParticleSpace(eventInfo.particleSystem,cubeVertices[cubeTravelerData.vertex].position);

			//Create a vector to the next destination, then normalize it and resize it to the original velocity
			Vector3 direction = ParticleHelper.WorldPositionToParticleSpace(eventInfo.particleSystem, cubeVertices[newDest].position) - ParticleHelper.WorldPositionToParticleSpace(eventInfo.particleSystem, cubeVertices[cubeTravelerData.vertex].position);
			workParticle.velocity = Vector3.Normalize(direction);
			workParticle.velocity *= cubeTravelerData.speed;

			//store changes to the particle
			eventInfo.particles[eventInfo.index] = workParticle;

			//Wait until it gets there and do this again
			//The trigger that just fired is removed and replaced by one for the new destination.
			eventInfo.dispatcher.AddParticleDistanceToOneShot(eventInfo.particleID, 0.1f, 0.0f,
				cubeVertices[newDest], ArriveDestination, "Arrive Destination");
			// Client data is a reference, so this update is seen by the next trigger without
			// calling SetClientData again.
			cubeTravelerData.vertex = newDest;
			// Removing the fired trigger by uid keeps only the new one; the removal happens after
			// the new trigger is added.
			eventInfo.dispatcher.RemoveParticleTrigger(eventInfo.particleID, eventInfo.uid);
		}
	}
}
