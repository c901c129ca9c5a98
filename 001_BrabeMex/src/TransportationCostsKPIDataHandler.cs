/*
 * Shows one freight-cost breakdown as a pie chart, chosen by the serialized type: plant to DC, DC
 * to market, or supplier to plant. Start fills the chart with labeled, coloured slices from the
 * matching cost block. While enabled, the handler listens to that block's update event to replace
 * the slice values and redraw. The per-unit toggle and the time-period dropdown write into the
 * same block and ask it to recompute.
 */
using UnityEngine;

public class TransportationCostsKPIDataHandler : AbstractKPIDataHandler<TransportationCostsKPI>
{
  [SerializeField] private PieChartInterface pieChart;
  /// <summary>
  /// Colours are indexed by slice position: the two DC types read the first five entries and the
  /// supplier type reads the first eight.
  /// </summary>
  [SerializeField] private Color[] sliceColors;
  public enum Type { DCToMarket, PlantToDC, SupplierToPlant};
  [SerializeField] private Type type;

  /// <summary>
  /// Only redraws the chart with the values it already holds; slice values change only in the
  /// per-type update methods.
  /// </summary>
  protected override void UpdateUI()
  {
    pieChart.UpdateChart();
  }

  /// <summary>
  /// Subscribes only to the event of the cost block this panel shows, and OnDisable removes the
  /// same listener.
  /// </summary>
  void OnEnable()
  {
    switch (type)
    {
      case Type.PlantToDC: kpi.plantToDCCosts.freightCostsUpdate.AddListener(UpdatePlantToDC); break;
      case Type.DCToMarket: kpi.dcToMarketCosts.freightCostsUpdate.AddListener(UpdateDCToMarket);break;
      case Type.SupplierToPlant: kpi.supplierToPlantCosts.freightCostsUpdate.AddListener(UpdateSupplierToPlant);break;
    }

  }

  void OnDisable()
  {
    switch (type)
    {
      case Type.PlantToDC: kpi.plantToDCCosts.freightCostsUpdate.RemoveListener(UpdatePlantToDC); break;
      case Type.DCToMarket: kpi.dcToMarketCosts.freightCostsUpdate.RemoveListener(UpdateDCToMarket); break;
      case Type.SupplierToPlant: kpi.supplierToPlantCosts.freightCostsUpdate.RemoveListener(UpdateSupplierToPlant); break;
    }

  }

  private void UpdatePlantToDC()
  {
    // Uses the same labels in the same order as InitPlantToDC, with only the values refreshed.
    pieChart.ChangeElements(
      ("Mingo", kpi.plantToDCCosts.mingoCost),
      ("Mason", kpi.plantToDCCosts.masonCost),
      ("Marion", kpi.plantToDCCosts.marionCost),
      ("Marshall", kpi.plantToDCCosts.marshallCost),
      ("Morgan", kpi.plantToDCCosts.morganCost)
    );

    pieChart.UpdateChart();
  }

  private void UpdateDCToMarket()
  {
    pieChart.ChangeElements(
      ("Mingo Market", kpi.dcToMarketCosts.mingoCost),
      ("Mason Market", kpi.dcToMarketCosts.masonCost),
      ("Marion Market", kpi.dcToMarketCosts.marionCost),
      ("Marshall Market", kpi.dcToMarketCosts.marshallCost),
      ("Morgan Market", kpi.dcToMarketCosts.morganCost)
    );
    pieChart.UpdateChart();
  }

  private void UpdateSupplierToPlant()
  {
    // The supplier cost fields are cast to float here, as in InitSupplierToPlant, while the DC
    // cost fields are passed without a cast.
    pieChart.ChangeElements(
      ("RM1 Supplier -> Port", (float)kpi.supplierToPlantCosts.rm1SupplierToPort),
      ("RM1 Port -> Port", (float)kpi.supplierToPlantCosts.rm1PortToPort),
      ("RM1 Port -> Plant", (float)kpi.supplierToPlantCosts.rm1PortToPlant),
      ("RM2 Supplier -> Port", (float)kpi.supplierToPlantCosts.rm2SupplierToPort),
      ("RM2 Port -> Port", (float)kpi.supplierToPlantCosts.rm2PortToPort),
      ("RM2 Port -> Plant", (float)kpi.supplierToPlantCosts.rm2PortToPlant),
      ("RM2 Supplier -> Plant", (float)kpi.supplierToPlantCosts.rm2SupplierToPlant),
      ("RM3 Supplier -> Plant", (float)kpi.supplierToPlantCosts.rm3SupplierToPlant)
  );
    pieChart.UpdateChart();
  }

