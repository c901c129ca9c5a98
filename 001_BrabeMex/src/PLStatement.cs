/*
 * Builds profit-and-loss snapshots for a quarter or a year and displays the one chosen in the
 * dropdown. Each Create method appends a PLStatementData and a dropdown option together, selects
 * the newest option and calls ChangeSheet. ChangeSheet reads statements at the dropdown index, so
 * the list and the options must stay aligned.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;

public class PLStatement : MonoBehaviour
{
    public SLGameController controller;
    public SalesKPI salesKPI;
    public List<PLStatementData> statements;
    public TMP_Dropdown dropdown;
    public TextMeshProUGUI totalRevenue;
    public TextMeshProUGUI cogsCost;
    public TextMeshProUGUI depreciationCost;
    public TextMeshProUGUI totalExpenses;
    public TextMeshProUGUI netIncome;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void CreateQuarterlyStatement()
    {
        statements.Add(new PLStatementData(controller.time.GetDate(), TimePeriod.Quarter, salesKPI, controller));
        dropdown.options.Add(new TMP_Dropdown.OptionData("Quarterly: " + controller.time.GetYesterday().ToShortDateString()));
        dropdown.gameObject.SetActive(true);
        // Selecting the last option before ChangeSheet shows the statement just added.
        dropdown.value = dropdown.options.Count - 1;
        ChangeSheet();
    }

    public void CreateYearlyBalanceSheet()
    {
        statements.Add(new PLStatementData(controller.time.GetDate(), TimePeriod.Year, salesKPI, controller));
        dropdown.options.Add(new TMP_Dropdown.OptionData("Yearly: " + controller.time.GetYesterday().ToShortDateString()));
        dropdown.value = dropdown.options.Count - 1;
        ChangeSheet();
    }

    public void ChangeSheet()
    {
        PLStatementData data = statements[dropdown.value];
        totalRevenue.text = "$" + data.totalRevenue.ToString("N0");
        depreciationCost.text = "$" + data.depreciationCost.ToString("N0");
        cogsCost.text = "$" + data.cogsCost.ToString("N0");
        totalExpenses.text = "$" + data.totalExpenses.ToString("N0");
        netIncome.text = "$" + data.netIncome.ToString("N0");
    }
}

[Serializable]
public class PLStatementData
{
    public UDateTime date;
    public int totalRevenue;
    public int cogsCost;
    public int depreciationCost;
    public int totalExpenses;
    public int netIncome;

    public PLStatementData(UDateTime date_, TimePeriod timePeriod, SalesKPI salesKPI, SLGameController controller)
    { 
        date = date_;
        totalRevenue = salesKPI.totalRevenueKpi.GetTotalRevenue(timePeriod, controller.markets);
        cogsCost = salesKPI.GetCOGS(timePeriod);
        DateTime day = controller.time.GetYesterday();
        // day is passed by ref. The value left in it after the call is the date handed to
        // GetDepreciation together with the day count.
        int daysForAggregation = controller.time.GetDaysForAggregation(timePeriod, ref day);
        depreciationCost = salesKPI.GetDepreciation(day, daysForAggregation);
        // Only COGS and depreciation count as expenses here. For example, revenue 500,000, COGS
        // 320,000 and depreciation 80,000 give expenses of 400,000 and net income of 100,000.
        totalExpenses = cogsCost + depreciationCost;
        netIncome = totalRevenue - totalExpenses;
    }
}
