using UnityEngine;
using ValriFen.Participle.Utilities;

namespace ValriFen.Participle.Examples
{
/// Event Handler for spawning splash particles with drip trails when particles hit ground.
public class EH_MakeSplashes : MonoBehaviour
{
    /// The particle system prefab that will spawn to create a splash.
    [Tooltip("The particle system prefab that will spawn to create a splash.")]
    public ParticleSystem splashPrefab;

    /// The minimum particle size to trigger a splash.
    [Tooltip("The minimum particle size to trigger a splash.")]
    public float minSplashSize = 1.0f;

    /// The maximum particle size to trigger a splash.
    [Tooltip("The maximum particle size to trigger a splash.")]
    public float maxSplashSize = 4.0f;

    /// The minimum splash distance.
    [Tooltip("The minimum splash distance.")]
    public float minSplashDistance = 1.0f;

    /// The maximum splash distance.
    [Tooltip("The maximum splash distance.")]
    public float maxSplashDistance = 4.0f;

    /// The particle system used to create drip trails.
    [Tooltip("The particle system used to create drip trails.")]
    public ParticleSystem dripSystem;

    /// The material used for the main particle.
    [Tooltip("The material used for the main particle.")]
    public Material mainMat;

    /// The material used for the splash particles.
    [Tooltip("The material used for the splash particles.")]
    public Material splashMat;

    /// The material used for the drip trails.
    [Tooltip("The material used for the drip trails.")]
    public Material trailMat;

    float targetSize;
    float splashDistance;
    ParticleSystem.Particle workParticle;
    ParticleSystemRenderer mainRenderer;
    ParticleSystem spawnSystem;
    ParticleSystemRenderer spawnRenderer;
    ParticleSystem.MainModule spawnMain;
    ParticleSystem.MinMaxGradient spawnGrad;
    ParticleEventDispatcher spawnDispatcher;
    ParticleSystemRenderer dripRenderer;
    ParticleSystem.EmitParams workParams;
    ParticleSystem.EmitParams startParams;
    Vector3 dripPos;

    public void Start()
    {
        // Find and record the particle renderer for the main particle
        mainRenderer = GetComponent<ParticleSystemRenderer>();
        // sharedMaterial changes the asset itself, so every user of mainMat is affected.
        mainRenderer.sharedMaterial = mainMat;

        // dripSystem is shared by all splashes; its renderer is set once here.
        dripRenderer = dripSystem.GetComponent<ParticleSystemRenderer>();
        dripRenderer.sharedMaterial = splashMat;
        dripRenderer.trailMaterial = trailMat;

        // A fresh EmitParams template; copies of it start each drip emit with no leftover
        // overrides.
        startParams = new ParticleSystem.EmitParams();
    }

    /// Adds a trigger for a particle to run a function to make a splash after a delay.
    /// <param name="eventInfo">Event info.</param>
    public void AddSplashTrigger(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
    {
        // We have to sort of guess when impact happens, so find a splash size we'll accept as 'impacted',
        // larger parts will have more leeway and so will make earlier splashes. As a first pass we add a
        // repeating satisfier by particle size.
        targetSize = Random.Range(minSplashSize, maxSplashSize);
        // Fires every time the particle size crosses targetSize, so one particle can splash more
        // than once.
        eventInfo.dispatcher.AddParticleSizeRepeat(eventInfo.particleID, 0.2f, targetSize, 0, MakeSplash, "Make Splash");
    }
    
    /// Creates a splash system when a particle hits the ground
    /// <param name="eventInfo">Event info.</param>
    public void MakeSplash(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
    {
        CreateSplashSystem(eventInfo.particleSystem,
                           eventInfo.particle, 
                           ParticleHelper.ParticlePositionToWorldSpace(eventInfo.particleSystem, eventInfo.particle.position),
                           transform.rotation);
    }

    /// Makes the drip trails in the splash.
    /// <param name="eventInfo">Event info.</param>
    public void MakeDrips(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
    {
        workParticle = eventInfo.particles[eventInfo.index];

        // EmitParams is a struct, so this copy resets any values set by the previous drip.
        workParams = startParams;

        // Find out where the particle is and emit at that location
        dripPos = ParticleHelper.ParticlePositionToWorldSpace(eventInfo.particleSystem, workParticle.position);
        // The drip system may use another simulation space, so the position goes through world
        // space.
        dripPos = ParticleHelper.WorldPositionToParticleSpace(dripSystem, dripPos);
        workParams.position = dripPos;
        workParams.startColor = workParticle.GetCurrentColor(eventInfo.particleSystem);
        workParams.startSize = workParticle.GetCurrentSize(eventInfo.particleSystem);
        dripSystem.Emit(workParams, 1);

        // Then kill the main particle
        workParticle.remainingLifetime = 0;
        eventInfo.particles[eventInfo.index] = workParticle;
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
        spawnSystem = Instantiate<ParticleSystem>(splashPrefab, position, rotation);
        // MainModule and MinMaxGradient are structs; the gradient is edited and assigned back.
        spawnMain = spawnSystem.main;
        spawnGrad = spawnMain.startColor;
        spawnGrad.color = particle.GetCurrentColor(partSystem);
        spawnMain.startColor = spawnGrad;
        // Current color and size are used, not the start ones, so the splash matches the particle
        // as it looks now.
        spawnMain.startSize = particle.GetCurrentSize(partSystem);

        spawnRenderer = spawnSystem.GetComponent<ParticleSystemRenderer>();
        spawnRenderer.sharedMaterial = splashMat;

        // Once the particle has traveled the distance, make drips (and kill it)
        splashDistance = Random.Range(minSplashDistance, maxSplashDistance);
        spawnDispatcher = spawnSystem.GetComponent<ParticleEventDispatcher>();
        // One-shot per splash system: each splash particle drips once after traveling
        // splashDistance.
        spawnDispatcher.AddGlobalDistanceTraveledOneShot(0.5f, splashDistance, MakeDrips,  "Make Drips", false);
    }
}
}
