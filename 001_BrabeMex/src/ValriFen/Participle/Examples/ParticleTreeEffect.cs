/*
 * Grows a tree from nested particle systems. Start spawns a trunk system, and SpawnEffect
 * instantiates each part's prefab under this object, sets its noise, tags it with a
 * TreePerParticleData through its ParticleEventDispatcher and registers two callbacks on it.
 * SplitBranch spawns branch systems at a particle's position until the part budget is used up.
 * StopGrowth halts a particle, disables noise once no particle in that system still dispatches,
 * and spawns a leaf system where a branch particle stops. The shared branchCount, partData and
 * workParticle fields are reused across every spawned system.
 */
using UnityEngine;

namespace ValriFen.Participle.Examples
{
    /// <summary>
    /// Marks which part of the tree a spawned system belongs to; StopGrowth reads it to decide
    /// whether a leaf follows.
    /// </summary>
    public class TreePerParticleData : ParticleInfoClientData
    {
        public enum TreePart { trunk, branch, leaf }
        public TreePart treePart;
    }

    public class ParticleTreeEffect : MonoBehaviour
    {
        public enum NoiseMode { off, on, random }

        [Tooltip("Coordinate space in which the effect will be created.")]
        public ParticleSystemSimulationSpace space;

        [Tooltip("The length of time in seconds the trunk will grow.")]
        public float trunkGrowthTime = 5.0f;

        [Tooltip("The time interval at which branches will split from the trunk.")]
        public float trunkSplitTime = 2.4f;

        [Tooltip("ParticleSystem prefab to use for the trunk.")]
        public ParticleSystem trunkPrefab;

        [Tooltip("The World space orientation of the trunk.")]
        public Vector3 trunkOrientation = Vector3.zero;

        [Tooltip("Whether or not to enable the noise module for the trunk.")]
        public NoiseMode trunkNoise;

        [Tooltip("The length of time in seconds each branch will grow.")]
        public float branchGrowthTime = 5.0f;

        [Tooltip("The time interval at which branches will split from other branches.")]
        public float branchSplitTime = 2.4f;

        [Tooltip("The total number of branches allowed for the effect.")]
        public int totalBranches = 5;

        [Tooltip("ParticleSystem prefab to use for the branches.")]
        public ParticleSystem branchPrefab;

        [Tooltip("The World space orientation of the branches.")]
        public Vector3 branchOrientation = Vector3.zero;

        [Tooltip("Whether or not to enable the noise module for branches.")]
        public NoiseMode branchNoise;

        [Tooltip("The length of time in seconds each leaf will grow.")]
        public float leafGrowthTime = 5.0f;

        [Tooltip("ParticleSystem prefab to use for the leaves.")]
        public ParticleSystem leafPrefab;

        [Tooltip("The World space orientation of the leaves.")]
        public Vector3 leafOrientation = Vector3.zero;

        [Tooltip("Whether or not to enable the noise module for leaves.")]
        public NoiseMode leafNoise;

        /// <summary>
        /// Counts every SpawnEffect call, including the trunk and leaves, not only branches.
        /// </summary>
        int branchCount;

        ParticleEventDispatcher spawnEventDispatch;

        ParticleSystem.NoiseModule spawnPartNoise;
        ParticleSystem.TrailModule trails;
        Material trailsMat;
        ParticleSystem.NoiseModule noise;
        ParticleSystem.ColorOverLifetimeModule partColor;

        TreePerParticleData partData;

        ParticleSystem.Particle workParticle;

        public void Start()
        {
            partData = new TreePerParticleData();
            partData.treePart = TreePerParticleData.TreePart.trunk;

            if (space == ParticleSystemSimulationSpace.Local)
            {
                // For local simulation space the spawn point is the object's world position,
                // which is already in world space.
                SpawnEffect(trunkPrefab, transform.position, trunkOrientation, partData, trunkGrowthTime, trunkSplitTime, trunkNoise);
            }
            else
            {
                SpawnEffect(trunkPrefab, transform.position, trunkOrientation, partData, trunkGrowthTime, trunkSplitTime, trunkNoise);
            }

        }

