/*
 * Domestic carrier terms asset: unit price, lead time length and reliability, and guarantee and
 * insurance flags.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "DomesticCarrier", menuName = "ScriptableObjects/DomesticCarrier", order = 0)]
public class DomesticCarrier : ScriptableObject {
    /// <summary>
    /// These are auto-properties, which Unity does not serialize, so they hold values only at
    /// runtime.
    /// </summary>
    public float pricePerUnit { get; set; }
    public float leadTimeLength { get; set; }
    public float leadTimeReliability { get; set; }
    public bool equipmentGuarenteed { get; set; }
    public bool bookingGuarenteed { get; set; }
    public bool transitItemsInsured { get; set; }
}
