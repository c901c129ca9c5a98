using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable settings for a set of equations to spawn
/// </summary>
[Serializable]
public class EquationCollection
{
    /// <summary>
    /// List of spawnable objects to remove and exclude
    /// </summary>
    public List<GameObject> objects;

    /// <summary>
    /// Required unit for a collection, generation tries to do equations only in this unit
    /// </summary>
    public AlgebraScaleObject.Unit unit;

    /// <summary>
    /// Min and max amount of the desire unit for this object collection
    /// </summary>
    public int min, max;

    /// <summary>
    /// Lowest common multiple of everything, to help with filler objects
    /// </summary>
    public int commonDenominator;

    /// <summary>
    /// The weight of masslimiter per equation
    /// </summary>
    public float maxWeight;

    /// <summary>
    /// Unit list index, used when equations are loaded for synchronization
    /// </summary>
    public int unitIndex;

    /// <summary>
    /// Common thing used to fill remaining space in generation
    /// </summary>
    public GameObject commonObject;

    /// <summary>
    /// Copy object list to return to equation generator
    /// </summary>
    /// <returns></returns>
    public List<GameObject> cloneList()
    {
        List<GameObject> objects_ = new List<GameObject>();
        for (int j = 0; j < objects.Count; j++)
        {
            objects_.Add(objects[j]);
        }
        return objects_;
    }
}