        private void SpawnEffect(ParticleSystem effectPrefab, Vector3 position, Vector3 orientation, TreePerParticleData partData, float growthTime, float splitTime, NoiseMode noiseMode)
        {
            ParticleSystem spawnSystem = Instantiate(effectPrefab, position, Quaternion.identity);
            // Parented to this object so all parts stay in one hierarchy; the rotation is applied
            // in world space after placement.
            spawnSystem.transform.parent = this.transform;
            spawnSystem.transform.Rotate(orientation, Space.World);
            // The prefab is expected to carry a ParticleEventDispatcher; the calls below use it
            // directly.
            spawnEventDispatch = spawnSystem.GetComponent<ParticleEventDispatcher>();

            spawnPartNoise = spawnSystem.noise;
            if (noiseMode == NoiseMode.off)
            {
                spawnPartNoise.enabled = false;
            }
            else if (noiseMode == NoiseMode.on)
            {
                spawnPartNoise.enabled = true;
            }
            else if (noiseMode == NoiseMode.random)
            {
                // Integer Range returns 0 or 1, so noise is on or off with equal chance.
                if (Random.Range(0, 2) == 0)
                {
                    spawnPartNoise.enabled = false;
                }
                else
                {
                    spawnPartNoise.enabled = true;
                }
            }

            // Registers StopGrowth with growthTime and SplitBranch with splitTime on the spawned
            // system's dispatcher, then sets partData as its default client data.
            spawnEventDispatch.AddGlobalTimeLivedOneShot(0.1f, growthTime, StopGrowth, "StopGrowth", false);
            spawnEventDispatch.AddGlobalTimeLivedRepeatByIncrement(0.1f, splitTime, splitTime, 0, SplitBranch, "SplitBranch", false);
            spawnEventDispatch.SetDefaultClientData(partData);
            ++branchCount;
        }

        public void StopGrowth(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
        {
            workParticle = eventInfo.particles[eventInfo.index];
            // Particle is a struct, so it is changed as a copy and written back to the same index.
            workParticle.velocity = Vector3.zero;
            eventInfo.particles[eventInfo.index] = workParticle;

            // Turns off further events for this particle, so it no longer counts in the check
            // below.
            eventInfo.dispatcher.SetEventDispatch(eventInfo.particleID, false);

            // Noise is a system-wide module, so it is switched off only after the last particle
            // has stopped dispatching.
            if (eventInfo.dispatcher.GetNumParticlesDispatchEnabled() == 0)
            {
                noise = eventInfo.particleSystem.noise;
                noise.enabled = false;
            }

            partData = eventInfo.clientData as TreePerParticleData;

            // Only branches grow leaves; trunk and leaf particles stop without spawning anything.
            if (partData.treePart == TreePerParticleData.TreePart.branch)
            {
                // A new object is made so the branch's own data is left unchanged.
                partData = new TreePerParticleData();
                partData.treePart = TreePerParticleData.TreePart.leaf;

                // In Local space the particle position is relative to the system's transform, so
                // TransformPoint converts it to world space for Instantiate; in World space it is
                // used as is.
                if (eventInfo.particleSystem.main.simulationSpace == ParticleSystemSimulationSpace.Local)
                {
                    SpawnEffect(leafPrefab, eventInfo.particleSystem.transform.TransformPoint(eventInfo.particle.position), leafOrientation, partData, leafGrowthTime, 0, leafNoise);
                }
                else
                {
                    SpawnEffect(leafPrefab, eventInfo.particle.position, leafOrientation, partData, leafGrowthTime, 0, leafNoise);
                }
            }
        }

        public void SplitBranch(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
        {
            // With totalBranches 5, the trunk makes branchCount 1 and spawns continue while it is
            // 5 or less. That allows at most 5 more spawns, or fewer if leaves were spawned in
            // between.
            if (branchCount > totalBranches) return;

            partData = new TreePerParticleData();
            partData.treePart = TreePerParticleData.TreePart.branch;

            if (eventInfo.particleSystem.main.simulationSpace == ParticleSystemSimulationSpace.Local)
            {
                SpawnEffect(branchPrefab, eventInfo.particleSystem.transform.TransformPoint(eventInfo.particle.position), branchOrientation, partData, branchGrowthTime, branchSplitTime, branchNoise);
            }
            else
            {
                SpawnEffect(branchPrefab, eventInfo.particle.position, branchOrientation, partData, branchGrowthTime, branchSplitTime, branchNoise);
            }
        }

    }
}
