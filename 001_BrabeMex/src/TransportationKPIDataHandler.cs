/*
 * Shows one group of transportation lead times from the TransportationKPI as a bar graph, with the
 * group chosen by the serialized type. Start creates the bars once. The listener registered in
 * OnEnable then refreshes them whenever that group raises leadTimesUpdate, and OnDisable removes
 * the same listener. TimePeriodChange sets a new aggregation period on the chosen group and
 * recomputes it. Each of the four switches covers the three types, so a new type needs a case in
 * all four.
 */
using BrabeMex;
using UnityEngine;

public class TransportationKPIDataHandler : AbstractKPIDataHandler<TransportationKPI>
{
    /// <summary>
    /// Selects which lead time group of the KPI this component subscribes to and draws.
    /// </summary>
    public enum Type
    {
        DCToMarket,
        PlantToDC,
        SupplierToPlant
    }

    [SerializeField] private BrabeMex.BarGraph barGraph;
    [SerializeField] private Type type;

    void OnEnable()
    {
        // Unity calls OnEnable before Start, so the listener is in place before the bars are first
        // added.
        switch (type)
        {
            case Type.PlantToDC:
                kpi.plantToDCLeadTimes.leadTimesUpdate.AddListener(UpdatePlantToDC);
                break;
            case Type.DCToMarket:
                kpi.dcToMarketLeadTimes.leadTimesUpdate.AddListener(UpdateDCToMarket);
                break;
            case Type.SupplierToPlant:
                kpi.supplierToPlantLeadTimes.leadTimesUpdate.AddListener(UpdateSupplierToPlant);
                break;
        }
    }

    void OnDisable()
    {
        // Removes the same method that OnEnable added, so disabling and enabling again leaves one
        // listener rather than two.
        switch (type)
        {
            case Type.PlantToDC:
                kpi.plantToDCLeadTimes.leadTimesUpdate.RemoveListener(UpdatePlantToDC);
                break;
            case Type.DCToMarket:
                kpi.dcToMarketLeadTimes.leadTimesUpdate.RemoveListener(UpdateDCToMarket);
                break;
            case Type.SupplierToPlant:
                kpi.supplierToPlantLeadTimes.leadTimesUpdate.RemoveListener(UpdateSupplierToPlant);
                break;
        }
    }

    #region UI
    /// <summary>
    /// Left empty; the bars are redrawn only by the lead time listeners.
    /// </summary>
    protected override void UpdateUI()
    {
        
    }
    #endregion

    #region Updates
    private void UpdatePlantToDC()
    {   
        // Passes the same labels in the same order as InitPlantToDC, with the current lead time
        // values.
        barGraph.ChangeElements(
            ("Mingo", kpi.plantToDCLeadTimes.mingoLeadTime),
            ("Mason", kpi.plantToDCLeadTimes.masonLeadTime),
            ("Marion", kpi.plantToDCLeadTimes.marionLeadTime),
            ("Marshall", kpi.plantToDCLeadTimes.marshallLeadTime),
            ("Morgan", kpi.plantToDCLeadTimes.morganLeadTime)
        );
    }

    private void UpdateDCToMarket()
    {
        // Each tuple carries a third text that names the serving center by its game object's name,
        // followed by the market.
        barGraph.ChangeElements(
            ("Mingo Market", kpi.dcToMarketLeadTimes.mingoLeadTime, kpi.dcToMarketLeadTimes.mingo.dc.gameObject.name + " -> Mingo Market"), 
            ("Mason Market", kpi.dcToMarketLeadTimes.masonLeadTime, kpi.dcToMarketLeadTimes.mason.dc.gameObject.name + " -> Mason Market"),
            ("Marion Market", kpi.dcToMarketLeadTimes.marionLeadTime, kpi.dcToMarketLeadTimes.marion.dc.gameObject.name + " -> Marion Market"),
            ("Marshall Market", kpi.dcToMarketLeadTimes.marshallLeadTime, kpi.dcToMarketLeadTimes.marshall.dc.gameObject.name + " -> Marshall Market"),
            ("Morgan Market", kpi.dcToMarketLeadTimes.morganLeadTime, kpi.dcToMarketLeadTimes.morgan.dc.gameObject.name + " -> Morgan Market")
        );
    }

