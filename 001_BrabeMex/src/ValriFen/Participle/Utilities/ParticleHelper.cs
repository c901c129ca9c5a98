/*
 * Converts points between world space, the particle system's own transform (local) and its
 * simulation space, branching on main.simulationSpace as Local, World or anything else (Custom).
 * Each conversion is at most two TransformPoint or InverseTransformPoint calls. RandomSign returns
 * +1 or -1 with equal odds.
 */
using UnityEngine;

namespace ValriFen.Participle.Utilities
{
	public static class ParticleHelper  
	{
		public static Vector3 ParticlePositionToWorldSpace(ParticleSystem partSystem, Vector3 partPos)
		{
			Vector3 ret = new Vector3();
			if (partSystem.main.simulationSpace == ParticleSystemSimulationSpace.Local)
			{
	   			ret = partSystem.transform.TransformPoint(partPos);
			}
			else if (partSystem.main.simulationSpace == ParticleSystemSimulationSpace.World)
			{
				//nada
				ret = partPos;
			}
			else //  partSystem.main.simulationSpace == ParticleSystemSimulationSpace.Custom
			{
				// Any mode other than Local or World lands here and reads customSimulationSpace.
				ret = partSystem.main.customSimulationSpace.TransformPoint(partPos);
			}

			return ret;
		}

		/// <summary>
		/// Inverse of ParticlePositionToWorldSpace; CubeTraveler uses it to aim particles at
		/// world-space vertex transforms.
		/// </summary>
		public static Vector3 WorldPositionToParticleSpace(ParticleSystem partSystem, Vector3 worldPos)
		{
			Vector3 ret = new Vector3();
			if (partSystem.main.simulationSpace == ParticleSystemSimulationSpace.Local)
			{
	   			ret = partSystem.transform.InverseTransformPoint(worldPos);
			}
			else if (partSystem.main.simulationSpace == ParticleSystemSimulationSpace.World)
			{
				//nada
				ret = worldPos;
			}
			else //  partSystem.main.simulationSpace == ParticleSystemSimulationSpace.Custom
			{
				ret = partSystem.main.customSimulationSpace.InverseTransformPoint(worldPos);
			}

			return ret;
		}

		public static Vector3 ParticlePositionToLocalSpace(ParticleSystem partSystem, Vector3 partPos)
		{
			Vector3 ret = new Vector3();
			if (partSystem.main.simulationSpace == ParticleSystemSimulationSpace.Local)
			{
	   			//nada
				ret = partPos;
			}
			else if (partSystem.main.simulationSpace == ParticleSystemSimulationSpace.World)
			{
				ret = partSystem.transform.InverseTransformPoint(partPos);
			}
			else //  partSystem.main.simulationSpace == ParticleSystemSimulationSpace.Custom
			{
				// Custom space has no direct route to local, so the point goes custom to world
				// first, then world into the system's local space.
				ret = partSystem.main.customSimulationSpace.TransformPoint(partPos);
				ret = partSystem.transform.InverseTransformPoint(ret);
			}

			return ret;
		}
		public static Vector3 LocalPositionToParticleSpace(ParticleSystem partSystem, Vector3 localPos)
		{
			Vector3 ret = new Vector3();
			if (partSystem.main.simulationSpace == ParticleSystemSimulationSpace.Local)
			{
	   			//nada
				ret = localPos;
			}
			else if (partSystem.main.simulationSpace == ParticleSystemSimulationSpace.World)
			{
				ret = partSystem.transform.TransformPoint(localPos);
			}
			else //  partSystem.main.simulationSpace == ParticleSystemSimulationSpace.Custom
			{
				// Reverse route of the Custom case above: local to world through the system
				// transform, then world into the custom space.
				ret = partSystem.transform.TransformPoint(localPos);
				ret = partSystem.main.customSimulationSpace.InverseTransformPoint(ret);
			}

			return ret;
		}

		public static int RandomSign()
		{
			// Integer Range excludes its upper bound, so this yields 0 or 1, giving each sign half
			// the time.
			if (Random.Range(0,2) == 0)
				return 1;
			return -1;
		}
	}
}
