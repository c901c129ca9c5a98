using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the supply-chain company. TimeControl calls it through the sim day: the beginning of the
/// day (records, store demand, distribution centres claim the day's orders), the four o'clock check
/// (truck arrivals at the centres, then the centres fill and ship the day's orders), the plant
/// shifts, and the end of the day (centre reorders, the plant fills and ships them, raw material
/// receipts and orders). It also holds the company's choices and the sampling helpers the sim uses.
/// </summary>
public class SLGameController : MonoBehaviour
{
    public TimeControl time;
    public ManufacturingPlant plant;
    public List<DistributionCenter> DCs = new List<DistributionCenter>();
    public List<Market> markets = new List<Market>();
    public ShortestPathFinder pathFinder;
    public SetupMaster setupMaster;
    public GameObject gameEnd;

    [Header("Raw material suppliers (material and land mass)")]
    public RawMaterialSupplier RM1LM1;
    public RawMaterialSupplier RM1LM2;
    public RawMaterialSupplier RM2LM1;
    public RawMaterialSupplier RM2LM3;
    public RawMaterialSupplier RM3LM3;

    [Header("Marketing strategy")]
    public bool servesChocolate = true;
    public bool servesVanilla = true;
    public bool servesScoop = true;
    public bool servesRetail = true;
    /// <summary>Fraction of the market the company holds, e.g. 0.1.</summary>
    public float marketShare;
    /// <summary>Population of the open markets, in millions.</summary>
    public float population;

    [Header("Counters")]
    public int scoopOrderNum;
    public int retailOrderNum;
    public int inboundShipmentNum;
    public int outboundShipmentNum;

    [Header("All store orders, by flavour and channel")]
    public List<StoreOrder> chocoScoopOrders = new List<StoreOrder>();
    public List<StoreOrder> vanillaScoopOrders = new List<StoreOrder>();
    public List<StoreOrder> chocoRetailOrders = new List<StoreOrder>();
    public List<StoreOrder> vanillaRetailOrders = new List<StoreOrder>();

    /// <summary>
    /// Starts the game with the choices made in setup: routes, opening stock, service, then the
    /// first day's process, and lets the clock run.
    /// </summary>
    public void Setup()
    {
        if (pathFinder != null)
        {
            pathFinder.InitializeNeighborDistances();
            pathFinder.FindShortestPaths();
        }

        for (int i = 0; i < DCs.Count; i++)
        {
            if (DCs[i].open)
                DCs[i].InitializeRecords();
        }

        UpdateService();
        BeginningOfDayProcess();
        time.loaded = true;
    }

    /// <summary>
    /// Centres serve what their open markets need; population is that of the open markets.
    /// </summary>
    public void UpdateService()
    {
        for (int i = 0; i < DCs.Count; i++)
            DCs[i].UpdateService();

        population = 0;
        for (int i = 0; i < markets.Count; i++)
        {
            if (markets[i].open)
                population += markets[i].population;
        }
    }

