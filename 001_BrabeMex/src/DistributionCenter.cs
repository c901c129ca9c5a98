/*
 * Runs one distribution center's daily cycle. It claims the day's store orders from its assigned
 * markets and allocates units on hand across four inventory lines (chocolate or vanilla, scoop or
 * retail). It ships what it can as outbound shipments priced per truckload and backorders the
 * rest. It adds a replenishment order when a line's stock position reaches its reorder point, and
 * it unloads arriving trucks into limited pallet storage, queuing trucks that do not fit and
 * charging detention when they are later unloaded. Each line is a list of dated InventoryRecord
 * entries: methods find today's entry by matching the controller's date, and ReplenishGoods
 * appends tomorrow's entry carrying balances forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DistributionCenter : MonoBehaviour
{
    //Overall DC Attributes
    public bool open;
    /// <summary>
    /// Recomputed by UpdateService from the open assigned markets, so values set in the Inspector
    /// are overwritten on the next call.
    /// </summary>
    public bool servesChocolate;
    public bool servesVanilla;
    public bool servesRetail;
    public bool servesScoop;
    /// <summary>
    /// Filled in Start from an SLLocation on the same GameObject; FulfillOrders reads its
    /// ShortestPaths, so Start must have run before any shipment is priced.
    /// </summary>
    [HideInInspector]
    public SLLocation location;
    public SLGameController controller;
    /// <summary>
    /// Every order filter, backorder pass and shipment loop below is limited to these markets, and
    /// their list order decides which market's backorder is filled first when stock runs short in
    /// UpdateBackorders.
    /// </summary>
    public List<Market> assignedMarkets;
 
 
    //Inventory and Order management
    public List<StoreOrder> chocoScoopOrders;
    /// <summary>
    /// The order, shipment and replenishment lists are not read by name in this class; they reach
    /// the methods as parameters. The four inventory lists are used by name in InitializeRecords,
    /// CheckTruckLoads, ProcessDetentionQueue and GetCorrectRecords.
    /// </summary>
    public List<StoreOrder> vanillaScoopOrders;
    public List<StoreOrder> chocoRetailOrders;
    public List<StoreOrder> vanillaRetailOrders;
    public List<InventoryRecord> chocoScoopInventory;
    public List<InventoryRecord> vanillaScoopInventory;
    public List<InventoryRecord> chocoRetailInventory;
    public List<InventoryRecord> vanillaRetailInventory;
    public List<OutboundShipmentRecord> outboundScoopShipments;
    public List<OutboundShipmentRecord> outboundRetailShipments;
    public List<ReplenishmentOrder> chocoScoopReplenish;
    public List<ReplenishmentOrder> vanillaScoopReplenish;
    public List<ReplenishmentOrder> chocoRetailReplenish;
    public List<ReplenishmentOrder> vanillaRetailReplenish;

    //Inbound Shipping
    public List<DetentionRecord> detentionQueue;
    /// <summary>
    /// Trucks that found no room wait in detentionQueue in the order they were queued;
    /// ProcessDetentionQueue unloads them front first and appends one DetentionCost per truck,
    /// using freeDays and detentionRate.
    /// </summary>
    public List<DetentionCost> detentionCosts;
    public List<InboundShipmentRecord> inboundShipments;
    public CarrierData carrier;
    public int freeDays;
    public int detentionRate;

    //Reorder Points and ROPs
    public int chocoScoopReorderPoint;
    /// <summary>
    /// Read through GetCorrectRop; ReplenishGoods reorders when boh plus outstanding minus the
    /// replenishment backorder is at or below the point.
    /// </summary>
    public int chocoRetailReorderPoint;
    public int vanillaScoopReorderPoint;
    public int vanillaRetailReorderPoint;
    public int chocoScoopReorderQuantity;
    public int chocoRetailReorderQuantity;
    public int vanillaScoopReorderQuantity;
    public int vanillaRetailReorderQuantity;

    //Pallet Storage
    public int totalPallets;
    /// <summary>
    /// totalPallets is storage capacity, raised by expansions in ProcessChanges; totCurrentPallets
    /// is recomputed from today's units on hand by GetTotalCurrentPallets rather than kept as a
    /// running count.
    /// </summary>
    public int totCurrentPallets;


    //Managing Dates for Opening and Expanding DCs
    public List<UDateTime> openDCDates;
    /// <summary>
    /// Effective dates for requested openings and expansions; ProcessChanges matches them exactly
    /// against today's date.
    /// </summary>
    public List<ExpandEvent> expandDCDates;

    //Managing User Interfaces
    public PalletCapacityUI palletCapacityUI;
    public OpenDCUI openDCUI;


    // Start is called before the first frame update
    void Start()
    {
        location = this.GetComponent<SLLocation>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Initializes the inventory in stock at the beginning of simulation
    /// </summary>
    public void InitializeRecords()
    {
        // Starting units on hand for each line on the current date, with every other field zero.
        // The date lookups elsewhere use List.Find, which returns the first match, so a second
        // call on the same date would add records that are never read.
        chocoScoopInventory.Add(new InventoryRecord(controller.time.wkday, controller.time.GetDate(), 20000, 0, 0, 0, 0, 0));
        chocoRetailInventory.Add(new InventoryRecord(controller.time.wkday, controller.time.GetDate(), 38000, 0, 0, 0, 0, 0));
        vanillaScoopInventory.Add(new InventoryRecord(controller.time.wkday, controller.time.GetDate(), 16500, 0, 0, 0, 0, 0));
        vanillaRetailInventory.Add(new InventoryRecord(controller.time.wkday, controller.time.GetDate(), 31000, 0, 0, 0, 0, 0));
    }

    /// <summary>
    /// Gets the applicable scoop orders for the day to be managed by the DC
    /// </summary>
    public void GetApplicableScoopOrders(List<StoreOrder> ordersToAssign, List<StoreOrder> assignedOrders)
    {
        // An order is claimed only when its market is open, it is dated today and the market is
        // assigned here; claimed orders point back at this DC, and the source list is left
        // unchanged.
        for(int i = 0; i < ordersToAssign.Count; i++)
        {
            if(ordersToAssign[i].store.market.open &&(DateTime)ordersToAssign[i].date == controller.time.GetDate() && assignedMarkets.Contains(ordersToAssign[i].store.market))
            {
                ordersToAssign[i].DC = this;
                assignedOrders.Add(ordersToAssign[i]);
            }
        }

    }

    /// <summary>
    /// Management of order shipments against inentory records
    /// </summary>
    public void InventoryManagement(List<StoreOrder> orders, List<InventoryRecord> inventory, bool display)
    {
        //get the inventory record for the day or add a record of 0s
        //since another flavor may have beat this flavor to creating
        //the next day record
        InventoryRecord nextRecord = inventory.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);

        // A matching record usually exists already because ReplenishGoods appends tomorrow's
        // record at the end of each day; an all-zero record is added only when nothing rolled
        // forward to today.
        if (nextRecord == null)
        {
            nextRecord = new InventoryRecord(controller.time.wkday, controller.time.GetDate(), 0, 0, 0, 0, 0, 0);
            inventory.Add(nextRecord);
        }

        //Allocate on hand quantity to orders
        for (int i = 0; i < orders.Count; i++)
        {
            // Orders are filled in list order, so earlier orders get stock first, and orders
            // flagged backorder are skipped. Example: boh 500 with two orders of 300 ships 300
            // (boh 200), then ships 200 and backorders 100 for the second market, leaving boh 0.
            if (assignedMarkets.Contains(orders[i].store.market) && orders[i].date.dateTime.CompareTo(controller.time.GetDate()) == 0 && !orders[i].backorder)
            {
                StoreOrder orderToFulfill = orders[i];
                int orderQuantity = orderToFulfill.quantity;

                //all of order quantity is filled
                if (orderQuantity <= nextRecord.boh)
                {
                    nextRecord.boh = SLGameController.SubtractNoNegative(nextRecord.boh, orderQuantity);
                    orderToFulfill.amountToShip = orderQuantity;

                }
                //partial order filled, set quantity to fulfill to on hand, update the backorder by full difference
                else if (nextRecord.boh != 0 && orderQuantity > nextRecord.boh)
                {
                    orderToFulfill.amountToShip = nextRecord.boh;
                    nextRecord.boh = 0;
                    // The backorder is the unshipped remainder: an order of 300 against boh 120
                    // ships 120 and backorders 180, and the market's entry is marked as a
                    // stockout.
                    int marketBackorderQuantity = orderToFulfill.quantity - orderToFulfill.amountToShip;
                    nextRecord.UpdateMarketBackorder(orderToFulfill, marketBackorderQuantity, true);
                }
                //no outstanding inventory, no fulfillment
                else if (nextRecord.boh == 0)
                {
                    // Everything is backordered. stockouts grows by one per short or unfilled
                    // order, not per unit.
                    nextRecord.boh = 0;
                    orderToFulfill.amountToShip = 0;
                    nextRecord.UpdateMarketBackorder(orderToFulfill, orderToFulfill.quantity, true);
                }
            }
        }
    }

    /// <summary>
    /// Creates the outbound shipments for the day's orders of each assigned market
    /// </summary>
    public void FulfillOrders(List<StoreOrder> chocoOrders, List<StoreOrder> vanillaOrders, List<OutboundShipmentRecord> shipments, ShopType type, int unitsPerPallet, ref int orderNum)
    {     
        // At most one shipment per assigned market per call, combining both flavors' units for
        // that market's store of the given type.
        for(int i = 0; i < assignedMarkets.Count; i++)
        {
            List<StoreOrder> chocoOrdersToday = chocoOrders.FindAll(x => x.store.market == assignedMarkets[i] && x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
            List<StoreOrder> vanillaOrdersToday = vanillaOrders.FindAll(x => x.store.market == assignedMarkets[i] && x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);

            if (chocoOrdersToday.Count > 0 || vanillaOrdersToday.Count > 0)
            {
                SLRoute route = location.ShortestPaths.Find(x => x.location == assignedMarkets[i].location);

                // A market with no entry in this location's ShortestPaths gets no shipment even if
                // it had orders.
                if(route != null)
                {
                    int chocoAmountToShip = chocoOrdersToday.Sum(x => x.amountToShip);
                    int vanillaAmountToShip = vanillaOrdersToday.Sum(x => x.amountToShip);

                    int amountToShip = chocoAmountToShip + vanillaAmountToShip;

                    // Scoop shops get a shipment record whenever they had orders dated today, even
                    // with nothing to ship; retailers only when at least one unit ships.
                    if (type != ShopType.Retailer || amountToShip > 0)
                    {
                        // At 100 units per pallet, 5000 units give 50 pallets and 2 truckloads of
                        // up to 26 pallets, with 24 on the last truck; 5200 units give 52 pallets,
                        // and the last truck counts as a full 26 rather than 0.
                        int palletCount = (int)Math.Ceiling(amountToShip * 1.0f / unitsPerPallet);
                        int truckLoads = Mathf.CeilToInt(palletCount * 1.0f / 26);
                        int lastTruckPalletCount = palletCount > 0 && palletCount % 26 == 0 ? 26 : palletCount % 26;
                        // Every truck but the last pays the full-load rate times distance; the
                        // last pays distance times the less-than-load rate for its pallet count.
                        // With 0 pallets, truckLoads is 0 and the first term is 0.
                        int cost = (int)Math.Ceiling((Math.Max(truckLoads - 1, 0) * route.travelDistance * carrier.selectedLtl.loadCost) + (route.travelDistance * carrier.selectedLtl.GetLessThanLoad(lastTruckPalletCount)));
                        // Lead time is distance divided by speed, divided by 24 and rounded up,
                        // plus the value GetDiscreteValue returns for the carrier's weights and
                        // values, and never less than 1. Example: distance 500 at speed 50 gives
                        // 10, so 1 day before the added value.
                        int leadtime = (int)Math.Ceiling((route.travelDistance / carrier.selectedLtl.speed) / 24.0);

                        leadtime += SLGameController.GetDiscreteValue(carrier.selectedLtl.weights, carrier.selectedLtl.values);
                        if (leadtime < 1)
                        {
                            leadtime = 1;
                        }

                        // The record goes to the market's store matching the type and is added
                        // both to this DC's list and to that store's inboundShipments.
                        IceCreamStore store = assignedMarkets[i].scoopShop;
                        if (type == ShopType.Retailer)
                        {
                            store = assignedMarkets[i].retailer;
                        }

                        OutboundShipmentRecord shipment = new OutboundShipmentRecord(orderNum, store, this, controller.time.wkday, controller.time.GetDate(), chocoAmountToShip, vanillaAmountToShip, palletCount, truckLoads, route.travelDistance, cost, leadtime);
                        // orderNum is passed by ref, so numbering continues across markets and
                        // across calls that share the same counter.
                        orderNum++;
                        shipments.Add(shipment);
                        store.inboundShipments.Add(shipment);
                    }

                }
            }
        } 
    }

    /// <summary>
    /// General function to start replenishment process
    /// </summary>
    public void ReplenishGoods(List<InventoryRecord> records, List<ReplenishmentOrder> replenish, int reorderPoint, int reorderQuantity)
    {
        //get the inventory record for today
        InventoryRecord nextRecord = records.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);

        //start replenishment process if boh + outstanding - replenish backorder quantity falls <= to the reorder point
        if (nextRecord != null && nextRecord.boh + nextRecord.outstandingOrders - nextRecord.runningReplenishBackorder <= reorderPoint)
        {
            // Each new order inherits the running replenishment backorder of the last order in the
            // list, or 0 for the first. Example: boh 4000, outstanding 0, replenishment backorder
            // 0 and reorder point 5000 gives 4000 <= 5000, so an order is added and outstanding
            // rises by the reorder quantity. That keeps the next day's position above the point
            // until units are received.
            if (replenish.Count > 0)
            {
                replenish.Add(new ReplenishmentOrder(false, controller.time.wkday, controller.time.GetDate(), reorderQuantity, replenish[replenish.Count - 1].runningBackorderQuantity));
            }
            else
            {
                replenish.Add(new ReplenishmentOrder(false, controller.time.wkday, controller.time.GetDate(), reorderQuantity, 0));
            }

            // Outstanding counts units ordered but not yet received; UpdateInventoryRecordBoh
            // lowers it as truck pallets are unloaded.
            nextRecord.outstandingOrders += reorderQuantity;
            nextRecord.runningReplenishBackorder = replenish[replenish.Count - 1].runningBackorderQuantity;
        }

        //create the next inventory record with same boh, running backorder, safety stock
        InventoryRecord tmr = new InventoryRecord(controller.time.NextWkday(), controller.time.GetTomorrow(), nextRecord.boh, nextRecord.runningBackorderQuantity, nextRecord.outstandingOrders, nextRecord.runningReplenishBackorder, nextRecord.safetyStock, nextRecord.stockouts);
        // Tomorrow's record copies today's balances as they stand now, so changes made to today's
        // record after this call do not carry forward. Today's record must exist, since its fields
        // are read unconditionally. Backorders are cloned as new objects, so tomorrow's edits
        // leave today's record unchanged.
        tmr.CloneBackorders(nextRecord.marketBackorders);

        records.Add(tmr);
    }

    /// <summary>
    /// Updates the int value for pallets in storage at current time
    /// </summary>
    public void GetTotalCurrentPallets(InventoryRecord chocoScoopInvRecord, InventoryRecord vanillaScoopInvRecord, InventoryRecord chocoRetailInvRecord, InventoryRecord vanillaRetailInvRecord)
    {
        // Each line is rounded up separately, so partial pallets take a full slot: 150 scoop units
        // use 2 pallets and 150 retail units use 2. A missing record counts as 0.
        totCurrentPallets = GetPalletsByInventory(chocoScoopInvRecord, 100);
        totCurrentPallets += GetPalletsByInventory(vanillaScoopInvRecord, 100);
        totCurrentPallets += GetPalletsByInventory(chocoRetailInvRecord, 125);
        totCurrentPallets += GetPalletsByInventory(vanillaRetailInvRecord, 125);
    }

    /// <summary>
    /// Gets the pallets taken up by the stock on hand of a specific inventory
    /// </summary>
    public int GetPalletsByInventory(InventoryRecord nextRecord, int unitsPerPallet)
    {
        if (nextRecord != null)
        {
            return Mathf.CeilToInt(nextRecord.boh * 1.0f / unitsPerPallet);
        }
        return 0;
    }

    /// <summary>
    /// Check truckloads when new stock arrives at DC and adds pallets to total pallet inventory / updates stock
    /// </summary>
    public void CheckTruckLoads(List<InboundShipmentRecord> shipments)
    {
        //shipments that appear to be arriving today
        List<InboundShipmentRecord> arrivingShipments = shipments.FindAll(x => x.arrivalDate.dateTime.CompareTo(controller.time.GetDate()) == 0);

        //for each arriving shipment, iterate over all truckloads of palletes in it
        for (int i = 0; i < arrivingShipments.Count; i++)
        {
            // Today's four records are looked up per arriving shipment; each must exist when a
            // truck is unloaded, because UpdateInventoryRecordBoh writes to it directly.
            InventoryRecord cs = chocoScoopInventory.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
            InventoryRecord vs = vanillaScoopInventory.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
            InventoryRecord cr = chocoRetailInventory.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
            InventoryRecord vr = vanillaRetailInventory.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);

            // Storage is recounted before each truck, so trucks unloaded earlier in the loop
            // reduce the room for later ones. The test is strict: with capacity 1000, 990 in use
            // and a 10-pallet truck, 10 > 10 fails and the truck is detained.
            for (int j = 0; j < arrivingShipments[i].truckLoads.Count; j++)
            {
                //get the current total pallets count based on boh in inventory today
                GetTotalCurrentPallets(cs, vs, cr, vr);

                //if adding the current pallets from inc truck and does not go over total available, update inventories
                if (totalPallets - totCurrentPallets > arrivingShipments[i].truckLoads[j].totalPallets)
                {
                    UpdateAllInventoryBoh(arrivingShipments[i].truckLoads[j], cs, vs, cr, vr);
                }
                //if going over the pallets, add to detention queue 
                else
                {
                    // The queue date is today, which ProcessDetentionQueue later uses to count the
                    // days held.
                    detentionQueue.Add(new DetentionRecord(controller.time.GetDate(), arrivingShipments[i].truckLoads[j]));
                }
            }
        }
    }

    /// <summary>
    /// Updates all inventory values after a truckload comes
    /// </summary>
    public void UpdateAllInventoryBoh(TruckLoad truckLoad, InventoryRecord chocoScoopInvRecord, InventoryRecord vanillaScoopInvRecord, InventoryRecord chocoRetailInvRecord, InventoryRecord vanillaRetailInvRecord)
    {
        UpdateInventoryRecordBoh(truckLoad.chocoScoopPallets, chocoScoopInvRecord, 100);
        UpdateInventoryRecordBoh(truckLoad.vanillaScoopPallets, vanillaScoopInvRecord, 100);
        UpdateInventoryRecordBoh(truckLoad.chocoRetailPallets, chocoRetailInvRecord, 125);
        UpdateInventoryRecordBoh(truckLoad.vanillaRetailPallets, vanillaRetailInvRecord, 125);
    }

    /// <summary>
    /// Updates single inventory value for pallets coming in
    /// </summary>
    public void UpdateInventoryRecordBoh(int truckPallets, InventoryRecord invRecord, int unitsPerPallet)
    {
        // safetyStock is overwritten with the units on hand just before this truck's pallets are
        // added, so after several trucks on one day it holds the level before the last one.
        invRecord.safetyStock = invRecord.boh;
        // Pallets are converted to units at the line's per-pallet count (100 scoop, 125 retail);
        // outstanding is lowered by the same number of units.
        invRecord.boh += truckPallets * unitsPerPallet;
        invRecord.outstandingOrders = SLGameController.SubtractNoNegative(invRecord.outstandingOrders, truckPallets * unitsPerPallet);
    }

    /// <summary>
    /// Goes through shipments that are in detention queue and adds to inventory BOH / pallet storage etc.
    /// </summary>
    public void ProcessDetentionQueue()
    {
        InventoryRecord cs = chocoScoopInventory.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
        InventoryRecord vs = vanillaScoopInventory.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
        InventoryRecord cr = chocoRetailInventory.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
        InventoryRecord vr = vanillaRetailInventory.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);

        // Only the front truck is tested, so if it does not fit, no later truck is unloaded even
        // if a smaller one would fit.
        GetTotalCurrentPallets(cs, vs, cr, vr);

        //if detention stock can now move to inventory, update and add the cost for detention of the record
        while (detentionQueue.Count > 0 && totalPallets - totCurrentPallets > detentionQueue[0].truckLoad.totalPallets)
        {
            UpdateAllInventoryBoh(detentionQueue[0].truckLoad, cs, vs, cr, vr);

            // The value stored as the cost is SubtractNoNegative of the days held (today minus the
            // queue date) and freeDays, multiplied by detentionRate. A truck unloaded on its queue
            // date has 0 days held.
            int days = SLGameController.SubtractNoNegative((controller.time.GetDate() - (DateTime)detentionQueue[0].date).Days, freeDays) * detentionRate;
            detentionCosts.Add(new DetentionCost(controller.time.GetDate(), detentionQueue[0].truckLoad.orderNum, days, detentionQueue[0].truckLoad.GetTotalUnits()));
            detentionQueue.RemoveAt(0);

            // Storage is recounted after each unload, so the next truck is tested against the
            // reduced room.
            GetTotalCurrentPallets(cs, vs, cr, vr);
        }
    }

    /// <summary>
    /// Updates backorders determining what orders can be fulfilled in the backorder
    /// </summary>
    public void UpdateBackorders(List<InventoryRecord> records, List<StoreOrder> orders, ShopType type, Flavor flavor, int unitsPerPallet)
    {
        // Numbers for the orders created here count up from the controller's current counter for
        // the type.
        int orderNum = controller.scoopOrderNum;
        if (type == ShopType.Retailer)
        {
            orderNum = controller.retailOrderNum;
        }

        InventoryRecord nextRecord = records.Find(x => x.date.dateTime.CompareTo(controller.time.GetDate()) == 0);
    
        //iterate over every single market and update accordingly
        for (int i = 0; i < assignedMarkets.Count; i++)
        {
            //if nextrecord for inventory is not null and boh > 0 -- proceed
            if (nextRecord != null && nextRecord.boh > 0)
            {
                //get the market backorder for this inventory record and proceed if running bo greater than 0
                MarketBackorder marketBackorder = nextRecord.marketBackorders.Find(x => x.market == assignedMarkets[i]);

                // All markets draw on one boh in assignedMarkets order, so once stock reaches 0,
                // later markets get nothing today and keep their backorder.
                if (marketBackorder != null && marketBackorder.runningBackorderQuantity > 0)
                {
                    // Example: boh 500 against a backorder of 350 fills all 350 and leaves boh
                    // 150; boh 200 fills 200, leaves 150 backordered and marks a stockout.
                    int backorderQuantity = marketBackorder.runningBackorderQuantity;
                    orderNum++;

                    //new order created based on last backordered amount
                    StoreOrder bo = new StoreOrder(orderNum, true, controller.time.GetDate(), controller.time.wkday, 0, assignedMarkets[i].GetStore(type), flavor);

                    //boh > the number backordered
                    if (nextRecord.boh > backorderQuantity)
                    {
                        bo.quantity = backorderQuantity;
                        bo.amountToShip = backorderQuantity;
                        marketBackorder.runningBackorderQuantity = SLGameController.SubtractNoNegative(marketBackorder.runningBackorderQuantity, backorderQuantity);
                        nextRecord.boh = SLGameController.SubtractNoNegative(nextRecord.boh, backorderQuantity);
                    }
                    //boh is less than number backordered or equal
                    else
                    {
                        // Equality lands here: boh 350 against a backorder of 350 fills it fully
                        // but still marks stockoutOccurrence.
                        bo.quantity = nextRecord.boh;
                        bo.amountToShip = nextRecord.boh;
                        nextRecord.boh = 0;
                        marketBackorder.runningBackorderQuantity = SLGameController.SubtractNoNegative(marketBackorder.runningBackorderQuantity, bo.quantity);
                        marketBackorder.stockoutOccurrence = true;
                    }

                    //assigned to record and added to off of the chocolate / vanilla orders
                    bo.DC = this;
                    // The order is dated today and added to both the passed list and the market's
                    // own list for the type and flavor. FulfillOrders matches orders by market and
                    // date and sums amountToShip, so running this before FulfillOrders ships the
                    // fill with today's shipment.
                    orders.Add(bo);
                    assignedMarkets[i].GetCorrectOrders(type, flavor).Add(bo);
                }
            }
        }

        if (nextRecord != null)
        {
            // Recomputes the record's total backorder from the per-market entries this pass
            // changed.
            nextRecord.GetBackorderSum();
        }
    }

    /// <summary>
    /// Processes open/expansion events and what they mean for the DC
    /// </summary>
    public void ProcessChanges()
    {
        // Dates match exactly, so an opening takes effect only if this runs on that day. It sets
        // the DC open, points each assigned market at this DC through ChangeDC and completes the
        // opening in the UI.
        if (openDCDates.Find(x => x.dateTime.CompareTo(controller.time.GetDate()) == 0) != null)
        {
            open = true;

            for (int i = 0; i < assignedMarkets.Count; i++)
            {
                assignedMarkets[i].ChangeDC(this);
            }

            openDCUI.FinishConstruction();
        }

        ExpandEvent expand = expandDCDates.Find(x => x.date.CompareTo(controller.time.GetDate()) == 0);

        if (expand != null)
        {
            // Capacity rises by the size stored when the expansion was bought, not by the UI's
            // current size.
            totalPallets += expand.expandSize;
            palletCapacityUI.FinishConstruction(totalPallets);
        }
    }

    /// <summary>
    /// Adds a new open dc date which requires two months of construction
    /// </summary>
    public void OpenDC()
    {
        // The effective date is two calendar months ahead; DateTime.AddMonths clamps to month end,
        // so a request on the 31st can take effect on the 30th or earlier.
        openDCDates.Add(controller.time.GetDate().AddMonths(2));
        openDCUI.OpenDC(controller.time.GetDate().AddMonths(2));
    }

    /// <summary>
    /// Expands the cost of DC storage for more pallets
    /// </summary>
    public void ExpandDC()
    {
        // Size and cost are read from the UI at purchase time and stored in the event, so later UI
        // changes do not alter a pending expansion.
        ExpandEvent expand = new ExpandEvent(palletCapacityUI.expandSize, palletCapacityUI.totalCost, controller.time.GetDate().AddMonths(2));
        expandDCDates.Add(expand);
        palletCapacityUI.PurchaseExpansion(expand);
    }

    /// <summary>
    /// Helper method to get correct list of records depending on the type of order
    /// </summary>
    public List<InventoryRecord> GetCorrectRecords(Flavor flavor, ShopType type)
    {
        // Any flavor other than Chocolate maps to vanilla, and any type other than ScoopShop maps
        // to retail.
        if(flavor == Flavor.Chocolate)
        {
            if(type == ShopType.ScoopShop)
            {
                return chocoScoopInventory;
            }
            return chocoRetailInventory;
        }
        if(type == ShopType.ScoopShop)
        {
            return vanillaScoopInventory;
        }
        return vanillaRetailInventory;
    }

    /// <summary>
    /// Helper methods to get correct ROP for replenishment depending on flavor / type
    /// </summary>
    public int GetCorrectRop(Flavor flavor, ShopType type)
    {
        // Same flavor and type mapping as GetCorrectRecords.
        if (flavor == Flavor.Chocolate)
        {
            if (type == ShopType.ScoopShop)
            {
                return chocoScoopReorderPoint;
            }
            return chocoRetailReorderPoint;
        }
        if (type == ShopType.ScoopShop)
        {
            return vanillaScoopReorderPoint;
        }
        return vanillaRetailReorderPoint;
    }

    /// <summary>
    /// Used to make sure we are only serving what any open markets are actually needing
    /// </summary>
    public void UpdateService()
    {
        // All four flags are cleared first, so a DC with no open assigned markets serves nothing;
        // each flag is then set if any open market needs it.
        servesChocolate = false;
        servesVanilla = false;
        servesScoop = false;
        servesRetail = false;

        for(int i = 0; i < assignedMarkets.Count; i++)
        {
            if (assignedMarkets[i].open)
            {
                if (assignedMarkets[i].servesChocolate)
                {
                    servesChocolate = true;
                }
                if (assignedMarkets[i].servesVanilla)
                {
                    servesVanilla = true;
                }
                if (assignedMarkets[i].servesRetail)
                {
                    servesRetail = true;
                }
                if (assignedMarkets[i].servesScoop)
                {
                    servesScoop = true;
                }
            }
        }
    }
}

//Serializable wrappers for all info that has to be saved overtime
[Serializable]
public class InventoryRecord
{
    public int wkday;
    public UDateTime date;
    /// <summary>
    /// boh is units on hand; outstandingOrders is replenishment units ordered but not yet unloaded;
    /// runningBackorderQuantity is the total of marketBackorders as last summed by GetBackorderSum.
    /// </summary>
    public int boh;
    public int safetyStock;
    public int runningBackorderQuantity;
    public int runningReplenishBackorder;
    public int outstandingOrders;
    public int stockouts;

    public List<MarketBackorder> marketBackorders;

    /// <summary>
    /// The parameter order differs from the field order: boh, backorder total, outstanding,
    /// replenishment backorder, safety stock, stockouts.
    /// </summary>
    public InventoryRecord(int wkday_, UDateTime date_, int boh_, int backorderQuantity_, int outstandingOrders_, int runningReplenishBackorder_, int safetyStock_, int stockouts_)
    {
        wkday = wkday_;
        date = date_;
        boh = boh_;
        runningBackorderQuantity = backorderQuantity_;
        outstandingOrders = outstandingOrders_;
        runningReplenishBackorder = runningReplenishBackorder_;
        safetyStock = safetyStock_;
        stockouts = stockouts_;
        marketBackorders = new List<MarketBackorder>();
    }

    public void UpdateMarketBackorder(StoreOrder order, int backorderQuantity, bool stockout)
    {
        // An existing entry for the market is increased; otherwise a new entry is added with the
        // passed stockout flag.
        MarketBackorder market = marketBackorders.Find(x => x.market == order.store.market);

        if (market != null)
        {
            market.runningBackorderQuantity += backorderQuantity;
        }
        else
        {
            market = new MarketBackorder(order.store.market, backorderQuantity, stockout);
            marketBackorders.Add(market);
        }

        // Each stockout call adds one to stockouts and marks the market's entry, whether that
        // entry was found or just created.
        if (stockout)
        {
            stockouts++;
            market.stockoutOccurrence = true;
        }
    }

    public void CloneBackorders(List<MarketBackorder> newBackorders)
    {
        for(int i = 0; i < newBackorders.Count; i++)
        {
            // Copies are new objects, so edits to tomorrow's entries leave the source record
            // unchanged; they are appended, not merged with entries already present.
            MarketBackorder market = new MarketBackorder(newBackorders[i].market, newBackorders[i].runningBackorderQuantity, newBackorders[i].stockoutOccurrence);
            marketBackorders.Add(market);
        }
    }

    public void GetBackorderSum()
    {
        // Reset before summing, so repeated calls give the same total.
        runningBackorderQuantity = 0;
        for(int i = 0; i < marketBackorders.Count; i++)
        {
            runningBackorderQuantity += marketBackorders[i].runningBackorderQuantity;
        }
    }
}

/// <summary>
/// Units still owed to one market on one inventory line and day, plus a flag that some order for it
/// went short.
/// </summary>
[Serializable]
public class MarketBackorder
{
    public Market market;
    public int runningBackorderQuantity;
    public bool stockoutOccurrence;

    public MarketBackorder(Market market_, int runningBackorderQuantity_, bool stockoutOccurrence_)
    {
        market = market_;
        runningBackorderQuantity = runningBackorderQuantity_;
        stockoutOccurrence = stockoutOccurrence_;
    }
}

/// <summary>
/// One delivery from a DC to one store carrying both flavors; the arrival date is derived from the
/// lead time.
/// </summary>
[Serializable]
public class OutboundShipmentRecord
{
    public int orderNum;
    public DistributionCenter dc;
    public IceCreamStore store;
    public int wkday;
    public UDateTime orderDate;
    public UDateTime arrivalDate;
    public int orderLeadTime;
    public int chocoQuantity;
    public int vanillaQuantity;
    public int pallets;
    public int truckLoads;
    public double distance;
    public int freightCost;

    public OutboundShipmentRecord(int orderNum_, IceCreamStore store_, DistributionCenter dc_, int wkday_, UDateTime date_, int chocoQuantity_, int vanillaQuantity_, int pallets_, int truckLoads_, double distance_, int freightCost_, int orderLeadTime_)
    {
        orderNum = orderNum_;
        store = store_;
        dc = dc_;
        wkday = wkday_;
        orderDate = date_;
        chocoQuantity = chocoQuantity_;
        vanillaQuantity = vanillaQuantity_;
        pallets = pallets_;
        truckLoads = truckLoads_;
        distance = distance_;
        freightCost = freightCost_;
        orderLeadTime = orderLeadTime_;
        // Arrival is the order date plus lead time minus one, so a lead time of 1 arrives the same
        // day and a lead time of 3 arrives two days later.
        arrivalDate = orderDate.dateTime.AddDays(orderLeadTime - 1);
    }
}

/// <summary>
/// Inbound stock for the DC split into truckloads; CheckTruckLoads unloads or detains each
/// truckload when arrivalDate equals today.
/// </summary>
[Serializable]
public class InboundShipmentRecord
{
    public List<TruckLoad> truckLoads;
    public int orderNum;
    public UDateTime orderDate;
    public UDateTime arrivalDate;
    public int orderLeadTime;
    public double distance;
    public int freightCost;

    public InboundShipmentRecord(int orderNumber_, int orderLeadTime_, UDateTime orderDate_, double distance_, int freightCost_)
    {
        truckLoads = new List<TruckLoad>();
        orderNum = orderNumber_;
        orderLeadTime = orderLeadTime_;
        orderDate = orderDate_;
        // Same arrival rule as OutboundShipmentRecord: a lead time of 1 means arrival on the order
        // date.
        arrivalDate = orderDate.dateTime.AddDays(orderLeadTime - 1);
        distance = distance_;
        freightCost = freightCost_;
    }

    /// <summary>
    /// Sums the per-truck totals; an empty truckLoads list gives 0.
    /// </summary>
    public int GetTotalPallets()
    {
        int totalPallets = 0;

        for(int i = 0; i < truckLoads.Count; i++)
        {
            totalPallets += truckLoads[i].totalPallets;
        }
        return totalPallets;
    }
}

/// <summary>
/// ReplenishGoods sets only the date, quantity and inherited running replenishment backorder; the
/// other counters start at zero or false.
/// </summary>
[Serializable]
public class ReplenishmentOrder
{
    public bool backorder;
    public int wkday;
    public UDateTime date;
    public int orderQuantity;
    public int backorderQuantity;
    public int amountToShip;
    public int runningBackorderQuantity;
    public bool stockout;

    public ReplenishmentOrder(bool backorder_, int wkday_, UDateTime date_, int orderQuantity_, int runningBackorderQuantity_)
    {
        backorder = backorder_;
        wkday = wkday_;
        date = date_;
        orderQuantity = orderQuantity_;
        backorderQuantity = 0;
        runningBackorderQuantity = runningBackorderQuantity_;
        amountToShip = 0;
        stockout = false;
    }
}

/// <summary>
/// One truck's pallets split by line; totalPallets is the number that CheckTruckLoads and
/// ProcessDetentionQueue compare with free storage.
/// </summary>
[Serializable]
public class TruckLoad
{
    public int wkday;
    public UDateTime date;
    public int orderNum;
    public int totalPallets;
    public int chocoScoopPallets;
    public int vanillaScoopPallets;
    public int chocoRetailPallets;
    public int vanillaRetailPallets;

    //Constructor that takes amount of pallets of each type, assigns to those and a combined total
    public TruckLoad(int orderNum_, int wkday_, UDateTime date_, int chocoScoopPallets_, int vanillaScoopPallets_, int chocoRetailPallets_, int vanillaRetailPallets_)
    {
        wkday = wkday_;
        date = date_;
        orderNum = orderNum_;
        chocoScoopPallets = chocoScoopPallets_;
        vanillaScoopPallets = vanillaScoopPallets_;
        chocoRetailPallets = chocoRetailPallets_;
        vanillaRetailPallets = vanillaRetailPallets_;
        // totalPallets starts at 0, so after construction it equals the sum of the four counts.
        totalPallets += chocoScoopPallets + vanillaScoopPallets + chocoRetailPallets + vanillaRetailPallets;
    }

    /// <summary>
    /// A type other than ScoopShop counts as retail; a flavor other than Chocolate or Vanilla still
    /// raises totalPallets without changing any per-line count.
    /// </summary>
    public void AddPallets(int pallets, ShopType type, Flavor flavor)
    {
        if(type == ShopType.ScoopShop)
        {
            if(flavor == Flavor.Chocolate)
            {
                chocoScoopPallets += pallets;
            }
            else if(flavor == Flavor.Vanilla)
            {
                vanillaScoopPallets += pallets;
            }
        }
        else
        {
            if(flavor == Flavor.Chocolate)
            {
                chocoRetailPallets += pallets;
            }
            else if (flavor == Flavor.Vanilla)
            {
                vanillaRetailPallets += pallets;
            }
        }
        totalPallets += pallets;
    }

    /// <summary>
    /// Based on number of pallets of type counts units
    /// </summary>
    public int GetTotalUnits()
    {
        // Example: 2 retail and 3 scoop pallets give 2 times 125 plus 3 times 100, which is 550
        // units; ProcessDetentionQueue records this count with each detention cost.
        return ((chocoRetailPallets + vanillaRetailPallets) * 125) + ((chocoScoopPallets + vanillaScoopPallets) * 100);
    }
}

/// <summary>
/// A truck waiting for storage space, with the date it was queued.
/// </summary>
[Serializable]
public class DetentionRecord
{
    public UDateTime date;
    public TruckLoad truckLoad;

    public DetentionRecord(UDateTime date_, TruckLoad truckLoad_)
    {
        date = date_;
        truckLoad = truckLoad_;
    }
}

/// <summary>
/// cost holds the amount ProcessDetentionQueue computes, and units holds the truck's unit count.
/// </summary>
[Serializable]
public class DetentionCost
{
    public UDateTime date;
    public int orderNum;
    public int cost;
    public int units;

    public DetentionCost(UDateTime date_, int orderNum_, int cost_, int units_)
    {
        date = date_;
        orderNum = orderNum_;
        cost = cost_;
        units = units_;
    }
}

/// <summary>
/// FulfillOrders reads members with these names from carrier.selectedLtl to price and time outbound
/// shipments.
/// </summary>
[Serializable]
public class ReeferTruck
{
    public int speed;
    public float[] weights;
    public int[] values;
    public float loadCost;
    public float[] lessThanLoadCosts;
    public int[] breakpoints;

    /// <summary>
    /// Gets LTL cost based on amount of pallets, breaks at different demands hence all truckloads split
    /// </summary>
    public float GetLessThanLoad(int palletCount)
    {
        // Zero pallets cost nothing.
        if (palletCount == 0)
            return 0;

        // Breakpoints are read as ascending lower bounds: cost i applies from breakpoints[i] up to
        // but not including breakpoints[i+1], and the last index takes any count that reaches it.
        // With breakpoints {1, 6, 12}, 8 pallets returns lessThanLoadCosts[1] and 20 returns [2].
        for (int i = 0; i < breakpoints.Length; i++)
        {
            if (i >= breakpoints.Length - 1 || palletCount >= breakpoints[i] && palletCount < breakpoints[i + 1])
            {
                return lessThanLoadCosts[i];
            }
        }
        // Reached only when breakpoints is empty, because the loop's last index always returns.
        return lessThanLoadCosts[lessThanLoadCosts.Length - 1];
    }

}

[Serializable]
public class ExpandEvent
{
    public int expandSize;
    public int cost;
    public DateTime date;

    public ExpandEvent(int expandSize_, int cost_, UDateTime date_)
    {
        expandSize = expandSize_;
        cost = cost_;
        // Converted to DateTime once here, so ProcessChanges compares it with today's date
        // directly.
        date = (DateTime)date_;
    }
}
