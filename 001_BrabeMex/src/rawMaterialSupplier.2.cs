using UnityEngine;

/// <summary>
/// A raw material supplier of the stats setup screens: which one it is (rmsNumber 1 or 2), its land
/// mass number, fill rate, lead time and the quantity ordered, as StatsDataManager sets them.
/// </summary>
[CreateAssetMenu(fileName = "rawMaterialSupplier", menuName = "ScriptableObjects/rawMaterialSupplier", order = 0)]
public class rawMaterialSupplier : ScriptableObject
{
    public int rmsNumber;
    public int supplierNumber;
    public int fillRate;
    public int leadTime;
    public int orderQuantity;
}
