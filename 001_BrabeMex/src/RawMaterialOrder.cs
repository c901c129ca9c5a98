/*
 * Describes one raw material order and its journey: order and arrival dates, procurement and
 * transport costs, the quantity added to plant inventory on arrival, and three transit legs named
 * foreign, international and domestic. TransitSegment holds each leg's transport type, endpoints,
 * dates, lead time in minutes and cost, and the order keeps one segment object per leg.
 */
using UnityEngine;

[System.Serializable]
public class RawMaterialOrder
{
    public int orderNum;
    public UDateTime orderDate;
    public int wkday;
    /// <summary>
    /// Quantity ordered, kept as a separate field from totalInventoriedQuantity, which is the
    /// amount added to plant inventory when the order arrives.
    /// </summary>
    public int quantity;
    public UDateTime arrivalDate;
    public int procurementLeadTime; //time (in minutes) from order to departure of parts from supplier
    public int totalTime; //time (in minutes) from order to arrival at DC
    public int procurementCost;
    public int transportationCost;
    public int totalInventoriedQuantity; //quantity that is added to plant inventory when this order arrives
    public CarrierType carrierType;
    public TransitSegment foreignSegment;
    public TransitSegment internationalSegment;
    public TransitSegment domesticSegment;

    public RawMaterialOrder(int orderNum_, UDateTime orderDate_, int wkday_, int quantity_, UDateTime arrivalDate_, int procurementLeadTime_, int totalTime_,
        int procurementCost_, int transportationCost_, int totalInventoriedQuantity_, CarrierType carrierType_, TransitSegment foreignSegment_, 
        TransitSegment internationalSegment_, TransitSegment domesticSegment_)
    {
        orderNum = orderNum_;
        orderDate = orderDate_;
        wkday = wkday_;
        quantity = quantity_;
        arrivalDate = arrivalDate_;
        procurementLeadTime = procurementLeadTime_;
        totalTime = totalTime_;
        procurementCost = procurementCost_;
        transportationCost = transportationCost_;
        totalInventoriedQuantity = totalInventoriedQuantity_;
        carrierType = carrierType_;
        foreignSegment = foreignSegment_;
        internationalSegment = internationalSegment_;
        domesticSegment = domesticSegment_;
    }
}

[System.Serializable]
public class TransitSegment
{
    public TransportType type;
    public SLLocation departLocation;
    public SLLocation arrivalLocation;
    public UDateTime departureDate;
    public UDateTime arrivalDate;
    public int leadTime; //lead time in minutes
    public int cost;

    /// <summary>
    /// Each leg stores its lead time in minutes next to its dates, so a leg's duration can be read
    /// without subtracting the dates.
    /// </summary>
    public TransitSegment(TransportType type_, SLLocation departLocation_, SLLocation arrivalLocation_, 
        UDateTime departureDate_, UDateTime arrivalDate_, int leadTime_, int cost_)
    {
        type = type_;
        departLocation = departLocation_;
        arrivalLocation = arrivalLocation_;
        departureDate = departureDate_;
        arrivalDate = arrivalDate_;
        leadTime = leadTime_;
        cost = cost_;
    }
}
