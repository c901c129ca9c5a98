/*
 * Drives a procurement dashboard with two pie charts of raw-material costs (procurement and
 * pipeline) and a bar graph of three lead times, each with its own time-range label. Start creates
 * the chart entries with fixed labels and colors. After that, each section redraws only when its
 * own update event on the shared kpi fires, through listeners added in OnEnable and removed in
 * OnDisable. The three SetTimePeriod methods store a period on one section, rewrite its range
 * label at once and ask kpi to recompute.
 */
using BrabeMex;
using TMPro;
using UnityEngine;

public class ProcurementKPIDataHandler : AbstractKPIDataHandler<ProcurementKPI>
{
    [SerializeField] private TextMeshProUGUI procurementTotal;
    [SerializeField] private TextMeshProUGUI procurementTimeRange;
    [SerializeField] private TextMeshProUGUI pipelineTotal;
    [SerializeField] private TextMeshProUGUI pipelineTimeRange;
    [SerializeField] private TextMeshProUGUI leadTimeRange;
    /// <summary>
    /// Slice colors by position. The procurement chart reads indexes 0 to 6, so at least seven
    /// entries are needed; the pipeline chart reuses 0 to 4.
    /// </summary>
    [SerializeField] private Color[] colors;
    [SerializeField] private PieChartInterface pieChartProcurement;
    [SerializeField] private PieChartInterface pieChartPipeline;
    [SerializeField] private BrabeMex.BarGraph barGraphLeadTimes;


    private void Start()
    {
        Debug.Log("Pie chart procurement " + pieChartProcurement?.ToString());
        Debug.Log(colors.Length);
        
        // Entries are created once here with a label, a value and a color. Later updates pass only
        // a label and a value, so the labels given here are the ones those updates must repeat.
        pieChartProcurement.AddElements(
            ("Half & Half", (float)kpi.rmProcurementCosts.halfAndHalfCost, colors[0]),
            ("Heavy Cream", (float)kpi.rmProcurementCosts.heavyCreamCost, colors[1]),
            ("Chocolate Sugar", (float)kpi.rmProcurementCosts.chocoSugarCost, colors[2]),
            ("Vanilla Sugar", (float)kpi.rmProcurementCosts.vanillaSugarCost, colors[3]),
            ("Additives", (float)kpi.rmProcurementCosts.additivesCost, colors[4]),
            ("Retail Packaging", (float)kpi.rmProcurementCosts.retailPackagingCost, colors[5]),
            ("Scoop Packaging", (float)kpi.rmProcurementCosts.scoopPackagingCost, colors[6])
            );

        pieChartPipeline.AddElements(
            ("Chocolate Sugar", kpi.rmPipelineCosts.chocoSugarCost, colors[0]),
            ("Vanilla Sugar", kpi.rmPipelineCosts.vanillaSugarCost, colors[1]),
            ("Additives", kpi.rmPipelineCosts.additivesCost, colors[2]),
            ("Retail", kpi.rmPipelineCosts.retailPackagingCost, colors[3]),
            ("Scoop Packaging", kpi.rmPipelineCosts.scoopPackagingCost, colors[4])
            );

        barGraphLeadTimes.AddElements(
            ("RM1 Lead Time", kpi.procurementLeadTimes.rm1LeadTime),
            ("RM2 Lead Time", kpi.procurementLeadTimes.rm2LeadTime),
            ("RM3 Lead Time", kpi.procurementLeadTimes.rm3LeadTime)
            );

        pieChartProcurement.SetMultiplier(1000);
        pieChartPipeline.SetMultiplier(1000);
    }

    private void OnEnable()
    {
        // Each section has its own event, so a change in one redraws only that section's chart and
        // label. Pairing these with the removals in OnDisable keeps a disabled panel from
        // redrawing, and keeps a re-enable from adding a second copy of each listener.
        kpi.rmProcurementCosts.ProcurementCostsUpdate.AddListener(UpdateProcurementCosts);
        kpi.rmPipelineCosts.PipelineCostsUpdate.AddListener(UpdatePipelineCosts);
        kpi.procurementLeadTimes.leadTimesUpdate.AddListener(UpdateProcurementLeadTimes);
    }

    private void OnDisable()
    {
        kpi.rmProcurementCosts.ProcurementCostsUpdate.RemoveListener(UpdateProcurementCosts);
        kpi.rmPipelineCosts.PipelineCostsUpdate.RemoveListener(UpdatePipelineCosts);
        kpi.procurementLeadTimes.leadTimesUpdate.RemoveListener(UpdateProcurementLeadTimes);
    }

