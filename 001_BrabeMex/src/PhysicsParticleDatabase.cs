/*
 * Asset listing particle data. All lookups are linear searches over the one list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ParticleDatabase", menuName = "ScriptableObjects/ParticleDatabase")]
public class PhysicsParticleDatabase : ScriptableObject
{
    public List<PhysicsParticleData> particles;

    public PhysicsParticleData GetParticleByID(ParticleIdentity particleID)
    {
        // Returns the first entry with that identity, or null when there is none.
        return particles.Find(p => p.particleID == particleID);
    }

    public List<PhysicsParticleData> GetParticlesByFamily(ParticleFamily family)
    {
        return particles.FindAll(p => p.family == family);
    }

    public PhysicsParticleData GetRandomParticle()
    {
        // The integer Random.Range excludes its upper bound, so the index runs from 0 to Count-1.
        return particles[Random.Range(0, particles.Count)];
    }

    public List<PhysicsParticleData> GetAllParticles()
    {
        // Returns the asset's own list, not a copy, so callers that change it change the database.
        return particles;
    }
}
