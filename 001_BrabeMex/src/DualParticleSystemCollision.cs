using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Tunnelling demo: below the threshold the low-energy system's particles are bounced; at or above
/// it, once a trigger exit has happened, the high-energy system's particles are recoloured.
/// </summary>
public class DualParticleSystemCollision : MonoBehaviour
{
    //quantum tunneling
    [SerializeField] private float energyThreshold = 5f;
    [SerializeField] private Color passThroughColor = Color.red;
    [SerializeField] private float particleEnergy = 5f; // set above or below the threshold at runtime

    public ParticleSystem bouncingParticleSystem; // Low energy  
    public ParticleSystem passingParticleSystem;  // high energy 

    private ParticleSystem.Particle[] bouncingParticles;
    private ParticleSystem.Particle[] passingParticles;

    private bool hasPassedThrough = false;

    void Start()
    {
        // Buffers are sized to maxParticles once, so GetParticles never returns more than that;
        // raising maxParticles later is not picked up.
        bouncingParticles = new ParticleSystem.Particle[bouncingParticleSystem.main.maxParticles];
        passingParticles = new ParticleSystem.Particle[passingParticleSystem.main.maxParticles];
    }

    /// <summary>
    /// Any collision with this object processes every live particle in both systems, not just the
    /// one that hit.
    /// </summary>
    void OnParticleCollision(GameObject other)
    {
        HandleBouncingParticles();
        HandlePassingParticles();
    }

    void HandleBouncingParticles()
    {
        int numParticlesAlive = bouncingParticleSystem.GetParticles(bouncingParticles);

        for (int i = 0; i < numParticlesAlive; i++)
        {
            if (particleEnergy < energyThreshold)
            {
                // Invert velocity to bounce off the wall
                Vector3 velocity = bouncingParticles[i].velocity;
                // Reversing x and z flips horizontal motion and keeps vertical. This runs on every
                // collision event, so a particle still touching the wall may be flipped back.
                bouncingParticles[i].velocity = new Vector3(-velocity.x, velocity.y, -velocity.z); // Reverse x and z
            }
        }

        bouncingParticleSystem.SetParticles(bouncingParticles, numParticlesAlive);
    }

    void HandlePassingParticles()
    {
        // Handle the passing particle system
        int numParticlesAlive = passingParticleSystem.GetParticles(passingParticles);

        for (int i = 0; i < numParticlesAlive; i++)
        {
            if (particleEnergy >= energyThreshold && hasPassedThrough)
            {
                passingParticles[i].startColor = passThroughColor; // Change color to the pass-through color
            }
        }

        passingParticleSystem.SetParticles(passingParticles, numParticlesAlive);
    }

    public void SetEnergyAboveThreshold()
    {
        // Sets energy exactly 1 away from the threshold so the comparisons land cleanly on one
        // side; with the threshold at 5, energy becomes 6 here and 4 in the method below.
        particleEnergy = energyThreshold + 1; // Energy above the threshold
        Debug.Log("Particle energy set above the threshold: " + particleEnergy);
    }

    public void SetEnergyBelowThreshold()
    {
        particleEnergy = energyThreshold - 1; // Energy below the threshold
        Debug.Log("Particle energy set below the threshold: " + particleEnergy);
    }

    private void OnTriggerExit(Collider other)
    {
        // Set by any collider leaving the trigger and never cleared, so recolouring stays on after
        // the first exit.
        hasPassedThrough = true; // particle passed through the wall 
    }
}
