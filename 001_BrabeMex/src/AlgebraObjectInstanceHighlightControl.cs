/*
 * Adds and removes a user-spawned object in the spawner's shared highlight sets as it enters and
 * leaves camera view. This happens only between being possessed and being freed. A networked hold
 * puts the object in the possessed highlight; otherwise it goes in the hover highlight only while
 * highlighted.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlgebraObjectInstanceHighlightControl : MonoBehaviour
{
    [SerializeField] private XRUserTransformable xrObject;
    private HighlightManager possessedHighlight;
    private HighlightManager hoverHighlight;
    public bool hoverHighlightOnEnable = false;

    void Awake()
    { 
        xrObject.onPossessed.AddListener(() => { hoverHighlightOnEnable = true; });
        xrObject.onFreed.AddListener(() => { hoverHighlightOnEnable = false; });

        // UserObjectSpawner.Instance must exist before this Awake runs.
        possessedHighlight = UserObjectSpawner.Instance.possessedHighlight;
        hoverHighlight = UserObjectSpawner.Instance.hoverHighlight;
    }

    private void OnBecameVisible()
    {
        if (hoverHighlightOnEnable)
        {
            // Held state is checked before hover, so this method never adds the object to both
            // sets.
            if (xrObject.GetGrabbableNetworkController.IsHeldNetworked)
            {
                possessedHighlight.Add(gameObject);
            }
            else if (xrObject.IsHighlighted)
            {
                hoverHighlight.Add(gameObject);
            }
        }
    }

    private void OnBecameInvisible()
    {
        if (hoverHighlightOnEnable)
        {
            if (xrObject.GetGrabbableNetworkController.IsHeldNetworked)
            {
                possessedHighlight.Remove(gameObject);
            }
            else if (xrObject.IsHighlighted)
            {
                hoverHighlight.Remove(gameObject);
            }
        }
    }
}
