/*
 * Asset holding shipping terms: transport mode, air flag, rate, break point, discounted rate,
 * minimum kilograms per shipment, packaging cost and service times.
 */
using UnityEngine;


// TransportMode and TransportDays are declared in TransportMode.cs and TransportDays.cs.

[CreateAssetMenu(fileName = "TransportTerms", menuName = "ScriptableObjects/TransportTerms", order = 0)]
public class TransportTerms : ScriptableObject
{
    public TransportMode transportMode { get; set; }
    public bool isByAir;
    public double rate;
    public int breakPoint;
    public double discountedRate;
    public TransportDays integratedTransportDays { get; set; }
    public int minimumKGPerShipment;
    public double packagingCost;
    public int serviceTime;
    public int serviceLeewayTime;
    public int DMG;
}
