/*
 * Runs one production dashboard panel that shows whichever of five production KPIs is chosen. SKU
 * cost, COGS and unit cost appear as a four-slice pie chart, utilization as eight radial circles,
 * and unrealized production as one of four pie charts. Awake binds activeKPI from the inspector
 * type; Start builds the slices, sets a weekly period and makes every child toggle rerun
 * UserUpdate. User actions set flags or the period on activeKPI, then UserUpdate recomputes it
 * from the plant and the shared TimeControl and calls kpi.UpdateStats. Drawing happens in
 * UpdateUI, which listens to activeKPI's update event while the panel is enabled.
 */
using NaughtyAttributes;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class ProductionKPIDataHandler : AbstractKPIDataHandler<ProductionKPI>
{
    [Tooltip ("0 = Day, 1 = Week, 2 = Month, 3 = Quarter, 4 = Year")]
    [SerializeField] TimePeriod timePeriod;
    [SerializeField] List<Toggle> dcToggles;
    /// <summary>
    /// Any inspector contents are replaced in Start by the Toggle components found under this
    /// object.
    /// </summary>
    [SerializeField] List<Toggle> allToggles;

    /// <summary>
    /// Member order matters because ChangeKPI casts a UI index straight to this enum, so reordering
    /// members changes which KPI an index picks.
    /// </summary>
    public enum ProductionType
    {
        SKU,
        COGS,
        Unit,
        PU,
        TUP,
        NONE
    }

    Dictionary<ProductionType, UnityEvent> updateEventMap;
    /// <summary>
    /// Picks the KPI bound in Awake; ChangeKPI overwrites it.
    /// </summary>
    [SerializeField] ProductionType type;
    /// <summary>
    /// This main chart holds the four cost slices for SKU, COGS and Unit, or twelve flavor-by-shift
    /// slices for TUP. The other three charts are filled only for TUP.
    /// </summary>
    [SerializeField] PieChartInterface pieChartInterface;
    [SerializeField] PieChartInterface pieChartInterface2;
    [SerializeField] PieChartInterface pieChartInterface3;
    [SerializeField] PieChartInterface pieChartInterface4;
    /// <summary>
    /// The KPI object this panel reads and listens to, which is one of kpi's production members.
    /// </summary>
    KPIData activeKPI;

    [SerializeField] Color chocolateRetailColor;
    [SerializeField] Color chocolateScoopColor;
    [SerializeField] Color vanillaScoopColor;
    [SerializeField] Color vanillaRetailColor;
    [SerializeField] TextMeshProUGUI kpiTitle;
    [SerializeField] TextMeshProUGUI timeRange;
    [SerializeField] TextMeshProUGUI totalCost;

    [SerializeField] RadialCircle retailShift1;
    [SerializeField] RadialCircle retailShift2;
    [SerializeField] RadialCircle retailShift3;

    [SerializeField] RadialCircle scoopShift1;
    [SerializeField] RadialCircle scoopShift2;
    [SerializeField] RadialCircle scoopShift3;

    [SerializeField] RadialCircle noShiftScoop;
    [SerializeField] RadialCircle noShiftRetail;

    /// <summary>
    /// TUP slice colors. Indexes 0 to 11 are read, so at least twelve are needed; the smaller TUP
    /// charts reuse the first entries.
    /// </summary>
    [SerializeField] Color[] pieChartColors;

    
    /// <summary>
    /// activeKPI is picked here from the inspector type. A later change through ChangeKPI
    /// rebinds it. With type NONE, activeKPI stays null, and OnEnable would then
    /// dereference it.
    /// </summary>
    void Awake()
    {
        base.Awake();
        BindActiveKPI();
    }

    /// <summary>
    /// Maps type to the matching member of kpi. There is no case for NONE, so activeKPI keeps what
    /// it held before, and an index outside the enum in ChangeKPI leaves the previous KPI bound.
    /// </summary>
    void BindActiveKPI()
    {
        switch (type)
        {
            case ProductionType.SKU:
                this.activeKPI = this.kpi.productionCosts;
                break;

            case ProductionType.COGS:
                this.activeKPI = this.kpi.COGS;
                break;

            case ProductionType.Unit:
                this.activeKPI = this.kpi.unitCosts;
                break;

            case ProductionType.PU:
                this.activeKPI = this.kpi.utilization;
                break;

            case ProductionType.TUP:
                this.activeKPI = this.kpi.unrealizedProduction;
                break;
        }
    }

    void Start()
    {
        // Slices are created first, so they exist when UpdateKPITimePeriod's UserUpdate recomputes
        // the KPI and any redraw looks slices up by label.
        UpdateActiveKPI();
        UpdateKPITimePeriod(TimePeriod.Week);
        // GetComponentsInChildren without includeInactive returns only Toggles on active objects,
        // including this object itself. Toggles under children that are hidden at Start get no
        // listener.
        allToggles = GetComponentsInChildren<Toggle>().ToList<Toggle>();
        foreach (Toggle toggle in allToggles)
        {
            // The toggle's bool is ignored, and every change just recomputes the active KPI.
            toggle.onValueChanged.AddListener(delegate(bool i)
            {
                UserUpdate();

            });
        }
    }

    void OnEnable()
    {
        // Subscribes to whichever KPI is bound (by Awake, or later by ChangeKPI). It is
        // unsubscribed in OnDisable so that hidden panels receive no redraws.
        activeKPI.updateEvent.AddListener(UpdateUI);
    }

    void OnDisable()
    {
        activeKPI.updateEvent.RemoveListener(UpdateUI);
    }

    /// <summary>
    /// Starts at NONE, so the first call for any real type builds that type's slices.
    /// </summary>
    private ProductionType previousType = ProductionType.NONE;
    
    void UpdateActiveKPI()

    {
        // When the type is the same as last time the slices already exist, and building them again
        // would add duplicates.
        if (type == previousType) return;
        // SKU, COGS and Unit draw the same four slices, so after ChangeKPI among them the slices
        // already stand and only the title changes; UpdateUI then gives them the new values.
        bool costSlicesAdded = previousType == ProductionType.SKU || previousType == ProductionType.COGS
            || previousType == ProductionType.Unit;
        switch (type)
        {
            case ProductionType.SKU:
                ProductionCostsKPI skuKPI = (ProductionCostsKPI)activeKPI;
                kpiTitle.text = "Production - Total SKU Production Cost";
                if (costSlicesAdded) break;
                pieChartInterface.AddElement("Chocolate Scoop", skuKPI.chocoScoopCost, this.chocolateScoopColor);
                pieChartInterface.AddElement("Vanilla Scoop", skuKPI.vanillaScoopCost, this.vanillaScoopColor);
                pieChartInterface.AddElement("Chocolate Retail", skuKPI.chocoRetailCost, this.chocolateRetailColor);
                pieChartInterface.AddElement("Vanilla Retail", skuKPI.vanillaRetailCost, this.vanillaRetailColor);
                break;

            case ProductionType.COGS:
                ProductionCostsKPI cogsKPI = (ProductionCostsKPI)activeKPI;
                kpiTitle.text = "Production - Cost of Goods Sold (COGS)";
                if (costSlicesAdded) break;
                pieChartInterface.AddElement("Chocolate Scoop", cogsKPI.chocoScoopCost, this.chocolateScoopColor);
                pieChartInterface.AddElement("Vanilla Scoop", cogsKPI.vanillaScoopCost, this.vanillaScoopColor);
                pieChartInterface.AddElement("Chocolate Retail", cogsKPI.chocoRetailCost, this.chocolateRetailColor);
                pieChartInterface.AddElement("Vanilla Retail", cogsKPI.vanillaRetailCost, this.vanillaRetailColor);
                break;

            case ProductionType.Unit:
                ProductionCostsKPI unitKPI = (ProductionCostsKPI)activeKPI;
                kpiTitle.text = "Production - Unit Production Cost";
                // Set before the early break, so it applies even when cost slices already stand
                // from SKU or COGS.
                pieChartInterface.piechartMeshController.currentCanvas.denominator = 1;
                if (costSlicesAdded) break;
                pieChartInterface.AddElement("Chocolate Scoop", unitKPI.chocoScoopCost, this.chocolateScoopColor);
                pieChartInterface.AddElement("Vanilla Scoop", unitKPI.vanillaScoopCost, this.vanillaScoopColor);
                pieChartInterface.AddElement("Chocolate Retail", unitKPI.chocoRetailCost, this.chocolateRetailColor);
                pieChartInterface.AddElement("Vanilla Retail", unitKPI.vanillaRetailCost, this.vanillaRetailColor);
                break;

            // TUP fills all four charts at once and has no costSlicesAdded check. UpdateUI later
            // shows only the chart that matches the shift and flavor flags.
            case ProductionType.TUP:
                kpiTitle.text = "Production - Total Unrealized Production";
                UnrealizedProductionKPI TUPKPI = (UnrealizedProductionKPI) activeKPI;
                pieChartInterface.AddElement("Chocolate Retail - Shift 1", TUPKPI.shift1ChocoRetailBackorders, pieChartColors[0]);
                pieChartInterface.AddElement("Chocolate Retail - Shift 2", TUPKPI.shift2ChocoRetailBackorders, pieChartColors[1]);
                pieChartInterface.AddElement("Chocolate Retail - Shift 3", TUPKPI.shift3ChocoRetailBackorders, pieChartColors[2]);
                pieChartInterface.AddElement("Vanilla Retail - Shift 1", TUPKPI.shift1VanillaRetailBackorders, pieChartColors[3]);
                pieChartInterface.AddElement("Vanilla Retail - Shift 2", TUPKPI.shift2VanillaRetailBackorders, pieChartColors[4]);
                pieChartInterface.AddElement("Vanilla Retail - Shift 3", TUPKPI.shift3VanillaRetailBackorders, pieChartColors[5]);
                pieChartInterface.AddElement("Vanilla Scoop - Shift 1", TUPKPI.shift1VanillaScoopBackorders, pieChartColors[6]);
                pieChartInterface.AddElement("Vanilla Scoop - Shift 2", TUPKPI.shift2VanillaScoopBackorders, pieChartColors[7]);
                pieChartInterface.AddElement("Vanilla Scoop - Shift 3", TUPKPI.shift3VanillaScoopBackorders, pieChartColors[8]);
                pieChartInterface.AddElement("Chocolate Scoop - Shift 1", TUPKPI.shift1ChocoScoopBackorders, pieChartColors[9]);
                pieChartInterface.AddElement("Chocolate Scoop - Shift 2", TUPKPI.shift2ChocoScoopBackorders, pieChartColors[10]);
                pieChartInterface.AddElement("Chocolate Scoop - Shift 3", TUPKPI.shift3ChocoScoopBackorders, pieChartColors[11]);

                pieChartInterface2.AddElement("Retail - Shift 1", TUPKPI.shift1RetailBackorders, pieChartColors[0]);
                pieChartInterface2.AddElement("Retail - Shift 2", TUPKPI.shift2RetailBackorders, pieChartColors[1]);
                pieChartInterface2.AddElement("Retail - Shift 3", TUPKPI.shift3RetailBackorders, pieChartColors[2]);
                pieChartInterface2.AddElement("Scoop - Shift 1", TUPKPI.shift1ScoopBackorders, pieChartColors[3]);
                pieChartInterface2.AddElement("Scoop - Shift 2", TUPKPI.shift2ScoopBackorders, pieChartColors[4]);
                pieChartInterface2.AddElement("Scoop - Shift 3", TUPKPI.shift3ScoopBackorders, pieChartColors[5]);

                pieChartInterface3.AddElement("Vanilla Retail", TUPKPI.totalVanillaRetailBackorders, pieChartColors[0]);
                pieChartInterface3.AddElement("Vanilla Scoop", TUPKPI.totalVanillaScoopBackorders, pieChartColors[1]);
                pieChartInterface3.AddElement("Chocolate Retail", TUPKPI.totalChocoRetailBackorders, pieChartColors[2]);
                pieChartInterface3.AddElement("Chocolate Scoop", TUPKPI.totalChocoScoopBackorders, pieChartColors[3]);

                pieChartInterface4.AddElement("Retail", TUPKPI.totalRetailBackorders, pieChartColors[0]);
                pieChartInterface4.AddElement("Scoop", TUPKPI.totalScoopBackorders, pieChartColors[1]);

                break;

            // PU needs no slices, because UpdateUI writes its values straight into the radial
            // circles.
            case ProductionType.PU:
                kpiTitle.text = "Production - Product Utilization";
                break;

            // Reached for NONE. It returns before previousType is written, so the next real type
            // is still treated as new.
            default:
                return;
        }

        previousType = type;
    }


    /// <summary>
    /// [Button] lets this run from the inspector. The branch is chosen by the runtime class of
    /// activeKPI, not by type, so SKU, COGS and Unit all take the first branch.
    /// </summary>
    [Button]
    protected override void UpdateUI()
    {
        if (activeKPI is ProductionCostsKPI)
        {
            ProductionCostsKPI costsKPI = (ProductionCostsKPI)activeKPI;

            if (costsKPI.displayProportions)
            {
                pieChartInterface.piechartMeshController.currentCanvas.EnableProportions();
            }
            else
            {
                pieChartInterface.piechartMeshController.currentCanvas.DisableProportions();
            }

            // Slices are updated by label, so these strings must match the ones passed to
            // AddElement in UpdateActiveKPI.
            pieChartInterface.ChangeElement("Chocolate Scoop", costsKPI.chocoScoopCost);
            pieChartInterface.ChangeElement("Vanilla Scoop", costsKPI.vanillaScoopCost);
            pieChartInterface.ChangeElement("Chocolate Retail", costsKPI.chocoRetailCost);
            pieChartInterface.ChangeElement("Vanilla Retail", costsKPI.vanillaRetailCost);

            // Unit totals print as they are, while the others are divided by 100000. A GetTotal of
            // 2500000 shows "Total Cost: $25.00", and 1234.5 under Unit shows "Total Cost:
            // $1234.50".
            float divisor = type == ProductionType.Unit ? 1 : 100000;

            this.totalCost.text = "Total Cost: $" + (costsKPI.GetTotal() / divisor).ToString("0.00");

            pieChartInterface.UpdateChart();
        }
        else if (activeKPI is ProductionUtilizationKPI)
        {
            ProductionUtilizationKPI utilizationKPI = (ProductionUtilizationKPI)activeKPI;

            // Utilization is a fraction, so 0.456 prints as "45.6". The same 0.456 becomes the
            // circle's fill amount, which Unity keeps between 0 and 1.
            scoopShift1.percentageTMP.text = (utilizationKPI.shift1ScoopUtilization * 100).ToString("F1");
            scoopShift2.percentageTMP.text = (utilizationKPI.shift2ScoopUtilization * 100).ToString("F1");
            scoopShift3.percentageTMP.text = (utilizationKPI.shift3ScoopUtilization * 100).ToString("F1");
            retailShift1.percentageTMP.text = (utilizationKPI.shift1RetailUtilization * 100).ToString("F1");
            retailShift2.percentageTMP.text = (utilizationKPI.shift2RetailUtilization * 100).ToString("F1");
            retailShift3.percentageTMP.text = (utilizationKPI.shift3RetailUtilization * 100).ToString("F1");
            noShiftRetail.percentageTMP.text = (utilizationKPI.totalRetailUtilization * 100).ToString("F1");
            noShiftScoop.percentageTMP.text = (utilizationKPI.totalScoopUtilization * 100).ToString("F1");

            scoopShift1.circleFillImage.fillAmount = utilizationKPI.shift1ScoopUtilization;
            scoopShift2.circleFillImage.fillAmount = utilizationKPI.shift2ScoopUtilization;
            scoopShift3.circleFillImage.fillAmount = utilizationKPI.shift3ScoopUtilization;
            retailShift1.circleFillImage.fillAmount = utilizationKPI.shift1RetailUtilization;
            retailShift2.circleFillImage.fillAmount = utilizationKPI.shift2RetailUtilization;
            retailShift3.circleFillImage.fillAmount = utilizationKPI.shift3RetailUtilization;
            noShiftRetail.circleFillImage.fillAmount = utilizationKPI.totalRetailUtilization;
            noShiftScoop.circleFillImage.fillAmount = utilizationKPI.totalScoopUtilization;

        } else if (activeKPI is UnrealizedProductionKPI)
        {
            UnrealizedProductionKPI unrealizedProductionKPI = (UnrealizedProductionKPI)activeKPI;
            
            // The two flags pick one of four charts. Shifts with flavor use chart 1 (12 slices),
            // shifts alone chart 2 (6), flavor alone chart 3 (4) and neither chart 4 (2). Only
            // that chart is updated and left active, and the other three are hidden.
            if (unrealizedProductionKPI.displayShifts)
            {
                if (unrealizedProductionKPI.displayByFlavor)
                {
                    pieChartInterface.ChangeElement("Chocolate Retail - Shift 1", unrealizedProductionKPI.shift1ChocoRetailBackorders);
                    pieChartInterface.ChangeElement("Chocolate Retail - Shift 2", unrealizedProductionKPI.shift2ChocoRetailBackorders);
                    pieChartInterface.ChangeElement("Chocolate Retail - Shift 3", unrealizedProductionKPI.shift3ChocoRetailBackorders);
                    pieChartInterface.ChangeElement("Vanilla Retail - Shift 1", unrealizedProductionKPI.shift1VanillaRetailBackorders);
                    pieChartInterface.ChangeElement("Vanilla Retail - Shift 2", unrealizedProductionKPI.shift2VanillaRetailBackorders);
                    pieChartInterface.ChangeElement("Vanilla Retail - Shift 3", unrealizedProductionKPI.shift3VanillaRetailBackorders);
                    pieChartInterface.ChangeElement("Vanilla Scoop - Shift 1", unrealizedProductionKPI.shift1VanillaScoopBackorders);
                    pieChartInterface.ChangeElement("Vanilla Scoop - Shift 2", unrealizedProductionKPI.shift2VanillaScoopBackorders);
                    pieChartInterface.ChangeElement("Vanilla Scoop - Shift 3", unrealizedProductionKPI.shift3VanillaScoopBackorders);
                    pieChartInterface.ChangeElement("Chocolate Scoop - Shift 1", unrealizedProductionKPI.shift1ChocoScoopBackorders);
                    pieChartInterface.ChangeElement("Chocolate Scoop - Shift 2", unrealizedProductionKPI.shift2ChocoScoopBackorders);
                    pieChartInterface.ChangeElement("Chocolate Scoop - Shift 3", unrealizedProductionKPI.shift3ChocoScoopBackorders);

                    pieChartInterface.gameObject.SetActive(true);
                    pieChartInterface2.gameObject.SetActive(false);
                    pieChartInterface3.gameObject.SetActive(false);
                    pieChartInterface4.gameObject.SetActive(false);
                    pieChartInterface.UpdateChart();
                } else
                {
                    Debug.Log("cash - non flavor");
                    pieChartInterface2.ChangeElement("Retail - Shift 1", unrealizedProductionKPI.shift1RetailBackorders);
                    pieChartInterface2.ChangeElement("Retail - Shift 2", unrealizedProductionKPI.shift2RetailBackorders);
                    pieChartInterface2.ChangeElement("Retail - Shift 3", unrealizedProductionKPI.shift3RetailBackorders);
                    pieChartInterface2.ChangeElement("Scoop - Shift 1", unrealizedProductionKPI.shift1ScoopBackorders);
                    pieChartInterface2.ChangeElement("Scoop - Shift 2", unrealizedProductionKPI.shift2ScoopBackorders);
                    pieChartInterface2.ChangeElement("Scoop - Shift 3", unrealizedProductionKPI.shift3ScoopBackorders);

                    pieChartInterface.gameObject.SetActive(false);
                    pieChartInterface2.gameObject.SetActive(true);
                    pieChartInterface3.gameObject.SetActive(false);
                    pieChartInterface4.gameObject.SetActive(false);
                    pieChartInterface2.UpdateChart();
                }
            }
            else
            {
                if (unrealizedProductionKPI.displayByFlavor)
                {
                    pieChartInterface3.ChangeElement("Vanilla Retail", unrealizedProductionKPI.totalVanillaRetailBackorders);
                    pieChartInterface3.ChangeElement("Vanilla Scoop", unrealizedProductionKPI.totalVanillaScoopBackorders);
                    pieChartInterface3.ChangeElement("Chocolate Retail", unrealizedProductionKPI.totalChocoRetailBackorders);
                    pieChartInterface3.ChangeElement("Chocolate Scoop", unrealizedProductionKPI.totalChocoScoopBackorders);

                    pieChartInterface.gameObject.SetActive(false);
                    pieChartInterface2.gameObject.SetActive(false);
                    pieChartInterface3.gameObject.SetActive(true);
                    pieChartInterface4.gameObject.SetActive(false);
                    pieChartInterface3.UpdateChart();
                }
                else {
                    pieChartInterface4.ChangeElement("Retail", unrealizedProductionKPI.totalRetailBackorders);
                    pieChartInterface4.ChangeElement("Scoop", unrealizedProductionKPI.totalScoopBackorders);

                    pieChartInterface.gameObject.SetActive(false);
                    pieChartInterface2.gameObject.SetActive(false);
                    pieChartInterface3.gameObject.SetActive(false);
                    pieChartInterface4.gameObject.SetActive(true);
                    pieChartInterface4.UpdateChart();
                }
            }

            // Only the unrealized branch rewrites the range here. For the other KPIs the label is
            // set by UpdateKPITimePeriod.
            System.DateTime Date = kpi.time.GetYesterday();
            int Days = kpi.time.GetDaysForAggregation(this.activeKPI.timePeriod, ref Date);
            System.DateTime endDate = Date.AddDays(Days);
            timeRange.text = Date.ToString("MMMM dd, yyyy") + " - " + endDate.ToString("MMMM dd, yyyy");
        } 
    }

    /// <summary>
    /// A plain cast with no offset, so UI index 1 selects TimePeriod value 1, and a value outside
    /// the enum passes through unchecked.
    /// </summary>
    public void UpdateKPITimePeriod(int periodByValue)
    {
        UpdateKPITimePeriod((TimePeriod)periodByValue);
    }

    public void UpdateKPITimePeriod(TimePeriod period)
    {
        // Written to both places: activeKPI's copy feeds the range in UpdateUI, and the field is
        // what ChangeKPI copies onto the next KPI.
        timePeriod = period;
        activeKPI.timePeriod = period;
        System.DateTime Date = kpi.time.GetYesterday();
        int Days = kpi.time.GetDaysForAggregation(period, ref Date);
        System.DateTime endDate = Date.AddDays(Days);
        timeRange.text = Date.ToString("MMMM dd, yyyy") + " - " + endDate.ToString("MMMM dd, yyyy");
        // Recomputes for the new period after the label has already been changed.
        UserUpdate();
    }

    // 0: SKU, 1: COGS, 2: Unit, 3: PU, 4: TUP
    public void ChangeKPI(int kpiIndex)
    {
        // Index follows the enum order shown in the comment above. The matching KPI is bound,
        // keeps the current period, and its title and slices are set up.
        activeKPI.updateEvent.RemoveListener(UpdateUI);
        // UpdateUI was detached from the old KPI first, because after the rebind below that object
        // can no longer be reached from here.
        this.type = (ProductionType)kpiIndex;
        BindActiveKPI();
        activeKPI.timePeriod = timePeriod;
        // While disabled, OnEnable subscribes the new KPI on re-enable, and adding here as well
        // would register UpdateUI twice.
        if (isActiveAndEnabled)
        {
            activeKPI.updateEvent.AddListener(UpdateUI);
        }
        // Runs after binding so its casts see the new KPI, and before UserUpdate so slices exist
        // when values arrive.
        UpdateActiveKPI();
        UserUpdate();
    }

    /// <summary>
    /// Checked with a type test, so with another KPI bound it only recomputes. The setters below
    /// have no check and need the matching KPI bound, or the cast throws InvalidCastException.
    /// </summary>
    public void SetDisplayProportions(bool val)
    {
        if (this.activeKPI is ProductionCostsKPI)
        {
            ((ProductionCostsKPI)activeKPI).displayProportions = val;
        }
        UserUpdate();
    }

    public void SetDisplayVanillaScoop(bool val)
    {
        ((ProductionCostsKPI)activeKPI).displayVanillaScoop = val;
        UserUpdate();
    }

    public void SetDisplayChocolateScoop(bool val)
    {
        ((ProductionCostsKPI)activeKPI).displayChocoScoop = val;
        UserUpdate();
    }

    public void SetDisplayChocolateRetail(bool val)
    {
        ((ProductionCostsKPI)activeKPI).displayChocoRetail = val;
        UserUpdate();
    }

    public void SetDisplayVanillaRetail(bool val)
    {
        ((ProductionCostsKPI)activeKPI).displayVanillaRetail = val;
        UserUpdate();
    }

    /// <summary>
    /// Needs the utilization KPI bound.
    /// </summary>
    public void SetDisplayScoop(bool val)
    {
        ((ProductionUtilizationKPI)activeKPI).displayScoop = val;
        UserUpdate();
    }


    public void SetDisplayRetail(bool val)
    {
        ((ProductionUtilizationKPI)activeKPI).displayRetail = val;
        UserUpdate();
    }

    /// <summary>
    /// Needs the unrealized production KPI bound; the flag chooses between the flavor and
    /// non-flavor charts in UpdateUI.
    /// </summary>
    public void SetDisplayFlavor(bool val)
    {
        ((UnrealizedProductionKPI)activeKPI).displayByFlavor = val;
        UserUpdate();
    }

    /// <summary>
    /// Both utilization and unrealized KPIs carry a displayShifts flag. For cost KPIs the value is
    /// dropped and only the recompute runs.
    /// </summary>
    public void SetDisplayShift(bool val)
    {
        if (this.activeKPI is ProductionUtilizationKPI)
        {
            ((ProductionUtilizationKPI)activeKPI).displayShifts = val;
        } 
        else if (this.activeKPI is UnrealizedProductionKPI)
        {
            ((UnrealizedProductionKPI)activeKPI).displayShifts = val;
        }
        UserUpdate();
    }

    /// <summary>
    /// Dispatches on the runtime class of activeKPI to its own recompute method, each fed kpi's
    /// plant and the TimeControl singleton, then has kpi refresh its stats. With any other class
    /// only UpdateStats runs. The display comes from UpdateUI when the KPI's update event fires.
    /// </summary>
    public void UserUpdate()
    {
        if (activeKPI is ProductionCostsKPI) {
            ((ProductionCostsKPI)activeKPI).UpdateCosts(this.kpi.plant, TimeControl.Instance);
        } else if (activeKPI is ProductionUtilizationKPI)
        {
            ((ProductionUtilizationKPI)activeKPI).UpdateUtilization(this.kpi.plant, TimeControl.Instance);
        } else if (activeKPI is UnrealizedProductionKPI)
        {
            ((UnrealizedProductionKPI)activeKPI).UpdateBackorders(this.kpi.plant, TimeControl.Instance);
        }
        this.kpi.UpdateStats();
    }
}
