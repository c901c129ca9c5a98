/*
 * Runs a repeating spirograph effect. RunEffect loops forever: it waits, starts an effect, lets it
 * run for lifetime seconds, fades it, stops and clears it, then pauses. Each start picks a
 * particle count, inner radius and inner speed. EmitParticles places one particle on a small
 * circle around each of several evenly spaced centers on the outer circle and records each
 * particle's start x,y against its center. The dispatcher's birth event calls InitCircle, which
 * looks up that center by position and stores a CircleData, and a conditional event calls
 * SetPosition to move the particle around its center.
 */
using System.Collections;
using System.Collections.Generic;
using ValriFen.Participle.Utilities;
using UnityEngine;

namespace ValriFen.Participle.Examples
{
    public class EH_Spirograph : MonoBehaviour
    {
        public enum CircleDirection { Clockwise, CounterClockwise, Random }

        [Tooltip("The radius of the circle that defines the size of the effect.")]
        public float outerRadius = 4;

        [Tooltip("The minimum radius of the circle traveled by each particle.")]
        public float minInnerRadius = 1.0f;

        [Tooltip("The maximum radius of the circle traveled by each particle.")]
        public float maxInnerRadius = 5.0f;

        [Tooltip("Minimum speed each particle travels its circle.")]
        public float minInnerSpeed = 1.0f;

        [Tooltip("Maximum speed each particle travels its circle.")]
        public float maxInnerSpeed = 1.0f;

        [Tooltip("Minimum number of tracing particles.")]
        public int minParticles = 2;

        [Tooltip("Maximum number of tracing particles.")]
        public int maxParticles = 8;

        [Tooltip("Lifetime in seconds of each spirograph effect.")]
        public float lifetime = 20.0f;

        [Tooltip("The direction of travel around the circle.")]
        public CircleDirection direction;

        [Tooltip("Fade out time for the effect when it is stopped.")]
        public float fadeOutTime = 0.0f;

        /// <summary>
        /// Per-particle circle state; angle is in radians, and direction is -1 for Clockwise and 1
        /// for CounterClockwise.
        /// </summary>
        private class CircleData : ParticleInfoClientData
        {
            public Vector3 center;
            public float angle;
            public float speed;
            public int direction;
        }

        private CircleData workCircleData;
        private ParticleSystem.Particle workParticle;
        private Vector3 workPosition;

        private ParticleSystem partSys;
        private ParticleSystem.MainModule partMain;
        private ParticleSystem.MinMaxCurve speedCurve;

        private const float TwoPI = 2 * Mathf.PI;
        /// <summary>
        /// These are chosen in StartEffect and read while the effect runs, so every particle in one
        /// run shares the same radius and speed.
        /// </summary>
        private int numParticles;
        private float angleIncrement;
        private float innerRadius;
        private float innerSpeed;

        /// <summary>
        /// Maps each emitted particle's start (x, y) to the center of its circle; filled by
        /// EmitParticles, read by InitCircle and emptied by StopEffect.
        /// </summary>
        private Dictionary<(float x, float y), Vector3> circleCenters;

        private void StartEffect()
        {
            if (circleCenters == null) circleCenters = new Dictionary<(float x, float y), Vector3>();

            partSys.Play();
            // The integer Random.Range excludes its maximum, hence the +1: with 2 and 8 the count
            // is 2 to 8. With 4 particles the angle increment is π/2.
            numParticles = Random.Range(minParticles, maxParticles + 1);
            angleIncrement = TwoPI / numParticles;
            innerRadius = Random.Range(minInnerRadius, maxInnerRadius);
            innerSpeed = Random.Range(minInnerSpeed, maxInnerSpeed);

            EmitParticles();
        }

        private void FadeInEffect()
        {

        }

        private void FadeOutEffect()
        {
            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[partSys.particleCount];
            partSys.GetParticles(particles);

            for (int i = 0; i < particles.Length; ++i)
            {
                // Sets every live particle's remaining life to fadeOutTime so all of them expire
                // together.
                particles[i].remainingLifetime = fadeOutTime;
            }

            partSys.SetParticles(particles);
        }

