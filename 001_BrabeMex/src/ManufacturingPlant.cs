using System;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// All dates come from controller.time, so each call works on the day that clock currently reports.
/// The component also needs an SLLocation on its own GameObject, which Start reads.
/// </summary>
public class ManufacturingPlant : MonoBehaviour
{
    /// <summary>
    /// Filled in Start. FulfillOrders searches its ShortestPaths for each distribution center, and
    /// the raw-material order methods use it as the end point of the final transit leg.
    /// </summary>
    [HideInInspector] public SLLocation location;

    /// <summary>
    /// Finished-goods balances per flavor and shop type, one record per date, appended in date
    /// order. GetCurrentFGPallets, ProcessBackorders and FinishProduction treat the last element as
    /// the current day, so each list needs at least one record from InstantiatePlantRecords before
    /// those run.
    /// </summary>
    [Header("Plant Records")]
    public List<PlantRecord> chocoScoopRecords;
    public List<PlantRecord> vanillaScoopRecords;
    public List<PlantRecord> chocoRetailRecords;
    public List<PlantRecord> vanillaRetailRecords;
    /// <summary>
    /// One entry per distribution center per FulfillOrders call. The next day's call looks up
    /// yesterday's entry for the same center to carry its unshipped leftover units forward.
    /// </summary>
    public List<PlantShipmentRecord> shipments;
    /// <summary>
    /// Shift logs per flavor and shop type, chosen by GetCorrectProdRecords. Each new entry adds
    /// its own backorderQuantity to the previous entry's runningBackorderQuantity, so the last
    /// element carries the line's current production backlog, which ReplenishGoods works down.
    /// </summary>
    public List<ProductionRecord> chocoScoopProdRecords;
    public List<ProductionRecord> vanillaScoopProdRecords;
    public List<ProductionRecord> chocoRetailProdRecords;
    public List<ProductionRecord> vanillaRetailProdRecords;

    /// <summary>
    /// Supplies the simulated clock (controller.time), the service flags that switch SKUs and
    /// materials on or off, the supplier objects used for ordering, and the shared inbound shipment
    /// counter.
    /// </summary>
    public SLGameController controller;

    /// <summary>
    /// Each holds a material's dated records and its orders, plus the parameters read here: bom per
    /// unit of ice cream, rop and plwg for reorder points, quantity and share for order sizes, and
    /// prices for costs.
    /// </summary>
    [Header("Raw Material Data")]
    public RawMaterialData halfAndHalf;
    public RawMaterialData heavyCream;
    public RawMaterialData chocoSugar;
    public RawMaterialData vanillaSugar;
    public RawMaterialData additives;
    public RawMaterialData scoopPackaging;
    public RawMaterialData retailPackaging;

    /// <summary>
    /// Weekly shift plans, handed to productionScheduleUI.ApplySchedule by ProcessChanges when
    /// updateSchedule is set.
    /// </summary>
    [Header("Production Settings")]
    public ProductionDay[] scoopShifts;
    public ProductionDay[] retailShifts;

    /// <summary>
    /// Finished-goods pallets on hand, recomputed by GetCurrentFGPallets from the latest balance
    /// records. DetermineProduction refuses or trims a run when this count plus the new output
    /// would exceed totalFGPallets. The new int() initializers are simply zero.
    /// </summary>
    [Header("FG Capacity")] public int currentFGPallets = new int();
    /// <summary>
    /// Finished-goods storage capacity; ProcessChanges adds each completed expansion's size to it.
    /// </summary>
    public int totalFGPallets = new int();

    /// <summary>
    /// Raw-material pallets on hand, from GetCurrentRMPallets, and the storage limit.
    /// NonDairyOrderReceipt sends an arriving load to detentionQueue when free space is not larger
    /// than the load.
    /// </summary>
    [Header("RM Capacity")]
    public int currentRMPallets = new int();
    public int totalRMPallets = new int();

    [Header("Production Line Capacity")]
    public int minScp = new int();
    public int minRtl = new int();
    /// <summary>
    /// maxScp and maxRtl grow by each completed production-line expansion in ProcessChanges, which
    /// also reports the new value to that line's UI.
    /// </summary>
    public int maxScp = new int();
    public int maxRtl = new int();

    /// <summary>
    /// Per-unit rate that InternationalOrder multiplies by the shipped amount when the carrier type
    /// is FreightForwarder.
    /// </summary>
    [Header("Raw Material Shipments")]
    public float freightForwardCost = new float();
    /// <summary>
    /// Loads that arrived without room, in arrival order. NonDairyOrderReceipt releases the first
    /// queued load of a material whenever space allows and removes it from this list.
    /// </summary>
    public List<RMDetentionRecord> detentionQueue;
    /// <summary>
    /// One cost entry per released load, holding the charge for days held beyond freeDays.
    /// </summary>
    public List<RMDetentionCost> detentionCosts;
    /// <summary>
    /// Charge per day held past freeDays. A load held 9 days with freeDays 5 and rate 200 costs (9
    /// - 5) * 200 = 800, and one released within freeDays costs 0.
    /// </summary>
    public int detentionRate = new int();
    public int freeDays = new int();

    /// <summary>
    /// Purchased expansions, each with a completion date; ProcessChanges applies an event only on
    /// the day its date equals today's.
    /// </summary>
    [Header("Investments")]
    public List<ExpandEvent> expandFGDates;
    public List<ExpandEvent> expandRMDates;
    public List<ExpandEvent> expandScoopProdDates;
    public List<ExpandEvent> expandRetailProdDates;
    /// <summary>
    /// When true, ProcessChanges reapplies the shift plans on every day whose wkday is 1; nothing
    /// here resets it.
    /// </summary>
    public bool updateSchedule = false;

    // capacity UIs
    public PalletCapacityUI fgCapacityUI;
    /// <summary>
    /// These UIs receive FinishConstruction with the new total when an expansion completes, and
    /// PurchaseExpansion when one is bought.
    /// </summary>
    public PalletCapacityUI rmCapacityUI;
    public ProdLineUI scoopCapacityUI;
    public ProdLineUI retailCapacityUI;

    public ProductionScheduleUI productionScheduleUI;

    /// <summary>
    /// Selected carrier settings: selectedTl for truck deliveries to distribution centers; type,
    /// selectedIntData, selectedTransitTime and the domestic leg data for inbound raw-material
    /// shipments.
    /// </summary>
    public CarrierData carrier;

    private void Start()
    {
        // GetComponent returns null when the GameObject has no SLLocation, and every route lookup
        // through location would then fail.
        location = GetComponent<SLLocation>();
    }

    private void Update()
    {
    }

    #region Instantiate Records Methods

    /// <summary>
    /// Runs once per day before UpdateInventory, which assumes today's record exists. It then
    /// recounts finished-goods pallets from the records it just ensured, so the recount comes last.
    /// </summary>
    public void InstantiatePlantRecords()
    {
        // These starting balances apply only to a list with no record for yesterday or today;
        // otherwise yesterday's balance is carried over.
        InstantiateRecordForIceCream(chocoScoopRecords, 18004);
        InstantiateRecordForIceCream(vanillaScoopRecords, 14730);
        InstantiateRecordForIceCream(chocoRetailRecords, 33757);
        InstantiateRecordForIceCream(vanillaRetailRecords, 27619);
        GetCurrentFGPallets();
    }

    /// <summary>
    /// Adds today's record when it is missing, opening it with yesterday's boh, or with
    /// initialQuantity when yesterday has no record. A second call on the same day changes nothing.
    /// A gap of two days also falls back to initialQuantity rather than the older balance.
    /// </summary>
    public void InstantiateRecordForIceCream(List<PlantRecord> records, int initialQuantity)
    {
        // CompareTo(...) == 0 needs exact DateTime equality, so record dates and controller.time
        // values must share the same time of day.
        PlantRecord yesterdayRecord = records.Find(x =>
            x.date.dateTime.CompareTo(controller.time.GetYesterday()) == 0);
        PlantRecord todayRecord = records.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
        if (todayRecord == null)
        {
            if (yesterdayRecord != null)
            {
                todayRecord = new PlantRecord(controller.time.wkday, controller.time.GetDate(), yesterdayRecord.boh);
            }
            else
            {
                todayRecord = new PlantRecord(controller.time.wkday, controller.time.GetDate(), initialQuantity);
            }

            records.Add(todayRecord);
        }
    }

    /// <summary>
    /// Same daily opening for the seven materials, followed by a raw-material pallet recount. It
    /// must come before production and ordering, which read today's or the latest record.
    /// </summary>
    public void InstantiateRawMaterialRecords()
    {
        InstantiateRecordForMaterial(halfAndHalf, 1200);
        InstantiateRecordForMaterial(heavyCream, 1300);
        InstantiateRecordForMaterial(chocoSugar, 3600);
        InstantiateRecordForMaterial(vanillaSugar, 3000);
        InstantiateRecordForMaterial(additives, 950);
        InstantiateRecordForMaterial(scoopPackaging, 1600);
        InstantiateRecordForMaterial(retailPackaging, 3000);
        GetCurrentRMPallets();
    }

    /// <summary>
    /// Adds today's material record when missing, carrying over yesterday's boh, safety stock and
    /// outstanding orders. The first record instead opens at initialQuantity times plwg with no
    /// safety stock or outstanding orders, so 1200 with a plwg of 50 opens at 60000.
    /// </summary>
    public void InstantiateRecordForMaterial(RawMaterialData rawMaterial, int initialQuantity)
    {
        RawMaterialRecord yesterdayRecord = rawMaterial.records.Find(x =>
            x.date.dateTime.CompareTo(controller.time.GetYesterday()) == 0);
        RawMaterialRecord todayRecord =
            rawMaterial.records.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
        if (todayRecord == null)
        {
            if (yesterdayRecord != null)
            {
                todayRecord = new RawMaterialRecord(controller.time.GetDate(), controller.time.wkday,
                    yesterdayRecord.boh, yesterdayRecord.safetyStock, yesterdayRecord.outstandingOrders);
            }
            else
            {
                todayRecord = new RawMaterialRecord(controller.time.GetDate(), controller.time.wkday,
                    initialQuantity * rawMaterial.plwg, 0, 0);
            }

            rawMaterial.records.Add(todayRecord);
        }
    }

    #endregion

    #region Update Record Methods

