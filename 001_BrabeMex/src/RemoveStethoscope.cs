/*
 * Removes whatever object sits on the stethoscope place point and destroys it.
 */
using System.Collections.Generic;
using UnityEngine;

public class RemoveStethoscope : MonoBehaviour
{
    public DalmebexPlacePoint stethPlace;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void RemoveStethPlace()
    {
        // The placed object is read before Remove, so it can still be destroyed afterwards.
        GameObject stethObject = stethPlace.GetPlacedObject;
        stethPlace.Remove(false);
        Destroy(stethObject);
    }
}
