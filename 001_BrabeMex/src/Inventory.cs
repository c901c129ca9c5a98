/*
 * Builds an inventory in Awake: one drop zone that follows dropZoneTarget and one InventorySpace
 * for each entry in spacePos. When an item snaps into the drop zone, OnAdd takes it back out and
 * places it in the first empty space. Enabling or disabling this component turns all of the
 * spawned objects on or off through the EnableAction delegate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Inventory : MonoBehaviour
{
    [SerializeField]
    InventorySpace defaultSpace;

    [SerializeField]
    private List<Transform> spacePos = new List<Transform>();

    [SerializeField]
    private List<InventorySpace> spaces = new List<InventorySpace>();

    [SerializeField]
    private Transform dropZoneTarget;

    [SerializeField]
    private DropZone dropZoneTemplate;

    [SerializeField]
    private DropZone dropZone;

    public System.Action<bool> EnableAction;

    void Awake()
    {
        // Init the local Drop Zone
        dropZone = Instantiate(dropZoneTemplate.gameObject, null).GetComponent<DropZone>();
        // Set references & info
        dropZone.OnSnap.AddListener(OnAdd);
        dropZone.GetComponent<PositionSmoother>().Init(dropZoneTarget);
        EnableAction += dropZone.gameObject.SetActive;

        // Init all the spaces
        for (int i = 0; i < spacePos.Count; i++)
        {
            InventorySpace space = Instantiate(defaultSpace.gameObject, null).GetComponent<InventorySpace>();

            space.Init(spacePos[i]);
            EnableAction += space.gameObject.SetActive;

            // New spaces are appended, so any spaces already in the serialized list come first in
            // GetOpenSpace's search.
            spaces.Add(space);
        }
    }
    private void OnEnable()
    {
        EnableAction?.Invoke(true);
    }

    private void OnDisable()
    {
        Debug.Log("EnableAction false");
        EnableAction?.Invoke(false);
    }

    void OnAdd(IPickupable pickupable)
    {

        // A space is looked for only after the drop zone gives the item up; if every space is
        // full, the item leaves the zone and is placed nowhere.
        if (dropZone.Remove(pickupable))
        {
            if (GetOpenSpace(out InventorySpace space))
            {
                space.Add(pickupable);
            }
        }

    }

    /// <summary>
    /// Returns the first empty space in list order, or false with null when every space is full or
    /// the list is empty.
    /// </summary>
    public bool GetOpenSpace(out InventorySpace space)
    {
        foreach (var s in spaces)
        {
            if (s.IsEmpty)
            {
                space = s;
                return true;
            }
        }
        space = null;
        return false;
    }

    void Update()
    {

    }
}
