/*
 * Mirrors the handling-cost KPI in the UI: the five DC costs go on a bar graph, and the plant
 * raw-material and finished-goods costs are shown as text. Start builds the bars and fills both
 * texts once. After that, the KPI's three update events drive refreshes while the component is
 * enabled. The base class's Awake resolves kpi before OnEnable attaches the listeners, and those
 * listeners depend on it.
 */
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using BrabeMex;

public class HandlingCostsKPIDataHandler : AbstractKPIDataHandler<HandlingCostsKPI>
{
    [SerializeField] BrabeMex.BarGraph graph;

    [SerializeField] TextMeshProUGUI tmpFG;
    [SerializeField] TextMeshProUGUI tmpRM;

    [SerializeField] TMP_Dropdown dropTimeRM;
    [SerializeField] TMP_Dropdown dropTimeDC;
    [SerializeField] TMP_Dropdown dropTimeFG;

    private void Start()
    {
        CreateDC();
        UpdateRM();
        UpdateFG();
    }

    private void OnEnable()
    {
        kpi.updatePlantRMCost.AddListener(UpdateRM);
        kpi.updatePlantFGCost.AddListener(UpdateFG);
        kpi.dcHandlingCosts.dcHandlingCostsUpdate.AddListener(UpdateDC);
    }
    private void OnDisable()
    {
        kpi.updatePlantRMCost.RemoveListener(UpdateRM);
        kpi.updatePlantFGCost.RemoveListener(UpdateFG);
        kpi.dcHandlingCosts.dcHandlingCostsUpdate.RemoveListener(UpdateDC);
    }

    protected override void UpdateUI()
    {
        // ignore
    }

    /// <summary>
    /// The dropdown index is shifted by one, so index 0 selects the TimePeriod whose underlying
    /// value is 1; the DC and RM setters use the same offset. Only the period is stored here, and
    /// the recalculation comes from elsewhere, such as the listeners the base class adds to child
    /// dropdowns.
    /// </summary>
    public void ChangeFGTimePeriod(int val)
    {
        kpi.plantFGTimePeriod = (TimePeriod) val + 1;
    }
    public void ChangeDCTimePeriod(int val)
    {
        kpi.dcHandlingCosts.timePeriod = (TimePeriod)val + 1;
    }
    public void ChangeRMTimePeriod(int val)
    {
        kpi.plantRMTimePeriod = (TimePeriod)val + 1;
    }

    /// <summary>
    /// UpdateDC passes the same five labels in the same order, so the two lists must be changed
    /// together.
    /// </summary>
    private void CreateDC()
    {
        // Add Elements to the graph
        graph.AddElements(
            ("Mingo DC", (float)kpi.dcHandlingCosts.mingoCost),
            ("Mason DC", (float)kpi.dcHandlingCosts.masonCost),
            ("Marion DC", (float)kpi.dcHandlingCosts.marionCost),
            ("Marshall DC", (float)kpi.dcHandlingCosts.marshallCost),
            ("Morgan DC", (float)kpi.dcHandlingCosts.morganCost)
        );
    }
    private void UpdateRM()
    {
        tmpRM.text = kpi.plantRMCost.ToString();
    }
    private void UpdateFG()
    {
        tmpFG.text = kpi.plantFGCost.ToString();
    }

    [Button]
    private void UpdateDC()
    {
        graph.ChangeElements(
            ("Mingo DC", (float)kpi.dcHandlingCosts.mingoCost),
            ("Mason DC", (float)kpi.dcHandlingCosts.masonCost),
            ("Marion DC", (float)kpi.dcHandlingCosts.marionCost),
            ("Marshall DC", (float)kpi.dcHandlingCosts.marshallCost),
            ("Morgan DC", (float)kpi.dcHandlingCosts.morganCost)
        );
    }
}
