/*
 * Builds balance-sheet snapshots for a quarter or a year and shows the chosen one in a set of text
 * fields. Each Create method builds a BalanceSheetData from the controller's clock and markets and
 * from the SalesKPI totals. It appends that to balanceSheets, adds a matching dropdown option,
 * selects that option and calls ChangeSheet. ChangeSheet reads the entry at the dropdown's index,
 * so balanceSheets and the dropdown options must grow in step, one entry per option.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;

public class BalanceSheet : MonoBehaviour
{
    public SLGameController controller;
    public SalesKPI salesKPI;
    public List<BalanceSheetData> balanceSheets;
    public TMP_Dropdown dropdown;
    public TextMeshProUGUI totalRevenue;
    public TextMeshProUGUI accountsReceivable;
    public TextMeshProUGUI buildingCost;
    public TextMeshProUGUI landCost;
    public TextMeshProUGUI equipmentCost;
    public TextMeshProUGUI accumulatedDepreciation;
    public TextMeshProUGUI accountsPayable;
    public TextMeshProUGUI ownersEquity;
    public TextMeshProUGUI retainedEarnings;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void CreateQuarterlyBalanceSheet()
    {
        balanceSheets.Add(new BalanceSheetData(controller.time.GetDate(), TimePeriod.Quarter, salesKPI, controller));
        dropdown.options.Add(new TMP_Dropdown.OptionData("Quarterly: " + controller.time.GetYesterday().ToShortDateString()));
        dropdown.gameObject.SetActive(true);
        // Selecting the last option makes the sheet just added the one shown. The label carries
        // yesterday's date, while the data stores GetDate().
        dropdown.value = dropdown.options.Count - 1;
        ChangeSheet();
    }

    public void CreateYearlyBalanceSheet()
    {
        balanceSheets.Add(new BalanceSheetData(controller.time.GetDate(), TimePeriod.Year, salesKPI, controller));
        dropdown.options.Add(new TMP_Dropdown.OptionData("Yearly: " + controller.time.GetYesterday().ToShortDateString()));
        dropdown.value = dropdown.options.Count - 1;
        ChangeSheet();
    }

    public void ChangeSheet()
    {
        // The dropdown index doubles as the list index, so a value outside balanceSheets throws.
        BalanceSheetData data = balanceSheets[dropdown.value];
        totalRevenue.text = "$" + data.totalRevenue.ToString("N0");
        accountsReceivable.text = data.accountsReceivable.ToString();
        buildingCost.text = "$" + data.buildingCost.ToString("N0");
        landCost.text = "$" + data.landCost.ToString("N0");
        equipmentCost.text = "$" + data.equipmentCost.ToString("N0");
        accumulatedDepreciation.text = "$" + data.accumulatedDepreciation.ToString("N0");
        accountsPayable.text = "$" + data.accountsPayable.ToString("N0");
        ownersEquity.text = "$" + data.ownersEquity.ToString("N0");
        retainedEarnings.text = "$" + data.retainedEarnings.ToString("N0");
    }

    
}

[Serializable]
public class BalanceSheetData
{
    public UDateTime date;
    //Assets
    public int totalRevenue; //current
    public int accountsReceivable; //current
    public int buildingCost; //non-current
    public int landCost; //non-current
    public int equipmentCost; //non-current
    public int accumulatedDepreciation; //non-current
    //Liabilities
    public int accountsPayable; //current
    //Shareholder's Equity
    public int ownersEquity;
    public int retainedEarnings;

    public BalanceSheetData(UDateTime date_, TimePeriod timePeriod, SalesKPI salesKPI, SLGameController controller)
    {
        date = date_;
        totalRevenue = salesKPI.totalRevenueKpi.GetTotalRevenue(timePeriod, controller.markets);
        accountsReceivable = GetAccountsReceivable(controller.time, timePeriod, controller.markets, controller);
        // Drops in whole millions. The factor falls by 5/240 per month and is rounded up, so 0
        // months gives ceil(2.5) = 3,000,000, 12 months gives ceil(2.25) = 3,000,000 and 24 months
        // gives ceil(2.0) = 2,000,000.
        buildingCost = Mathf.CeilToInt(2.5f - (5f / 240) * controller.time.GetMonthsElapsed()) * 1000000;
        landCost = (int)(1.1f * 1000000);
        int newEquipmentCost = controller.GetAllNewEquipmentCost(timePeriod);
        // Uses integer arithmetic. With no new equipment and 3 months elapsed, 750,000 / 12 =
        // 62,500, times 3 is 187,500, leaving 562,500.
        equipmentCost = 750000 + newEquipmentCost - ((750000 + newEquipmentCost) / 12 * controller.time.GetMonthsElapsed());
        // The integer division happens before the multiply. With no new equipment, 3,250,000 / 120
        // = 27,083 with the remainder dropped, and times 3 months that gives 81,249.
        accumulatedDepreciation = (3250000 + newEquipmentCost) / 120 * controller.time.GetMonthsElapsed();
        accountsPayable = salesKPI.GetAccountsPayable(timePeriod);
        ownersEquity = 10000000;
        retainedEarnings = salesKPI.GetTotalProfit(timePeriod);
    }

    /// <summary>
    /// Counts order entries, not dollar amounts. For each open market it walks every day of the
    /// aggregation window and adds the number of retailer and scoop-shop chocolate and vanilla
    /// orders whose date equals that day. It skips any flavour or channel the controller does not
    /// serve.
    /// </summary>
    public int GetAccountsReceivable(TimeControl time, TimePeriod timePeriod, List<Market> markets, SLGameController controller)
    {
        DateTime day = time.GetYesterday();
        // day is passed by ref, and the loop adds offsets 0 to daysForAggregation - 1 to the value
        // left in it.
        int daysForAggregation = time.GetDaysForAggregation(timePeriod, ref day);
        int cases = 0;
        for (int i = 0; i < markets.Count; i++)
        {
            if (markets[i].open)
            {
                for (int j = daysForAggregation - 1; j >= 0; j--)
                {
                    DateTime dayToFind = day.AddDays(j);
                    if (controller.servesChocolate && controller.servesRetail) cases += markets[i].retailer.chocoOrders.FindAll(x => x.date == dayToFind).Count;
                    if (controller.servesVanilla && controller.servesRetail) cases += markets[i].retailer.vanillaOrders.FindAll(x => x.date == dayToFind).Count;
                    if (controller.servesChocolate && controller.servesScoop) cases += markets[i].scoopShop.chocoOrders.FindAll(x => x.date == dayToFind).Count;
                    if (controller.servesVanilla && controller.servesScoop) cases += markets[i].scoopShop.vanillaOrders.FindAll(x => x.date == dayToFind).Count;
                }
            }
        }
        return cases;
    }
}
