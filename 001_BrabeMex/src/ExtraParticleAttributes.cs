using System.Collections;
using UnityEngine;

/// <summary>
/// Adds optional visual extras to a PhysicsParticle: a shiny effect parented to it and a rim
/// material swapped into one of its material slots.
/// </summary>
public class ExtraParticleAttributes : MonoBehaviour
{
    /// <summary>
    /// Particle attributes that are optional and specific to particular types of particles.
    /// </summary>
    [SerializeField] private GameObject shinyParticlePrefab; // Prefab for shiny effect
    private ParticleSystem shinyParticleSystem; // Particle system of the shiny effect prefab

    [SerializeField] private Material physicsParticleRimMaterial;


    // Method to apply the shiny effect
    public void ApplyAndDestroyShinyParticle(PhysicsParticle particle)
    {
        GameObject shinyParticleObj = Instantiate(shinyParticlePrefab, particle.transform); // Instantiate the shiny particle effect under the PhysicsParticle GameObject
        shinyParticleSystem = shinyParticlePrefab.GetComponent<ParticleSystem>(); // Get the ParticleSystem component
        shinyParticleObj.transform.localPosition = Vector3.zero;
    }

    // Coroutine to destroy particle system GameObject once it's finished playing
    IEnumerator DestroyAfterParticles(ParticleSystem ps)
    {
        // Waits until the system and all its children have stopped emitting and have no live
        // particles left, checking once per frame. It also stops if the object is destroyed
        // meanwhile.
        while (ps != null && ps.IsAlive(true))
        {
            yield return null;
        }
        if (ps != null)
        {
            Destroy(ps.gameObject);
        }
    }

    /// <summary>
    /// materialIndex must be within the renderer's sharedMaterials length, or the assignment
    /// throws.
    /// </summary>
    public void ApplyRimMaterial(PhysicsParticle particle, int materialIndex)
    {
        MeshRenderer meshRenderer = particle.GetComponent<MeshRenderer>();
        // sharedMaterials returns a copy of the array, so the edited array has to be assigned back
        // for the change to take effect.
        Material[] materials = meshRenderer.sharedMaterials;
        materials[materialIndex] = physicsParticleRimMaterial; 
        meshRenderer.sharedMaterials = materials;
    }
}
