/*
 * Serializable data for a production day as an array of shifts, each with hours, cost rate, flavor
 * and quantity.
 */
using System;
using UnityEngine;

[Serializable]
public class ProductionDay
{
    public Shift[] shifts;
}


[Serializable]
public class Shift
{
    public int shiftNum;
    public int hours;
    public float prodCost;
    public Flavor flavor;
    public bool processBackorders;
    public int quantity;
}