        private void StopEffect()
        {
            partSys.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            // Emptied so the next run's keys can be added without clashing with old ones.
            circleCenters.Clear();
        }

        private IEnumerator RunEffect()
        {
            while (true)
            {
                yield return new WaitForSeconds(2.0f);
                StartEffect();
                yield return new WaitForSeconds(lifetime);
                FadeOutEffect();
                yield return new WaitForSeconds(fadeOutTime);
                StopEffect();
                yield return new WaitForSeconds(1.0f);
            }
        }

        private void Awake()
        {
            partSys = GetComponent<ParticleSystem>();
            partMain = partSys.main;
            speedCurve = partMain.startSpeed;
            // Sets the system's start speed once, to a random value in the inner speed range.
            speedCurve.constant = Random.Range(minInnerSpeed, maxInnerSpeed);
            partMain.startSpeed = speedCurve;
        }

        private void Start()
        {
            StartCoroutine(RunEffect());
        }

        private void EmitParticles()
        {
            ParticleSystem.EmitParams particleEmitParams = new ParticleSystem.EmitParams();

            Vector3 circlePos = Vector3.zero;
            Vector3 particlePos = Vector3.zero;

            for (int i = 0; i < numParticles; ++i)
            {
                circlePos = GetCirclePosition(Vector3.zero, outerRadius, i * angleIncrement);
                particlePos = GetCirclePosition(circlePos, innerRadius, 0.0f);
                // Moved 0.1 back along z; InitCircle applies the same shift to the center so both
                // lie at the same depth.
                particlePos.z -= 0.1f;
                particleEmitParams.position = particlePos;
                partSys.Emit(particleEmitParams, 1);
                // Dictionary.Add throws if two particles share the same start (x, y).
                circleCenters.Add((particlePos.x, particlePos.y), circlePos);
            }
        }

        public void InitCircle(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
        {
            workCircleData = new CircleData();
            workCircleData.speed = innerSpeed;
            workCircleData.angle = 0.0f;

            // Keys are compared as exact floats, so the lookup works only if the birth position
            // equals the emitted position.
            if (circleCenters.ContainsKey((eventInfo.particle.position.x, eventInfo.particle.position.y)))
            {
                workCircleData.center = circleCenters[(eventInfo.particle.position.x, eventInfo.particle.position.y)];
            }
            else
            {
                // With no entry the center stays at the zero vector before the z shift below.
                Debug.LogError("EH_Spirograph - InitCircle: no circleCenters entry for key (" + eventInfo.particle.position.x + "," + eventInfo.particle.position.y + ")");
            }

            workCircleData.center.z -= 0.1f;

            if (direction == CircleDirection.Random)
            {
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

            eventInfo.dispatcher.SetClientData(eventInfo.particleID, workCircleData);
        }

        public void SetPosition(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
        {
            workCircleData = eventInfo.dispatcher.GetClientData(eventInfo.particleID) as CircleData;

            workParticle = eventInfo.particle;
            workParticle.position = GetCirclePosition(workCircleData.center, innerRadius, workCircleData.angle);
            // The angle advances after the position is computed, so each update shows the previous
            // angle. With speed 1 and a 0.02 s frame the angle grows by 0.02 radians, about 6.3 s
            // per full turn.
            workCircleData.angle += Time.deltaTime * workCircleData.speed * workCircleData.direction;
            eventInfo.particles[eventInfo.index] = workParticle;
        }

        private Vector3 GetCirclePosition(Vector3 center, float radius, float angle)
        {
            // Angle 0 gives the point radius units along +X from the center; the center's z is
            // kept.
            workPosition.z = center.z;
            workPosition.x = center.x + radius * Mathf.Cos(angle);
            workPosition.y = center.y + radius * Mathf.Sin(angle);
            return workPosition;
        }

    }
}
