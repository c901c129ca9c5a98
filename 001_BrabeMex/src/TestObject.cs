/*
 * Sample profit holder that, on Awake, adds the revenue and cost of each listed object to its own
 * and recomputes profit. With an empty list, its own values are left untouched.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestObject : MonoBehaviour
{
    public float revenue;
    public float cost;
    public float profit;
    public List<TestObject> objectsToAdd;

    private void Awake()
    {
        if (objectsToAdd.Count > 0)
        {
            for (int i = 0; i < objectsToAdd.Count; i++)
            {
                revenue += objectsToAdd[i].revenue;
                cost += objectsToAdd[i].cost;
            }
            profit = revenue - cost;
        }
    }
}