    /// <summary>
    /// Today's plant records, dairy deliveries, the stores' orders (scoop shops order a week's
    /// demand on Sundays, retailers a third of a week on Mondays, Wednesdays and Fridays), and each
    /// open centre claims the orders of its markets dated today. Resumes the clock, which
    /// TimeControl paused for the day's processing.
    /// </summary>
    public void BeginningOfDayProcess()
    {
        plant.InstantiatePlantRecords();
        plant.InstantiateRawMaterialRecords();
        plant.DairyOrderReceipt(plant.halfAndHalf);
        plant.DairyOrderReceipt(plant.heavyCream);

        int wkday = time.wkday;
        for (int i = 0; i < markets.Count; i++)
        {
            Market market = markets[i];
            if (!market.open)
                continue;

            if (servesScoop && market.servesScoop && wkday == 1)
            {
                IceCreamStore store = market.scoopShop;
                if (servesChocolate && market.servesChocolate)
                    store.GenerateDemand(Flavor.Chocolate, store.chocoOrders, chocoScoopOrders, ref store.chocoDailyDemand, store.scoopBaseDemand, store.chocoShare);
                if (servesVanilla && market.servesVanilla)
                    store.GenerateDemand(Flavor.Vanilla, store.vanillaOrders, vanillaScoopOrders, ref store.vanillaDailyDemand, store.scoopBaseDemand, store.vanillaShare);
            }

            if (servesRetail && market.servesRetail && (wkday == 2 || wkday == 4 || wkday == 6))
            {
                IceCreamStore store = market.retailer;
                if (servesChocolate && market.servesChocolate)
                    store.GenerateDemand(Flavor.Chocolate, store.chocoOrders, chocoRetailOrders, ref store.chocoDailyDemand, store.retailBaseDemand, store.chocoShare);
                if (servesVanilla && market.servesVanilla)
                    store.GenerateDemand(Flavor.Vanilla, store.vanillaOrders, vanillaRetailOrders, ref store.vanillaDailyDemand, store.retailBaseDemand, store.vanillaShare);
            }
        }

        for (int i = 0; i < DCs.Count; i++)
        {
            DistributionCenter dc = DCs[i];
            if (!dc.open)
                continue;
            dc.GetApplicableScoopOrders(chocoScoopOrders, dc.chocoScoopOrders);
            dc.GetApplicableScoopOrders(vanillaScoopOrders, dc.vanillaScoopOrders);
            dc.GetApplicableScoopOrders(chocoRetailOrders, dc.chocoRetailOrders);
            dc.GetApplicableScoopOrders(vanillaRetailOrders, dc.vanillaRetailOrders);
        }

        time.processPaused = false;
    }

    /// <summary>
    /// At four in the morning the trucks due today reach the centres (or wait in detention), then
    /// each open centre fills today's orders, then its backorders, and ships to its markets.
    /// </summary>
    public void FourHourCheck()
    {
        for (int i = 0; i < DCs.Count; i++)
        {
            DistributionCenter dc = DCs[i];
            if (!dc.open)
                continue;

            dc.CheckTruckLoads(dc.inboundShipments);
            dc.ProcessDetentionQueue();

            dc.InventoryManagement(dc.chocoScoopOrders, dc.chocoScoopInventory, true);
            dc.InventoryManagement(dc.vanillaScoopOrders, dc.vanillaScoopInventory, true);
            dc.InventoryManagement(dc.chocoRetailOrders, dc.chocoRetailInventory, true);
            dc.InventoryManagement(dc.vanillaRetailOrders, dc.vanillaRetailInventory, true);

            dc.UpdateBackorders(dc.chocoScoopInventory, dc.chocoScoopOrders, ShopType.ScoopShop, Flavor.Chocolate, 100);
            dc.UpdateBackorders(dc.vanillaScoopInventory, dc.vanillaScoopOrders, ShopType.ScoopShop, Flavor.Vanilla, 100);
            dc.UpdateBackorders(dc.chocoRetailInventory, dc.chocoRetailOrders, ShopType.Retailer, Flavor.Chocolate, 125);
            dc.UpdateBackorders(dc.vanillaRetailInventory, dc.vanillaRetailOrders, ShopType.Retailer, Flavor.Vanilla, 125);

            dc.FulfillOrders(dc.chocoScoopOrders, dc.vanillaScoopOrders, dc.outboundScoopShipments, ShopType.ScoopShop, 100, ref outboundShipmentNum);
            dc.FulfillOrders(dc.chocoRetailOrders, dc.vanillaRetailOrders, dc.outboundRetailShipments, ShopType.Retailer, 125, ref outboundShipmentNum);
        }
    }

    /// <summary>
    /// Runs shift 1, 2 or 3 of today's production schedule on both lines (scoopShifts and
    /// retailShifts hold one production day per weekday, Sunday first).
    /// </summary>
    public void PlantShift(int shiftNum)
    {
        RunShift(ShopType.ScoopShop, plant.scoopShifts, shiftNum, plant.minScp, plant.maxScp);
        RunShift(ShopType.Retailer, plant.retailShifts, shiftNum, plant.minRtl, plant.maxRtl);
    }

