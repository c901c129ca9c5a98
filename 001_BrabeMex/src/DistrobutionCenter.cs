/*
 * Distribution center settings asset with price, size, order interval and quantity, plus flags for
 * whether each of those is fixed.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DistrobutionCenter", menuName = "ScriptableObjects/DistrobutionCenter", order = 0)]
public class DistrobutionCenter : ScriptableObject{
    /// <summary>
    /// Unity does not serialize auto-properties, so these values are not saved in the asset.
    /// </summary>
    public int Price { get; set; }
    public float squareFootage { get; set; }
    public int orderInterval { get; set; }
    public int orderQuantity { get; set; }


    public bool isIntervalFixed {get; set;} = false;
    public bool isQuantityFixed {get; set;} = false;
}