    /// <summary>
    /// Applies today's replenishment orders for one finished-goods line. Each non-backorder order
    /// dated today draws on today's balance in list order, and tomorrow's record is then opened
    /// with whatever remains. Needs today's record from InstantiatePlantRecords; flavor and type
    /// are only passed along.
    /// </summary>
    public void UpdateInventory(List<ReplenishmentOrder> orders, List<PlantRecord> records, Flavor flavor, ShopType type)
    {
        // Orders flagged backorder are left out here. ProcessBackorders deducts stock for the
        // orders it creates at the moment it creates them.
        List<ReplenishmentOrder> todayOrders =
            orders.FindAll(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0 && !x.backorder);
        PlantRecord todayRecord =
            records.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
        // check if we have orders for today
        // INITIAL BALANCE RECORDS ARE NEVER NULL
        PlantRecord tomorrowRecord =
            records.Find(x => x.date.dateTime.CompareTo(controller.time.GetTomorrow()) == 0);
        // if tomorrow's record does not exist, create it with today's balance
        if (tomorrowRecord == null)
        {
            // Tomorrow's record is created first only so that it exists; its balance is
            // overwritten after the loop.
            tomorrowRecord =
                new PlantRecord(controller.time.NextWkday(), controller.time.GetTomorrow(), todayRecord.boh);
            records.Add(tomorrowRecord);
        }

        // loop through orders to change the boh (fulfillment)
        for (int i = 0; i < todayOrders.Count; i++)
        {
            // Orders are served in list order, so earlier ones get stock first. With boh 1000 and
            // orders of 600 then 700, the first ships 600, and the second ships 400 and backorders
            // 300.
            AdjustInventoryRecordByOrder(todayRecord, todayOrders[i], flavor, type);
        }

        // Copying after the loop opens tomorrow with the post-fulfillment balance, replacing any
        // balance tomorrow's record already held.
        tomorrowRecord.boh = todayRecord.boh;

        GetCurrentFGPallets();
    }

    /// <summary>
    /// Fills one order from one balance record. It ships in full when boh covers the order, ships
    /// part and backorders the rest when boh is positive but short, and backorders everything when
    /// boh is zero. Each case sets amountToShip, which GetShipQuantityBySKU later sums for
    /// shipping.
    /// </summary>
    public void AdjustInventoryRecordByOrder(PlantRecord record, ReplenishmentOrder replenish, Flavor flavor,
        ShopType type)
    {
        // if record boh is greater than or equal to order quantity
        if (record.boh >= replenish.orderQuantity)
        {
            // subtract (don't go below zero)
            record.boh = SLGameController.SubtractNoNegative(record.boh, replenish.orderQuantity);
            replenish.amountToShip = replenish.orderQuantity;

            // if the record boh is less than the order quantity, but greater than zero
        }
        else if (record.boh < replenish.orderQuantity && record.boh > 0)
        {
            // ship what you can
            replenish.amountToShip = record.boh;
            record.boh = 0;
            // create a backorder quantity and set the stockout variable to true
            replenish.backorderQuantity = SLGameController.SubtractNoNegative(replenish.orderQuantity, replenish.amountToShip);
            // With boh 500 and an order of 800, amountToShip is 500, boh drops to 0 and
            // backorderQuantity becomes 300.
            replenish.stockout = true;
            // if record boh is less than or equal to 0
        }
        else if (record.boh == 0)
        {
            // just set boh to 0
            record.boh = 0;
            // amountToShip is set to 0, so this order adds nothing to the day's truck quantity.
            replenish.amountToShip = 0;
            // backorder the full quantity and set stockout to true
            replenish.backorderQuantity = replenish.orderQuantity;
            replenish.stockout = true;
        }

        // The backorder accumulates on the order itself; ProcessBackorders reads
        // runningBackorderQuantity from the newest order in the list.
        replenish.runningBackorderQuantity += replenish.backorderQuantity;
    }

    #endregion

    #region Backorder Methods

    /// <summary>
    /// Works from the newest balance record and the newest order. When stock is on hand and that
    /// order still carries a running backorder, it appends a new order dated today that ships as
    /// much of the backlog as stock allows. Because the new order is appended last, its own
    /// runningBackorderQuantity becomes the backlog the next call sees.
    /// </summary>
    public void ProcessBackorders(List<ReplenishmentOrder> orders, List<PlantRecord> records, Flavor flavor, ShopType type)
    {
        // Reads the last element as the current balance; an empty list makes this index throw
        // before the null check below runs.
        PlantRecord record = records[records.Count - 1];
        // Nothing happens when there is no stock, when there are no orders, or when the newest
        // order's running backorder is zero.
        if (record != null && record.boh > 0 && orders.Count > 0 &&
            orders[orders.Count - 1].runningBackorderQuantity > 0)
        {
            ReplenishmentOrder previousOrder =
                orders[orders.Count - 1];
            // The whole running backlog is attempted at once, not just the newest order's
            // shortfall.
            int quantityToBackorder = previousOrder.runningBackorderQuantity;
            // create a backorder in the list for the order
            ReplenishmentOrder backorder = new ReplenishmentOrder(true,
                controller.time.wkday, controller.time.GetDate(), quantityToBackorder,
                previousOrder.runningBackorderQuantity);
            // if record boh is greater than or equal to quantity to backorder
            if (record.boh >= quantityToBackorder)
            {
                // subtract (make sure not to go below zero)
                record.boh = SLGameController.SubtractNoNegative(record.boh, quantityToBackorder);
                // Backlog fully covered: the new order ships its full quantity and sets the
                // backlog to zero.
                backorder.runningBackorderQuantity = 0;
            }
            else
            {
                // ship what you can
                backorder.orderQuantity = record.boh;
                // Example: a backlog of 300 and boh 120 give a new order of 120, boh 0, and a
                // running backorder of 300 - 120 = 180 carried forward.
                record.boh = 0;
                // the stockout is therefore obvious
                backorder.stockout = true;
                // change the running backorder quantity accordingly
                backorder.runningBackorderQuantity =
                    SLGameController.SubtractNoNegative(backorder.runningBackorderQuantity,
                        backorder.orderQuantity);
            }

            // The order is created with today's date, so GetShipQuantityBySKU includes its
            // amountToShip when FulfillOrders runs for the same day.
            backorder.amountToShip = backorder.orderQuantity;
            // add the order
            orders.Add(backorder);
        }
    }

    #endregion

    #region Fulfiller Methods

    /// <summary>
    /// Turns today's shipped amounts for one distribution center into truck loads. Quantities
    /// become pallets, every 26 pallets of one SKU form a full truck, and leftover pallets are
    /// combined into mixed trucks while at least 26 remain. A shipment record with a sampled travel
    /// time and cost is then added to the center's inbound shipments. Anything that does not fill a
    /// truck is kept as leftover units in today's record for tomorrow's call.
    /// </summary>
    public void FulfillOrders(DistributionCenter dc)
    {
        // Added before any early return, so tomorrow's call can find today's leftovers for this
        // center.
        PlantShipmentRecord newRecord = new PlantShipmentRecord(controller.time.wkday, controller.time.GetDate(), dc);
        // create a new PlantShipmentRecord for the day
        shipments.Add(newRecord);
        // find yesterday's shipment record
        PlantShipmentRecord yesterdayRecord = shipments.Find(x =>
            x.date.dateTime.CompareTo(controller.time.GetYesterday()) == 0 && x.dc == dc);
        // Mixed loads that combine several SKUs; each one holds exactly 26 pallets when accepted.
        List<TruckLoad> mixedTruckLoads = new List<TruckLoad>();

        // if we have yesterday's shipments
        if (yesterdayRecord != null)
        {
            // sum the current day's quantity
            // add yesterday's leftovers to the current quantity
            GetShipQuantityBySKU(dc.chocoRetailReplenish, newRecord.chocoRetailSKU,
                yesterdayRecord.chocoRetailSKU.leftovers, 125);
            // Retail SKUs pack 125 units per pallet and scoop SKUs 100, the same factors used
            // below to turn pallets back into leftover units.
            GetShipQuantityBySKU(dc.vanillaRetailReplenish, newRecord.vanillaRetailSKU,
                yesterdayRecord.vanillaRetailSKU.leftovers, 125);
            GetShipQuantityBySKU(dc.chocoScoopReplenish, newRecord.chocoScoopSKU,
                yesterdayRecord.chocoScoopSKU.leftovers, 100);
            GetShipQuantityBySKU(dc.vanillaScoopReplenish, newRecord.vanillaScoopSKU,
                yesterdayRecord.vanillaScoopSKU.leftovers, 100);
        }
        else
        {
            // sum the current day's quantity
            GetShipQuantityBySKU(dc.chocoRetailReplenish, newRecord.chocoRetailSKU, 0, 125);
            GetShipQuantityBySKU(dc.vanillaRetailReplenish, newRecord.vanillaRetailSKU, 0, 125);
            GetShipQuantityBySKU(dc.chocoScoopReplenish, newRecord.chocoScoopSKU, 0, 100);
            GetShipQuantityBySKU(dc.vanillaScoopReplenish, newRecord.vanillaScoopSKU, 0, 100);
        }

        // if we have sufficient quantity to fulfill an order
        if ((newRecord.chocoScoopSKU.quantity + newRecord.vanillaScoopSKU.quantity +
             newRecord.chocoRetailSKU.quantity + newRecord.vanillaRetailSKU.quantity) > 0)
        {

                // get total remainder pallets
                int totalRemainderPallets = newRecord.GetRemainderPallets();
                // if we have total remainder pallets
                if (totalRemainderPallets > 0)
                {
                    // add each remainder pallet
                    List<SKUInfo> remainders = new List<SKUInfo>();
                    remainders.Add(newRecord.chocoRetailSKU);
                    remainders.Add(newRecord.vanillaRetailSKU);
                    remainders.Add(newRecord.chocoScoopSKU);
                    remainders.Add(newRecord.vanillaScoopSKU);
                    // Runs while at least 26 remainder pallets exist in total. Example: remainders
                    // of 5, 7, 9 and 12 total 33. Sorted ascending, the truck takes 5, 7 and 9 (21
                    // pallets), then 5 of the 12. That leaves 7 pallets, so the loop ends with one
                    // mixed truck.
                    while (totalRemainderPallets / 26 > 0)
                    {
                        // Smallest remainders load first, so only the largest SKU is split when
                        // the truck reaches 26.
                        remainders = remainders.OrderBy(o => o.remainderPallets).ToList();
                        // CreateMixedTruckLoads later sets this load's orderNum to the shipment's
                        // number.
                        TruckLoad mixTL = new TruckLoad(0, controller.time.wkday, controller.time.GetDate(), 0, 0, 0, 0);
                        for (int j = 0; j < remainders.Count; j++)
                        {
                            // load truck by any SKU possible (total remainder pallets / 26)
                            LoadTruckBySKU(remainders[j], mixTL, remainders[j].flavor, remainders[j].type);
                        }

                        // A truck short of 26 pallets is not sent; its pallets go back to the
                        // leftovers as units and the loop stops.
                        if (mixTL.totalPallets >= 26)
                        {
                            // add truck load to truck loads list
                            mixedTruckLoads.Add(mixTL);
                        }
                        else
                        {
                            newRecord.chocoScoopSKU.leftovers += mixTL.chocoScoopPallets * 100;
                            newRecord.vanillaScoopSKU.leftovers += mixTL.vanillaScoopPallets * 100;
                            newRecord.chocoRetailSKU.leftovers += mixTL.chocoRetailPallets * 125;
                            newRecord.vanillaRetailSKU.leftovers += mixTL.vanillaRetailPallets * 125;
                            break;
                        }

                        // Recounted because LoadTruckBySKU lowered the remainders it loaded.
                        totalRemainderPallets = newRecord.GetRemainderPallets();
                    }

                    // after we've gone through our possible mixed truck loads
                    // add the remaining remainders as leftover
                    // if we have remainder pallets
                    newRecord.chocoScoopSKU.leftovers += newRecord.chocoScoopSKU.remainderPallets * 100;
                    // Remainder pallets that no mixed truck took become leftover units (7 retail
                    // pallets add 875 units), so tomorrow's GetShipQuantityBySKU packs them again
                    // together with new orders.
                    newRecord.vanillaScoopSKU.leftovers += newRecord.vanillaScoopSKU.remainderPallets * 100;
                    newRecord.chocoRetailSKU.leftovers += newRecord.chocoRetailSKU.remainderPallets * 125;
                    newRecord.vanillaRetailSKU.leftovers += newRecord.vanillaRetailSKU.remainderPallets * 125;
                }

                // With no full or mixed truck, nothing ships today and the whole quantity waits as
                // leftovers in today's record.
                if ((mixedTruckLoads.Count <= 0) && (newRecord.chocoRetailSKU.truckLoads <= 0) &&
                    (newRecord.vanillaRetailSKU.truckLoads <= 0) && (newRecord.chocoScoopSKU.truckLoads <= 0) &&
                    (newRecord.vanillaScoopSKU.truckLoads <= 0))
                {
                    return;
                }
                // The route to the center must exist in ShortestPaths; otherwise Find returns null
                // and the distance read below throws.
                SLRoute route =
                    location.ShortestPaths.Find(x => x.location == dc.location);

                // calculate elapsed time
                int elapsedTime =
                    (int) Math.Ceiling(route.travelDistance / carrier.selectedTl.speed / 24);
                // Travel days are distance / speed / 24 rounded up, plus a delay that
                // GetDiscreteValue draws from the carrier's weights and values. A distance of 1200
                // at speed 50 gives 1 day before the delay.
                elapsedTime += SLGameController.GetDiscreteValue(carrier.selectedTl.weights, carrier.selectedTl.values);
                // Keeps at least one day in transit, whatever the distance and sampled delay add
                // up to.
                if (elapsedTime < 1)
                {
                    elapsedTime = 1;
                }


                // create shipment record and order form
                int landTravelCost = (int) Math.Ceiling((newRecord.chocoScoopSKU.truckLoads +
                    newRecord.vanillaScoopSKU.truckLoads + newRecord.chocoRetailSKU.truckLoads +
                    newRecord.vanillaRetailSKU.truckLoads + mixedTruckLoads.Count) *
                    route.travelDistance * carrier.selectedTl.loadCost);
                // Cost is trucks × distance × loadCost rounded up, counting full and mixed trucks
                // alike: 3 trucks over 400 at loadCost 2.5 cost 3000. The shipment takes
                // controller.inboundShipmentNum as its order number.
                InboundShipmentRecord record = new InboundShipmentRecord(controller.inboundShipmentNum,
                    elapsedTime, controller.time.GetTomorrow(),
                    route.travelDistance, landTravelCost);
                // Incremented right after use, so the next shipment gets a new number.
                controller.inboundShipmentNum++;

                // Full single-SKU trucks are added first, then the mixed ones, all under the same
                // shipment.
                CreateSingleTruckLoads(record, newRecord.chocoScoopSKU, ShopType.ScoopShop, Flavor.Chocolate, dc.chocoScoopInventory, 100);
                CreateSingleTruckLoads(record, newRecord.vanillaScoopSKU, ShopType.ScoopShop, Flavor.Vanilla, dc.vanillaScoopInventory, 100);
                CreateSingleTruckLoads(record, newRecord.chocoRetailSKU, ShopType.Retailer, Flavor.Chocolate, dc.chocoRetailInventory, 125);
                CreateSingleTruckLoads(record, newRecord.vanillaRetailSKU, ShopType.Retailer, Flavor.Vanilla, dc.vanillaRetailInventory, 125);
                CreateMixedTruckLoads(record, mixedTruckLoads);
                dc.inboundShipments.Add(record);
        }
    }

