/*
 * Shows one inventory-cost breakdown as a pie chart with a total label; the type field picks which
 * one (RM, FG or DC). Start hooks up the time dropdown and adds the slices with their colours.
 * While the component is enabled, the matching cost object's update event calls the refresh
 * method, which rewrites each slice value and the total and then redraws. Changing the dropdown
 * stores a new period on the cost object and asks it to recalculate.
 */
using TMPro;
using UnityEngine;
using BrabeMex;

public class InventoryCostsKPIDataHandler : AbstractKPIDataHandler<InventoryKPI>
{
    public enum Type
    {
        RM,
        FG,
        DC
    }
    public Type type;
    [SerializeField] PieChartInterface pieChartInterface;
    /// <summary>
    /// RM uses all seven colours; FG and DC use only the first four.
    /// </summary>
    public Color[] sliceColors = new Color[7];
    /// <summary>
    /// Assigned in the inspector, and Start attaches TimePeriodChange to it. If the dropdown is a
    /// child of this object, the base class's Awake also makes it force a KPI recalculation.
    /// </summary>
    public TMP_Dropdown dropTime;
    public TextMeshProUGUI tmpTotal;


    /// <summary>
    /// Unity runs Start after OnEnable, so the update listener is already attached when the slices
    /// are first added.
    /// </summary>
    private void Start()
    {
        // All dropTime are assigned in the inspector
        dropTime.onValueChanged.AddListener(TimePeriodChange);

        switch (type)
        {
            case Type.RM:
                InitRM();
                break;
            case Type.FG:
                InitFG();
                break;
            case Type.DC:
                InitDC();
                break;
        }
    }

    /// <summary>
    /// Subscribes only to the event of the cost object that matches type. OnDisable removes the
    /// same listener, so a disabled handler gets no refreshes.
    /// </summary>
    private void OnEnable()
    {
        switch (type)
        {
            case Type.RM:
                kpi.rmInventoryCosts.rmInventoryCostsUpdate.AddListener(RMUpdate);
                break;
            case Type.FG:
                kpi.fgInventoryCosts.inventoryCostsUpdate.AddListener(FGUpdate);
                break;
            case Type.DC:
                kpi.dcInventoryCosts.inventoryCostsUpdate.AddListener(DCUpdate);
                break;
        }
    }
    private void OnDisable()
    {
        switch (type)
        {
            case Type.RM:
                kpi.rmInventoryCosts.rmInventoryCostsUpdate.RemoveListener(RMUpdate);
                break;
            case Type.FG:
                kpi.fgInventoryCosts.inventoryCostsUpdate.RemoveListener(FGUpdate);
                break;
            case Type.DC:
                kpi.dcInventoryCosts.inventoryCostsUpdate.RemoveListener(DCUpdate);
                break;
        }
    }

    /// <summary>
    /// Slice order fixes the colours: the i-th slice takes sliceColors[i].
    /// </summary>
    private void InitRM()
    {
        pieChartInterface.AddElement("Heavy Cream", kpi.rmInventoryCosts.heavyCreamCost, sliceColors[0]);
        pieChartInterface.AddElement("Half & Half", kpi.rmInventoryCosts.halfAndHalfCost, sliceColors[1]);
        pieChartInterface.AddElement("Chocolate Sugar", kpi.rmInventoryCosts.chocoSugarCost, sliceColors[2]);
        pieChartInterface.AddElement("Vanilla Sugar", kpi.rmInventoryCosts.vanillaSugarCost, sliceColors[3]);
        pieChartInterface.AddElement("Additives", kpi.rmInventoryCosts.additivesCost, sliceColors[4]);
        pieChartInterface.AddElement("Retail Packaging", kpi.rmInventoryCosts.retailPackagingCost, sliceColors[5]);
        pieChartInterface.AddElement("Scoop Packaging", kpi.rmInventoryCosts.scoopPackagingCost, sliceColors[6]);
        // Float division keeps the fraction, so a total of 12340 shows as "Total Cost: $12.34k".
        tmpTotal.text = "Total Cost: $" + (kpi.rmInventoryCosts.GetTotal() / 1000f).ToString("0.00") + "k";

        pieChartInterface.UpdateChart();
    }
    /// <summary>
    /// The total comes from GetTotal rather than from summing the four slice values here.
    /// </summary>
    private void InitFG()
    {
        pieChartInterface.AddElement("Chocolate Retail", kpi.fgInventoryCosts.chocoRetailCost, sliceColors[0]);
        pieChartInterface.AddElement("Vanilla Retail", kpi.fgInventoryCosts.vanillaRetailCost, sliceColors[1]);
        pieChartInterface.AddElement("Chocolate Scoop", kpi.fgInventoryCosts.chocoScoopCost, sliceColors[2]);
        pieChartInterface.AddElement("Vanilla Scoop", kpi.fgInventoryCosts.vanillaScoopCost, sliceColors[3]);
        tmpTotal.text = "Total Cost: $" + (kpi.fgInventoryCosts.GetTotal() / 1000f).ToString("0.00") + "k";
        pieChartInterface.UpdateChart();
    }
    /// <summary>
    /// Same as InitFG, but reads from dcInventoryCosts.
    /// </summary>
    private void InitDC()
    {
        pieChartInterface.AddElement("Chocolate Retail", kpi.dcInventoryCosts.chocoRetailCost, sliceColors[0]);
        pieChartInterface.AddElement("Vanilla Retail", kpi.dcInventoryCosts.vanillaRetailCost, sliceColors[1]);
        pieChartInterface.AddElement("Chocolate Scoop", kpi.dcInventoryCosts.chocoScoopCost, sliceColors[2]);
        pieChartInterface.AddElement("Vanilla Scoop", kpi.dcInventoryCosts.vanillaScoopCost, sliceColors[3]);
        tmpTotal.text = "Total Cost: $" + (kpi.dcInventoryCosts.GetTotal() / 1000f).ToString("0.00") + "k";
        pieChartInterface.UpdateChart();
    }

