using UnityEngine;

/// <summary>
/// Displays an object inside of the inventory.
/// </summary>
public class InventorySpace : PositionSmoother
{
    [SerializeField]
    DropZone dropZone;

    /// <summary>
    /// Whether or not the Inventory Space is empty of objects.
    /// </summary>
    public bool IsEmpty => dropZone.isEmpty;

    

    /// <summary>
    /// Display the attached object inside of the inventory.
    /// </summary>
    /// <param name="pickupable">The Pickupable to show in this Inventory Space.</param>
    public bool Add(IPickupable pickupable)
    {
        // On failure the item is not reparented and no release listener is added.
        if (dropZone.Add(pickupable))
        {
            pickupable.Transform.SetParent(dropZone.transform);
            Debug.Log("OnAdd");
            // The listener is added per successful add and taken off in OnRemove, so each held
            // item has one listener.
            dropZone.OnRelease.AddListener(OnRemove);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Hide the object from the inventory.
    /// </summary>
    public void OnRemove(IPickupable pickupable)
    {
        // The item is unparented so it no longer follows the spinning space.
        pickupable.Transform.SetParent(null);
        Debug.Log("OnRemove Space");
        dropZone.OnRelease.RemoveListener(OnRemove);
    }

    protected override void Update()
    {
        base.Update();
        // Spins the space by one degree on each axis per frame, so the speed depends on frame
        // rate.
        transform.Rotate(1, 1, 1);
    }
}
