/*
 * Builds supply-chain cost statements for a month, quarter, year or the whole game, and shows the
 * one chosen in the dropdown. Every statement, whatever its period, is appended to the single
 * statements list together with one dropdown option, and ChangeSheet reads the list at the
 * dropdown index. Each Create method picks an earlier statement of the same period from that list
 * by a fixed offset and passes it to SCMStatementData. SCMStatementData sums eighteen cost items
 * from SalesKPI and works out revenue and profit growth against that earlier statement. The
 * offsets depend on the order in which statements of the different periods are appended.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;

public class SCMStatement : MonoBehaviour
{
    public SLGameController controller;
    public SalesKPI salesKPI;
    public List<SCMStatementData> statements;
    public TMP_Dropdown dropdown;
    public TextMeshProUGUI totalRevenue;
    public TextMeshProUGUI procurementCost;
    public TextMeshProUGUI productionCost;
    public TextMeshProUGUI depreciationCost;
    public TextMeshProUGUI rmTransportationCost;
    public TextMeshProUGUI rmDetentionCost;
    public TextMeshProUGUI plantToDCCost;
    public TextMeshProUGUI dcDetentionCost;
    public TextMeshProUGUI dcToMarketCost;
    public TextMeshProUGUI rmHandlingCosts;
    public TextMeshProUGUI fgPlantHandlingCost;
    public TextMeshProUGUI fgDCHandlingCost;
    public TextMeshProUGUI annualDCLeaseCost;
    public TextMeshProUGUI rmInventoryCost;
    public TextMeshProUGUI fgPlantInventoryCost;
    public TextMeshProUGUI fgDCInventoryCost;
    public TextMeshProUGUI rmPipelineInventoryCost;
    public TextMeshProUGUI expansionCost;
    public TextMeshProUGUI rushOrderCost;
    public TextMeshProUGUI netSales;
    public TextMeshProUGUI revenueGrowth;
    public TextMeshProUGUI profitGrowth;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void CreateMonthylStatement()
    {
        // Count - 3 steps back over two entries, which fit a quarterly and a yearly statement
        // lying between this monthly one and the previous monthly. This branch runs in January
        // outside the start year once more than two entries exist.
        if (statements.Count > 2 && controller.time.month == 1 && controller.time.year != controller.time.startYear)
        {
            statements.Add(new SCMStatementData(controller.time.GetDate(), TimePeriod.Month, salesKPI, controller, statements[statements.Count - 3]));
        }
        else if(statements.Count > 1 && (controller.time.month % 3 == 1))
        {
            // In months 1, 4, 7 and 10 (month % 3 == 1), one quarterly statement is taken to lie
            // in between, so Count - 2 is used. In other months the last entry is the previous
            // monthly.
            statements.Add(new SCMStatementData(controller.time.GetDate(), TimePeriod.Month, salesKPI, controller, statements[statements.Count - 2]));
        }
        else if (statements.Count > 0)
        {
            statements.Add(new SCMStatementData(controller.time.GetDate(), TimePeriod.Month, salesKPI, controller, statements[statements.Count - 1]));
        }
        else
        {
            // The first statement has no predecessor and passes null, which leaves both growth
            // figures at 0.
            statements.Add(new SCMStatementData(controller.time.GetDate(), TimePeriod.Month, salesKPI, controller, null));
        }
        dropdown.options.Add(new TMP_Dropdown.OptionData("Monthly: " + controller.time.GetYesterday().ToShortDateString()));
        dropdown.gameObject.SetActive(true);
        dropdown.value = dropdown.options.Count - 1;
        ChangeSheet();
    }

    public void CreateQuarterlyStatement()
    {
        if (controller.time.month == 4 && controller.time.year != controller.time.startYear)
        {
            // In April outside the start year, a yearly statement sits between two quarters as
            // well as three monthly ones, hence Count - 5. This branch has no count check and
            // needs at least five entries.
            statements.Add(new SCMStatementData(controller.time.GetDate(), TimePeriod.Quarter, salesKPI, controller, statements[statements.Count - 5]));
        }
        else if(statements.Count > 3) 
        {
            // Three monthly statements lie between two quarterly ones, so Count - 4 is the
            // previous quarterly once more than three entries exist.
            statements.Add(new SCMStatementData(controller.time.GetDate(), TimePeriod.Quarter, salesKPI, controller, statements[statements.Count - 4]));
        }
        else
        {
            statements.Add(new SCMStatementData(controller.time.GetDate(), TimePeriod.Quarter, salesKPI, controller, null));
        }
        dropdown.options.Add(new TMP_Dropdown.OptionData("Quarterly: " + controller.time.GetYesterday().ToShortDateString()));
        dropdown.value = dropdown.options.Count - 1;
        ChangeSheet();
    }

    public void CreateYearlyBalanceSheet()
    {
        if(statements.Count > 16)
        {
            // Twelve monthly and four quarterly statements make sixteen entries between two yearly
            // ones, so Count - 17 reaches the previous yearly. Before that, the yearly statement
            // has nothing to compare with.
            statements.Add(new SCMStatementData(controller.time.GetDate(), TimePeriod.Year, salesKPI, controller, statements[statements.Count - 17]));
        }
        else
        {
            statements.Add(new SCMStatementData(controller.time.GetDate(), TimePeriod.Year, salesKPI, controller, null));
        }
        dropdown.options.Add(new TMP_Dropdown.OptionData("Yearly: " + controller.time.GetYesterday().ToShortDateString()));
        dropdown.value = dropdown.options.Count - 1;
        ChangeSheet();
    }

    public void CreateEndGameBalanceSheet()
    {
        // Compares the all-time totals with statements[0], the first statement created, so the
        // list must not be empty.
        statements.Add(new SCMStatementData(controller.time.GetDate(), TimePeriod.AllTime, salesKPI, controller, statements[0]));
        dropdown.options.Add(new TMP_Dropdown.OptionData("All-time Results"));
        dropdown.value = dropdown.options.Count - 1;
        ChangeSheet();
    }

    public void ChangeSheet()
    {
        SCMStatementData data = statements[dropdown.value];
        totalRevenue.text = "$" + data.totalRevenue.ToString("N0");
        procurementCost.text = "$" + data.procurementCost.ToString("N0");
        productionCost.text = "$" + data.productionCost.ToString("N0");
        depreciationCost.text = "$" + data.depreciationCost.ToString("N0");
        rmTransportationCost.text = "$" + data.rmTransportationCost.ToString("N0");
        rmDetentionCost.text = "$" + data.rmDetentionCost.ToString("N0");

        plantToDCCost.text = "$" + data.plantToDCCost.ToString("N0");
        dcDetentionCost.text = "$" + data.dcDetentionCost.ToString("N0");
        dcToMarketCost.text = "$" + data.dcToMarketCost.ToString("N0");

        rmHandlingCosts.text = "$" + data.rmHandlingCosts.ToString("N0");
        fgPlantHandlingCost.text = "$" + data.fgPlantHandlingCost.ToString("N0");
        fgDCHandlingCost.text = "$" + data.fgDCHandlingCost.ToString("N0");

        annualDCLeaseCost.text = "$" + data.annualDCLeaseCost.ToString("N0");

        rmInventoryCost.text = "$" + data.rmInventoryCost.ToString("N0");
        fgPlantInventoryCost.text = "$" + data.fgPlantInventoryCost.ToString("N0");
        fgDCInventoryCost.text = "$" + data.fgDCInventoryCost.ToString("N0");
        rmPipelineInventoryCost.text = "$" + data.rmPipelineInventoryCost.ToString("N0");

        expansionCost.text = "$" + data.expansionCost.ToString("N0");
        rushOrderCost.text = "$" + data.rushOrderCost.ToString("N0");

        netSales.text = "$" + data.netSales.ToString("N0");
        // The growth values are already percentages, so they are shown with two decimals and no
        // dollar sign.
        revenueGrowth.text = data.revenueGrowth.ToString("0.00") + "%";
        profitGrowth.text = data.profitGrowth.ToString("0.00") + "%";
    }
}

[Serializable]
public class SCMStatementData
{
    public UDateTime date;
    public int totalRevenue;
    public int procurementCost;
    public int productionCost;
    public int depreciationCost;
    public int rmTransportationCost;
    public int rmDetentionCost;
    public int plantToDCCost;
    public int dcDetentionCost;
    public int dcToMarketCost;
    public int rmHandlingCosts;
    public int fgPlantHandlingCost;
    public int fgDCHandlingCost;
    public int annualDCLeaseCost;
    public int rmInventoryCost;
    public int fgPlantInventoryCost;
    public int fgDCInventoryCost;
    public int rmPipelineInventoryCost;
    public int expansionCost;
    public int rushOrderCost;
    public int netSales;
    public float revenueGrowth = 0;
    public float profitGrowth = 0;

    public SCMStatementData(UDateTime date_, TimePeriod timePeriod, SalesKPI salesKPI, SLGameController controller, SCMStatementData lastSheet)
    {
        date = date_;
        DateTime day = controller.time.GetYesterday();
        // day is passed by ref. The value it holds afterwards is what the depreciation, DC lease
        // and expansion calls receive together with the day count.
        int daysForAggregation = controller.time.GetDaysForAggregation(timePeriod, ref day);
        totalRevenue = salesKPI.totalRevenueKpi.GetTotalRevenue(timePeriod, controller.markets);
        rmTransportationCost = salesKPI.transportationCosts.supplierToPlantCosts.GetTotalCost(timePeriod);
        rmDetentionCost = salesKPI.detentionCosts.rmDetentionCosts.GetTotalCosts(timePeriod);
        procurementCost = salesKPI.procurementCosts.rmProcurementCosts.GetTotalCost(timePeriod);
        rmPipelineInventoryCost = salesKPI.procurementCosts.rmPipelineCosts.GetTotalCost(timePeriod);
        rmInventoryCost = salesKPI.inventoryCosts.rmInventoryCosts.GetTotalCosts(timePeriod);
        // When plantRMTimePeriod already equals the requested period, the stored plantRMCost is
        // used instead of calling UpdateRMHandlingCost. The finished-goods handling below follows
        // the same rule with plantFGTimePeriod.
        if (timePeriod != salesKPI.handlingCosts.plantRMTimePeriod)
        {
            rmHandlingCosts = salesKPI.handlingCosts.UpdateRMHandlingCost(timePeriod);
        }
        else
        {
            rmHandlingCosts = salesKPI.handlingCosts.plantRMCost;
        }
        productionCost = salesKPI.productionCosts.productionCosts.GetTotalCosts(timePeriod, controller.plant, controller.time);
        fgPlantInventoryCost = salesKPI.inventoryCosts.fgInventoryCosts.GetTotalCosts(timePeriod);
        if (timePeriod != salesKPI.handlingCosts.plantFGTimePeriod)
        {
            fgPlantHandlingCost = salesKPI.handlingCosts.UpdateFGHandlingCost(timePeriod);
        }
        else
        {
            fgPlantHandlingCost = salesKPI.handlingCosts.plantFGCost;
        }
        plantToDCCost = salesKPI.transportationCosts.plantToDCCosts.GetTotalCost(timePeriod);
        dcDetentionCost = salesKPI.detentionCosts.dcDetentionCosts.GetTotalCosts(timePeriod);
        fgDCInventoryCost = salesKPI.inventoryCosts.dcInventoryCosts.GetTotalCost(timePeriod, controller.DCs);
        fgDCHandlingCost = salesKPI.handlingCosts.dcHandlingCosts.GetTotalCost(timePeriod);
        dcToMarketCost = salesKPI.transportationCosts.dcToMarketCosts.GetTotalCost(timePeriod);

        depreciationCost = salesKPI.GetDepreciation(day, daysForAggregation);
        annualDCLeaseCost = salesKPI.GetDCLease(day, daysForAggregation);
        expansionCost = salesKPI.GetTotalExpansionCost(day, daysForAggregation);
        // Rush-order cost is fetched by day count alone, without the start day.
        rushOrderCost = salesKPI.GetRushOrderCost(daysForAggregation);
        // This is the sum of all eighteen cost fields. netSales is revenue minus this sum, so it
        // can be negative.
        int totalExpenses = procurementCost + productionCost + depreciationCost + rmTransportationCost + rmDetentionCost + plantToDCCost + dcDetentionCost + dcToMarketCost + rmHandlingCosts + fgPlantHandlingCost + fgDCHandlingCost + annualDCLeaseCost + rmInventoryCost + fgPlantInventoryCost + fgDCInventoryCost + rmPipelineInventoryCost + expansionCost + rushOrderCost;
        netSales = totalRevenue - totalExpenses;
        if (lastSheet != null)
        {
            if (lastSheet.totalRevenue != 0)
            {
                // For example, a previous revenue of 200,000 and a current one of 250,000 give 100
                // × 50,000 / 200,000 = 25. A previous value of 0 skips the division and leaves the
                // growth at 0.
                revenueGrowth = 100 * (float)(totalRevenue - lastSheet.totalRevenue) / Mathf.Abs(lastSheet.totalRevenue);
            }
            if (lastSheet.netSales != 0)
            {
                // Dividing by the absolute value keeps the sign meaningful. A previous profit of
                // -100,000 and a current one of 50,000 give 100 × 150,000 / 100,000 = 150, a rise.
                profitGrowth = 100 * (float)(netSales - lastSheet.netSales) / Mathf.Abs(lastSheet.netSales);
            }
        }
    }
}