    /// <summary>
    /// Uses the same labels as InitRM, in the same order, then redraws; the total text is rebuilt
    /// the same way as at start.
    /// </summary>
    private void RMUpdate()
    {
        pieChartInterface.ChangeElement("Heavy Cream", kpi.rmInventoryCosts.heavyCreamCost);
        pieChartInterface.ChangeElement("Half & Half", kpi.rmInventoryCosts.halfAndHalfCost);
        pieChartInterface.ChangeElement("Chocolate Sugar", kpi.rmInventoryCosts.chocoSugarCost);
        pieChartInterface.ChangeElement("Vanilla Sugar", kpi.rmInventoryCosts.vanillaSugarCost);
        pieChartInterface.ChangeElement("Additives", kpi.rmInventoryCosts.additivesCost);
        pieChartInterface.ChangeElement("Retail Packaging", kpi.rmInventoryCosts.retailPackagingCost);
        pieChartInterface.ChangeElement("Scoop Packaging", kpi.rmInventoryCosts.scoopPackagingCost);
        tmpTotal.text = "Total Cost: $" + (kpi.rmInventoryCosts.GetTotal() / 1000f).ToString("0.00") + "k";
        pieChartInterface.UpdateChart();
    }
    /// <summary>
    /// Same pattern as RMUpdate, for the four finished-goods slices added in InitFG.
    /// </summary>
    private void FGUpdate()
    {
        pieChartInterface.ChangeElement("Chocolate Retail", kpi.fgInventoryCosts.chocoRetailCost);
        pieChartInterface.ChangeElement("Vanilla Retail", kpi.fgInventoryCosts.vanillaRetailCost);
        pieChartInterface.ChangeElement("Chocolate Scoop", kpi.fgInventoryCosts.chocoScoopCost);
        pieChartInterface.ChangeElement("Vanilla Scoop", kpi.fgInventoryCosts.vanillaScoopCost);
        tmpTotal.text = "Total Cost: $" + (kpi.fgInventoryCosts.GetTotal() / 1000f).ToString("0.00") + "k";
        pieChartInterface.UpdateChart();
    }
    /// <summary>
    /// Reads dcInventoryCosts, whose four fields have the same names and labels as the FG
    /// breakdown.
    /// </summary>
    private void DCUpdate()
    {
        pieChartInterface.ChangeElement("Chocolate Retail", kpi.dcInventoryCosts.chocoRetailCost);
        pieChartInterface.ChangeElement("Vanilla Retail", kpi.dcInventoryCosts.vanillaRetailCost);
        pieChartInterface.ChangeElement("Chocolate Scoop", kpi.dcInventoryCosts.chocoScoopCost);
        pieChartInterface.ChangeElement("Vanilla Scoop", kpi.dcInventoryCosts.vanillaScoopCost);
        tmpTotal.text = "Total Cost: $" + (kpi.dcInventoryCosts.GetTotal() / 1000f).ToString("0.00") + "k";
        pieChartInterface.UpdateChart();
    }

    protected override void UpdateUI()
    {
        // unused
    }

    // set KPI time period parameters
    private void TimePeriodChange(int val)
    {
        // The dropdown index is offset by two, so index 0 selects the TimePeriod whose underlying
        // value is 2. The handling-costs handler uses an offset of one instead.
        TimePeriod t = (TimePeriod)val + 2;
        switch(type)
        {
            case Type.RM:
                kpi.rmInventoryCosts.timePeriod = t;
                // The period is applied and the cost object recalculated right away. If the cost
                // object raises its update event, the matching refresh method above redraws the
                // chart.
                kpi.rmInventoryCosts.UpdateStats();
                break;
            case Type.FG:
                kpi.fgInventoryCosts.timePeriod = t;
                kpi.fgInventoryCosts.UpdateStats();
                break;
            case Type.DC:
                kpi.dcInventoryCosts.timePeriod = t;
                kpi.dcInventoryCosts.UpdateStats();
                break;
        }
    }
}