    /// <summary>
    /// Quantity is carried-over leftovers plus today's amountToShip. For example, 2900 retail units
    /// at 125 per pallet gives 23 pallets, 0 trucks, 23 remainder pallets and 25 leftover units
    /// (less than a pallet); FulfillOrders adds back to leftovers the remainder pallets that no
    /// mixed truck takes.
    /// </summary>
    public void GetShipQuantityBySKU(List<ReplenishmentOrder> replenishOrders, SKUInfo todaySKU, int leftovers,
        int unitsPerPallet)
    {
        // query the replenish order lists
        List<ReplenishmentOrder> todayOrders =
            replenishOrders.FindAll(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
        // set initial quantity to leftovers
        todaySKU.quantity = leftovers;
        // add today's orders to the quantity
        for (int j = 0; j < todayOrders.Count; j++)
        {
            // Summing amountToShip rather than orderQuantity ships only what inventory covered.
            // Backordered amounts ship later through the orders ProcessBackorders creates.
            todaySKU.quantity += todayOrders[j].amountToShip;
        }

        // calculate the pallets, the number of full truck loads, the number of remainder pallets,
        // and a figure (quantity) for new leftover products
        todaySKU.pallets = todaySKU.quantity / unitsPerPallet;
        // Every truck holds 26 pallets, so 60 pallets give 2 full trucks and 60 - 52 = 8 remainder
        // pallets.
        todaySKU.truckLoads = todaySKU.pallets / 26;
        todaySKU.remainderPallets =
            SLGameController.SubtractNoNegative(todaySKU.pallets, todaySKU.truckLoads * 26);
        todaySKU.leftovers = SLGameController.SubtractNoNegative(todaySKU.quantity,
            todaySKU.pallets * unitsPerPallet);
    }

    /// <summary>
    /// Adds one SKU's remainder pallets to a mixed truck without going past 26. If the sum would
    /// pass 26, only the difference moves and the rest stays as remainder: a truck at 20 with 10
    /// waiting takes 6, and the SKU keeps 4. A sum of 26 or less moves all the pallets, and a full
    /// truck takes nothing.
    /// </summary>
    public void LoadTruckBySKU(SKUInfo sku, TruckLoad mixTL, Flavor flavor, ShopType type)
    {
        // if truck is not full and truck + pallet count exceeds 26
        if (mixTL.totalPallets < 26 && (mixTL.totalPallets + sku.remainderPallets) > 26)
        {
            // find difference
            int diff = SLGameController.SubtractNoNegative(26, mixTL.totalPallets);
            // add difference in pallets
            mixTL.AddPallets(diff, type, flavor);
            // remove pallets from remainder
            sku.remainderPallets = SLGameController.SubtractNoNegative(sku.remainderPallets, diff);
            // if the truck is not full with 26 pallets
        }
        else if (mixTL.totalPallets < 26)
        {
            // just add the remainder
            mixTL.AddPallets(sku.remainderPallets, type, flavor);
            // set remainder to zero
            sku.remainderPallets = 0;
        }
    }

    /// <summary>
    /// Adds one 26-pallet TruckLoad of this SKU to the shipment for each full truck, stamped with
    /// the shipment's order number; zero truckLoads adds none.
    /// </summary>
    public void CreateSingleTruckLoads(InboundShipmentRecord shipment, SKUInfo sku, ShopType type, Flavor flavor, List<InventoryRecord> inventoryRecords, int unitsPerPallet)
    {
        // for the inbound record, add a full truck load for all of the full truck loads for each SKU
        // if SKU has full truckloads
        if (sku.truckLoads > 0)
        {
            // create a full truck load for each truck load
            for (int i = 0; i < sku.truckLoads; i++)
            {
                TruckLoad fullTL = new TruckLoad(shipment.orderNum, controller.time.wkday, controller.time.GetDate(),
                    0, 0, 0, 0);
                fullTL.AddPallets(26, type, flavor);
                shipment.truckLoads.Add(fullTL);
            }
        }
    }

    /// <summary>
    /// Gives each mixed load built by FulfillOrders the shipment's order number and adds it to the
    /// shipment's truck list.
    /// </summary>
    public void CreateMixedTruckLoads(InboundShipmentRecord shipment, List<TruckLoad> mixedTruckLoads)
    {
        // add mixed TLs for records
        if (mixedTruckLoads.Count > 0)
        {
            for (int i = 0; i < mixedTruckLoads.Count; i++)
            {
                mixedTruckLoads[i].orderNum = shipment.orderNum;
                shipment.truckLoads.Add(mixedTruckLoads[i]);
            }
        }
    }

    #endregion

    #region Production Methods

    // this method uniquely manages the production
    public void ReplenishGoods(ShopType type, Shift shift, ProductionDay prodDay, int minQuantity, int maxQuantity)
    {
        // determine which flavor and type we should produce for this shift
        List<ProductionRecord> ProdRecords =
            GetCorrectProdRecords(shift.flavor, type);

        // Runs one production shift for a flavor and shop type. Regular shifts make
        // shift.quantity, backorder shifts size their run from the line's running backlog, and a
        // shift for an SKU the controller does not serve logs an empty record. Output, capacity
        // and material checks all happen in DetermineProduction.
        float shiftHours = shift.hours;

        // if it's shift three, or if the next shift has a different flavor or processes backorders, or if this shift processes backorders
        if (shift.shiftNum == 3 || (shift.shiftNum < 3 && (prodDay.shifts[shift.shiftNum].flavor != shift.flavor || prodDay.shifts[shift.shiftNum].processBackorders) || shift.processBackorders))
        {
            // 2.5 hours come off the shift when it is shift three, when it processes backorders,
            // or when the shift at index shiftNum in prodDay switches flavor or processes
            // backorders. An 8-hour shift then runs 5.5 hours.
            shiftHours -= 2.5f;
        }
        // Refreshed first, so the capacity checks in DetermineProduction see current stock.
        GetCurrentFGPallets();
        // if we don't serve this SKU, no need for inventory
        if ((type == ShopType.Retailer && !controller.servesRetail) || (type == ShopType.ScoopShop && !controller.servesScoop))
        {
            // The empty record keeps the running backlog chain unbroken by carrying the previous
            // entry's running value forward.
            ProductionRecord rec = new ProductionRecord(controller.time.GetDate(), controller.time.wkday,
                            shift, type, 0, 0, 0f, 0, 0, 0, 0, 0);
            // set running Backorder to previous one if existing
            if (ProdRecords.Count > 0)
            {
                ProductionRecord prevRecord = ProdRecords[ProdRecords.Count - 1];
                rec.runningBackorderQuantity = rec.backorderQuantity + prevRecord.runningBackorderQuantity;
            }
            ProdRecords.Add(rec);
            // this says don't make this particular shift
            return;
        }
        // otherwise, if we have no backorders, just produce the necessary quantity of material
        // for backorders, gauge what we can produce and how to stage it.
        if (!shift.processBackorders)
        {
            // base quantity is determined in shift
            DetermineProduction(ProdRecords, type, shift, shiftHours, minQuantity, shift.quantity);

            // if there are backorders, we must look at every other collective production record
        }
        else
        {
            // create a production record for today
            ProductionRecord record = new ProductionRecord(controller.time.GetDate(), controller.time.wkday,
                shift, type, 0, 0, 0f, 0, 0, 0, 0, 0);
            // set base running Backorder to previous value
            if (ProdRecords.Count > 0)
            {
                // This record only holds the backlog arithmetic; it is not added to ProdRecords.
                ProductionRecord prevRecord = ProdRecords[ProdRecords.Count - 1];
                record.runningBackorderQuantity = record.backorderQuantity + prevRecord.runningBackorderQuantity;
            }
            // if running Backorder is greater than min quantity, produce the max quantity to start working down the order
            if (record.runningBackorderQuantity > (minQuantity * shiftHours))
            {
                // convert max quantity to total hourly output
                int backorderQuantity = UnityEngine.Mathf.FloorToInt(maxQuantity * shiftHours);
                // determine the total quantity from backorders
                if (record.runningBackorderQuantity <= backorderQuantity)
                {
                    // A backlog at or below one shift at maximum output is produced whole.
                    backorderQuantity = record.runningBackorderQuantity;
                }
                else
                {
                    // Only this holder's total is reduced here; the logged record's total is
                    // corrected below.
                    record.runningBackorderQuantity -= backorderQuantity;
                }
                // Example: minQuantity 100, maxQuantity 400, 5.5 hours and a backlog of 3000. The
                // backlog exceeds 550, so the run is capped at floor(400 × 5.5) = 2200 and
                // DetermineProduction is asked for 2200. A backlog of 550 or less produces nothing
                // and logs no record for this shift.
                int recordCount = ProdRecords.Count;
                DetermineProduction(ProdRecords, type, shift, shiftHours, minQuantity, backorderQuantity);
                // the new record's running total drops by the backorder this shift worked on
                if (ProdRecords.Count > recordCount)
                {
                    // The record DetermineProduction appended has already added its own shortfall
                    // to the previous running total; subtracting this shift's target lowers the
                    // backlog. If all 2200 are made, 3000 becomes 800; if nothing is made, 3000 +
                    // 2200 - 2200 stays 3000. The count comparison makes sure only a newly added
                    // record is adjusted.
                    ProdRecords[ProdRecords.Count - 1].runningBackorderQuantity -= backorderQuantity;
                }
            }
        }
    }

    // determines production, boilerplate adds to list
    public void DetermineProduction(List<ProductionRecord> productionRecords, ShopType type, Shift shift,
        float shiftHours, int minQuantity, int quantity)
    {
        // we need both of these regardless
        RawMaterialRecord todaysHalfAndHalf = halfAndHalf.records.Find(x =>
            x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
        // Finds today's record for each of the five materials one unit needs: half-and-half, heavy
        // cream, the shift flavor's sugar, additives, and scoop or retail packaging. A missing
        // record for any of them makes the boh reads below throw. It then makes the requested
        // quantity, a material-limited amount or a capacity-limited amount, or logs a backorder.
        RawMaterialRecord todaysHeavyCream = heavyCream.records.Find(x =>
            x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
        // determine flavored sugar
        RawMaterialData flavoredSugar = chocoSugar;
        if (shift.flavor == Flavor.Vanilla)
        {
            flavoredSugar = vanillaSugar;
        }

        RawMaterialRecord todaysFlavoredSugar = flavoredSugar.records.Find(x =>
            x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
        // of course, we always need additives
        RawMaterialRecord todaysAdditives = additives.records.Find(x =>
            x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
        // determine packaging
        RawMaterialData packaging = scoopPackaging;
        if (type == ShopType.Retailer)
        {
            packaging = retailPackaging;
        }

        RawMaterialRecord todaysPackaging = packaging.records.Find(x =>
            x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
        // quantity / 250 is integer division done before CeilToInt, so 2600 units count as 10
        // finished-goods pallets in these checks.
        int finishedGoodPallets = UnityEngine.Mathf.CeilToInt(quantity / 250);
        // if we have enough of all of the required raw materials, produce desired quantity
        if (todaysHalfAndHalf.boh >= quantity * halfAndHalf.bom &&
            todaysHeavyCream.boh >= quantity * heavyCream.bom && todaysFlavoredSugar.boh >= quantity * flavoredSugar.bom && todaysAdditives.boh >= quantity * additives.bom &&
            todaysPackaging.boh >= quantity * packaging.bom)
        {

            // Here every material has boh of at least quantity × bom. If the output fits in free
            // pallet space, it is made whole. Otherwise, if free space × 250 still beats one shift
            // at minimum rate, that amount is made and the rest becomes backorder; failing both,
            // NoProduction logs the full quantity as backorder.
            if (currentFGPallets + finishedGoodPallets <= totalFGPallets)
            {
                // start production, deduct pallets from total
                StartProduction(quantity, quantity, shift, type, todaysHalfAndHalf, todaysHeavyCream, todaysFlavoredSugar, todaysAdditives, todaysPackaging, flavoredSugar, packaging, productionRecords);
                // if production quantity plus current fg is less than total capacity, do the above
            }
            else if ((totalFGPallets - currentFGPallets) * 250 > minQuantity * shiftHours)
            {
                // otherwise, if remaining pallets multiplied by minimum quantity is still greater than min
                // fill it up to the brim
                // determine discrete quantity
                int discreteQuantity = System.Convert.ToInt32(((totalFGPallets - currentFGPallets) * 250));
                // Example: total 400 pallets, current 390, minQuantity 100 and 5.5 hours. The 10
                // free pallets hold 2500 units, which is more than 550, so 2500 of a requested
                // 3000 are made and 500 is logged as backorder.
                StartProduction(quantity, discreteQuantity, shift, type, todaysHalfAndHalf, todaysHeavyCream, todaysFlavoredSugar, todaysAdditives, todaysPackaging,
                    flavoredSugar, packaging, productionRecords);
            } 
            else
            {
                // if we don't produce
                NoProduction(productionRecords, shift, type, quantity);
            }
        }
        else
        {
            // otherwise, determine discrete quantity ourselves

            int discreteQuantity = new int[]
            {
                (int) Math.Floor(todaysHalfAndHalf.boh / halfAndHalf.bom),
                (int) Math.Floor(todaysHeavyCream.boh / heavyCream.bom),
                (int) Math.Floor(todaysFlavoredSugar.boh / flavoredSugar.bom),
                (int) Math.Floor(todaysAdditives.boh / additives.bom),
                (int) Math.Floor(todaysPackaging.boh / packaging.bom)
            }.Min();
            // Material-limited case: the run is the smallest floor(boh / bom) over the five
            // materials. Half-and-half 2000 at bom 0.5 allows 4000 and heavy cream 750 at bom 0.25
            // allows 3000, so at most 3000 can be made. If that does not exceed minQuantity ×
            // shiftHours, nothing is made and no record is logged; otherwise the same capacity
            // checks apply.
            finishedGoodPallets = UnityEngine.Mathf.CeilToInt(discreteQuantity / 250);
            // produce this quantity
            if (discreteQuantity > minQuantity * shiftHours)
            {
                if (currentFGPallets + finishedGoodPallets <= totalFGPallets)
                {
                    // start production, deduct pallets from total
                    StartProduction(quantity, discreteQuantity, shift, type, todaysHalfAndHalf, todaysHeavyCream, todaysFlavoredSugar, todaysAdditives, todaysPackaging, flavoredSugar, packaging, productionRecords);
                    // if production quantity plus current fg is less than total capacity, do the above
                }
                else if ((totalFGPallets - currentFGPallets) * 250 > minQuantity * shiftHours)
                {
                    // otherwise, if remaining pallets multiplied by minimum quantity is still greater than min
                    // fill it up to the brim
                    // determine discrete quantity
                    int newDiscreteQuantity = (totalFGPallets - currentFGPallets) * 250;
                    // Fills the remaining pallet space when the material-limited run does not fit;
                    // StartProduction logs the shortfall from the requested quantity as backorder.
                    StartProduction(quantity, newDiscreteQuantity, shift, type, todaysHalfAndHalf, todaysHeavyCream, todaysFlavoredSugar, todaysAdditives, todaysPackaging, flavoredSugar, packaging, productionRecords);
                }
                else
                {
                    // if we don't produce
                    NoProduction(productionRecords, shift, type, quantity);
                }
            }
        }
    }

    /// <summary>
    /// Counts finished-goods pallets from the last record of each list, scoop units at 100 per
    /// pallet and retail units at 125, adding both flavors together before dividing. Every list
    /// must hold a record, or the last-index read throws.
    /// </summary>
    public void GetCurrentFGPallets()
    {
        PlantRecord chocoScoopRecord = chocoScoopRecords[chocoScoopRecords.Count - 1];
        PlantRecord vanillaScoopRecord = vanillaScoopRecords[vanillaScoopRecords.Count - 1];
        PlantRecord chocoRetailRecord = chocoRetailRecords[chocoRetailRecords.Count - 1];
        PlantRecord vanillaRetailRecord = vanillaRetailRecords[vanillaRetailRecords.Count - 1];
        currentFGPallets = UnityEngine.Mathf.CeilToInt((chocoScoopRecord.boh + vanillaScoopRecord.boh) / 100) +
            UnityEngine.Mathf.CeilToInt((chocoRetailRecord.boh + vanillaRetailRecord.boh) / 125);
    }

    /// <summary>
    /// Deducts the materials for actualQuantity, prices them, logs the shift and adds its output to
    /// stock. quantity is what was asked for, so quantity - actualQuantity is logged as backorder:
    /// 3000 asked and 2500 made log 500, and with a previous running total of 200 the new running
    /// total is 700.
    /// </summary>
    public void StartProduction(int quantity, int actualQuantity, Shift shift, ShopType type, RawMaterialRecord todaysHalfAndHalf,
        RawMaterialRecord todaysHeavyCream, RawMaterialRecord todaysFlavoredSugar, RawMaterialRecord todaysAdditives,
        RawMaterialRecord todaysPackaging, RawMaterialData flavoredSugar, RawMaterialData packaging, List<ProductionRecord> productionRecords)
    {
        // quantity used from day
        int halfAndHalfUsed = UnityEngine.Mathf.CeilToInt(actualQuantity * halfAndHalf.bom);
        // Usage is actualQuantity × bom rounded up for each material, so 2500 units at bom 0.5 use
        // 1250.
        int heavyCreamUsed = UnityEngine.Mathf.CeilToInt(actualQuantity * heavyCream.bom);
        int flavoredSugarUsed =
            UnityEngine.Mathf.CeilToInt(actualQuantity * flavoredSugar.bom);
        int additivesUsed = UnityEngine.Mathf.CeilToInt(actualQuantity * additives.bom);
        int packagingUsed = UnityEngine.Mathf.CeilToInt(actualQuantity * packaging.bom); 
        // subtract materials used, careful to never go below zero
        todaysHalfAndHalf.boh = SLGameController.SubtractNoNegative(todaysHalfAndHalf.boh, halfAndHalfUsed);
        // SubtractNoNegative is applied to each balance, because rounded-up usage can exceed what
        // a material-limited run left in boh.
        todaysHeavyCream.boh = SLGameController.SubtractNoNegative(todaysHeavyCream.boh, heavyCreamUsed);
        todaysFlavoredSugar.boh =
            SLGameController.SubtractNoNegative(todaysFlavoredSugar.boh, flavoredSugarUsed);
        todaysAdditives.boh =
            SLGameController.SubtractNoNegative(todaysAdditives.boh, additivesUsed);
        todaysPackaging.boh = SLGameController.SubtractNoNegative(todaysPackaging.boh, packagingUsed);

        // calculate cost
        int halfAndHalfCost = UnityEngine.Mathf.CeilToInt(actualQuantity * halfAndHalf.bom * halfAndHalf.rmPrice);
        // Costs are computed as actualQuantity × bom × rmPrice and rounded up separately, not from
        // the rounded usage figures.
        int heavyCreamCost =
            UnityEngine.Mathf.CeilToInt(actualQuantity * heavyCream.bom * heavyCream.rmPrice);
        int flavoredSugarCost =
            UnityEngine.Mathf.CeilToInt(actualQuantity * flavoredSugar.bom * flavoredSugar.rmPrice);
        int additivesCost =
            UnityEngine.Mathf.CeilToInt(actualQuantity * additives.bom * additives.rmPrice);
        int packagingCost =
            UnityEngine.Mathf.CeilToInt(actualQuantity * packaging.bom * packaging.rmPrice);
        // create record
        ProductionRecord rec = new ProductionRecord(controller.time.GetDate(), controller.time.wkday, shift,
            type, actualQuantity, quantity - actualQuantity, shift.prodCost, halfAndHalfCost, heavyCreamCost,
            flavoredSugarCost, additivesCost, packagingCost);

        // set running Backorder to previous one if existing
        if(productionRecords.Count > 0)
        {
            ProductionRecord prevRecord = productionRecords[productionRecords.Count - 1];
            rec.runningBackorderQuantity = rec.backorderQuantity + prevRecord.runningBackorderQuantity;
        }

        // add production volume to inventory
        FinishProduction(shift.flavor, type, rec);
        // Logged after stock is updated. Both pallet counts are then refreshed, because finished
        // goods rose and materials fell.
        productionRecords.Add(rec);
        GetCurrentFGPallets();
        GetCurrentRMPallets();
    }

    /// <summary>
    /// Adds the finished run to the latest balance record of the matching line, but only part of
    /// it: the quantity divided by 2.5 for scoop or by 2 for retail, rounded down. The same amount
    /// is written as the record's safetyStock. Example: 2500 scoop units add 1000, and 2500 retail
    /// units add 1250.
    /// </summary>
    public void FinishProduction(Flavor flavor, ShopType type, ProductionRecord prodRecord)
    {
        List<PlantRecord> plantRecords =
            GetCorrectPlantRecords(flavor, type);
        // add inventory quantity to plant
        PlantRecord todayRecord = plantRecords[plantRecords.Count - 1];
        //Code hardcoded to expect less production hiccups, etc.
        int newSafetyStock = UnityEngine.Mathf.FloorToInt(prodRecord.quantity / 2.5f);
        if (prodRecord.type == ShopType.Retailer)
        {
            newSafetyStock = UnityEngine.Mathf.FloorToInt(prodRecord.quantity / 2f); 
        }
        todayRecord.safetyStock = newSafetyStock;
        todayRecord.boh = todayRecord.boh + newSafetyStock;
    }

    /// <summary>
    /// Logs a shift that made nothing; its requested quantity becomes its backorder and is added
    /// onto the previous running total.
    /// </summary>
    public void NoProduction(List<ProductionRecord> productionRecords, Shift shift, ShopType type, int backorderQuantity)
    {
        ProductionRecord record = new ProductionRecord(controller.time.GetDate(), controller.time.wkday,
            shift, type, 0, backorderQuantity, 0, 0, 0,
            0, 0, 0);

        // set running Backorder to previous one if existing
        if (productionRecords.Count > 0)
        {
            ProductionRecord prevRecord = productionRecords[productionRecords.Count - 1];
            record.runningBackorderQuantity = record.backorderQuantity + prevRecord.runningBackorderQuantity;
        }

        productionRecords.Add(record);
    }

    #endregion

    #region Manufacturer Methods

    /// <summary>
    /// Any flavor other than Chocolate maps to the vanilla lists.
    /// </summary>
    public List<ProductionRecord> GetCorrectProdRecords(Flavor flavor, ShopType type)
    {
        // determine necessary prod records
        if (flavor == Flavor.Chocolate)
        {
            if (type == ShopType.ScoopShop)
            {
                return chocoScoopProdRecords;
            }

            return chocoRetailProdRecords;
        }
        else
        {
            if (type == ShopType.ScoopShop)
            {
                return vanillaScoopProdRecords;
            }
            return vanillaRetailProdRecords;
        }
    }

    /// <summary>
    /// Same mapping as GetCorrectProdRecords, returning the balance lists instead of the shift
    /// logs.
    /// </summary>
    public List<PlantRecord> GetCorrectPlantRecords(Flavor flavor, ShopType type)
    {
        // determine necessary plant records
        if (flavor == Flavor.Chocolate)
        {
            if (type == ShopType.ScoopShop)
            {
                return chocoScoopRecords;
            }

            return chocoRetailRecords;
        }
        else
        {
            if (type == ShopType.ScoopShop)
            {
                return vanillaScoopRecords;
            }

            return vanillaRetailRecords;
        }
    }

    #endregion

    #region RawMaterial Ordering/Receipt Methods

    // order raw materials from suppliers
    public void OrderRawMaterials()
    {
        // Checks each non-dairy material against its reorder point, ordering sugar only for
        // flavors the controller serves and packaging only for served shop types; additives are
        // always checked. The two ints after the suppliers become pl and cs, which multiply the
        // order quantity into its weight.
        if (controller.servesChocolate)
        {
            DetermineNonDairyOrder(chocoSugar, controller.RM1LM1, controller.RM1LM2, 50, 30);
        }

        if (controller.servesVanilla)
        {
            DetermineNonDairyOrder(vanillaSugar, controller.RM1LM1, controller.RM1LM2, 50, 30);
        }
        DetermineNonDairyOrder(additives, controller.RM2LM1, controller.RM2LM3, 40, 50);
        
        if(controller.servesScoop)
        {
            // Packaging skips DetermineNonDairyOrder's supplier split: a single domestic supplier
            // receives the full quantity.
            DomesticOrder(scoopPackaging, controller.RM3LM3, 1, 380, scoopPackaging.quantity);
        }

        if(controller.servesRetail)
        {
            DomesticOrder(retailPackaging, controller.RM3LM3, 40, 250, retailPackaging.quantity);
        }
    }

    // order dairy material -- we know it's from an in-house supplier
    public void OrderDairyMaterial(RawMaterialData rawMaterial)
    {
        // Places a next-day dairy order when today's boh plus outstanding orders is at or below
        // rop × 100 / 8.6. The weight is quantity × 100 / 8.6 rounded up (quantity 43 gives 500)
        // and is added to outstandingOrders at once, so the next check counts it. Receipt goes
        // through DairyOrderReceipt, which CheckForReceipts does not call.
        RawMaterialRecord record =
            rawMaterial.records.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
        if (record.boh + record.outstandingOrders <= (rawMaterial.rop * 100) / 8.6)
        {
            rawMaterial.orderCount++;
            // calculate pallet load in pounds
            int poundWgt = UnityEngine.Mathf.CeilToInt(rawMaterial.quantity * 100 / 8.6f);
            // add the weight to outstanding orders
            record.outstandingOrders += poundWgt;
            // create a raw material order
            RawMaterialOrder order = new RawMaterialOrder(rawMaterial.orderCount, controller.time.GetDate(),
                controller.time.wkday, poundWgt, controller.time.GetTomorrow(), 0, 0,
                UnityEngine.Mathf.CeilToInt(rawMaterial.quantity * rawMaterial.procurementPrice),
                UnityEngine.Mathf.CeilToInt(rawMaterial.quantity * 0.85f), poundWgt, CarrierType.Other, null, null,
                null);
            rawMaterial.orders.Add(order);
        }
    }

    // approaches the order roughly the same for both suppliers on these materials
    public void DetermineNonDairyOrder(RawMaterialData rawMaterial, RawMaterialSupplier supplier1,
        RawMaterialSupplier supplier2, int pl, int cs)
    {
        // When both suppliers are selected, the quantity is split by share and rounded by
        // Convert.ToInt32, which sends ties to the even number: quantity 10 at share 0.7 gives 7
        // and 3. A single selected supplier gets the full quantity, and with neither selected
        // nothing is ordered.
        int q1 = rawMaterial.quantity;
        int q2 = rawMaterial.quantity;
        if (supplier1.selected && supplier2.selected)
        {
            q1 = Convert.ToInt32(rawMaterial.quantity * rawMaterial.share);
            q2 = Convert.ToInt32(rawMaterial.quantity * (1 - rawMaterial.share));
        }

        if (supplier1.selected)
        {
            // Supplier one's order runs first and raises outstandingOrders on the latest record,
            // so supplier two's reorder check sees that weight and may skip its order.
            InternationalOrder(rawMaterial, supplier1, pl, cs, q1);
        }
        if (supplier2.selected)
        {
            // Supplier two ships domestically when it is on LandMass LM3, and internationally
            // otherwise.
            if (supplier2.landMass != LandMass.LM3)
            {
                InternationalOrder(rawMaterial, supplier2, pl, cs, q2);
            }
            else
            {
                DomesticOrder(rawMaterial, supplier2, pl, cs, q2);
            }
        }
    }

    /// <summary>
    /// Orders a non-dairy material from an overseas supplier when the latest record's boh plus
    /// outstanding orders is at or below rop × plwg. It samples a production lead time and a
    /// three-leg transit (supplier to exit port, port to port, entry port to plant) whose times and
    /// costs depend on carrier.type. It then logs a RawMaterialOrder that arrives elapsedTime days
    /// from today, with its three TransitSegments.
    /// </summary>
    public void InternationalOrder(RawMaterialData rawMaterial, RawMaterialSupplier supplier, int pl, int cs, int quantity)
    {
        RawMaterialRecord record = rawMaterial.records[rawMaterial.records.Count - 1];
        if (record.boh + record.outstandingOrders <= rawMaterial.rop * rawMaterial.plwg)
        {
            SLLocation enterPort = supplier.GetEnterPort(carrier.selectedIntData.type);
            SLLocation exitPort = supplier.GetExitPort(carrier.selectedIntData.type);
            rawMaterial.orderCount++;
            // Order weight is quantity × pl × cs; quantity 4 with pl 50 and cs 30 weighs 6000,
            // added to outstandingOrders right away.
            int poundWgt = quantity * pl * cs;
            record.outstandingOrders += poundWgt;
            // shortDueToFillRate is what BinomialSample returns for poundWgt and 1 - fillRate. It,
            // not poundWgt, is the amount that the carrier cost, damage and procurement figures
            // below are computed from.
            int shortDueToFillRate =
                SLGameController.BinomialSample(poundWgt, (1 - supplier.fillRate));
            int damagedOrders = shortDueToFillRate;
            // determine lead time in days
            int leadTime =
                supplier.selectedLeadTime.modeProduction; // if we produce at the supplier, we add this later
            // we have to do things slightly differently if we elect for the most expensive carrier
            if (!supplier.selectedLeadTime.expedited)
            {
                // if we aren't using rush orders
                if (!supplier.rushOrdersEnabled || !supplier.rushOrders)
                {
                    // Expedited lead times and rush orders keep modeProduction. Only a
                    // non-expedited, non-rush order samples TriangleSample over minProduction,
                    // maxProduction and modeProduction.
                    leadTime = Convert.ToInt32(SLGameController.TriangleSample(
                        supplier.selectedLeadTime.minProduction,
                        supplier.selectedLeadTime.maxProduction,
                        supplier.selectedLeadTime.modeProduction));
                }
            }
            int travelTime = 0; // just record-keeping
            int haulCost = 0; // tough to track

            // determine transportation times for all scenarios
            int fromSupplierToPort = 0;
            int fromPortToPort = 0;
            int fromPortToManufacturer = 0;

            // Default leg types. Only the full-trip branch replaces them, so integrated and
            // freight-forwarder segments carry Rail, Sea and Rail.
            TransportType shortLegType = TransportType.Rail;
            TransportType longLegType = TransportType.Sea;
            TransportType portToPlantType = TransportType.Rail;

            // cost1 to cost3 stay 0 unless the full-trip branch runs, so the other carrier types
            // put their whole haulCost on the order and zero on each segment.
            int cost1 = 0;
            int cost2 = 0;
            int cost3 = 0;

            if (carrier.type == CarrierType.IntegratedCarrier)
            {
                // Next excludes its upper bound, so travel is min to max - 1 days. It is split
                // into thirds with the remainder on the port-to-port leg, so 20 days gives 6, 8
                // and 6.
                travelTime = new System.Random().Next(carrier.selectedTransitTime.min, carrier.selectedTransitTime.max);
                fromSupplierToPort = travelTime / 3;
                fromPortToPort = travelTime / 3 + travelTime % 3;
                fromPortToManufacturer = travelTime / 3;
                // calculate cost
                if (shortDueToFillRate <= carrier.selectedTransitTime.blockedSpace[carrier.selectedTransitTime.index])
                {
                    // A shipped amount within the blocked space for the chosen option pays that
                    // option's fixed cost; above it, the per-pound rate applies.
                    haulCost = carrier.selectedTransitTime.fixedCosts[carrier.selectedTransitTime.index];
                }
                else
                {
                    haulCost = UnityEngine.Mathf.CeilToInt(
                        carrier.selectedTransitTime.perPoundCost[carrier.selectedTransitTime.index] * shortDueToFillRate);
                }
            }
            else if (carrier.type == CarrierType.FreightForwarder)
            {
                // Total travel of 35 to 49 days, split into roughly one fifth, three fifths and
                // one fifth.
                travelTime = new System.Random().Next(35, 50);
                fromSupplierToPort = travelTime / 5;
                fromPortToPort = (travelTime * 3) / 5;
                // This adjustment makes the three legs add up exactly to travelTime: 47 gives 9,
                // 28 and 9 + 1 = 10, and 49 gives 9, 29 and 9 + 2 = 11.
                int weirdRemainder = travelTime % 5;
                if (weirdRemainder > 1 && weirdRemainder <= 3)
                {
                    weirdRemainder -= 1;
                }
                else if (weirdRemainder > 3)
                {
                    weirdRemainder -= 2;
                }
                fromPortToManufacturer = travelTime / 5 + weirdRemainder;
                // Freight-forwarder cost is the flat per-unit rate times the shipped amount,
                // rounded up.
                haulCost = UnityEngine.Mathf.CeilToInt(freightForwardCost * shortDueToFillRate);
            }
            else // full trip
            {
                // Full trip: the carrier's own leg data price each leg. The land leg from the
                // supplier to the exit port uses GetLandTransit and GetLandCost over the
                // supplier's ShortestPaths route.
                SLRoute route2 =
                    supplier.location.ShortestPaths.Find(x => x.location == exitPort);
                fromSupplierToPort = GetLandTransit(carrier.supplierToPort.type, carrier.supplierToPort, route2.travelDistance);
                shortLegType = carrier.supplierToPort.type;
                cost1 = GetLandCost(carrier.supplierToPort.type, carrier.supplierToPort, route2.travelDistance,
                    shortDueToFillRate, pl, cs);
                longLegType = carrier.selectedIntData.type;
                // if our carrier type is intermodal and we're traveling by air, have to recalculate travel time
                if (carrier.selectedIntData.type == TransportType.Air)
                {
                    // Air leg: flight days are distance / speed / 24 rounded up, plus a random
                    // minTime to maxTime - 1 extra days. Below 5000 the per-unit cost applies;
                    // otherwise discCost does.
                    SLRoute airRoute2 = exitPort.ShortestPaths.Find(x => x.location == enterPort);
                    System.Random intRandomTime2 = new System.Random();
                    fromPortToPort =
                        (int) Math.Ceiling(airRoute2.travelDistance / carrier.selectedIntData.speed / 24) +
                        intRandomTime2.Next(carrier.selectedIntData.minTime, carrier.selectedIntData.maxTime);
                    // determine air costs
                    if (shortDueToFillRate < 5000)
                    {
                        cost2 = UnityEngine.Mathf.CeilToInt(carrier.selectedIntData.cost * shortDueToFillRate);
                    }
                    else
                    {
                        cost2 = UnityEngine.Mathf.CeilToInt(carrier.selectedIntData.discCost * shortDueToFillRate);
                    }
                    damagedOrders = SLGameController.BinomialSample(shortDueToFillRate, .009f);
                    // we are either traveling by rail or by sea on the way in
                }
                else
                {
                    // Sea or rail leg: dist5 is the water-path distance in days, rounded up, and
                    // the carrier's quality picks how the actual leg time is sampled around it.
                    int dist5 = (int) Math.Ceiling(exitPort.WaterPaths.Find(x => x.location == enterPort).travelDistance /
                                                   carrier.selectedIntData.speed / 24);
                    // boxCount2 is shortDueToFillRate / cs / pl with integer division at each
                    // step, so the CeilToInt calls do not round up: 6000 with cs 30 and pl 50
                    // gives 4.
                    int boxCount2 = UnityEngine.Mathf.CeilToInt(UnityEngine.Mathf.CeilToInt(shortDueToFillRate / cs) / pl);
                    if (carrier.selectedIntData.quality == 1) // very good carrier
                    {
                        // (dist5 * 2 - 10) / 2 equals dist5 - 5 exactly, the midpoint between the
                        // first two bounds.
                        fromPortToPort = UnityEngine.Mathf.CeilToInt(SLGameController.TriangleSample(dist5 - 10, dist5,
                                             (dist5 * 2 - 10) / 2)) +
                                         UnityEngine.Mathf.CeilToInt(SLGameController.TriangleSample(5, 8, 15));
                    }
                    else if (carrier.selectedIntData.quality == 2) // good carrier
                    {
                        // Quality 2 blends an early sample and a late sample through BimodalSample
                        // with 0.5, then adds TriangleSample(5, 14, 18) days.
                        float sampledDist = SLGameController.TriangleSample(dist5 - 10, dist5,
                            (dist5 * 2 - 10) / 2);
                        float sampledDelay = SLGameController.TriangleSample(dist5, dist5 + 20,
                            (dist5 * 2 + 20) / 2);
                        fromPortToPort =
                            UnityEngine.Mathf.CeilToInt(SLGameController.BimodalSample(sampledDist, sampledDelay,
                                .5f));
                        fromPortToPort += UnityEngine.Mathf.CeilToInt(SLGameController.TriangleSample(5, 14, 18));
                    }
                    else // bad carrier
                    {
                        // Any other quality: min is a uniform point between dist5 - 10 and dist5,
                        // and max one between dist5 and dist5 + 20. They are blended by
                        // BimodalSample with 0.4, and 10 to 19 extra days from Next are added.
                        System.Random ran = new System.Random();
                        float min = (float) ran.NextDouble() * ((dist5 - 10) - dist5) + dist5;
                        float max = (float) ran.NextDouble() * ((dist5 + 20) - dist5) + dist5;
                        fromPortToPort =
                            UnityEngine.Mathf.CeilToInt(
                                SLGameController.BimodalSample(min, max,
                                    0.4f));
                        fromPortToPort += ran.Next(10, 20);
                    }

                    // One feuCost is charged per 20 boxes, plus one more container: teuCost when
                    // (shortDueToFillRate / pl) % 20 is 10 or less, feuCost otherwise. For 45
                    // boxes the first part is 2 × feuCost.
                    cost2 = carrier.selectedIntData.feuCost * (boxCount2 / 20);
                    if ((shortDueToFillRate / pl) % 20 <= 10)
                    {
                        cost2 += carrier.selectedIntData.teuCost;
                    }
                    else
                    {
                        cost2 += carrier.selectedIntData.feuCost;
                    }

                    // Sea or rail uses rate 0.05 where air used 0.009; the result replaces
                    // damagedOrders for the last leg's cost and for numDamaged.
                    damagedOrders =
                        SLGameController.BinomialSample(shortDueToFillRate, 0.05f);
                }

                // Final land leg from the entry port to this plant; its cost is figured on
                // damagedOrders as just set by the air or sea branch.
                SLRoute route3 =
                    enterPort.ShortestPaths.Find(x => x.location == this.location);
                fromPortToManufacturer = GetLandTransit(carrier.portToPlant.type, carrier.portToPlant, route3.travelDistance);
                portToPlantType = carrier.portToPlant.type;
                cost3 = GetLandCost(carrier.portToPlant.type, carrier.portToPlant, route3.travelDistance,
                    damagedOrders, pl, cs);
                // set times together
                travelTime = fromSupplierToPort + fromPortToPort + fromPortToManufacturer;
                // Full-trip travel and cost are the sums of the three legs.
                haulCost = cost1 + cost2 + cost3;
            }

            int elapsedTime =
                leadTime + travelTime; // travel time includes transportation times (excluding last leg outside of supplier)

            // Segments are dated back to back from today. Lead time 10 with legs of 9, 28 and 10
            // gives days 10 to 19, 19 to 47 and 47 to 57, and the order arrives on day 57.
            TransitSegment segment1 = new TransitSegment(shortLegType,
                supplier.location, exitPort, controller.time.GetDate().AddDays(leadTime),
                controller.time.GetDate().AddDays(leadTime + fromSupplierToPort), fromSupplierToPort,
                cost1);
            TransitSegment segment2 = new TransitSegment(longLegType, exitPort, enterPort,
                controller.time.GetDate().AddDays(leadTime + fromSupplierToPort),
                controller.time.GetDate().AddDays(leadTime + fromSupplierToPort + fromPortToPort),
                fromPortToPort,
                cost2);
            TransitSegment segment3 = new TransitSegment(portToPlantType, enterPort, location,
                controller.time.GetDate().AddDays(leadTime + fromSupplierToPort + fromPortToPort),
                controller.time.GetDate().AddDays(elapsedTime),
                fromPortToManufacturer,
                cost3);

            // numDamaged, from BinomialSample over damagedOrders with 1 - quality, is stored on
            // the order.
            int numDamaged =
                SLGameController.BinomialSample(damagedOrders,
                    (1 - supplier.quality)); // subtracted from received amount
            // calculate procurement costs
            int procurementCost =
                UnityEngine.Mathf.CeilToInt(rawMaterial.procurementPrice * shortDueToFillRate * 0.8f / cs);

            // if rush orders are enabled and the user uses rush orders, multiply procurement cost by 1.1
            if (supplier.rushOrdersEnabled && supplier.rushOrders)
            {
                // Procurement cost is procurementPrice × shortDueToFillRate × 0.8 / cs, rounded
                // up. Rush orders multiply it by 11 / 10 in integer math, so 1005 becomes 1105.
                procurementCost = (procurementCost * 11) / 10;
            }
            // Arrival is today plus elapsedTime; CheckForReceiptByMaterial picks the order up on
            // exactly that date.
            RawMaterialOrder order =
                new RawMaterialOrder(rawMaterial.orderCount, controller.time.GetDate(), controller.time.wkday,
                    poundWgt, controller.time.GetDate().AddDays(elapsedTime), leadTime, elapsedTime,
                    procurementCost, haulCost, numDamaged, carrier.type, segment1,
                    segment2, segment3);
            rawMaterial.orders.Add(order);
        }
    }

    /// <summary>
    /// Uses the same reorder rule, weight and lead-time sampling as InternationalOrder, but with a
    /// single land leg from supplier to plant over the carrier's supplierToPlant data. Its segment
    /// goes in the third slot with the first two null, and the order is logged with
    /// CarrierType.Other.
    /// </summary>
    public void DomesticOrder(RawMaterialData rawMaterial, RawMaterialSupplier supplier, int pl, int cs, int quantity)
    {
        RawMaterialRecord record = rawMaterial.records[rawMaterial.records.Count - 1];
        if (record.boh + record.outstandingOrders <= rawMaterial.rop * rawMaterial.plwg)
        {
            rawMaterial.orderCount++;
            int poundWgt = quantity * pl * cs;
            // add the weight to outstanding orders
            record.outstandingOrders += poundWgt;
            int shortDueToFillRate = SLGameController.BinomialSample(poundWgt, (1 - supplier.fillRate));
            int damagedOrders = shortDueToFillRate;

            // determine lead time in days
            int leadTime =
                supplier.selectedLeadTime.modeProduction; // if we produce at the supplier, we add this later
            // if we aren't using rush orders
            if (!supplier.selectedLeadTime.expedited) { 
                if (!supplier.rushOrdersEnabled || !supplier.rushOrders)
                {
                    leadTime = Convert.ToInt32(SLGameController.TriangleSample(
                        supplier.selectedLeadTime.minProduction,
                        supplier.selectedLeadTime.maxProduction,
                        supplier.selectedLeadTime.modeProduction));
                }
            }

            // Needs a route from the supplier to this plant in ShortestPaths.
            SLRoute route = supplier.location.ShortestPaths.Find(x => x.location == this.location);
            int travelTime = GetLandTransit(carrier.supplierToPlant.type, carrier.supplierToPlant, route.travelDistance);

            // calculate cost
            int cost = 0;
            // Hauling cost is computed on damagedOrders, which here still equals
            // shortDueToFillRate.
            cost = GetLandCost(carrier.supplierToPlant.type, carrier.supplierToPlant, route.travelDistance, damagedOrders, pl, cs);

            // calculate blocked space on truck for road and rail shipments, calculate truck security precautions
            int outstandingOrdersAfterShip = 0;
            // Road samples at rate 0.009 and rail at 0.05; any other leg type leaves
            // outstandingOrdersAfterShip at 0.
            if (carrier.supplierToPlant.type == TransportType.Road)
            {
                outstandingOrdersAfterShip = SLGameController.BinomialSample(damagedOrders, 0.009f);
            }
            if (carrier.supplierToPlant.type == TransportType.Rail)
            {
                outstandingOrdersAfterShip = SLGameController.BinomialSample(damagedOrders, 0.05f);
            }

            int elapsedTime = leadTime + travelTime;

            // apply item defect rate -- note, fill rate already applied
            // track outstanding order inventory
            int numDamaged = SLGameController.BinomialSample(outstandingOrdersAfterShip,
                (1 - supplier.quality)); // subtracted from received amount
            // Unlike the international cost there is no 0.8 factor here; rush orders again scale
            // the cost by 11 / 10.
            int procurementCost =
                UnityEngine.Mathf.CeilToInt(rawMaterial.procurementPrice * shortDueToFillRate / cs);
            if (supplier.rushOrdersEnabled && supplier.rushOrders)
            {
                procurementCost = (procurementCost * 11) / 10;
            }
            // determine transit segments
            TransitSegment segment = new TransitSegment(carrier.supplierToPlant.type,
                supplier.location, location, controller.time.GetDate().AddDays(leadTime),
                controller.time.GetDate().AddDays(leadTime + travelTime), travelTime,
             cost);
            // create order object
            RawMaterialOrder order =
                new RawMaterialOrder(rawMaterial.orderCount, controller.time.GetDate(), controller.time.wkday,
                     poundWgt, controller.time.GetDate().AddDays(elapsedTime), leadTime, elapsedTime,
                     procurementCost, cost, numDamaged, CarrierType.Other, null,
                     null, segment);
            rawMaterial.orders.Add(order);
        }
    }

    // calculates the number of business days it takes to go /distance/ miles at /speed/ miles per 24 hours
    public int GetLandTransit(TransportType type, DomesticTransportData data, double distance)
    {
        // Road: distance / speed / 24 rounded up, plus a delay from GetDiscreteValue; 2400 at
        // speed 25 gives 4 days plus the delay.
        if (type == TransportType.Road)
        {
            return (int)Math.Ceiling(distance / data.speed / 24) +  SLGameController.GetDiscreteValue(data.weights, data.values);
        }

        // Rail and other types start from the same rounded day count and sample around it
        // according to data.quality.
        int rawTime = (int) Math.Ceiling(distance / data.speed / 24);
        if (data.quality == 1)
        {
            // Quality 1 passes bounds rawTime - 2 and rawTime + 5, with rawTime as the third
            // argument.
            return UnityEngine.Mathf.CeilToInt(SLGameController.TriangleSample(rawTime - 2, rawTime + 5, rawTime));
        }

        if (data.quality == 2)
        {
            // (rawTime * 2 - 5) / 2 is integer division, so a rawTime of 10 gives 7, and the late
            // value (20 + 8) / 2 gives 14.
            float min = SLGameController.TriangleSample(rawTime - 5, rawTime, (rawTime * 2 - 5) / 2);
            float max = SLGameController.TriangleSample(rawTime, rawTime + 8, (rawTime * 2 + 8) / 2);
            return UnityEngine.Mathf.CeilToInt(SLGameController.BimodalSample(min, max, 0.5f));
        }
        else
        {
            // Other qualities: min is uniform in (rawTime - 5, rawTime] and max in [rawTime,
            // rawTime + 10), blended by BimodalSample, so results can fall below rawTime.
            System.Random ran = new System.Random();
            float min = (float) ran.NextDouble() * ((rawTime - 5) - rawTime) + rawTime;
            float max = (float) ran.NextDouble() * ((rawTime + 10) - rawTime) + rawTime;
            return UnityEngine.Mathf.CeilToInt(SLGameController.BimodalSample(min, max,
                0.5f));
        }
    }

    // calculates the /cost/ of a .../distance/ mile haul for a shipment of /quantity/ materials
    public int GetLandCost(TransportType type, DomesticTransportData data, double distance, int quantity, int pl, int cs)
    {
        // Integer division at each step: 6000 with cs 30 and pl 50 gives 4, and the CeilToInt
        // calls receive whole numbers so they do not round up.
        int poundWgt = UnityEngine.Mathf.CeilToInt(UnityEngine.Mathf.CeilToInt(quantity / cs) / pl);
        // loadCount full loads of maxLoad, plus a GetLessThanLoad charge for the remainder: with
        // maxLoad 3, a count of 4 makes 1 full load and a remainder of 1.
        int loadCount = poundWgt / data.maxLoad;
        float lastLoad = data.GetLessThanLoad(poundWgt % data.maxLoad);
        if (type == TransportType.Road)
        {
            // Road multiplies both the full-load charge and the partial charge by distance.
            return UnityEngine.Mathf.CeilToInt((loadCount * data.loadCost + lastLoad) * (float)distance);
        }

        // Other types multiply only the partial-load charge by distance; full loads pay loadCost
        // flat.
        return UnityEngine.Mathf.CeilToInt(loadCount * data.loadCost + lastLoad * (float)distance);
    }

    // check to make sure our orders have come in
    public void CheckForReceipts()
    {
        // Dairy materials are not checked here; their receipts go through DairyOrderReceipt.
        CheckForReceiptByMaterial(chocoSugar);
        CheckForReceiptByMaterial(vanillaSugar);
        CheckForReceiptByMaterial(additives);
        CheckForReceiptByMaterial(scoopPackaging);
        CheckForReceiptByMaterial(retailPackaging);
    }

    /// <summary>
    /// Calls NonDairyOrderReceipt only on days when an order of this material arrives, so its
    /// detained loads are also released only on such days.
    /// </summary>
    public void CheckForReceiptByMaterial(RawMaterialData rawMaterial)
    {
        // find material orders that arrive today
        List<RawMaterialOrder> todayMaterialOrders =
            rawMaterial.orders.FindAll(x => x.arrivalDate.dateTime.CompareTo(controller.time.GetDate()) == 0);
        if (todayMaterialOrders.Count > 0)
        {
            NonDairyOrderReceipt(rawMaterial);
        }
    }

    // receive Dairy Order
    public void DairyOrderReceipt(RawMaterialData rawMaterial)
    {
        // find record
        RawMaterialRecord todayRecord =
            rawMaterial.records.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);

        // find material orders that arrive today
        List<RawMaterialOrder> todayMaterialOrders =
            rawMaterial.orders.FindAll(x => x.arrivalDate.dateTime.CompareTo(controller.time.GetDate()) == 0);
        // Each arrival is added straight to today's boh, unlike non-dairy receipts, which land in
        // tomorrow's record; safetyStock records boh just before each addition. A missing today
        // record makes this throw when an order arrives.
        for (int j = 0; j < todayMaterialOrders.Count; j++)
        {
            // add pounds to record for dairy product
            todayRecord.safetyStock = todayRecord.boh;
            todayRecord.boh += todayMaterialOrders[j].quantity;
            todayRecord.outstandingOrders =
                SLGameController.SubtractNoNegative(todayRecord.outstandingOrders,
                    todayMaterialOrders[j].quantity);
        }
    }

    // calculate the number of pallets for raw materials
    public void GetCurrentRMPallets()
    {
        // Counts raw-material pallets from the last record of each non-dairy material: 1500 per
        // pallet for each sugar, 2000 for additives, 380 for scoop packaging and 10000 for retail
        // packaging. Dairy materials take no pallet space here.
        RawMaterialRecord chocoSugarRecord = chocoSugar.records[chocoSugar.records.Count - 1];
        RawMaterialRecord vanillaSugarRecord = vanillaSugar.records[vanillaSugar.records.Count - 1];
        RawMaterialRecord additiveRecord = additives.records[additives.records.Count - 1];
        RawMaterialRecord scoopPackagingRecord = scoopPackaging.records[scoopPackaging.records.Count - 1];
        RawMaterialRecord retailPackagingRecord = retailPackaging.records[retailPackaging.records.Count - 1];
      
        currentRMPallets = UnityEngine.Mathf.CeilToInt(chocoSugarRecord.boh / 1500) + UnityEngine.Mathf.CeilToInt(vanillaSugarRecord.boh / 1500) +
            UnityEngine.Mathf.CeilToInt(additiveRecord.boh / 2000) + UnityEngine.Mathf.CeilToInt(scoopPackagingRecord.boh / 380) +
            UnityEngine.Mathf.CeilToInt(retailPackagingRecord.boh / 10000);
    }

    // receive order for non dairy
    public void NonDairyOrderReceipt(RawMaterialData rawMaterial)
    {
        // Refreshed on entry; each arrival in the first loop is tested against this count.
        GetCurrentRMPallets();
        // find yesterday's record
        RawMaterialRecord prevRecord =
            rawMaterial.records.Find(x => x.date.dateTime.CompareTo(controller.time.GetYesterday()) == 0);
        // find today's record
        RawMaterialRecord todayRecord =
            rawMaterial.records.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
        // Today's record is opened empty if missing, and tomorrow's is copied from today's, so
        // received loads can go to tomorrow's balance.
        if (todayRecord == null)
        {
            todayRecord = new RawMaterialRecord(controller.time.GetDate(), controller.time.wkday, 0, 0, 0);
            rawMaterial.records.Add(todayRecord);
        }

        // find tomorrow's record
        RawMaterialRecord tomorrowRecord =
            rawMaterial.records.Find(x => x.date.dateTime.CompareTo(controller.time.GetTomorrow()) == 0);

        if (tomorrowRecord == null)
        {
            tomorrowRecord = new RawMaterialRecord(controller.time.GetTomorrow(),
                controller.time.NextWkday(), todayRecord.boh, todayRecord.safetyStock,
                todayRecord.outstandingOrders);
            rawMaterial.records.Add(tomorrowRecord);
        }

        // find material orders that arrive today
        List<RawMaterialOrder> todayMaterialOrders =
            rawMaterial.orders.FindAll(x => x.arrivalDate.dateTime.CompareTo(controller.time.GetDate()) == 0);
        // when there are today's orders, do the following:
        if (todayMaterialOrders.Count > 0)
        {
            for (int k = 0; k < todayMaterialOrders.Count; k++)
            {
                // A load is accepted only when free pallets strictly exceed its pallets,
                // CeilToInt(totalInventoriedQuantity / plwg), so with 20 free a 20-pallet load is
                // detained. Accepted loads raise tomorrow's boh, so today's production cannot use
                // them.
                if(totalRMPallets - currentRMPallets > UnityEngine.Mathf.CeilToInt(todayMaterialOrders[k].totalInventoriedQuantity/ rawMaterial.plwg))
                {
                    // track safety stock
                    tomorrowRecord.safetyStock = todayRecord.boh;
                    // add pounds to record for non-dairy product
                    // material pounds arrive either at 9am or at 4pm
                    tomorrowRecord.boh += todayMaterialOrders[k].totalInventoriedQuantity;
                    // Outstanding orders are reduced only when yesterday's record exists.
                    if (prevRecord != null)
                    {
                        // track outstanding orders -- subtract the amount we received
                        todayRecord.outstandingOrders = SLGameController.SubtractNoNegative(todayRecord.outstandingOrders,
                            todayMaterialOrders[k].totalInventoriedQuantity);
                        tomorrowRecord.outstandingOrders = SLGameController.SubtractNoNegative(tomorrowRecord.outstandingOrders,
                            todayMaterialOrders[k].totalInventoriedQuantity);
                    }
                } else
                {
                    // detention
                    RMDetentionRecord record = new RMDetentionRecord(controller.time.GetDate(), rawMaterial.material, todayMaterialOrders[k].totalInventoriedQuantity, todayMaterialOrders[k].orderNum);
                    // A detained load keeps its arrival date, which sets the start of its
                    // detention charge.
                    detentionQueue.Add(record);
                }
            }
        }

        // while this material has an order in detention, and we have room for the next inventoried order
        int detainedIndex = detentionQueue.FindIndex(x => x.rawMaterial == rawMaterial.material);
        // Releases queued loads of this material first in, first out, while free space exceeds the
        // next load's quantity / plwg; pallets are recounted after each release.
        while (detainedIndex >= 0 && (totalRMPallets - currentRMPallets) > (detentionQueue[detainedIndex].quantity / rawMaterial.plwg)) {
            // track safety stock
            tomorrowRecord.safetyStock = todayRecord.boh;
            // add pounds to record for non-dairy product
            // material pounds arrive either at 9am or at 4pm
            tomorrowRecord.boh += detentionQueue[detainedIndex].quantity;
            if (prevRecord != null)
            {
                // track outstanding orders -- subtract the amount we received
                todayRecord.outstandingOrders = SLGameController.SubtractNoNegative(todayRecord.outstandingOrders,
                    detentionQueue[detainedIndex].quantity);
                tomorrowRecord.outstandingOrders = SLGameController.SubtractNoNegative(tomorrowRecord.outstandingOrders,
                    detentionQueue[detainedIndex].quantity);
            }

            // The value named daysInDetention holds the charge: days since arrival minus freeDays,
            // not below zero, times detentionRate.
            int daysInDetention = SLGameController.SubtractNoNegative((controller.time.GetDate() - (DateTime) detentionQueue[detainedIndex].startDate).Days,
                    freeDays) * detentionRate;
            detentionCosts.Add(new RMDetentionCost(detentionQueue[detainedIndex].startDate, controller.time.GetDate(), detentionQueue[detainedIndex].rawMaterial, detentionQueue[detainedIndex].orderNum, detentionQueue[detainedIndex].quantity, daysInDetention));
            // Removed before the recount and the next search, so the same load cannot be released
            // twice.
            detentionQueue.RemoveAt(detainedIndex);
            GetCurrentRMPallets();
            detainedIndex = detentionQueue.FindIndex(x => x.rawMaterial == rawMaterial.material);
        }
    }

    #endregion

    /// <summary>
    /// Applies any expansion dated exactly today: the capacity grows by its size, and the matching
    /// UI gets the new total. Find takes only the first event dated today from each list.
    /// </summary>
    public void ProcessChanges()
    {
        ExpandEvent fgExpand = expandFGDates.Find(x => x.date.CompareTo(controller.time.GetDate()) == 0);
        if (fgExpand != null)
        {
            totalFGPallets += fgExpand.expandSize;
            fgCapacityUI.FinishConstruction(totalFGPallets);
        }

        ExpandEvent rmExpand = expandRMDates.Find(x => x.date.CompareTo(controller.time.GetDate()) == 0);
        if (rmExpand != null)
        {
            totalRMPallets += rmExpand.expandSize;
            rmCapacityUI.FinishConstruction(totalRMPallets);
        }

        ExpandEvent scoopExpand = expandScoopProdDates.Find(x => x.date.CompareTo(controller.time.GetDate()) == 0);
        if (scoopExpand != null)
        {
            maxScp += scoopExpand.expandSize;
            scoopCapacityUI.FinishConstruction(maxScp);
        }

        ExpandEvent retailExpand =
            expandRetailProdDates.Find(x => x.date.CompareTo(controller.time.GetDate()) == 0);
        if (retailExpand != null)
        {
            maxRtl += retailExpand.expandSize;
            retailCapacityUI.FinishConstruction(maxRtl);
        }

        // The schedule is reapplied only on days whose wkday is 1, and only while updateSchedule
        // is set.
        if (updateSchedule && controller.time.wkday == 1)
        {
            productionScheduleUI.ApplySchedule(retailShifts, scoopShifts);
        }
    }

    #region purchase/expansion event creators

    // add this to the list of purchased capacity expansions
    public void ExpandFG()
    {
        // Records a purchase using the UI's chosen size and cost, completing three months after
        // today. ProcessChanges applies it only if it runs on that exact date; the other Expand
        // methods follow the same pattern.
        ExpandEvent expandFG = new ExpandEvent(fgCapacityUI.expandSize, fgCapacityUI.totalCost,
            controller.time.GetDate().AddMonths(3));
        expandFGDates.Add(expandFG);
        fgCapacityUI.PurchaseExpansion(expandFG);
    }

    public void ExpandRM()
    {
        ExpandEvent expandRM = new ExpandEvent(rmCapacityUI.expandSize, rmCapacityUI.totalCost,
            controller.time.GetDate().AddMonths(3));
        expandRMDates.Add(expandRM);
        rmCapacityUI.PurchaseExpansion(expandRM);
    }

    public void ExpandScoopProd()
    {
        ExpandEvent expandScoopProd = new ExpandEvent(scoopCapacityUI.expandSize, scoopCapacityUI.totalCost,
            controller.time.GetDate().AddMonths(3));
        expandScoopProdDates.Add(expandScoopProd);
        scoopCapacityUI.PurchaseExpansion(expandScoopProd);
    }

    public void ExpandRetailProd()
    {
        ExpandEvent expandRetailProd = new ExpandEvent(retailCapacityUI.expandSize, 0,
            controller.time.GetDate().AddMonths(3));
        expandRetailProdDates.Add(expandRetailProd);
        retailCapacityUI.PurchaseExpansion(expandRetailProd);
    }

    #endregion
    #region json methods

    public void SetRMData(RawMaterial rawMaterial)
    {

    }

    /// <summary>
    /// Maps the enum to its data field; HalfAndHalf, and any value not listed, returns halfAndHalf.
    /// </summary>
    public RawMaterialData GetRMData(RawMaterial rawMaterial)
    {
        RawMaterialData rm = halfAndHalf;
        switch (rawMaterial)
        {
            case RawMaterial.HeavyCream:
                rm = heavyCream;
                break;
            case RawMaterial.ChocoSugar:
                rm = chocoSugar;
                break;
            case RawMaterial.VanillaSugar:
                rm = vanillaSugar;
                break;
            case RawMaterial.Additives:
                rm = additives;
                break;
            case RawMaterial.ScoopPackaging:
                rm = scoopPackaging;
                break;
            case RawMaterial.RetailPackaging:
                rm = retailPackaging;
                break;
        }

        return rm;
    }

    #endregion
}
