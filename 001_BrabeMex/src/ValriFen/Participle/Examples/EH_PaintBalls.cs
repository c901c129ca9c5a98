using System.Collections.Generic;
using UnityEngine;
using ValriFen.Participle.Utilities;

namespace ValriFen.Participle.Examples
{
/// Event Handler for spawning splash particles with drip trails when particles hit ground.
public class EH_PaintBalls : MonoBehaviour
{
    /// The particle system prefab that will spawn to create a splash.
    [Tooltip("The particle system prefab that will spawn to create a splash.")]
    public ParticleSystem splashPrefab;

    /// The particle system prefab used to create drip trails.
    [Tooltip("The particle system prefab used to create drip trails.")]
    public ParticleSystem dripPrefab;

    /// The material used for the main particle.
    [Tooltip("The material used for the main particle.")]
    public Material mainMat;
    
    /// The material used for the splash particles.
    [Tooltip("The material used for the splash particles.")]
    public Material splashMat;

    /// The material used for the drip trails.
    [Tooltip("The material used for the drip trails.")]
    public Material trailMat;

    /// The minimum splash distance.
    [Tooltip("The minimum splash distance.")]
    public float minSplashDistance = 1.0f;

    /// The maximum splash distance.
    [Tooltip("The maximum splash distance.")]
    public float maxSplashDistance = 4.0f;

    float targetSize;
    float splashDistance;
    ParticleSystem.Particle workParticle;
    ParticleSystem mainSystem;
    ParticleSystemRenderer mainRenderer;

    ParticleSystem splashSystem;
    ParticleSystemRenderer splashRenderer;
    ParticleSystem.MainModule splashMain;
    ParticleSystem.MinMaxGradient splashGrad;

    ParticleEventDispatcher splashDispatcher;

    ParticleSystem dripSystem;
    ParticleSystemRenderer dripRenderer;

    ParticleSystem.EmitParams workParams;
    ParticleSystem.EmitParams startParams;
    Vector3 dripPos;
    List<ParticleSystem.Particle> enterList;

    /// <summary>
    /// Rises by two per splash, so each new splash and its drips draw above earlier ones.
    /// </summary>
    int renderSortLayer; // hack to push overlapping particles apart

    public void Start()
    {
        // Reused by GetTriggerParticles each callback to avoid allocating.
        enterList = new List<ParticleSystem.Particle>();

        // Setup mesh renderer
        mainSystem = GetComponent<ParticleSystem>();
        mainRenderer = GetComponent<ParticleSystemRenderer>();
        mainRenderer.sharedMaterial = mainMat;
        startParams = new ParticleSystem.EmitParams();
    }

