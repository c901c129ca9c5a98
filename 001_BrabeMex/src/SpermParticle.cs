/*
 * Each LateUpdate, copies out the live particles of this GameObject's ParticleSystem, sets each
 * particle's rotation to the Atan2 angle of its velocity in the XY plane, in degrees, and writes
 * the same count back, so particles face their direction of travel.
 */
using UnityEngine;

public class SpermParticle : MonoBehaviour
{
    private ParticleSystem ps;
    private ParticleSystem.Particle[] particles;

    void Start()
    {
        ps = GetComponent<ParticleSystem>();
        particles = new ParticleSystem.Particle[ps.main.maxParticles];
    }

    void LateUpdate()
    {
        int particleCount = ps.GetParticles(particles);

        for (int i = 0; i < particleCount; i++)
        {
            Vector3 velocity = particles[i].velocity;

            // Compute new rotation based on movement direction
            float angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
            particles[i].rotation = angle;
        }

        // Update particles
        ps.SetParticles(particles, particleCount);
    }
}
