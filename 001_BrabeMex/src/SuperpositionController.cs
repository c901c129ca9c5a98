using System;
using UnityEngine;

/// <summary>
/// Shows a cloud of particles, then on measurement stops emission, places finalParticle at a
/// randomly chosen live particle, and can later re-emit from there.
/// </summary>
public class SuperpositionController : MonoBehaviour
{
    public ParticleSystem superpositionSystem;
    public GameObject finalParticle;
    private ParticleSystem.Particle[] particles;

    void Start()
    {
        finalParticle.SetActive(false); // Initially hide the final particle
    }

    // Start the superposition experiment
    public void StartExperiment()
    {
        // The buffer is only created here, so MeasureParticle must not run before StartExperiment.
        particles = new ParticleSystem.Particle[superpositionSystem.main.maxParticles];
        superpositionSystem.Play(); // Start the particle system emission
    }

    // Measure the particle state and instantiate a single particle
    public void MeasureParticle()
    {
        // Get current particles
        int numParticlesAlive = superpositionSystem.GetParticles(particles);

        // Stop emission to "collapse" the particle state
        superpositionSystem.Stop();

        // Check if any particles are alive
        if (numParticlesAlive > 0)
        {
            // Choose a random alive particle as the "measured" particle
            int chosenParticleIndex = UnityEngine.Random.Range(0, numParticlesAlive);
            Vector3 measuredPosition = particles[chosenParticleIndex].position;

            // Account for the simulation space
            if (superpositionSystem.main.simulationSpace == ParticleSystemSimulationSpace.Local)
            {
                // Transform from local to world space
                measuredPosition = superpositionSystem.transform.TransformPoint(measuredPosition);
            }

            // Set the finalParticle's position to the measured position in world space
            finalParticle.transform.position = measuredPosition;

            // Show the final particle
            finalParticle.SetActive(true);
        }

        // Stop all other particles (deactivate all still alive particles)
        var main = superpositionSystem.main;
        // Only affects particles emitted later, and stays 1 s for the reintegrated particles;
        // particles already alive keep their lifetime.
        main.startLifetime = 1.0f; // Force particles to disappear by lifetime (quick)
    }

    // Reintegrate the particle back into the system
    public void ReintegrateFinalParticle()
    {
        // Get the final particle's position
        Vector3 finalParticlePosition = finalParticle.transform.position;

        // Hide the final particle as it will reintegrate into the system
        finalParticle.SetActive(false);

        // Start particle emission again
        superpositionSystem.Play();

        // Set the ParticleSystem emission to the final particle's position
        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams
        {
            // Emit particles from the final particle's position, taking into account the simulation space
            position = superpositionSystem.main.simulationSpace == ParticleSystemSimulationSpace.Local
                ? superpositionSystem.transform.InverseTransformPoint(finalParticlePosition ) // If in local space, convert it
                : finalParticlePosition // Use directly if in world space
        };

        // Emit particles at the final particle's position
        superpositionSystem.Emit(emitParams, 10); // Emits 10 particles from the final particle's position
    }
    
}
