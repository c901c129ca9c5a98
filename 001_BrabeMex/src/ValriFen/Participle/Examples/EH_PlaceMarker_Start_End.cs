using UnityEngine;
using System.Collections.Generic;
using ValriFen.Participle.Utilities;

namespace ValriFen.Participle.Examples
{
/// A version of EH_PlaceMarkers that handles parts of the scripting process "late" in a frame, which is
/// more complicated but is sometimes needed to avoid calculation bugs.
public class EH_PlaceMarker_Start_End: MonoBehaviour
{
    /// A set of materials from which the marker material will be chosen at random.
    [Tooltip("A set of materials from which the marker material will be chosen at random.")]
    public MaterialVat markerMaterialVat;

    /// The particle system from which marker particles will be emitted.
    [Tooltip("The particle system from which marker particles will be emitted.")]
    public ParticleSystem markerSystem;

    /// The size of the marker particles.
    [Tooltip("The size of the marker particles.")]
    public float markerSize = 1.0f;

    /// Whether or not the marker particle will inherit the start color of the event particle.
    [Tooltip("Whether or not the marker particle will inherit the start color of the event particle.")]
    public bool inheritColor;

    ParticleSystemRenderer markerRenderer;
    ParticleSystem.MainModule markerMain;

    /// <summary>
    /// Emits are held until the end of the frame; the capacity matches maxParticles to avoid
    /// growing.
    /// </summary>
    List<ParticleSystem.EmitParams> newParticles;

    ParticleSystem.Particle workParticle;
    ParticleSystem.EmitParams workParams;
    ParticleSystem.EmitParams startParams;
    Vector3 markerPos;

    public void Start()
    {
        // Find the renderer for the target particle system and assign the material
        markerRenderer = markerSystem.GetComponent<ParticleSystemRenderer>();
        // sharedMaterial changes the material on the renderer for the whole marker system, once in
        // Start.
        markerRenderer.sharedMaterial = markerMaterialVat.GetRandom();

        // Set the size
        markerMain = markerSystem.main;
        markerMain.startSize = markerSize;

        // Make a new list of particles to emit as things happen
        newParticles =  new List<ParticleSystem.EmitParams>(markerSystem.main.maxParticles);

        // Emission particle with preset values
        startParams = new ParticleSystem.EmitParams();
        // Template for each emit; copies start from this size and no other overrides.
        startParams.startSize = markerSize;
    }

    /// We only want to do this stuff once for the whole frame, so we store new particles for the current frame.
    /// Eliminates the need for the LateUpdate() function we usually would use in Unity for handling state
    /// information about events (like the list of emit parameters for new particles).
    /// <param name="eventInfo">Event info.</param>
    public void InitPlaceMarkerForFrame(ParticleEventDispatcher.DispatcherFrameStartInfo eventInfo)
    {
        // Must run before any PlaceMarker of the frame, or the previous frame's markers would be
        // emitted again.
        newParticles.Clear();
    }

    /// We only want to do this stuff once for the whole frame, so we save up the new particles and emit them at the end.
    /// Eliminates the need for the LateUpdate() function we usually would use in Unity for handling state
    /// information about events (like the list of emit parameters for new particles).
    /// <param name="eventInfo">Event info.</param>
    public void FinalizePlaceMarkerForFrame(ParticleEventDispatcher.DispatcherFrameEndInfo eventInfo)
    {
        if (newParticles.Count > 0)
        {
            foreach (ParticleSystem.EmitParams p in newParticles)
            {
                // Emitting here, after the dispatcher has finished its particle pass, keeps the
                // marker system from changing in the middle of it.
                markerSystem.Emit(p, 1);
            }
        }
    }

    /// Finds positions for particles to be emitted along each particle's trail.
    /// <param name="eventInfo">Event info.</param>
    public void PlaceMarker(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
    {
        // Initialize emit params: never set the id
        workParams = startParams;

        // Find out where the particle is and emit at that location.
        markerPos = ParticleHelper.ParticlePositionToWorldSpace(eventInfo.particleSystem, eventInfo.particle.position);
        // The marker system may differ in simulation space, so the position goes through world
        // space.
        markerPos = ParticleHelper.WorldPositionToParticleSpace(markerSystem, markerPos);
        workParams.position = markerPos;

        // Set the color of the new particle if requested
        if (inheritColor)
        {
            // Uses the start color, not the current color that EH_PlaceMarker uses.
            workParams.startColor = eventInfo.particle.startColor;
        }

        // record the emit params in the list to be started later.
        newParticles.Add(workParams);
    }
}

}
