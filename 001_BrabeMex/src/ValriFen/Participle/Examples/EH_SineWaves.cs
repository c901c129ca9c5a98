/*
 * Moves particles along sine-wave paths from per-particle state. InitWave runs on a particle's
 * birth event and builds a WaveData from the particle's speed, start point and heading, plus a
 * random amplitude, frequency and phase. It stores that data as the dispatcher's client data for
 * the particle ID and zeroes the velocity, so only this script moves the particle. SetPosition
 * runs from a conditional event, reads the data and the particle's time lived, and places the
 * particle with GetWavePosition. InitWave must fire before SetPosition for any particle.
 */
using ValriFen.Participle.Utilities;
using UnityEngine;

namespace ValriFen.Participle.Examples
{
    public class EH_SineWaves : MonoBehaviour
    {

        [Tooltip("The minimum amplitude chosen for a wave.")]
        public float minAmplitude = 1.0f;

        [Tooltip("The maximum amplitude chosen for a wave.")]
        public float maxAmplitude = 1.0f;

        [Tooltip("The minimum frequency chosen for a wave.")]
        public float minFrequency = 1.0f;

        [Tooltip("The maximum frequency chosen for a wave.")]
        public float maxFrequency = 1.0f;

        [Tooltip("The minimum phase chosen for a wave.")]
        public float minPhase;

        [Tooltip("The maximum phase chosen for a wave.")]
        public float maxPhase;

        /// <summary>
        /// Per-particle wave state; the rotation turns the local +X travel axis onto the particle's
        /// birth velocity.
        /// </summary>
        private class WaveData : ParticleInfoClientData
        {
            public Vector3 origin;
            public Quaternion rotation;
            public float speed;
            public float amplitude;
            public float frequency;
            public float phase;
            public int getWavePosCounter;
            public int waveID;
        }

        private float TwoPi = 2.0f * Mathf.PI;

        private ParticleSystem.Particle workParticle;
        private Vector3 workPosition;
        /// <summary>
        /// Incremented once per initialized particle, so each wave gets its own ID within this
        /// component.
        /// </summary>
        private int waveID = 0;

        public void InitWave(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
        {
            WaveData waveData = new WaveData();
            waveData.speed = Vector3.Magnitude(eventInfo.particle.velocity);
            waveData.origin = eventInfo.particle.position;
            // The rotation is set in place on the field of the class instance and maps +X to the
            // velocity direction, so the wave advances the way the particle was launched.
            waveData.rotation.SetFromToRotation(Vector3.right, Vector3.Normalize(eventInfo.particle.velocity));
            waveData.amplitude = Random.Range(minAmplitude, maxAmplitude);
            waveData.frequency = Random.Range(minFrequency, maxFrequency);
            waveData.phase = Random.Range(minPhase, maxPhase);
            waveData.waveID = waveID;
            ++waveID;
            // Particle is a struct, so it is copied out, changed and written back into the array
            // at the same index.
            workParticle = eventInfo.particles[eventInfo.index];
            workParticle.position = GetWavePosition(0.0f, waveData, eventInfo.particleID);
            workParticle.velocity = Vector3.zero;
            eventInfo.particles[eventInfo.index] = workParticle;
            eventInfo.dispatcher.SetClientData(eventInfo.particleID, waveData);
        }

        public void SetPosition(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
        {
            WaveData waveData = eventInfo.dispatcher.GetClientData(eventInfo.particleID) as WaveData;

            workParticle = eventInfo.particles[eventInfo.index];
            workPosition = GetWavePosition(eventInfo.dispatcher.GetTimeLived(eventInfo.particleID), waveData, eventInfo.particleID);
            workParticle.position = workPosition;
            eventInfo.particles[eventInfo.index] = workParticle;
        }

        private Vector3 GetWavePosition(float timeLived, WaveData waveData, uint particleID)
        {
            workPosition.x = waveData.origin.x + (timeLived * waveData.speed);
            // Phase is in radians. Multiplying time by speed makes frequency count cycles per unit
            // of distance: with frequency 1, speed 2 and time 0.125 the argument is π/2, so the
            // offset equals the full amplitude.
            workPosition.y = waveData.origin.y + (waveData.amplitude * Mathf.Sin(TwoPi * waveData.frequency * timeLived * waveData.speed + waveData.phase));
            workPosition.z = waveData.origin.z;
            // The offset from the origin is built in the wave's own frame, rotated onto the travel
            // direction, then added back to the origin.
            Vector3 nudge = workPosition - waveData.origin;
            nudge = waveData.rotation * nudge;
            workPosition = nudge + waveData.origin;
            ++waveData.getWavePosCounter;
            return workPosition;
        }
    }
}
