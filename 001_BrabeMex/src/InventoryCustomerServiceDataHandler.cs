/*
 * Lets the user choose which markets feed the customer-service stats and over what time period,
 * and shows four service levels as radial gauges. Start gathers every Market in the scene, names
 * the label slots after them and seeds the aggregate with all of them. The toggles and time
 * dropdown edit the KPI's settings and call UpdateStats, and while enabled the KPI's
 * updateCustomerService event drives UpdateUI to redraw the gauges.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class InventoryCustomerServiceDataHandler : AbstractKPIDataHandler<InventoryKPI>
{
    [SerializeField] private RadialCircle vanillaScoopRadial;
    [SerializeField] private RadialCircle chocoScoopRadial;

    [SerializeField] private RadialCircle vanillaRetailRadial;
    [SerializeField] private RadialCircle chocoRetailRadial;

    System.Collections.Generic.List<Market> allMarkets;

    public TextMeshProUGUI[] marketTMP;
    [SerializeField] private TMP_Dropdown timePeriodDrop;     

    void Start()
    {   
        // The lookup is unsorted, and a market's index here is the index used by the labels below
        // and by ToggleMarketOn/Off, so UI slots must be wired in that same order; marketTMP needs
        // at least one entry per market.
        allMarkets = System.Linq.Enumerable.ToList(FindObjectsByType(typeof(Market), FindObjectsSortMode.None) as Market[]);
        // A separate copy, so removing markets from the aggregate leaves allMarkets intact; every
        // market starts included.
        kpi.customerService.aggregatedMarkets = new System.Collections.Generic.List<Market>(allMarkets);

        for (int m = 0; m < allMarkets.Count; m++)
        {
            marketTMP[m].text = allMarkets[m].gameObject.name;
        }

        timePeriodDrop.onValueChanged.AddListener(SetTimePeriod);
    }

    private void OnEnable()
    {
        kpi.customerService.updateCustomerService.AddListener(UpdateUI);
    }

    private void OnDisable()
    {
        kpi.customerService.updateCustomerService.RemoveListener(UpdateUI);
    }

    #region Update Methods
    protected override void UpdateUI()
    {
        vanillaScoopRadial.SetValue(kpi.customerService.vanillaScoopService / 100);
        chocoScoopRadial.SetValue(kpi.customerService.chocoScoopService / 100);
        vanillaRetailRadial.SetValue(kpi.customerService.vanillaRetailService / 100);
        chocoRetailRadial.SetValue(kpi.customerService.chocoRetailService / 100);
    }
    #endregion

    #region Toggle Markets

    public void ToggleMarketOn(int index)
    {
        // The Contains check keeps the list free of duplicates and skips a recompute when nothing
        // changes.
        if (kpi.customerService.aggregatedMarkets.Contains(allMarkets[index]))
        {
            return;
        }
        else
        {
            kpi.customerService.aggregatedMarkets.Add(allMarkets[index]);
            kpi.customerService.UpdateStats();
        }
    }

    public void ToggleMarketOff(int index)
    {
        if (!kpi.customerService.aggregatedMarkets.Contains(allMarkets[index]))
        {
            return;
        }
        else
        {
            kpi.customerService.aggregatedMarkets.Remove(allMarkets[index]);
            kpi.customerService.UpdateStats();
        }
    }

    public void SetTimePeriod(int val)
    {
        // Dropdown index 0 maps to the TimePeriod with underlying value 2, index 1 to 3, and so
        // on.
        TimePeriod time = (TimePeriod)(val + 2);
        kpi.customerService.timePeriod = time;
        kpi.customerService.UpdateStats();
    }
    #endregion
}
