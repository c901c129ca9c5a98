/*
 * Steers particles toward nearby crypt transforms while enableMagnetization is set. Each
 * LateUpdate copies the live particles out and, for each one, picks the closest crypt within
 * attractionRadius that is not on that particle's cooldown. The pull on the particle weakens to
 * zero at the radius edge. At stoppingDistance the particle is released and that crypt goes on
 * cooldown for it. Particles that are not pulled drift along their velocity, and all of them are
 * turned to face their velocity before being written back. Crypt positions for choosing a target
 * are captured in Start, while the pull uses each crypt's live position.
 */
using System.Collections.Generic;
using UnityEngine;

public class MagneticSpermParticle : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem particleSys;
    [SerializeField]
    private Transform[] crypts;
    [SerializeField]
    private float attractionRadius = 5f;
    [SerializeField]
    private float attractionStrength = 0.5f;
    [SerializeField]
    private float stoppingDistance = 0.1f;
    [SerializeField]
    private float normalSpeed = 1f;
    [SerializeField]
    private float slowSpeed = 0.1f;
    [SerializeField]
    private float cooldownTime = 1f;

    /// <summary>
    /// While false, the particles are left wholly to the particle system.
    /// </summary>
    public bool enableMagnetization;

    private ParticleSystem.Particle[] particles;
    private bool[] isMagnetized;
    private Transform[] currentCrypt;
    /// <summary>
    /// For each particle slot, the crypts it may not target yet, mapped to the seconds left.
    /// </summary>
    private Dictionary<Transform, float>[] cooldownTimers;
    private Vector3[] cryptPositions;

    void Start()
    {
        if (particleSys != null)
        {
            particleSys.Play();
            // Arrays are sized to maxParticles so GetParticles can fill any live count without
            // reallocating.
            particles = new ParticleSystem.Particle[particleSys.main.maxParticles];
            isMagnetized = new bool[particleSys.main.maxParticles];
            currentCrypt = new Transform[particleSys.main.maxParticles];
            cooldownTimers = new Dictionary<Transform, float>[particleSys.main.maxParticles];
            cryptPositions = new Vector3[crypts.Length];

            for (int i = 0; i < crypts.Length; i++)
                cryptPositions[i] = crypts[i].position;

            for (int i = 0; i < cooldownTimers.Length; i++)
                cooldownTimers[i] = new Dictionary<Transform, float>();
        }
    }

    void LateUpdate()
    {
        // Start allocates only when particleSys is set, so this check also keeps LateUpdate away
        // from arrays that were never created.
        if (particleSys == null || enableMagnetization == false)
            return;

        int particleCount = particleSys.GetParticles(particles);
        for (int i = 0; i < particleCount; i++)
        {
            Vector3 particlePosition = particles[i].position;

            // Validate particle position
            if (!float.IsFinite(particlePosition.x) || !float.IsFinite(particlePosition.y) || !float.IsFinite(particlePosition.z))
            {
                Debug.LogWarning("Invalid particle position detected. Resetting to (0, 0, 0).");
                // A non-finite position is zeroed and the particle gets no other update this
                // frame.
                particles[i].position = Vector3.zero;
                continue;
            }

            bool isTargeted = false;
            Transform closestCrypt = null;
            float closestDistanceSqr = float.MaxValue;

            // Update cooldowns
            var keysToRemove = new List<Transform>(cooldownTimers[i].Keys);
            // Keys are copied to a list first because entries change and are removed during the
            // loop, and editing a Dictionary while enumerating it throws. Example: with
            // cooldownTime 1 and deltaTime 0.02, a crypt stays excluded for about 50 frames.
            foreach (var crypt in keysToRemove)
            {
                cooldownTimers[i][crypt] -= Time.deltaTime;
                if (cooldownTimers[i][crypt] <= 0)
                    cooldownTimers[i].Remove(crypt);
            }

            // Check crypts for targets
            for (int j = 0; j < cryptPositions.Length; j++)
            {
                if (!cooldownTimers[i].ContainsKey(crypts[j]))
                {
                    Vector3 diff = cryptPositions[j] - particlePosition;
                    float distanceSqr = diff.sqrMagnitude;

                    // Squared distances avoid square roots. A radius of 5 is compared as 25.
                    if (float.IsFinite(distanceSqr) && distanceSqr < attractionRadius * attractionRadius && distanceSqr < closestDistanceSqr)
                    {
                        closestDistanceSqr = distanceSqr;
                        closestCrypt = crypts[j];
                    }
                }
            }

            // Update target logic
            if (closestCrypt != null)
            {
                // The target moves to whichever eligible crypt is nearest this frame.
                if (currentCrypt[i] == null || currentCrypt[i] != closestCrypt)
                {
                    currentCrypt[i] = closestCrypt;
                    isMagnetized[i] = true;
                }
            }

            // Move toward magnetized crypt or slow-float
            if (isMagnetized[i] && currentCrypt[i] != null)
            {
                Vector3 direction = currentCrypt[i].position - particlePosition;
                float distance = direction.magnitude;

                // A crypt whose live position has moved beyond the radius lets the particle go.
                if (float.IsFinite(distance) && distance > attractionRadius)
                {
                    // Beyond attractionRadius the particle is released without a cooldown.
                    isMagnetized[i] = false;
                    currentCrypt[i] = null;
                }
                else if (float.IsFinite(distance) && distance > stoppingDistance)
                {
                    // The pull fades linearly. With strength 0.5 and radius 5, a distance of 4
                    // gives 0.5 × (1 − 0.8) = 0.1 units per second, and a distance of 1 gives 0.4.
                    Vector3 moveDirection = direction.normalized * (attractionStrength * (1 - distance / attractionRadius));
                    if (float.IsFinite(moveDirection.x) && float.IsFinite(moveDirection.y) && float.IsFinite(moveDirection.z))
                        particles[i].position += moveDirection * Time.deltaTime;
                }
                else
                {
                    // Inside stoppingDistance the particle gets one small nudge and is then
                    // released, and the cooldown keeps it from locking onto the same crypt again
                    // at once.
                    Vector3 slowDrift = direction.normalized * slowSpeed * Time.deltaTime;

                    if (float.IsFinite(slowDrift.x) && float.IsFinite(slowDrift.y) && float.IsFinite(slowDrift.z))
                        particles[i].position += slowDrift;

                    isMagnetized[i] = false;
                    cooldownTimers[i][currentCrypt[i]] = cooldownTime;
                    currentCrypt[i] = null;
                }
                // Marking the particle as targeted skips the drift below for this frame, even when
                // it was just released.
                isTargeted = true;
            }

            // Default random movement
            if (!isTargeted && !isMagnetized[i])
            {
                // Adds normalSpeed along the current velocity direction. A zero velocity
                // normalizes to zero, so that particle does not move here.
                Vector3 randomMovement = particles[i].velocity.normalized * normalSpeed * Time.deltaTime;
                
                if (float.IsFinite(randomMovement.x) && float.IsFinite(randomMovement.y) && float.IsFinite(randomMovement.z))
                    particles[i].position += randomMovement;
            }

            // Rotate particle
            Vector3 velocity = particles[i].velocity;
            if (float.IsFinite(velocity.x) && float.IsFinite(velocity.y))
            {
                // The heading in the XY plane in degrees: a velocity of (0, 1) gives 90.
                float angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
                particles[i].rotation = angle;
            }
        }

        // Only the first particleCount slots are written back, so unused slots do not create
        // particles.
        particleSys.SetParticles(particles, particleCount);
    }
}
