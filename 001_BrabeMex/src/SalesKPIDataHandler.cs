using System.Linq;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Shows one of four RevenueKPI views as a pie chart split by product and channel, with a total and
/// the date range it covers.
/// </summary>
public class SalesKPIDataHandler : AbstractKPIDataHandler<SalesKPI>
{
    [SerializeField] private PieChartInterface pieChart;
    public enum Type { Revenue, Backorder, Lost, Total };
    public Type type;

    [SerializeField] private Color[] colors;

    private RevenueKPI currentRevenueKPI;
    [SerializeField] private TextMeshProUGUI tmpTimeRange; // String used to tell the user what is being represented based on day and time period
    [SerializeField] private TextMeshProUGUI tmpTotal; // Total Number. Use ToString("0.00")
    [SerializeField] private Toggle[] marketToggles;

    private List<Market> allMarkets;
    public TextMeshProUGUI[] marketTMP;


    /// <summary>
    /// Must run before Start, OnEnable and UpdateUI, which all read currentRevenueKPI; a Type value
    /// with no case leaves it null.
    /// </summary>
    void Awake()
    {
        base.Awake(); //execute the AbstractKIPDataHandlers Awake method when this awake is run
        switch(type)
        {
            case Type.Revenue: currentRevenueKPI = kpi.revenueKpi; break;
            case Type.Backorder: currentRevenueKPI = kpi.backorderRevenueKpi; break;
            case Type.Lost: currentRevenueKPI = kpi.lostRevenueKpi; break;
            case Type.Total: currentRevenueKPI = kpi.totalRevenueKpi; break;
        }
    }

    void Start()
    {
       // Slice order and labels must match the ChangeElements call in UpdateUI, and colors needs
       // at least four entries.
       pieChart.AddElements(
            ("Chocolate Retail", (float)currentRevenueKPI.chocoRetailRevenue, colors[0]),
            ("Vanilla Retail", (float)currentRevenueKPI.vanillaRetailRevenue, colors[1]),
            ("Chocolate Scoop", (float)currentRevenueKPI.chocoScoopRevenue, colors[2]),
            ("Vanilla Scoop", (float)currentRevenueKPI.vanillaScoopRevenue, colors[3])
        );
        pieChart.UpdateChart();

        // Shown in thousands with two decimals, for example 12345 becomes "12.35k".
        tmpTotal.text = "Total Revenue: $" + (currentRevenueKPI.totalRevenue / 1000f).ToString("0.00") + "k";

        // Get all of the markets and add them to the list of default aggregated markets
        allMarkets = (FindObjectsByType(typeof(Market), FindObjectsSortMode.None) as Market[]).ToList();
        // Every market found in the scene starts out counted; a copy is stored so later toggles
        // don't change allMarkets.
        currentRevenueKPI.aggregatedMarkets = new List<Market>(allMarkets);
        // Setup market text display
        for(int i = 0; i < allMarkets.Count; i++)
        {
            // marketTMP needs at least as many entries as there are markets, or this throws. Scene
            // search order is not fixed, so labels and toggle indexes follow whatever order it
            // returns.
            marketTMP[i].text = allMarkets[i].gameObject.name;
        }

        UpdateTimeRange(currentRevenueKPI.timePeriod);
    }

    void OnEnable()
    {
        currentRevenueKPI.updateRevenue.AddListener(UpdateUI);
    }

    void OnDisable()
    {
        currentRevenueKPI.updateRevenue.RemoveListener(UpdateUI);
    }

    protected override void UpdateUI()
    {
        pieChart.ChangeElements(
           ("Chocolate Retail", (float)currentRevenueKPI.chocoRetailRevenue),
           ("Vanilla Retail", (float)currentRevenueKPI.vanillaRetailRevenue),
           ("Chocolate Scoop", (float)currentRevenueKPI.chocoScoopRevenue),
           ("Vanilla Scoop", (float)currentRevenueKPI.vanillaScoopRevenue)
       );
        pieChart.UpdateChart();
        tmpTotal.text = "Total Revenue: $" + (currentRevenueKPI.totalRevenue / 1000f).ToString("0.00") + "k";

        UpdateTimeRange(currentRevenueKPI.timePeriod);
    }

    /// <summary>
    /// Used to toggle which markets we aggregate which is considered. Should be plugged into the UI
    /// </summary>
    /// <param name="index"></param>
    public void ToggleMarketOn(int index)
    {
        // Adding a market that is already counted is ignored, so the list never holds duplicates.
        if (currentRevenueKPI.aggregatedMarkets.Contains(allMarkets[index])) return;
        currentRevenueKPI.aggregatedMarkets.Add(allMarkets[index]);
        kpi.UpdateStats();
    }

    public void ToggleMarketOff (int index)
    {
        if (!currentRevenueKPI.aggregatedMarkets.Contains(allMarkets[index])) return;
        currentRevenueKPI.aggregatedMarkets.Remove(allMarkets[index]);
        kpi.UpdateStats();
    }

    /// <summary>
    /// Sets the time period that the handler is looking at. Used for UI.
    /// </summary>
    /// <param name="val"></param>
    public void SetTimePeriod(int val)
    {
        // Same offset as the profit dropdown: option 0 becomes TimePeriod 2.
        TimePeriod t = (TimePeriod)val + 2;
        currentRevenueKPI.timePeriod = t;
        kpi.UpdateStats();
        UpdateTimeRange(t);
    }

    public void UpdateTimeRange(TimePeriod tp)
    {
        // The range starts from yesterday; GetDaysForAggregation may move min through ref, and max
        // is that many days later.
        DateTime min = kpi.time.GetYesterday();

        int daysAhead = kpi.time.GetDaysForAggregation(tp, ref min);
        DateTime max = min.AddDays(daysAhead);

        tmpTimeRange.text = min.ToString("MMMM dd, yyyy") + " - " + max.ToString("MMMM dd, yyyy");
    }
}
