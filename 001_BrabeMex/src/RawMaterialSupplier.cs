/*
 * Scene component for a raw material supplier, holding its ports, lead time options, fill rate and
 * quality. Start caches its location and makes the one-month lead time the default, and the port
 * getters choose airport or seaport by transport type.
 */
using UnityEngine;
using NaughtyAttributes;
using System;

public class RawMaterialSupplier : MonoBehaviour
{
    public bool selected;
    
    [HideInInspector]
    public SLLocation location;
    public SLLocation enterAirport, exitAirport;
    public SLLocation enterSeaport, exitSeaport;
    public RMType type;
    public LandMass landMass;
    [HideInInspector]
    public SupplierLeadTime selectedLeadTime;
    public SupplierLeadTime oneMonthLeadTime;
    public SupplierLeadTime twoMonthLeadTime;
    public SupplierLeadTime expeditedLeadTime;
    public float fillRate;
    public float quality;
    public bool rushOrdersEnabled;
    public bool rushOrders;

    // Start is called before the first frame update
    void Start()
    {
        location = GetComponent<SLLocation>();
        // Any lead time chosen before Start runs is overwritten here with the one-month option.
        selectedLeadTime = oneMonthLeadTime;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public SLLocation GetEnterPort(TransportType type)
    {
        // Only Air selects the airport; every other transport type gets the seaport.
        if (type == TransportType.Air)
            return enterAirport;
        else
            return enterSeaport;
    }

    public SLLocation GetExitPort(TransportType type)
    {
        if (type == TransportType.Air)
            return exitAirport;
        else
            return exitSeaport;
    }
}

[Serializable]
public class SupplierLeadTime
{
    public bool expedited;
    public int minProduction;
    public int modeProduction;
    public int maxProduction;
}
