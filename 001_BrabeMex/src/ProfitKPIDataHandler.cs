/*
 * Shows the sales KPI's revenue, expense and profit as dollar text, redrawn each time its profit
 * event fires while enabled; a dropdown sets the profit period and triggers a recalculation.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class ProfitKPIDataHandler : AbstractKPIDataHandler<SalesKPI>
{
    [SerializeField] private TextMeshProUGUI tmpTotalRevenue;
    [SerializeField] private TextMeshProUGUI tmpTotalCost;
    [SerializeField] private TextMeshProUGUI tmpProfit;
    void Start()
    {
       
    }

    void OnEnable()
    {
       kpi.updateProfit.AddListener(UpdateUI);
    }

    void OnDisable()
    {
        kpi.updateProfit.RemoveListener(UpdateUI);
    }

    protected override void UpdateUI()
    {
        tmpTotalRevenue.text = '$' + kpi.totalRevenue.ToString("N0");
        tmpTotalCost.text = '$' + kpi.totalExpense.ToString("N0");
        tmpProfit.text = '$' + kpi.profit.ToString("N0");
        // Zero profit counts as a loss and shows red, and a profit of -1234 reads "$-1,234".
        if (kpi.profit > 0)
        {
            tmpProfit.color = Color.green;
        } else
        {
            tmpProfit.color = Color.red;
        }
    }

    /// <summary>
    /// Used for the Time Dropdown menu on the UI so we can set the time period for Profit
    /// </summary>
    /// <param name="val"></param>
    public void SetTimePeriod(int val)
    {
       // Shifts the dropdown index by two enum steps, so index 0 selects TimePeriod value 2.
       TimePeriod t = (TimePeriod)val + 2;
        kpi.profitTimePeriod = t;
        kpi.UpdateStats();
    }
   
}