    /// <summary>
    /// Runs on the procurement event. It pushes the seven current costs into the chart and redraws
    /// it, then rewrites the total and the date range for this section's own period.
    /// </summary>
    private void UpdateProcurementCosts()
    {
        pieChartProcurement.ChangeElements(

            ("Half & Half", (float)kpi.rmProcurementCosts.halfAndHalfCost),
            ("Heavy Cream", (float)kpi.rmProcurementCosts.heavyCreamCost),
            ("Chocolate Sugar", (float)kpi.rmProcurementCosts.chocoSugarCost),
            ("Vanilla Sugar", (float)kpi.rmProcurementCosts.vanillaSugarCost),
            ("Additives", (float)kpi.rmProcurementCosts.additivesCost),
            ("Retail Packaging", (float)kpi.rmProcurementCosts.retailPackagingCost),
            ("Scoop Packaging", (float)kpi.rmProcurementCosts.scoopPackagingCost)
            );
        
        pieChartProcurement.UpdateChart();
        // The total is shown in thousands with two decimals, so a totalCost of 2500 reads "Total
        // Cost: $2.50k". The first $ opens the interpolation and the second is literal text.
        procurementTotal.text = $"Total Cost: ${kpi.rmProcurementCosts.totalCost / 1000f:0.00}k";
        // The range starts from yesterday. The date is passed by ref so GetDaysForAggregation can
        // move it, and the end is that start plus the returned day count. Both dates print as
        // month name, day and year.
        System.DateTime Date = kpi.time.GetYesterday();
        int Days = kpi.time.GetDaysForAggregation(kpi.rmProcurementCosts.timePeriod, ref Date);
        System.DateTime endDate = Date.AddDays(Days);
        procurementTimeRange.text = Date.ToString("MMMM dd, yyyy") + " - " + endDate.ToString("MMMM dd, yyyy");
    }

    private void UpdatePipelineCosts()
    {
        pieChartPipeline.ChangeElements(
            ("Chocolate Sugar", kpi.rmPipelineCosts.chocoSugarCost),
            ("Vanilla Sugar", kpi.rmPipelineCosts.vanillaSugarCost),
            ("Additives", kpi.rmPipelineCosts.additivesCost),
            ("Retail Packaging", kpi.rmPipelineCosts.retailPackagingCost),
            ("Scoop Packaging", kpi.rmPipelineCosts.scoopPackagingCost)
            );
        pieChartPipeline.UpdateChart();
        pipelineTotal.text = $"Total Cost: ${kpi.rmPipelineCosts.totalCost / 1000d:0.00}k";
        System.DateTime date = kpi.time.GetYesterday();
        int days = kpi.time.GetDaysForAggregation(kpi.rmPipelineCosts.timePeriod, ref date);
        System.DateTime endDate = date.AddDays(days);
        pipelineTimeRange.text = date.ToString("MMMM dd, yyyy") + " - " + endDate.ToString("MMMM dd, yyyy");

    }

    /// <summary>
    /// Bar entries carry only a label and a value, with no colors. The range label follows the
    /// lead-time section's own period.
    /// </summary>
    private void UpdateProcurementLeadTimes()
    {
         barGraphLeadTimes.ChangeElements(
            ("RM1 Lead Time", kpi.procurementLeadTimes.rm1LeadTime),
            ("RM2 Lead Time", kpi.procurementLeadTimes.rm2LeadTime),
            ("RM3 Lead Time", kpi.procurementLeadTimes.rm3LeadTime)
            );
         System.DateTime date = kpi.time.GetYesterday();
        int days = kpi.time.GetDaysForAggregation(kpi.procurementLeadTimes.timePeriod, ref date);
        System.DateTime endDate = date.AddDays(days);
        leadTimeRange.text = date.ToString("MMMM dd, yyyy") + " - " + endDate.ToString("MMMM dd, yyyy");
    }


    /// <summary>
    /// Left empty because this handler redraws through the three section events, not through the
    /// base class's update hook.
    /// </summary>
    protected override void UpdateUI()
    {
        return;
    }





    /// <summary>
    /// Adding 2 makes dropdown index 0 select TimePeriod value 2, so the two lowest enum values
    /// can't be chosen here. The label is set at once; the chart itself waits for the section's
    /// update event.
    /// </summary>
    public void SetTimePeriodProcurement(int val)
    {
        TimePeriod t = (TimePeriod)(val + 2);
        kpi.rmProcurementCosts.timePeriod = t;
        System.DateTime Date = kpi.time.GetYesterday();
        int Days = kpi.time.GetDaysForAggregation(kpi.rmProcurementCosts.timePeriod, ref Date);
        System.DateTime endDate = Date.AddDays(Days);
        procurementTimeRange.text = Date.ToString("MMMM dd, yyyy") + " - " + endDate.ToString("MMMM dd, yyyy");
        kpi.UpdateStats();
    }
    /// <summary>
    /// Same steps as SetTimePeriodProcurement, for the pipeline section.
    /// </summary>
    public void SetTimePeriodPipeline(int val)
    {
        TimePeriod t = (TimePeriod)(val + 2);
        kpi.rmPipelineCosts.timePeriod = t;
        System.DateTime date = kpi.time.GetYesterday();
        int days = kpi.time.GetDaysForAggregation(kpi.rmPipelineCosts.timePeriod, ref date);
        System.DateTime endDate = date.AddDays(days);
        pipelineTimeRange.text = date.ToString("MMMM dd, yyyy") + " - " + endDate.ToString("MMMM dd, yyyy");
        kpi.UpdateStats();
    }
    /// <summary>
    /// Same steps for the lead-time section. kpi.UpdateStats takes no section, so the whole kpi is
    /// recomputed.
    /// </summary>
    public void SetTimePeriodLeadTimes(int val)
    {
        TimePeriod t = (TimePeriod)(val + 2);
        kpi.procurementLeadTimes.timePeriod = t;
        System.DateTime date = kpi.time.GetYesterday();
        int days = kpi.time.GetDaysForAggregation(kpi.procurementLeadTimes.timePeriod, ref date);
        System.DateTime endDate = date.AddDays(days);
        leadTimeRange.text = date.ToString("MMMM dd, yyyy") + " - " + endDate.ToString("MMMM dd, yyyy");
        kpi.UpdateStats();
    }
}