  /// <summary>
  /// Builds the slices once from the current values; later changes arrive through the events hooked
  /// in OnEnable.
  /// </summary>
  void Start()
  {
    switch (type)
    {
      case Type.PlantToDC: InitPlantToDC(); break;
      case Type.DCToMarket: InitDCToMarket(); break;
      case Type.SupplierToPlant: InitSupplierToPlant(); break;
    }
  }

    private void InitPlantToDC()
  {
    // Colours follow slice order, so Mingo takes sliceColors[0] and Morgan takes sliceColors[4].
    pieChart.AddElements(
      ("Mingo", kpi.plantToDCCosts.mingoCost, sliceColors[0]),
      ("Mason", kpi.plantToDCCosts.masonCost, sliceColors[1]),
      ("Marion", kpi.plantToDCCosts.marionCost, sliceColors[2]),
      ("Marshall", kpi.plantToDCCosts.marshallCost, sliceColors[3]),
      ("Morgan", kpi.plantToDCCosts.morganCost, sliceColors[4])
    );

    pieChart.UpdateChart();
  }

  private void InitDCToMarket()
  {
    pieChart.AddElements(
      ("Mingo Market", kpi.dcToMarketCosts.mingoCost, sliceColors[0]),
      ("Mason Market", kpi.dcToMarketCosts.masonCost, sliceColors[1]),
      ("Marion Market", kpi.dcToMarketCosts.marionCost, sliceColors[2]),
      ("Marshall Market", kpi.dcToMarketCosts.marshallCost, sliceColors[3]),
      ("Morgan Market", kpi.dcToMarketCosts.morganCost, sliceColors[4])
    );
    pieChart.UpdateChart();
  }

  public void SetPerUnit(bool val)
  {
    switch(type)
    {
      // The plant-to-DC block has a per-pallet flag rather than a per-unit one, so for this type
      // the same toggle sets that flag.
      case Type.PlantToDC: kpi.plantToDCCosts.perPallet = val; kpi.plantToDCCosts.UpdateStats(); break;
      case Type.DCToMarket: kpi.dcToMarketCosts.perUnit = val; kpi.dcToMarketCosts.UpdateStats(); break;
      case Type.SupplierToPlant: kpi.supplierToPlantCosts.perUnit = val; kpi.supplierToPlantCosts.UpdateStats(); break;
    }
    
  }

  private void InitSupplierToPlant()
  {
    // This type has eight slices, so sliceColors needs at least eight entries or indexing it
    // throws.
    pieChart.AddElements(
      ("RM1 Supplier -> Port", (float)kpi.supplierToPlantCosts.rm1SupplierToPort, sliceColors[0]),
      ("RM1 Port -> Port", (float)kpi.supplierToPlantCosts.rm1PortToPort, sliceColors[1]),
      ("RM1 Port -> Plant", (float)kpi.supplierToPlantCosts.rm1PortToPlant, sliceColors[2]),
      ("RM2 Supplier -> Port", (float)kpi.supplierToPlantCosts.rm2SupplierToPort, sliceColors[3]),
      ("RM2 Port -> Port", (float)kpi.supplierToPlantCosts.rm2PortToPort, sliceColors[4]),
      ("RM2 Port -> Plant", (float)kpi.supplierToPlantCosts.rm2PortToPlant, sliceColors[5]),
      ("RM2 Supplier -> Plant", (float)kpi.supplierToPlantCosts.rm2SupplierToPlant, sliceColors[6]),
      ("RM3 Supplier -> Plant", (float)kpi.supplierToPlantCosts.rm3SupplierToPlant, sliceColors[7])
  );
    pieChart.UpdateChart();

  }

  public void TimePeriodChange(int val)
  {
    // The index is cast without an offset, so dropdown index 0 gives TimePeriod value 0; only the
    // cost block for this panel's type is changed and recomputed.
    TimePeriod t = (TimePeriod)val;
    switch (type)
    {
      case Type.DCToMarket: kpi.dcToMarketCosts.timePeriod = t; kpi.dcToMarketCosts.UpdateStats(); break;
      case Type.PlantToDC: kpi.plantToDCCosts.timePeriod = t; kpi.plantToDCCosts.UpdateStats(); break;
      case Type.SupplierToPlant: kpi.supplierToPlantCosts.timePeriod = t; kpi.supplierToPlantCosts.UpdateStats(); break;
    }
    
  }
}
