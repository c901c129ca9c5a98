using CreatorSpace;
using UnityEngine;

/*
 * 
 * Placed on planetary system transform that contains all planet objects with trail renderer
 * Disables and clears all trail renderers if any object from the planet system is grabbed
 * 
 * 
 */

public class PlanetarySystem : MonoBehaviour
{
    /// <summary>
    /// The array is taken once at Start; trails added to children later are not managed.
    /// </summary>
    private TrailRenderer[] trailRenderers;
    private float cachedXScale;
    private bool isGrabbing; //keeps track if the grab from this system is active

    void Start()
    {
        trailRenderers = GetComponentsInChildren<TrailRenderer>();

        DistanceGrab.RightHandGrab.successfulGrab.AddListener(OnDistanceGrab);
        DistanceGrab.LeftHandGrab.successfulGrab.AddListener(OnDistanceGrab);

        DistanceGrab.RightHandGrab.grabRelease.AddListener(OnDistanceGrabRelease);
        DistanceGrab.LeftHandGrab.grabRelease.AddListener(OnDistanceGrabRelease);
    }

    void OnDistanceGrab()
    {
        // Reacts only when the grab used this system's selection bubble, so grabs in other systems
        // leave these trails alone.
        if (!DistanceGrab.IsBubbleInUse(SelectionBubble.Registry[transform.root].Bubble))
        {
            return;
        }

        foreach (var trailRenderer in trailRenderers)
        {
            trailRenderer.enabled = false;
            trailRenderer.Clear();
        }

        isGrabbing = true;
    }

    void OnDistanceGrabRelease()
    {
        // Without this check, a release from another system would re-enable these trails.
        if (!isGrabbing)
        {
            return;
        }

        foreach (var trailRenderer in trailRenderers)
        {
            trailRenderer.enabled = true;
        }

        isGrabbing = false;
    }

    void Update()
    {
        if(cachedXScale != transform.localScale.x)
        {
            foreach(TrailRenderer trailRenderer in trailRenderers)
            {
                // The multiplier is derived from the current scale, so repeated changes track it.
                trailRenderer.widthMultiplier = Mathf.Clamp(transform.localScale.x / 350, 0.01f, 4f);
            }
        }

        cachedXScale = transform.localScale.x;
    }
}
