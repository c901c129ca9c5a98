using UnityEngine;
using ValriFen.Participle.Utilities;

namespace ValriFen.Participle.Examples
{
/// Event Handler for placing particles along particle trails that can have a different particle system.
public class EH_PlaceMarker : MonoBehaviour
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

    /// Whether or not the marker particle will inherit the color of the event particle.
    [Tooltip("Whether or not the marker particle will inherit the color of the event particle.")]
    public bool inheritColor;

    /// Whether or not the marker particle will inherit the size of the event particle.
    [Tooltip("Whether or not the marker particle will inherit the size of the event particle.")]
    public bool inheritSize;

    /// Whether or not the marker particle will inherit the velocity of the event particle.
    [Tooltip("Whether or not the marker particle will inherit the velocity of the event particle.")]
    public bool inheritVelocity;

    ParticleSystemRenderer markerRenderer;
    ParticleSystem.MainModule markerMain;
    ParticleSystem.Particle workParticle;

    ParticleSystem.EmitParams workParams;
    ParticleSystem.EmitParams startParams;
    Vector3 markerPos;

    public void Start()
    {
        // Find the renderer for the target particle system and assign the material
        markerRenderer = markerSystem.GetComponent<ParticleSystemRenderer>();
        // Chosen once in Start; every marker shares this material.
        markerRenderer.sharedMaterial = markerMaterialVat.GetRandom();

        // Set the size
        markerMain = markerSystem.main;
        markerMain.startSize = markerSize;
           
        // Emission particle with preset values
        startParams = new ParticleSystem.EmitParams();
        // If inheritSize is false, this size is the one used.
        startParams.startSize = markerSize;
    }

    /// Places particles along each particle's trail and can inherit features.
    /// <param name="eventInfo">Event info.</param>
    public void PlaceMarker(ParticleEventDispatcher.ParticleConditionalInfo eventInfo)
    {
        // Initialize emit params: never set the id
        workParams = startParams;
      
        // Find out where the particle is and emit at that location
        markerPos = ParticleHelper.ParticlePositionToWorldSpace(eventInfo.particleSystem, eventInfo.particle.position);
        // Changes to the marker system's space, which may differ from the source system's.
        markerPos = ParticleHelper.WorldPositionToParticleSpace(markerSystem, markerPos);
        workParams.position = markerPos;

        // Set all the parameters if requested
        if (inheritColor)
        {
            workParams.startColor = eventInfo.particle.GetCurrentColor(eventInfo.particleSystem);
        }
        if (inheritSize)
        {
            workParams.startSize = eventInfo.particle.GetCurrentSize(eventInfo.particleSystem);
        }
        if(inheritVelocity)
        {
            workParams.velocity = eventInfo.particle.velocity;
        }
        // Emits right away during dispatch, unlike EH_PlaceMarker_Start_End, which holds emits
        // until the end of the frame.
        markerSystem.Emit(workParams, 1);
    }
}
}
