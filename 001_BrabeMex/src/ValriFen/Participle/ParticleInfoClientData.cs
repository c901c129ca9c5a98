/*
 * Abstract empty base for per-particle data kept through the dispatcher's client data.
 */
using UnityEngine;

namespace ValriFen.Participle
{
	public abstract class ParticleInfoClientData 
	{
	}
}
