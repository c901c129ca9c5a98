/*
 * Marks a grabbable object as a microscope slide and holds its x4, x10 and x40 images. At Start it
 * caches the grabbable and the optional networked controller for the snap zone.
 */
using NaughtyAttributes;
using UnityEngine;

namespace BrabeMex.Microscope
{
    [RequireComponent(typeof(Autohand.Grabbable))]
    public class SnappableToMicroscope : MonoBehaviour
    {
        public Texture2D x4, x10, x40;

        [ReadOnly] public GrabbableNetworkController grabbableNetworked;
        [ReadOnly] public Autohand.Grabbable grabbable;

        private void Start()
        {
            grabbableNetworked = GetComponent<GrabbableNetworkController>();
            grabbable = GetComponent<Autohand.Grabbable>();
        }
    }
}
