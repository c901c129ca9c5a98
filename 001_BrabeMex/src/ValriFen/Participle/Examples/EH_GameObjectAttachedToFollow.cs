using UnityEngine;
using ValriFen.Participle.Utilities;

namespace ValriFen.Participle.Examples
{
/// Event Handler for attaching non-particle Unity Objects to a particle.
public class EH_GameObjectAttachedToFollow : MonoBehaviour
{
    /// A structure holding a prefab, follow distance, and smoothness value.
    [System.Serializable()]
    public struct FollowerAttachment{
        public GameObject prefab;
        public float followDistance;
        public float smoothing;
    }

    /// The prefabs to be attached to a particle.
    [Tooltip("The prefabs to be attached to a particle.")]
    public FollowerAttachment[] followers;

    /// Whether or not the prefab will be kept aligned to the direction of travel.
    [Tooltip("Whether or not the prefab will be kept aligned to the direction of travel.")]
    public bool alignToTravel = true;

    /// A list of materials from which we will randomly choose a material for followers.
    [Tooltip("A list of materials from which we will randomly choose a material for followers.")]
    public MaterialVat matVat;

    /// Attaches objects to a particle when it is born.
    /// <param name="eventInfo">Event info.</param>
    public void Birth(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
    {
        // One material is picked per particle, so every tagged renderer on all of its attachments
        // shares it.
        Material randomMat = matVat.GetRandom();

        foreach (var workTarget in followers){
            // Instantiate a new GameObject from the prefab
            var newObject = GameObject.Instantiate(workTarget.prefab);

            // Add it to the indicated particle
            eventInfo.dispatcher.AddFollowerAttachment(eventInfo.particleID, newObject, workTarget.followDistance, workTarget.smoothing, alignToTravel);

            // Set its properties
            foreach (var r in newObject.GetComponentsInChildren<Renderer>())
            {
                PortableTag tag = r.gameObject.GetComponent<PortableTag>();
                // Only renderers tagged "RM" take the random material; every renderer is tinted
                // all the same.
                if (tag != null && tag.tagName == "RM")
                {
                    r.material = randomMat;
                }
                // Renderer.material makes a per-renderer material instance, so tinting one
                // attachment leaves the prefab's shared material untouched.
                r.material.SetColor("_Color", eventInfo.particle.startColor);
            }
            foreach (var s in newObject.GetComponentsInChildren<ParticleSystem>())
            {
                // MainModule and MinMaxGradient are structs; the gradient is edited on a copy and
                // assigned back.
                var main = s.main;
                var grad = main.startColor;
                grad.color = eventInfo.particle.startColor;
                main.startColor = grad;
            }
        }
    }

    /// Removes the attached object when its source particle dies.
    /// <param name="eventInfo">Event info.</param>
    public void Death(ParticleEventDispatcher.ParticleDeathInfo eventInfo)
    {
        // Null means the particle has no attachments, and then there is nothing to remove.
        GameObject[] attachments = eventInfo.dispatcher.GetAttachments(eventInfo.particleID);

        if (attachments != null)
        {
            // Deregister the attachment from the dispatcher
            eventInfo.dispatcher.RemoveAllAttachments(eventInfo.particleID);

            // Destroy the attached object
            foreach(var workTarget in attachments){
                // Attachments are deregistered before they are destroyed, so the dispatcher never
                // keeps a destroyed object.
                Destroy(workTarget);
            }
            attachments = null;
        }
    }
}
}