    private void RunShift(ShopType type, ProductionDay[] schedule, int shiftNum, int minQuantity, int maxQuantity)
    {
        if (schedule == null || schedule.Length < time.wkday)
            return;
        ProductionDay prodDay = schedule[time.wkday - 1];
        if (prodDay == null || prodDay.shifts == null || prodDay.shifts.Length < shiftNum)
            return;
        plant.ReplenishGoods(type, prodDay.shifts[shiftNum - 1], prodDay, minQuantity, maxQuantity);
    }

    /// <summary>
    /// A shift's output and material use are in the records; the plant's pallet counts are brought
    /// up to date.
    /// </summary>
    public void PlantEndOfShift()
    {
        plant.GetCurrentFGPallets();
        plant.GetCurrentRMPallets();
    }

    /// <summary>
    /// At the end of the day each open centre reorders what fell to its reorder point, the plant
    /// fills those orders and its backorders and ships the trucks, raw materials due today are
    /// received, and the plant orders what fell to its reorder points.
    /// </summary>
    public void EndOfDayUpdate()
    {
        List<DistributionCenter> openDCs = DCs.FindAll(x => x.open);

        foreach (DistributionCenter dc in openDCs)
        {
            dc.ReplenishGoods(dc.chocoScoopInventory, dc.chocoScoopReplenish, dc.chocoScoopReorderPoint, dc.chocoScoopReorderQuantity);
            dc.ReplenishGoods(dc.vanillaScoopInventory, dc.vanillaScoopReplenish, dc.vanillaScoopReorderPoint, dc.vanillaScoopReorderQuantity);
            dc.ReplenishGoods(dc.chocoRetailInventory, dc.chocoRetailReplenish, dc.chocoRetailReorderPoint, dc.chocoRetailReorderQuantity);
            dc.ReplenishGoods(dc.vanillaRetailInventory, dc.vanillaRetailReplenish, dc.vanillaRetailReorderPoint, dc.vanillaRetailReorderQuantity);
        }

        // Every centre's orders are filled from today's stock before any backorder is taken from
        // tomorrow's, since each fill copies today's balance into tomorrow's record.
        foreach (DistributionCenter dc in openDCs)
        {
            plant.UpdateInventory(dc.chocoScoopReplenish, plant.chocoScoopRecords, Flavor.Chocolate, ShopType.ScoopShop);
            plant.UpdateInventory(dc.vanillaScoopReplenish, plant.vanillaScoopRecords, Flavor.Vanilla, ShopType.ScoopShop);
            plant.UpdateInventory(dc.chocoRetailReplenish, plant.chocoRetailRecords, Flavor.Chocolate, ShopType.Retailer);
            plant.UpdateInventory(dc.vanillaRetailReplenish, plant.vanillaRetailRecords, Flavor.Vanilla, ShopType.Retailer);
        }

        foreach (DistributionCenter dc in openDCs)
        {
            plant.ProcessBackorders(dc.chocoScoopReplenish, plant.chocoScoopRecords, Flavor.Chocolate, ShopType.ScoopShop);
            plant.ProcessBackorders(dc.vanillaScoopReplenish, plant.vanillaScoopRecords, Flavor.Vanilla, ShopType.ScoopShop);
            plant.ProcessBackorders(dc.chocoRetailReplenish, plant.chocoRetailRecords, Flavor.Chocolate, ShopType.Retailer);
            plant.ProcessBackorders(dc.vanillaRetailReplenish, plant.vanillaRetailRecords, Flavor.Vanilla, ShopType.Retailer);
        }

        foreach (DistributionCenter dc in openDCs)
            plant.FulfillOrders(dc);

        plant.CheckForReceipts();
        plant.OrderDairyMaterial(plant.halfAndHalf);
        plant.OrderDairyMaterial(plant.heavyCream);
        plant.OrderRawMaterials();
    }

    /// <summary>
    /// Opens and expands the centres whose dates are today.
    /// </summary>
    public void ProcessDCChanges()
    {
        for (int i = 0; i < DCs.Count; i++)
            DCs[i].ProcessChanges();
    }

