/*
 * Spawns a copy of a particle system prefab where a particle event happens. The three overloads
 * take birth, death and conditional event info from the dispatcher and all pass the system and
 * particle to DoSpawn. DoSpawn rolls the spawn chance, places the new system at the particle's
 * world position and gives it the particle's start color.
 */
using ValriFen.Participle.Utilities;
using UnityEngine;


namespace ValriFen.Participle.Examples
{
    public class EH_SpawnParticlePrefab : MonoBehaviour
    {
        [Tooltip("The probability that a spawn will occur. In the range 0.0 -> 1.0.")]
        public float chanceToSpawn = 1.0f;

        [Tooltip("The particle system prefab that will be spawned.")]
        public ParticleSystem particlePrefab;

        private ParticleSystem spawnSystem;
        private ParticleSystemRenderer spawnRenderer;
        private ParticleSystem.MainModule spawnMain;
        private ParticleSystem.MinMaxGradient spawnGrad;

        private ParticleSystem.Particle workParticle;

        public void SpawnParticlePrefab(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
        {
            DoSpawn(eventInfo.particleSystem, eventInfo.particle);
        }

        public void SpawnParticlePrefab(ParticleEventDispatcher.ParticleDeathInfo eventInfo)
        {
            DoSpawn(eventInfo.particleSystem, eventInfo.particle);
        }

        public void SpawnParticlePrefab(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
        {
            DoSpawn(eventInfo.particleSystem, eventInfo.particle);
        }

        private void DoSpawn(ParticleSystem partSystem, ParticleSystem.Particle eventParticle)
        {
            // Random.Range with floats includes both ends, so a chance of 1.0 always spawns; with
            // 0.25, a roll of 0.6 returns early.
            if (Random.Range(0.0f, 1.0f) > chanceToSpawn) return;

            spawnSystem = Instantiate(particlePrefab, transform.position, transform.rotation);
            spawnSystem.transform.position = ParticleHelper.ParticlePositionToWorldSpace(partSystem, eventParticle.position);
            spawnMain = spawnSystem.main;
            // The gradient is a value copy, so it must be assigned back to startColor for the
            // change to take effect.
            spawnGrad = spawnMain.startColor;
            spawnGrad.color = eventParticle.startColor;
            spawnMain.startColor = spawnGrad;
        }
    }
}
