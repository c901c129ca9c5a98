using UnityEngine;

/// <summary>
/// The production facility of the stats setup screens: how many weeks lie between its orders.
/// </summary>
[CreateAssetMenu(fileName = "ProductionFacility", menuName = "ScriptableObjects/ProductionFacility", order = 0)]
public class ProductionFacility : ScriptableObject
{
    public int weeksPerOrderInterval;
}
