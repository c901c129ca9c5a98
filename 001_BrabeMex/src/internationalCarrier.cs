/*
 * ScriptableObject asset holding one international carrier's rate terms as public fields, which
 * Unity serializes so each asset keeps its values.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "internationalCarrier", menuName = "ScriptableObjects/internationalCarrier", order = 0)]
public class internationalCarrier : ScriptableObject{
    public TransportationType transportationType;

    public string carrierName;
    public float rate;
    public int breakPoint;
    public float discountRate;
    public int minimumPerShippment;

    public float packingCost;
    public int serviceTime;

    public int dmg;
}
