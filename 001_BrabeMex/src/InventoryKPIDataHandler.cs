/*
 * Drives one inventory line chart in one of three modes chosen by type: raw material, plant
 * finished goods or distribution center. Awake builds that mode's lines and wires its dropdowns,
 * Start applies the initial selection, and OnEnable subscribes UpdateUI to the matching KPI set's
 * event. Dropdown changes write the selection into that KPI set and ask it to recompute. UpdateUI
 * then fills each line from the set's series over a trailing 365-day window, updates the date
 * range, and pins a value label to the end of each line.
 */
using System;
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class InventoryKPIDataHandler : AbstractKPIDataHandler<InventoryKPI>
{
    #region Line Chart
    public LineChart lineChart;
    /// <summary>
    /// Which lines exist depends on type: RM creates ipos, rop, boh and ss; FG creates boh, ss and
    /// backOrders; DC creates all five. Each mode's Update method touches only the lines its Init
    /// created.
    /// </summary>
    LineChart.Line iposLine, ropLine, bohLine, ssLine, backOrdersLine;
    #endregion

    #region Colors
    public Color iposColor, ropColor, bohColor, ssColor, backOrderColor;
    #endregion

    #region Labels
    public TextMeshProUGUI bohLabel, ropLabel, iposLabel, ssLabel, backOrdersLabel;
    /// <summary>
    /// Added to each line colour for its legend label, raising each RGB channel by 0.3 and leaving
    /// alpha unchanged, e.g. (0.5, 0.2, 0.2, 1) becomes (0.8, 0.5, 0.5, 1).
    /// </summary>
    private Color addColor = new Color(.3f, .3f, .3f, 0);
    #endregion
    #region TMPs
    public TextMeshProUGUI tmpValBoh, tmpValRop, tmpValPos, tmpValSS, tmpValBackOrders;    
    /// <summary>
    /// Local-space shift from a line's last vertex to its value label: 0.05 along x and -0.05 along
    /// z.
    /// </summary>
    Vector3 zOffset = new Vector3(.05f, 0, -.05f);
    #endregion

    #region Date
    public TextMeshProUGUI startDateTMP, endDateTMP;
    #endregion

    #region Dropdown
    public TMP_Dropdown rawMaterialDropdown, skuDropdown, flavorDropdown, dcDropdown;
    #endregion

    #region DCs
    /// <summary>
    /// Filled by InitDC in the unsorted order FindObjectsByType returns; dropdown indices and dcTMP
    /// slots follow this same order.
    /// </summary>
    DistributionCenter[] dcs;
    public TextMeshProUGUI[] dcTMP;
    #endregion

    public enum Type
    {
        RM,
        FG,
        DC
    }
    public Type type;

    private void Awake()
    {
        // Lines are built in Awake so they already exist when OnEnable subscribes UpdateUI and
        // when Start requests the first stats.
        base.Awake();

        switch (type)
        {
            case Type.RM:
                InitRM();
                break;
            case Type.FG:
                InitFG();
                break;
            case Type.DC:
                InitDC();
                break;
        }
    }
    private void Start()
    {
        tmpValPos.color = iposColor;
        tmpValBoh.color = bohColor;
        tmpValSS.color = ssColor;
        tmpValRop.color = ropColor;
        tmpValBackOrders.color = backOrderColor;

        tmpValPos.color = iposColor;
        tmpValBoh.color = bohColor;
        tmpValSS.color = ssColor;
        tmpValRop.color = ropColor;
        tmpValBackOrders.color = backOrderColor;

        // FG and DC share ChangeFGSKU, which picks plantFGSet or dcKpiSet from type; RM starts on
        // heavy cream, which puts the axis in weight.
        switch (type)
        {
            case Type.RM:
                ChangeRM(RawMaterial.HeavyCream);
                break;
            case Type.FG:
                ChangeFGSKU();
                break;
            case Type.DC:
                ChangeFGSKU();
                break;
        }
    }
    private void OnEnable()
    {
        // Each mode listens to its own KPI set's event; OnDisable removes the same listener so a
        // disabled chart is not redrawn.
        switch (type)
        {
            case Type.RM:
                kpi.rmKpiSet.updateRMGraph.AddListener(UpdateUI);
                break;
            case Type.FG:
                kpi.plantFGSet.updateGraph.AddListener(UpdateUI);
                break;
            case Type.DC:
                kpi.dcKpiSet.updateGraph.AddListener(UpdateUI);
                break;
        }
    }

    private void OnDisable()
    {
        switch (type)
        {
            case Type.RM:
                kpi.rmKpiSet.updateRMGraph.RemoveListener(UpdateUI);
                break;
            case Type.FG:
                kpi.plantFGSet.updateGraph.RemoveListener(UpdateUI);
                break;
            case Type.DC:
                kpi.dcKpiSet.updateGraph.RemoveListener(UpdateUI);
                break;
        }
    }

    #region Init Stats
    private void InitRM()
    {
        //Init Lines
        iposLine = lineChart.CreateNewLine();
        iposLine.color = iposColor;
        iposLabel.color = iposColor + addColor;

        ropLine = lineChart.CreateNewLine();
        ropLine.color = ropColor;
        ropLabel.color = ropColor + addColor;

        bohLine = lineChart.CreateNewLine();
        bohLine.color = bohColor;
        bohLabel.color = bohColor + addColor;

        ssLine = lineChart.CreateNewLine();
        ssLine.color = ssColor;
        ssLabel.color = ssColor + addColor;

        //Init Dropdown
        rawMaterialDropdown.onValueChanged.AddListener(OnUserChangeRM);      
    }
    private void InitFG()
    {
        //Init Lines
        bohLine = lineChart.CreateNewLine();
        bohLine.color = bohColor;
        bohLabel.color = bohColor + addColor;

        ssLine = lineChart.CreateNewLine();
        ssLine.color = ssColor;
        ssLabel.color = ssColor + addColor;

        backOrdersLine = lineChart.CreateNewLine();
        backOrdersLine.color = backOrderColor;
        backOrdersLabel.color = backOrderColor+addColor;

        //Init Dropdowns
        kpi.plantFGSet.type = ShopType.ScoopShop;
        kpi.plantFGSet.flavor = Flavor.Chocolate;
        skuDropdown.onValueChanged.AddListener(OnUserChangeSKU);
        flavorDropdown.onValueChanged.AddListener(OnUserChangeFlavor);
    }

    private void InitDC()
    {
        //Init Lines
        iposLine = lineChart.CreateNewLine();
        iposLine.color = iposColor;
        iposLabel.color = iposColor + addColor;

        ropLine = lineChart.CreateNewLine();
        ropLine.color = ropColor;
        ropLabel.color = ropColor + addColor;

        bohLine = lineChart.CreateNewLine();
        bohLine.color = bohColor;
        bohLabel.color = bohColor + addColor;

        ssLine = lineChart.CreateNewLine();
        ssLine.color = ssColor;
        ssLabel.color = ssColor + addColor;

        backOrdersLine = lineChart.CreateNewLine();
        backOrdersLine.color = backOrderColor;
        backOrdersLabel.color = backOrderColor + addColor;

        //Init Dropdowns
        kpi.dcKpiSet.type = ShopType.ScoopShop;
        kpi.dcKpiSet.flavor = Flavor.Chocolate;
        // Index 2 of the returned array becomes the default DC, so at least three
        // DistributionCenter objects must be present; SetDC falls back to the same index.
        dcs = FindObjectsByType(typeof(DistributionCenter), FindObjectsSortMode.None) as DistributionCenter[];
        kpi.dcKpiSet.dc = dcs[2];

        for (int m = 0; m < dcs.Length; m++)
        {
            // dcTMP needs at least as many entries as there are DCs.
            dcTMP[m].text = dcs[m].gameObject.name;
        }

        skuDropdown.onValueChanged.AddListener(OnUserChangeSKU);
        flavorDropdown.onValueChanged.AddListener(OnUserChangeFlavor);
        dcDropdown.onValueChanged.AddListener(SetDC);
    }
    #endregion

    #region User Change
    public void OnUserChangeRM(int val)
    {
        // The dropdown index is cast straight to the enum, so option order must match
        // RawMaterial's underlying values from 0 upward.
        RawMaterial userSelected = (RawMaterial)val;
        kpi.rmKpiSet.rawMaterial = userSelected;
        ChangeRM(userSelected);
    }

    public void OnUserChangeSKU(int val)
    {
        // As with raw materials, option order must match ShopType's underlying values;
        // OnUserChangeFlavor does the same with Flavor.
        ShopType userSelected = (ShopType)val;
        // Any mode other than FG writes to the DC set; in the shown code only FG and DC register
        // this listener.
        if (type == Type.FG)
        {
            kpi.plantFGSet.type = userSelected;
        }
        else
        {
            kpi.dcKpiSet.type = userSelected;
        }
        ChangeFGSKU();
    }

    public void OnUserChangeFlavor(int val)
    {
        Flavor userSelected = (Flavor)val;
        if (type == Type.FG)
        {
            kpi.plantFGSet.flavor = userSelected;
        }
        else
        {
            kpi.dcKpiSet.flavor = userSelected;
        }
        ChangeFGSKU();
    }
    public void OnUserChangeDC(int val)
    {        
    }

    #endregion 

    #region KPI Set Changes
    public void ChangeRM(RawMaterial rm)
    {
        // Heavy cream and half-and-half are charted by weight, every other raw material in
        // pallets.
        if (rm == RawMaterial.HeavyCream || rm == RawMaterial.HalfAndHalf)
        {
            lineChart.yAxisLabel = "Weight (cwt)";
        }
        else
        {
            lineChart.yAxisLabel = "Pallets";
        }

        kpi.rmKpiSet.ChangeRawMaterial();
    }

    public void ChangeFGSKU()
    {
        ShopType shop = type == Type.FG ? kpi.plantFGSet.type : kpi.dcKpiSet.type;

        // A ShopType other than these two leaves the axis label as it was.
        switch (shop)
        {
            case ShopType.ScoopShop:
                lineChart.yAxisLabel = "2.5-Gallon Buckets";
                lineChart.yAxisLabelTmp.text = "2.5-Gallon Buckets";
                break;
            case ShopType.Retailer:
                lineChart.yAxisLabel = "16-Pint Cases";
                lineChart.yAxisLabelTmp.text = "16-Pint Cases";
                break;
        }

        if (type == Type.FG)
        {
            kpi.plantFGSet.ChangeSKU();
            kpi.plantFGSet.UpdateStats();
        }
        else
        {
            kpi.dcKpiSet.ChangeSKU();
            kpi.dcKpiSet.UpdateStats();
        }
    }    
    #endregion

    /// <summary>
    /// Days elapsed minus 365, negative during the first year. UpdateUI sets it before the mode's
    /// Update method runs, because UpdateLine reads it for the x offset.
    /// </summary>
    private int _daysElapsedAdjusted;
    #region Update Methods    
    protected override void UpdateUI()
    {
        // The chart covers a trailing 365-day window: with daysElapsed 400, adjusted is 35 and the
        // start date is StartDate plus 35 days; with daysElapsed 200, Max(0, -165) is 0 and the
        // start date stays StartDate.
        _daysElapsedAdjusted = kpi.time.daysElapsed - 365;
        var dayStart = Mathf.Max(0, kpi.time.daysElapsed - 365) <= 0 ? kpi.time.StartDate : kpi.time.StartDate.AddDays(_daysElapsedAdjusted);

        startDateTMP.text = dayStart.ToString("MMMM dd, yyyy");
        endDateTMP.text = kpi.time.GetDate().ToString("MMMM dd, yyyy");

        switch (type)
        {
            case Type.RM:
                UpdateRM();
                break;
            case Type.FG:
                UpdateFG();
                break;
            case Type.DC:
                UpdateDC();
                break;
        }

        // Called only after every line of the current mode has its new points.
        lineChart.UpdateChart();
    }

    public void UpdateKPITimePeriod(int periodByValue)
    {

    }

    public void UpdateSSTimePeriod(int periodByValue)
    {
        // Same offset as the customer-service dropdown: index 0 maps to the TimePeriod with
        // underlying value 2. The period goes to both the RM and plant FG sets, and only the RM
        // set is recomputed here.
        TimePeriod time = (TimePeriod)(periodByValue + 2);
        kpi.rmKpiSet.rmSafetyStockPeriod = time;
        kpi.plantFGSet.safetyStockPeriod = time;
        kpi.rmKpiSet.UpdateStats();
    }

    public void UpdateBackordersTimePeriod(int periodByValue)
    {
        kpi.rmKpiSet.UpdateStats();
    }

    public void UserUpdate()
    {
        
    }

    #endregion

    private void UpdateRM()
    {
        UpdateLine(iposLine, kpi.rmKpiSet.rmIpos);
        UpdateLine(bohLine, kpi.rmKpiSet.rmBoh);
        UpdateLine(ssLine, kpi.rmKpiSet.rmSafetyStock);
        UpdateLine(ropLine, kpi.rmKpiSet.rmRop);

        // Each value label shows the latest y, taken from the last point of its line; the Count
        // checks avoid indexing an empty series.
        if (iposLine.points.Count > 0)
            tmpValPos.text = (iposLine.points[iposLine.points.Count - 1].coordinate.y).ToString();

        if (bohLine.points.Count > 0)
            tmpValBoh.text = (bohLine.points[bohLine.points.Count - 1].coordinate.y).ToString();

        if (ssLine.points.Count > 0)
            tmpValSS.text = ssLine.points[ssLine.points.Count - 1].coordinate.y.ToString();

        if (ropLine.points.Count > 0)
            tmpValRop.text = ropLine.points[ropLine.points.Count - 1].coordinate.y.ToString();

        // Labels move to the last vertex the line's renderer holds, plus zOffset; positionCount
        // guards against a renderer with no vertices.
        if (iposLine.renderer.positionCount > 0)
            tmpValPos.transform.localPosition = iposLine.renderer.GetPosition(iposLine.renderer.positionCount - 1) + zOffset;

        if (bohLine.renderer.positionCount > 0)
            tmpValBoh.transform.localPosition = bohLine.renderer.GetPosition(bohLine.renderer.positionCount - 1) + zOffset;

        if (ssLine.renderer.positionCount > 0)
            tmpValSS.transform.localPosition = ssLine.renderer.GetPosition(ssLine.renderer.positionCount - 1) + zOffset;

        if (ropLine.renderer.positionCount > 0)
            tmpValRop.transform.localPosition = ropLine.renderer.GetPosition(ropLine.renderer.positionCount - 1) + zOffset;
    }

    private void UpdateLine(LineChart.Line line, List<int> pointList)
    {
        // Rebuilds the whole point list from the series on each call. x is the window start
        // (adjusted days, floored at 0) plus floor(index * 0.5), so two samples share each day:
        // with adjusted 35, indices 0 and 1 land on 35 and index 5 on 37. y is the stored integer,
        // and each point gets an empty label.
        line.points = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(
                    pointList,
                    (yVal, index) => new LineChart.Point(line, (_daysElapsedAdjusted >= 0 ? _daysElapsedAdjusted : 0) + Mathf.Floor(index * .5f), yVal, "")));

        int num = line.points.Count;

        if (num == 0)
        {
            return;
        }
    }

    private void UpdateFG()
    {
        UpdateLine(bohLine, kpi.plantFGSet.boh);
        UpdateLine(ssLine, kpi.plantFGSet.safetyStock);
        UpdateLine(backOrdersLine, kpi.plantFGSet.backOrders);

        // Same labelling as UpdateRM, for the three FG lines.
        if (bohLine.points.Count > 0)
            tmpValBoh.text = (bohLine.points[bohLine.points.Count - 1].coordinate.y).ToString();

        if (ssLine.points.Count > 0)
            tmpValSS.text = ssLine.points[ssLine.points.Count - 1].coordinate.y.ToString();

        if (backOrdersLine.points.Count > 0)
            tmpValBackOrders.text = backOrdersLine.points[backOrdersLine.points.Count - 1].coordinate.y.ToString();

        if (bohLine.renderer.positionCount > 0)
            tmpValBoh.transform.localPosition = bohLine.renderer.GetPosition(bohLine.renderer.positionCount - 1) + zOffset;

        if (ssLine.renderer.positionCount > 0)
            tmpValSS.transform.localPosition = ssLine.renderer.GetPosition(ssLine.renderer.positionCount - 1) + zOffset;

        if (backOrdersLine.renderer.positionCount > 0)
            tmpValBackOrders.transform.localPosition = backOrdersLine.renderer.GetPosition(backOrdersLine.renderer.positionCount - 1) + zOffset;

    }

    private void UpdateDC()
    {
        // DC mode fills all five lines, then labels each one as UpdateRM does.
        UpdateLine(iposLine, kpi.dcKpiSet.ipos);
        UpdateLine(bohLine, kpi.dcKpiSet.boh);
        UpdateLine(ssLine, kpi.dcKpiSet.safetyStock);
        UpdateLine(backOrdersLine, kpi.dcKpiSet.backOrders);
        UpdateLine(ropLine, kpi.dcKpiSet.rop);

        if (iposLine.points.Count > 0)
            tmpValPos.text = (iposLine.points[iposLine.points.Count - 1].coordinate.y).ToString();

        if (bohLine.points.Count > 0)
            tmpValBoh.text = (bohLine.points[bohLine.points.Count - 1].coordinate.y).ToString();

        if (ssLine.points.Count > 0)
            tmpValSS.text = ssLine.points[ssLine.points.Count - 1].coordinate.y.ToString();

        if (ropLine.points.Count > 0)
            tmpValRop.text = ropLine.points[ropLine.points.Count - 1].coordinate.y.ToString();

        if (backOrdersLine.points.Count > 0)
            tmpValBackOrders.text = backOrdersLine.points[backOrdersLine.points.Count - 1].coordinate.y.ToString();

        if (iposLine.renderer.positionCount > 0)
            tmpValPos.transform.localPosition = iposLine.renderer.GetPosition(iposLine.renderer.positionCount - 1) + zOffset;

        if (bohLine.renderer.positionCount > 0)
            tmpValBoh.transform.localPosition = bohLine.renderer.GetPosition(bohLine.renderer.positionCount - 1) + zOffset;

        if (ssLine.renderer.positionCount > 0)
            tmpValSS.transform.localPosition = ssLine.renderer.GetPosition(ssLine.renderer.positionCount - 1) + zOffset;

        if (ropLine.renderer.positionCount > 0)
            tmpValRop.transform.localPosition = ropLine.renderer.GetPosition(ropLine.renderer.positionCount - 1) + zOffset;

        if (backOrdersLine.renderer.positionCount > 0)
            tmpValBackOrders.transform.localPosition = backOrdersLine.renderer.GetPosition(backOrdersLine.renderer.positionCount - 1) + zOffset;

    }

    public void SetDC(int val)
    {
        // Indices past the found DCs are ignored.
        if(val < dcs.Length) { 
            if(dcs[val].open)
            {
                kpi.dcKpiSet.dc = dcs[val];
                kpi.dcKpiSet.ChangeSKU();
                kpi.dcKpiSet.UpdateStats();
            }
            else
            {
                // A closed DC is not selected, and the dropdown goes back to index 2, the default
                // from InitDC. Assigning value raises onValueChanged when it differs, which calls
                // SetDC again with 2.
                dcDropdown.value = 2;
            }
            
        }
    }
}
