/*
 * Hands hover screens free slot transforms from a fixed list, always the first free slot in array
 * order. When no slot is free, the screen is deactivated instead. A slot becomes free again when
 * its screen raises OnSetTarget, which also unsubscribes this handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class DisplayCorral : MonoBehaviour
{
    [SerializeField] private Transform[] displaySlots;
    /// <summary>
    /// Keyed by every slot; true means free. Dictionary.Add in Awake throws if the same transform
    /// is listed twice.
    /// </summary>
    private Dictionary<Transform, bool> isDisplaySlotAvailable = new Dictionary<Transform, bool>();
    private Dictionary<HoverScreenFollower, Transform> occupiedSlotTransforms = new Dictionary<HoverScreenFollower, Transform>();

    private void Awake()
    {
        foreach (Transform slot in displaySlots)
        {
            isDisplaySlotAvailable.Add(slot, true);
        }
    }

    public Transform GetNextAvailableDisplaySlot()
    {
        foreach (Transform slot in displaySlots)
        {
            if (isDisplaySlotAvailable[slot])
            {
                isDisplaySlotAvailable[slot] = false;
                return slot;
            }
        }

        return null;
    }

    public void SetDisplayIntoSlot(HoverScreenFollower hoverScreen)
    {
        // A screen that already holds a slot is not given a second one.
        if (occupiedSlotTransforms.ContainsKey(hoverScreen)) return;
        
        Transform availableSlot = GetNextAvailableDisplaySlot();
        if (availableSlot)
        {
            occupiedSlotTransforms.Add(hoverScreen, availableSlot);
            hoverScreen.SetTarget(availableSlot);
            // Subscribing after SetTarget means this call itself cannot trigger the release.
            hoverScreen.OnSetTarget += ReleaseDisplayFromSlot;
        }
        else
        {
            // With every slot taken, the screen is hidden rather than queued.
            hoverScreen.gameObject.SetActive(false);
        }
    }

    private void ReleaseDisplayFromSlot(HoverScreenFollower hoverScreen)
    {
        hoverScreen.OnSetTarget -= ReleaseDisplayFromSlot;
        isDisplaySlotAvailable[occupiedSlotTransforms[hoverScreen]] = true;
        occupiedSlotTransforms.Remove(hoverScreen);
    }
}
