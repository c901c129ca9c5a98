using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A simple, empty game object that can hold a lesson component.
/// This is to keep lessons from messing up our lesson placements.
/// </summary>
public class AnchorPoint : MonoBehaviour
{
    /// <summary>
    /// Dictionary of anchor points so they can be looked up given a key.
    /// </summary>
    public static Dictionary<string, AnchorPoint> anchorPoints = new Dictionary<string, AnchorPoint>();

    /// <summary>
    /// Key to use when matching instance.
    /// Typically set to the station name.
    /// </summary>
    [SerializeField] private string key;

    private void OnEnable()
    {
        // Keys are unique: a duplicate logs an error and is not registered, so lookups keep
        // returning the first enabled anchor.
        if (anchorPoints.ContainsKey(key))
        {
            Debug.LogError("Duplicate anchor point key!");
            return;
        }
        anchorPoints.Add(key, this);
    }

    private void OnDisable()
    {
        // Disabling an anchor that was never registered only logs, leaving the map untouched.
        if (!anchorPoints.ContainsKey(key))
        {
            Debug.LogError("Anchor point key not in map!");
            return;
        }
        // This removes by key alone, so disabling a rejected duplicate removes the anchor that did
        // register under that key.
        anchorPoints.Remove(key);
    }

    public void LockToAnchor(Transform target)
    {
        // Copies world position and rotation only; scale and parent stay as they were.
        target.SetPositionAndRotation(transform.position, transform.rotation);
    }
}
