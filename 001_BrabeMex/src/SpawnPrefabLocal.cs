/*
 * Instantiates prefabs as children of this object, keeps them in a list for bulk deletion, and can
 * make a set hand grab the most recently spawned Grabbable.
 */
using System.Collections.Generic;
using Autohand;
using UnityEngine;

public class SpawnPrefabLocal : MonoBehaviour
{
    private Hand CurrentHand;
    public Grabbable ThisGrabbable;
    public List<GameObject> ListOfPrefabs = new List<GameObject>();
    public bool ForceGrabOnEnable = true;

    public void SpawnObject(GameObject IncomingPrefab)
    {
        var ToSpawn = Instantiate(IncomingPrefab, transform);
        // ThisGrabbable is replaced only when the new object has a Grabbable, so a spawn without
        // one keeps the previous target.
        if (ToSpawn.GetComponentInChildren<Grabbable>()) ThisGrabbable = ToSpawn.GetComponentInChildren<Grabbable>();
        ListOfPrefabs.Add(ToSpawn);
    }

    public void DeleteAllObjects()
    {
        foreach (var obj in ListOfPrefabs)
            Destroy(obj);
    }

    public void SetHand(Hand hand)
    {
        CurrentHand = hand;
    }

    public void ForcePlayerGrab()
    {
        if (!ThisGrabbable)
        {
            Debug.LogError("ERROR: NO GRABBABLE");
            return;
        }

        CurrentHand.TryGrab(ThisGrabbable);
    }
}
