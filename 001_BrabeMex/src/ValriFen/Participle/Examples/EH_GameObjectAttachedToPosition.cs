using UnityEngine;
using ValriFen.Participle.Utilities;

namespace ValriFen.Participle.Examples
{
/// Event Handler for attaching non-particle Unity Objects to a particle.
public class EH_GameObjectAttachedToPosition : MonoBehaviour
{
    /// The prefab to be attached to a particle.
    [Tooltip("The prefab to be attached to a particle.")]
    public GameObject prefab;

    /// An offset from the particle at which the prefab will be attached.
    [Tooltip("An offset from the particle at which the prefab will be attached.")]
    public Vector3 offset = Vector3.zero;

    /// Whether or not the prefab will be kept aligned to the direction of travel.
    [Tooltip("Whether or not the prefab will be kept aligned to the direction of travel.")]
    public bool alignToTravel = true;

    /// Attaches an object to a particle when it is born.
    /// <param name="eventInfo">Event info.</param>
    public void Birth(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
    {
        // Instantiate a new GameObject from the prefab
        var newObject = GameObject.Instantiate(prefab);

        // Add it to the indicated particle
        eventInfo.dispatcher.AddPositionAttachment(eventInfo.particleID, newObject, offset, alignToTravel);

        // Set its properties
        foreach(var r in newObject.GetComponentsInChildren<Renderer>()) 
        {
            // Renderer.material makes a per-renderer instance, so the prefab's shared material
            // keeps its color.
            r.material.SetColor("_Color", eventInfo.particle.startColor);
        }
        foreach (var s in newObject.GetComponentsInChildren<ParticleSystem>())
        {
            // Struct module: edit the copied gradient, then assign it back to take effect.
            var main = s.main;
            var grad = main.startColor;
            grad.color = eventInfo.particle.startColor;
            main.startColor = grad;
        }
    }

    /// Removes the attached object when its source particle dies.
    /// <param name="eventInfo">Event info.</param>
    public void Death(ParticleEventDispatcher.ParticleDeathInfo eventInfo)
    {
        // Null means nothing is attached to this particle.
        GameObject[] attachments = eventInfo.dispatcher.GetAttachments(eventInfo.particleID);

        if (attachments != null)
        {
            // Deregister the attachment from the dispatcher
            eventInfo.dispatcher.RemoveAllAttachments(eventInfo.particleID);

            // Destroy the attached object
            foreach(var workTarget in attachments){
                // Deregistration happened first, so the dispatcher holds no stale references.
                Destroy(workTarget);
            }
            attachments = null;
        }
    }
}
}
