/*
 * Holds the Inspector-set quality presets for transit time, international, domestic and
 * refrigerated transport. It also holds hidden "selected" slots, and Start points each slot at its
 * "good" preset.
 */
using UnityEngine;

public class CarrierData : MonoBehaviour
{
    public CarrierType type;
    
    /// <summary>
    /// TransitTime is a class, so this field refers to the same object as the chosen preset, and
    /// changes made through either one are shared.
    /// </summary>
    [HideInInspector] public TransitTime selectedTransitTime;
    public TransitTime threeDayTime;
    public TransitTime sevenDayTime;
    public TransitTime tenTo15DayTime;

    [HideInInspector] public InternationalTransportData selectedIntData;
    public InternationalTransportData goodAir;
    public InternationalTransportData mediumAir;
    public InternationalTransportData poorAir;
    public InternationalTransportData goodSea;
    public InternationalTransportData mediumSea;
    public InternationalTransportData poorSea;

    /// <summary>
    /// The three domestic legs are chosen separately. Start gives the direct supplier-to-plant leg
    /// a truck preset and the two port legs a rail preset.
    /// </summary>
    [HideInInspector] public DomesticTransportData supplierToPort;
    [HideInInspector] public DomesticTransportData portToPlant;
    [HideInInspector] public DomesticTransportData supplierToPlant;
    public DomesticTransportData goodTruck;
    public DomesticTransportData mediumTruck;
    public DomesticTransportData poorTruck;
    public DomesticTransportData goodRail;
    public DomesticTransportData mediumRail;
    public DomesticTransportData poorRail;

    [HideInInspector] public ReeferTruck selectedTl;
    [HideInInspector] public ReeferTruck selectedLtl;
    public ReeferTruck goodReefer;
    public ReeferTruck mediumReefer;
    public ReeferTruck badReefer;

    /// <summary>
    /// Until Start runs, every selected field is null, so code that reads them in another
    /// component's Awake gets null.
    /// </summary>
    void Start()
    {
        selectedTransitTime = threeDayTime;
        selectedIntData = goodSea;
        supplierToPlant = goodTruck;
        supplierToPort = goodRail;
        portToPlant = goodRail;
        selectedTl = goodReefer;
        selectedLtl = goodReefer;
    }
}
