using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrabeMex;

/// <summary>
/// Approach to using polymorphic data processing with parameterized UI Handler
/// - Each instance of this class is connected to one detention KPI type (DC or RM).
/// - The Awake() method of the base class connects the UI events to update the KPIs when something changes
/// (user input or game change).
/// - When the OnEnable() method occurs, it connects the information between the KPI and the appropriate UI elements,
/// updating when something changes.
/// </summary>
public class DetentionKPIDataHandler : AbstractKPIDataHandler<DetentionKPI>
{
    public Color[] colors;
    [SerializeField] TextMeshProUGUI truckCount;
    [SerializeField] PieChartInterface pieChart;
    [SerializeField] BrabeMex.BarGraph barGraph;
    public enum Type
    {
        DC,
        RM
    }
    public Type type;


    protected override void UpdateUI()
    {
        // Unused - Bound to KPI not UI components for this KPI
    }

    private void OnEnable()
    {
        // Subscribed to the corresponding KPIs based on your UI Data Handler
        switch(type)
        {
            case Type.DC:
                // DC and RM listen to different events, so OnDisable must remove exactly what this
                // adds to avoid duplicate callbacks on re-enable.
                kpi.updateEvent.AddListener(UpdateDC);
                break;
            case Type.RM:
                kpi.rmDetentionCosts.DetentionCostsUpdate.AddListener(UpdateRM);
                break;
        }
    }
    private void OnDisable()
    {
        // Subscribed to the corresponding KPIs based on your UI Data Handler
        switch (type)
        {
            case Type.DC:
                kpi.updateEvent.RemoveListener(UpdateDC);
                break;
            case Type.RM:
                kpi.rmDetentionCosts.DetentionCostsUpdate.RemoveListener(UpdateRM);
                break;
        }
    }

    private void UpdateRM()
    {
        // Proportion entries are passed with names that InitRM never added, so these depend on how
        // ChangeElements treats unknown names.
        pieChart.ChangeElements(("chocoSugarCost", kpi.rmDetentionCosts.chocoSugarCost),
            ("vanillaSugarCost", kpi.rmDetentionCosts.vanillaSugarCost),
            ("additivesCost", kpi.rmDetentionCosts.additivesCost),
            ("retailPackagingCost", kpi.rmDetentionCosts.retailPackagingCost),
            ("scoopPackagingCost", kpi.rmDetentionCosts.scoopPackagingCost),
            ("chocoSugarProportion", kpi.rmDetentionCosts.chocoSugarProportion),
            ("vanillaSugarProportion", kpi.rmDetentionCosts.vanillaSugarProportion),
            ("additivesProportion", kpi.rmDetentionCosts.additivesProportion),
            ("retailPackagingProportion", kpi.rmDetentionCosts.retailPackagingProportion),
            ("scoopPackagingProportion", kpi.rmDetentionCosts.scoopPackagingProportion)
        );

        truckCount.text = kpi.trucksRM.ToString();
        pieChart.UpdateChart(); // visualize current data
    }
    private void UpdateDC()
    {
        // Names must match those added in InitDC exactly, or the slices will not be updated.
        pieChart.ChangeElements(("Mingo", kpi.dcDetentionCosts.mingoCost),
            ("Mason", kpi.dcDetentionCosts.masonCost),
            ("Marion", kpi.dcDetentionCosts.marionCost),
            ("Marshall", kpi.dcDetentionCosts.marshallCost),
            ("Morgan", kpi.dcDetentionCosts.morganCost)
        );
        truckCount.text = kpi.trucksDC.ToString();
        pieChart.UpdateChart(); // visualize current data
    }
    private void Start()
    {
        switch(type)
        {
            case Type.DC:
                InitDC();
                break;
            case Type.RM:
                InitRM();
                break;
        }
    }

    // Initialize 
    private void InitDC()
    {
        // colors needs at least five entries or indexing throws.
        pieChart.AddElements(("Mingo", kpi.dcDetentionCosts.mingoCost, colors[0]),
            ("Mason", kpi.dcDetentionCosts.masonCost, colors[1]),
            ("Marion", kpi.dcDetentionCosts.marionCost, colors[2]),
            ("Marshall", kpi.dcDetentionCosts.marshallCost, colors[3]),
            ("Morgan", kpi.dcDetentionCosts.morganCost, colors[4])
        );
        truckCount.text = kpi.trucksDC.ToString();
        pieChart.UpdateChart(); // visualize current data
    }
    private void InitRM()
    {
        pieChart.AddElements(("chocoSugarCost", kpi.rmDetentionCosts.chocoSugarCost, colors[0]),
            ("vanillaSugarCost", kpi.rmDetentionCosts.vanillaSugarCost, colors[1]),
            ("additivesCost", kpi.rmDetentionCosts.additivesCost, colors[2]),
            ("retailPackagingCost", kpi.rmDetentionCosts.retailPackagingCost, colors[3]),
            ("scoopPackagingCost", kpi.rmDetentionCosts.scoopPackagingCost, colors[4])
        );
        truckCount.text = kpi.trucksRM.ToString();
        pieChart.UpdateChart(); // visualize current data
    }

    /// <summary>
    /// Recalculates right away, unlike SetTimePeriod, which leaves the update to the dropdown
    /// listener added in Awake.
    /// </summary>
    public void SetPerUnit(bool val)
    {
        switch(type)
        {
            case Type.DC:
                kpi.dcDetentionCosts.perUnit = val;
                kpi.dcDetentionCosts.UpdateStats();
                break;
            case Type.RM:
                kpi.rmDetentionCosts.perUnit = val;
                kpi.rmDetentionCosts.UpdateStats();
                break;
        }
    }
    public void SetTimePeriod(int val)
    {
        switch (type)
        {
            case Type.DC:
                // The dropdown index maps straight onto TimePeriod, with no offset here.
                kpi.dcDetentionCosts.timePeriod = (TimePeriod)val;
                break;
            case Type.RM:
                kpi.rmDetentionCosts.timePeriod = (TimePeriod)val;
                break;
        }
    }
}