    private void UpdateSupplierToPlant()
    {
        barGraph.ChangeElements(
            ("RM1 Supplier -> Port", kpi.supplierToPlantLeadTimes.rm1SupplierToPort),
            ("RM1 Port -> Port", kpi.supplierToPlantLeadTimes.rm1PortToPort),
            ("RM1 Port -> Plant", kpi.supplierToPlantLeadTimes.rm1PortToPlant),
            ("RM2 Supplier -> Port", kpi.supplierToPlantLeadTimes.rm2SupplierToPort),
            ("RM2 Port -> Port", kpi.supplierToPlantLeadTimes.rm2PortToPort),
            ("RM2 Port -> Plant", kpi.supplierToPlantLeadTimes.rm2PortToPlant),
            ("RM2 Supplier -> Plant", kpi.supplierToPlantLeadTimes.rm2SupplierToPlant),
            ("RM3 Supplier -> Plant", kpi.supplierToPlantLeadTimes.rm3SupplierToPlant)
        );
    }
    #endregion

    #region Initialization
    /// <summary>
    /// Creates the bars for the selected group once; later changes go through the Update methods.
    /// </summary>
    private void Start()
    {
        switch (type)
        {
            case Type.PlantToDC:
                InitPlantToDC();
                break;
            case Type.DCToMarket:
                InitDCToMarket();
                break;
            case Type.SupplierToPlant:
                InitSupplierToPlant();
                break;
        }
    }

    private void InitPlantToDC()
    {
        barGraph.AddElements(
            ("Mingo", kpi.plantToDCLeadTimes.mingoLeadTime),
            ("Mason", kpi.plantToDCLeadTimes.masonLeadTime),
            ("Marion", kpi.plantToDCLeadTimes.marionLeadTime),
            ("Marshall", kpi.plantToDCLeadTimes.marshallLeadTime),
            ("Morgan", kpi.plantToDCLeadTimes.morganLeadTime)
        );
    }

    private void InitDCToMarket()
    {
        
        // Here the serving center text interpolates the dc object itself followed by " DC", while
        // UpdateDCToMarket uses its game object's name.
        barGraph.AddElements(
            ("Mingo Market", kpi.dcToMarketLeadTimes.mingoLeadTime, $"{kpi.dcToMarketLeadTimes.mingo.dc} DC -> Mingo Market"), 
            ("Mason Market", kpi.dcToMarketLeadTimes.masonLeadTime, $"{kpi.dcToMarketLeadTimes.mason.dc} DC -> Mason Market"),
            ("Marion Market", kpi.dcToMarketLeadTimes.marionLeadTime, $"{kpi.dcToMarketLeadTimes.marion.dc} DC -> Marion Market"),
            ("Marshall Market", kpi.dcToMarketLeadTimes.marshallLeadTime, $"{kpi.dcToMarketLeadTimes.marshall.dc} DC -> Marshall Market"),
            ("Morgan Market", kpi.dcToMarketLeadTimes.morganLeadTime, $"{kpi.dcToMarketLeadTimes.morgan.dc} DC -> Morgan Market")
        );
    }

    private void InitSupplierToPlant()
    {
        // Eight bars, in the same order that UpdateSupplierToPlant uses.
        barGraph.AddElements(
            ("RM1 Supplier -> Port", kpi.supplierToPlantLeadTimes.rm1SupplierToPort),
            ("RM1 Port -> Port", kpi.supplierToPlantLeadTimes.rm1PortToPort),
            ("RM1 Port -> Plant", kpi.supplierToPlantLeadTimes.rm1PortToPlant),
            ("RM2 Supplier -> Port", kpi.supplierToPlantLeadTimes.rm2SupplierToPort),
            ("RM2 Port -> Port", kpi.supplierToPlantLeadTimes.rm2PortToPort),
            ("RM2 Port -> Plant", kpi.supplierToPlantLeadTimes.rm2PortToPlant),
            ("RM2 Supplier -> Plant", kpi.supplierToPlantLeadTimes.rm2SupplierToPlant),
            ("RM3 Supplier -> Plant", kpi.supplierToPlantLeadTimes.rm3SupplierToPlant)
        );   
    }
    #endregion

    public void TimePeriodChange(int val)
    {
        // The int is cast straight to TimePeriod with no range check.
        TimePeriod newTimePeriod = (TimePeriod) val;
        switch (type)
        {
            case Type.PlantToDC:
                // The period is set before UpdateStats so that the recomputation uses it.
                kpi.plantToDCLeadTimes.timePeriod = newTimePeriod;
                kpi.plantToDCLeadTimes.UpdateStats();
                break;
            case Type.DCToMarket:
                kpi.dcToMarketLeadTimes.timePeriod = newTimePeriod;
                kpi.dcToMarketLeadTimes.UpdateStats();
                break;
            case Type.SupplierToPlant:
                kpi.supplierToPlantLeadTimes.timePeriod = newTimePeriod;
                kpi.supplierToPlantLeadTimes.UpdateStats();
                break;
        }
    }
}