    /// <summary>
    /// On the first day of a quarter the service and the population served are brought up to
    /// date.
    /// </summary>
    public void QuarterlyUpdate()
    {
        UpdateService();
    }

    /// <summary>
    /// Cost of all capacity bought up to the end of the period: the plant's finished-goods, raw
    /// material and production line expansions and the open centres' expansions.
    /// </summary>
    public int GetAllNewEquipmentCost(TimePeriod timePeriod)
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);
        DateTime endingDay = startingDay.AddDays(days);

        int cost = GetEquipmentCost(plant.expandFGDates, endingDay);
        cost += GetEquipmentCost(plant.expandRMDates, endingDay);
        cost += GetEquipmentCost(plant.expandScoopProdDates, endingDay);
        cost += GetEquipmentCost(plant.expandRetailProdDates, endingDay);
        for (int i = 0; i < DCs.Count; i++)
        {
            if (DCs[i].open)
                cost += GetEquipmentCost(DCs[i].expandDCDates, endingDay);
        }
        return cost;
    }

    private static int GetEquipmentCost(List<ExpandEvent> expandEvents, DateTime endingDay)
    {
        int cost = 0;
        for (int i = 0; i < expandEvents.Count; i++)
        {
            if (DateTime.Compare(expandEvents[i].date, endingDay) < 0)
                cost += expandEvents[i].cost;
        }
        return cost;
    }

    #region Arithmetic and sampling

    /// <summary>
    /// a - b, floored at 0.
    /// </summary>
    public static int SubtractNoNegative(int a, int b)
    {
        return Math.Max(0, a - b);
    }

    /// <summary>
    /// Picks one of values, each with the chance its weight has of the weights' sum.
    /// </summary>
    public static int GetDiscreteValue(float[] weights, int[] values)
    {
        if (values == null || values.Length == 0)
            return 0;

        float total = 0;
        for (int i = 0; i < values.Length && i < weights.Length; i++)
            total += weights[i];

        float pick = UnityEngine.Random.value * total;
        for (int i = 0; i < values.Length && i < weights.Length; i++)
        {
            pick -= weights[i];
            if (pick <= 0)
                return values[i];
        }
        return values[values.Length - 1];
    }

    /// <summary>
    /// How many of n units are left when each is lost with chance p: n less a binomial draw. The
    /// plant's orders use it for what ships of an order (lost to the fill rate), what survives the
    /// trip and what passes the supplier's quality. Large n use the normal approximation, rounded
    /// and kept within 0..n.
    /// </summary>
    public static int BinomialSample(int n, float p)
    {
        if (n <= 0)
            return 0;
        if (p <= 0)
            return n;
        if (p >= 1)
            return 0;

        int lost;
        if (n <= 1000)
        {
            lost = 0;
            for (int i = 0; i < n; i++)
            {
                if (UnityEngine.Random.value < p)
                    lost++;
            }
        }
        else
        {
            double mean = n * (double)p;
            double sd = Math.Sqrt(mean * (1 - p));
            double sample = RandomFromDistribution.RandomNormalDistribution((float)mean, (float)sd);
            lost = (int)Math.Max(0, Math.Min(n, Math.Round(sample)));
        }
        return n - lost;
    }

    /// <summary>
    /// A sample of the triangular distribution over three points: the lowest and highest are its
    /// ends and the middle one is its peak, e.g. (2, 9, 4) peaks at 4 between 2 and 9.
    /// </summary>
    public static float TriangleSample(float min, float max, float mode)
    {
        float[] points = { min, max, mode };
        Array.Sort(points);
        float a = points[0], c = points[1], b = points[2];
        if (b <= a)
            return a;

        float u = UnityEngine.Random.value;
        float f = (c - a) / (b - a);
        if (u < f)
            return a + Mathf.Sqrt(u * (b - a) * (c - a));
        return b - Mathf.Sqrt((1 - u) * (b - a) * (b - c));
    }

    /// <summary>
    /// One of two modes: the first with chance p, else the second.
    /// </summary>
    public static float BimodalSample(float first, float second, float p)
    {
        return UnityEngine.Random.value < p ? first : second;
    }

    #endregion
}