    /// A version of Make Splash that uses client data instead of a Local Dispatcher.
    public void MakeSplash(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
    {
        CreateSplashSystem(eventInfo.particleSystem,
                           eventInfo.particle,
                           ParticleHelper.ParticlePositionToWorldSpace(eventInfo.particleSystem, eventInfo.particle.position),
                           transform.rotation);
    }

    /// Emits the drip particles for a splash.
    /// <param name="eventInfo">Event info.</param>
    public void MakeDrips(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
    {
        workParticle = eventInfo.particles[eventInfo.index];

        // EmitParams is a struct; this copy clears the previous emit's settings.
        workParams = startParams;

        // Find out where the particle is and emit at that location
        SplashData splashData = (SplashData)eventInfo.clientData;
        dripPos = ParticleHelper.ParticlePositionToWorldSpace(eventInfo.particleSystem, workParticle.position);
        // Each splash has its own drip system, found through client data and not through a field.
        dripPos = ParticleHelper.WorldPositionToParticleSpace(splashData.dripSystem, dripPos);
        workParams.position = dripPos;
        workParams.startColor = workParticle.GetCurrentColor(eventInfo.particleSystem);
        workParams.startSize = workParticle.GetCurrentSize(eventInfo.particleSystem);
        splashData.dripSystem.Emit(workParams, 1);

        // Then kill the main particle
        workParticle.remainingLifetime = 0;
        eventInfo.particles[eventInfo.index] = workParticle;
    }

    /// Uses the particle trigger to detect collision and spawn a splash with an appropriate
    /// rotation relative to the collider surface.
    public void OnParticleTrigger()
    {
        // Only particles entering a trigger this frame are handled; ones staying inside are not.
        int numEnter = mainSystem.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, enterList);

        for (int i = 0; i < numEnter; i++)
        {
            workParticle = enterList[i];
            var overlaps = Physics.OverlapSphere(ParticleHelper.ParticlePositionToWorldSpace(mainSystem, workParticle.position), workParticle.GetCurrentSize(mainSystem));
            // Particles whose sphere touches no collider are left alive and unchanged.
            if (overlaps.Length > 0)
            {
                // The first overlap is taken; OverlapSphere gives no distance order.
                var closestCollider = overlaps[0];
                CreateSplashSystem(mainSystem, workParticle,
                    ParticleHelper.ParticlePositionToWorldSpace(mainSystem, workParticle.position),
                    closestCollider.transform.rotation);
                // The killed particle only takes effect once it is written back through
                // SetTriggerParticles.
                workParticle.remainingLifetime = 0;
                enterList[i] = workParticle;
            }
        }

        // Required; edits to enterList do not reach the particle system without this call.
        mainSystem.SetTriggerParticles(ParticleSystemTriggerEventType.Enter, enterList);
    }

    /// Creates a splash system used to make a splash with mist and drips at the same position
    /// and rotation of the source particle.
    /// <param name="partSystem">The source particle system</param>
    /// <param name="particle">The source particle</param>
    /// <param name="position">The position at which to emit the splash.</param>
    /// <param name="rotation">The rotation with which to emit the splash.</param>
    public void CreateSplashSystem(ParticleSystem partSystem, ParticleSystem.Particle particle, Vector3 position, Quaternion rotation)
    {
        // Create a new system and apply the properties from the main particle
        splashSystem = Instantiate<ParticleSystem>(splashPrefab, position, rotation);
        splashMain = splashSystem.main;
        splashGrad = splashMain.startColor;
        splashGrad.color = particle.GetCurrentColor(partSystem);
        splashMain.startColor = splashGrad;
        splashMain.startSize = particle.GetCurrentSize(partSystem);
        
        splashRenderer = splashSystem.GetComponent<ParticleSystemRenderer>();
        splashRenderer.sharedMaterial = splashMat;
        splashRenderer.sortingOrder = renderSortLayer;
        // The drip system gets the next order, so drips draw over their splash.
        renderSortLayer++;

        // Once the particle has traveled the distance, make drips (and kill it)
        splashDistance = Random.Range(minSplashDistance, maxSplashDistance);
        splashDispatcher = splashSystem.GetComponent<ParticleEventDispatcher>();

        // The dispatcher is registered before SetDefaultClientData, so MakeDrips relies on the
        // data being set before the event first fires.
        splashDispatcher.AddGlobalDistanceTraveledOneShot(0.5f, splashDistance, MakeDrips, "Make Drips", false);

        // A new drip system per splash, so the splash's drip trails use that splash's own renderer
        // settings.
        dripSystem = Instantiate<ParticleSystem>(dripPrefab, position, rotation);
        dripRenderer = dripSystem.GetComponent<ParticleSystemRenderer>();
        dripRenderer.sharedMaterial = splashMat;
        dripRenderer.trailMaterial = trailMat;
        dripRenderer.sortingOrder = renderSortLayer;
        renderSortLayer++;

        // We need to know the drip system from the splash, so stuff it into client data
        SplashData splashData = new SplashData();
        splashData.dripSystem = dripSystem;
        // Default client data lets MakeDrips find this splash's drip system through
        // eventInfo.clientData.
        splashDispatcher.SetDefaultClientData(splashData);
    }

    /// Simple client data for splashes: just the drip system to be used once a splash is ready to make drips.
    private class SplashData : ParticleInfoClientData
    {
        public ParticleSystem dripSystem;
    }
}
}
