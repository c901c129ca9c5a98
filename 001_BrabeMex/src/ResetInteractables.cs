/*
 * Reset releases every listed interactable from any hands, then restores its transform and
 * kinematic state, skipping items that are inactive in the hierarchy or whose grabbable is
 * disabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResetInteractables : MonoBehaviour
{
    public List<GrabbableNetworkController> interactables;

    void Start()
    {
    
    }

    void Update()
    {
    
    }

    public void Reset()
    {
        foreach (GrabbableNetworkController item in interactables)
        {
            if (item.gameObject.activeInHierarchy && item.GetGrabbable.enabled)
            {
                item.GetGrabbable.HandsRelease();
                item.ResetObjectTransform();
                item.ResetObjectKinematic();
            }
        }
    }
}
