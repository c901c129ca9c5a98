/*
 * When a collider enters this trigger, it turns every particle alive in the assigned system to
 * passThroughColor. It reads the particles into a buffer sized in Start to the system's maximum
 * count, sets each startColor and writes them back.
 */
using UnityEngine;

public class ParticleTriggerColorChange : MonoBehaviour
{
    public Color passThroughColor = Color.red; //red particle color
    
    public ParticleSystem particleSystem;
    private ParticleSystem.Particle[] particles;

    void Start()
    {
        particles = new ParticleSystem.Particle[particleSystem.main.maxParticles];
    }

    void OnTriggerEnter(Collider other) 
    {
        int numParticlesAlive = particleSystem.GetParticles(particles);
        for (int i = 0; i < numParticlesAlive; i++)
        {
            particles[i].startColor = passThroughColor; // Change color to the pass-through color
        }
        particleSystem.SetParticles(particles, numParticlesAlive);
    }
}
