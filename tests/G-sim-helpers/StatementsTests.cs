using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.GSimHelpers
{
    // The quarter's close: the clock's quarterly event makes the income statement and the balance
    // sheet from the KPI dashboards, each shown on its panel and listed in its dropdown.
    public class StatementsTests : EngineRun
    {
        [Fact]
        public void TheFirstQuarterClosesWithAnIncomeStatementAndABalanceSheet()
        {
            var company = new SimCompany();
            SalesKPI sales = company.AddKpis();
            company.PlaceRetailOrder(company.Market, Flavor.Chocolate, 40000, new DateTime(2023, 1, 1));
            var income = company.Make<PLStatement>("Income Statement");
            var balance = company.Make<BalanceSheet>("Balance Sheet");
            income.controller = balance.controller = company.controller;
            income.salesKPI = balance.salesKPI = sales;
            income.statements = new List<PLStatementData>();
            balance.balanceSheets = new List<BalanceSheetData>();
            income.dropdown = Panel(income, "Sheets").gameObject.AddComponent<TMP_Dropdown>();
            balance.dropdown = Panel(balance, "Sheets").gameObject.AddComponent<TMP_Dropdown>();
            foreach (var field in typeof(PLStatement).GetFields())
                if (field.FieldType == typeof(TextMeshProUGUI)) field.SetValue(income, Panel(income, field.Name));
            foreach (var field in typeof(BalanceSheet).GetFields())
                if (field.FieldType == typeof(TextMeshProUGUI)) field.SetValue(balance, Panel(balance, field.Name));
            company.time.quarterlyEvent.AddListener(income.CreateQuarterlyStatement);
            company.time.quarterlyEvent.AddListener(balance.CreateQuarterlyBalanceSheet);
            company.Load();

            Assert.True(EngineLoop.RunUntil(() => company.time.month == 4, 24 * 95));

            // The quarter (90 days): 38000 retail cases at 50. The cost of goods sold: the trucks to
            // the market, the centre's lease for 90 days, and its handling of 304 pallets, which over
            // the quarter average 3 a day, hardly any of its 10000, at about half a dollar a pallet.
            PLStatementData statement = income.statements[0];
            Assert.Equal(38000 * 50, statement.totalRevenue);
            Assert.Equal(2450 + 125000 * 90 / 365 + 152, statement.cogsCost);
            int depreciation = 260000 * 90 / 365 + 95000 * 90 / 365 + 125000 * 90 / 365 + 90000 * 90 / 365 + 60000 * 90 / 365;
            Assert.Equal(depreciation, statement.depreciationCost);
            Assert.Equal(statement.totalRevenue - statement.cogsCost - depreciation, statement.netIncome);
            Assert.Equal("$" + statement.netIncome.ToString("N0"), income.netIncome.text);
            Assert.Single(income.dropdown.options);

            // Three months into the first year: the building still at 3 million, the equipment down
            // three twelfths, three months of the 3.25 million depreciated over ten years. One order
            // is owed for; what the company owes is what it spent bar the depreciation; retained
            // earnings are the quarter's profit, which also charges holding the stock.
            BalanceSheetData sheet = balance.balanceSheets[0];
            Assert.Equal(statement.totalRevenue, sheet.totalRevenue);
            Assert.Equal(1, sheet.accountsReceivable);
            Assert.Equal(3000000, sheet.buildingCost);
            Assert.Equal(750000 - 750000 / 12 * 3, sheet.equipmentCost);
            Assert.Equal(3250000 / 120 * 3, sheet.accumulatedDepreciation);
            Assert.Equal(statement.cogsCost, sheet.accountsPayable);
            var q = TimePeriod.Quarter;
            int holding = sales.inventoryCosts.fgInventoryCosts.GetTotalCosts(q) + sales.inventoryCosts.dcInventoryCosts.GetTotalCost(q, company.controller.DCs);
            Assert.Equal(statement.netIncome - holding, sheet.retainedEarnings);
            Assert.Equal("$" + sheet.retainedEarnings.ToString("N0"), balance.retainedEarnings.text);
        }

        [Fact]
        public void TheProfitDashboardShowsYesterdaysProfitAndLastMonthsLossWhenTheMonthIsPicked()
        {
            var company = new SimCompany();
            SalesKPI sales = company.AddKpis();
            company.PlaceRetailOrder(company.Market, Flavor.Chocolate, 40000, new DateTime(2023, 1, 1));
            var dashboard = company.Make<ProfitKPIDataHandler>("Profit");
            foreach (string field in new[] { "tmpTotalRevenue", "tmpTotalCost", "tmpProfit" })
                typeof(ProfitKPIDataHandler).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(dashboard, Panel(dashboard, field));
            var period = Panel(dashboard, "Period").gameObject.AddComponent<TMP_Dropdown>();
            period.options.Add(new TMP_Dropdown.OptionData("Month"));
            period.options.Add(new TMP_Dropdown.OptionData("Quarter"));
            period.value = 1;
            period.onValueChanged.AddListener(dashboard.SetTimePeriod);
            company.Load();

            company.RunUntil(2, 0);
            TextMeshProUGUI profit = dashboard.transform.Find("tmpProfit").GetComponent<TextMeshProUGUI>();
            Assert.Equal("$" + (38000 * 50).ToString("N0"), dashboard.transform.Find("tmpTotalRevenue").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("$" + sales.profit.ToString("N0"), profit.text);
            Assert.Equal(Color.green, profit.color);

            // December: no sales, but the lease and depreciation run on.
            period.value = 0;
            Assert.Equal(TimePeriod.Month, sales.profitTimePeriod);
            Assert.Equal(0, sales.totalRevenue);
            Assert.Equal("$" + sales.profit.ToString("N0"), profit.text);
            Assert.True(sales.profit < 0);
            Assert.Equal(Color.red, profit.color);
        }

        // The space dashboard's centre toggles can be used only for the open centres (Mingo).
        [Fact]
        public void TheSpaceDashboardLetsOnlyTheOpenCentresBePicked()
        {
            var company = new SimCompany();
            var kpi = company.Make<SpaceUtilizationKPI>("Space");
            kpi.time = company.time;
            kpi.aggregatedDCs.AddRange(company.dcs);
            var dashboard = company.Make<SpaceUtilizationKPIDataHandler>("Space panel");
            dashboard.UtilizationAmount = new UnityEngine.Events.UnityEvent<float>();
            dashboard.dcToggles = new List<UnityEngine.UI.Toggle>();
            foreach (string name in SimCompany.Names)
            {
                var toggle = Panel(dashboard, name).gameObject.AddComponent<UnityEngine.UI.Toggle>();
                dashboard.dcToggles.Add(toggle);
            }
            company.time.dayBeginEvent.AddListener(kpi.UpdateStats);
            company.Load();

            company.RunUntil(2, 0);
            Assert.Equal(new[] { true, false, false, false, false }, dashboard.dcToggles.ConvertAll(t => t.interactable));
        }

        private static TextMeshProUGUI Panel(Component sheet, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(sheet.transform, false);
            return go.AddComponent<TextMeshProUGUI>();
        }
    }
}
