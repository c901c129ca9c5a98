using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches every system in particleSystems between a wave look (slow, small, noisy, with trails)
/// and the look captured in Start.
/// </summary>
public class ToggleWaveParticle : MonoBehaviour
{
    [SerializeField] private bool isWaveMode;
    public List<ParticleSystem> particleSystems; // List of particle systems to modify

    [SerializeField] private ParticleSystem extraWaveSystem1;
    [SerializeField] private ParticleSystem extraWaveSystem2;

    // Materials
    [SerializeField] private Material trailMaterial; // Material for trails
    [SerializeField] private Material particleMaterial; // Material for particles
    [SerializeField] private Material waveMaterial; // Material for waves

    // Visual components
    [SerializeField] private GameObject WaveVisual;
    [SerializeField] private GameObject ParticleVisual;
    [SerializeField] private GameObject ObserverObject;

    private bool previousWaveMode;

    /// <summary>
    /// There is one set of defaults for all systems. Start overwrites it for each system in turn,
    /// so the last system in the list supplies the values restored to every system.
    /// </summary>
    private float defaultStartSpeed;
    private float defaultStartSize;
    private ParticleSystem.MinMaxGradient defaultStartColor;
    private Material defaultParticleMaterial;

    void Start()
    {
        previousWaveMode = isWaveMode;
        foreach (var ps in particleSystems)
        {
            var main = ps.main;
            defaultStartSpeed = main.startSpeed.constant;
            defaultStartSize = main.startSize.constant;
            defaultStartColor = main.startColor;
            var renderer = ps.GetComponent<ParticleSystemRenderer>();
            // Reading renderer.material gives this renderer its own material instance, and
            // particle mode restores that instance.
            defaultParticleMaterial = renderer.material;
            // Everything starts stopped, so nothing emits until ActivateParticleSystems or
            // ToggleMode plays it.
            ps.Stop();
        }
        if (extraWaveSystem1 != null)
        {
            extraWaveSystem1.Stop();
        }
        if (extraWaveSystem2 != null)
        {
            extraWaveSystem2.Stop();
        }
    }

    void Update()
    {
        
    }

    

    /// <summary>
    /// Systems already playing are skipped, so repeated calls leave running systems as they are.
    /// </summary>
    public void ActivateParticleSystems()
    {
        foreach (ParticleSystem ps in particleSystems)
        {
            if (!ps.isPlaying)
            {
                ps.Play();
            }
        }
    }

    /// <summary>
    /// Collision objects are cleared before the mode flips, so ones spawned in the old mode don't
    /// linger. The observer is shown only in particle mode.
    /// </summary>
    public void ToggleWaveParticleMode()
    {
        DeleteParticleCollisions();

        if(!isWaveMode)
        {
            isWaveMode = true;
            WaveVisual.SetActive(true);
            ParticleVisual.SetActive(false);
            ObserverObject.SetActive(false);
        }
        else
        {
            isWaveMode = false;
            ObserverObject.SetActive(true);
            WaveVisual.SetActive(false);
            ParticleVisual.SetActive(true);
        }
        ToggleMode(isWaveMode);
    }

    /// <summary>
    /// Sets the visuals and the extra wave systems inside the loop, so with an empty
    /// particleSystems list none of them change.
    /// </summary>
    public void ToggleMode(bool isWave)
    {
        foreach (ParticleSystem ps in particleSystems)
        {
            var main = ps.main;
            var noise = ps.noise;
            var trails = ps.trails;
            var rend = ps.GetComponent<ParticleSystemRenderer>();

            if (isWave)
            {
                WaveVisual.SetActive(true);
                ParticleVisual.SetActive(false);

                // Set wave mode
                main.startSpeed = 0.5f; // Decrease the velocity for wave visualization
                main.startSize = 0.01f; // Larger size for wave visualization

                noise.enabled = true; // Enable noise for wave oscillation
                noise.strength = 0.05f; // Low noise strength for wave shape
                noise.frequency = 4f; // Higher frequency for more oscillations
                noise.scrollSpeed = 0.2f; // Lower scroll speed for smoother movement
                noise.damping = true; // Dampen the noise effect over time
                

                trails.enabled = true; // Enable trails for wave visualization
                trails.lifetime = 0.8f; // Longer lifetime for smoother transitions
                trails.widthOverTrail = 0.5f; // Increase width over trail for better visibility
                trails.dieWithParticles = true; // Trails die with particles
                if (trailMaterial != null)
                {
                    rend.trailMaterial = trailMaterial; // Set trail material for wave visualization
                }
                if (waveMaterial != null)
                {
                    rend.material = waveMaterial; // Set particle material for wave visualization
                }
                if (extraWaveSystem1 != null)
                {
                    if (!extraWaveSystem1.isPlaying)
                    {
                        extraWaveSystem1.Play(); // Start the first additional wave particle system
                    }
                }
                if (extraWaveSystem2 != null)
                {
                    if (!extraWaveSystem2.isPlaying)
                    {
                        extraWaveSystem2.Play(); // Start the second additional wave particle system
                    }
                }
                

            }
            else
            {
                WaveVisual.SetActive(false);
                ParticleVisual.SetActive(true);
                main.startSpeed = defaultStartSpeed;
                main.startSize = defaultStartSize;
                // Start colour is restored even though wave mode leaves it untouched.
                main.startColor = defaultStartColor;
                rend.material = defaultParticleMaterial;
                // Revert to particle mode
                noise.enabled = false;
                trails.enabled = false;
                if (extraWaveSystem1 != null)
                {
                    if (extraWaveSystem1.isPlaying)
                    {
                        Debug.Log("Disable Extra particles");
                        extraWaveSystem1.Stop(); // Stop the additional particle system when not in wave mode
                    }
                }
                if (extraWaveSystem2 != null)
                {
                    if (extraWaveSystem2.isPlaying)
                    {
                        extraWaveSystem2.Stop(); // Stop the second additional particle system when not in wave mode
                    }
                }

            }

            // Both modes leave every listed system playing, including those stopped in Start.
            if (!ps.isPlaying)
            {
                ps.Play();
            }
            
        }
    }

    /// <summary>
    /// Matches exact names, including the "(Clone)" suffix Unity adds to instantiated copies.
    /// FindObjectsByType skips inactive objects by default, and Destroy takes effect at the end of
    /// the frame.
    /// </summary>
    public void DeleteParticleCollisions()
    {
        GameObject[] gameObjects = FindObjectsByType<GameObject>(FindObjectsSortMode.None);
        foreach (var go in gameObjects)
        {
            if(go.name == "ParticleCollision" || go.name == "ParticleCollision(Clone)")
            {
                Destroy(go);
            }
        }
    }
}
