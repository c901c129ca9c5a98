/*
 * Assembles the company the supply-chain tests run: the clock, the controller, the plant, five
 * centres each with a market and two stores, the suppliers, a route graph and the setup master.
 * Make creates every object inactive and records it in scene. Tests adjust figures after
 * construction, and Load then switches everything on in list order, so nothing starts before the
 * wiring is complete. AddKpis moves the dashboards to the front of that order. PlaceRetailOrder
 * and RunUntil are the usual calls once a test is set up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Program.Tests.GSimHelpers
{
    // The supply-chain scene as the sim's scene would wire it: a plant, five distribution centres and
    // five markets (only Mingo's are open), the suppliers, the clock and the setup master. The plant
    // is 100 from the Mingo centre and the centre 100 from its market. The objects are built inactive
    // and switched on together, as a scene loads. The stores generate no demand of their own: each
    // test places its orders.
    public class SimCompany
    {
        /// <summary>
        /// The order matters. Index 0 is the only open site, and the lower-cased names build the
        /// "mingoDC"-style field names in AddKpis.
        /// </summary>
        public static readonly string[] Names = { "Mingo", "Mason", "Marion", "Marshall", "Morgan" };

        public TimeControl time;
        public SLGameController controller;
        public ManufacturingPlant plant;
        public ShortestPathFinder finder;
        public SetupMaster setup;
        public readonly List<DistributionCenter> dcs = new List<DistributionCenter>();
        public readonly List<Market> markets = new List<Market>();
        /// <summary>
        /// Every object made by Make, in the order Load will activate them.
        /// </summary>
        public readonly List<GameObject> scene = new List<GameObject>();

        /// <summary>
        /// The first, open centre and its market, which most tests use.
        /// </summary>
        public DistributionCenter Dc => dcs[0];
        public Market Market => markets[0];

        public SimCompany()
        {
            time = Make<TimeControl>("Time");
            controller = Make<SLGameController>("Controller");
            plant = Make<ManufacturingPlant>("Plant");
            SLLocation plantLocation = plant.gameObject.AddComponent<SLLocation>();
            finder = Make<ShortestPathFinder>("Paths");

            time.controller = controller;
            // Sixty sim minutes pass each frame, so RunUntil's frame budget counts hours.
            time.incrementAmount = 60; // an hour a frame
            controller.time = time;
            controller.plant = plant;
            controller.pathFinder = finder;
            // The controller's market share is set explicitly here.
            controller.marketShare = 0.1f;

            plant.controller = controller;
            plant.carrier = MakeCarrier("Plant Carrier");
            plant.totalFGPallets = 2400;
            plant.totalRMPallets = 100000;
            SetMaterial(plant.halfAndHalf, RawMaterial.HalfAndHalf);
            SetMaterial(plant.heavyCream, RawMaterial.HeavyCream);
            SetMaterial(plant.chocoSugar, RawMaterial.ChocoSugar);
            SetMaterial(plant.vanillaSugar, RawMaterial.VanillaSugar);
            SetMaterial(plant.additives, RawMaterial.Additives);
            SetMaterial(plant.scoopPackaging, RawMaterial.ScoopPackaging);
            SetMaterial(plant.retailPackaging, RawMaterial.RetailPackaging);

            controller.RM1LM1 = Make<RawMaterialSupplier>("RM1 LM1");
            controller.RM1LM2 = Make<RawMaterialSupplier>("RM1 LM2");
            controller.RM2LM1 = Make<RawMaterialSupplier>("RM2 LM1");
            controller.RM2LM3 = Make<RawMaterialSupplier>("RM2 LM3");
            controller.RM3LM3 = Make<RawMaterialSupplier>("RM3 LM3");

            // Builds one centre, one market and two stores for every name in Names.
            for (int i = 0; i < Names.Length; i++)
            {
                DistributionCenter dc = Make<DistributionCenter>(Names[i] + " DC");
                dc.controller = controller;
                dc.open = i == 0;
                dc.carrier = MakeCarrier(Names[i] + " Carrier");
                dc.totalPallets = 10000;
                dcs.Add(dc);

                Market market = Make<Market>(Names[i] + " Market");
                market.open = i == 0;
                market.population = 10;
                market.dc = dc;
                // The stores are not created through Make. They are parented under the inactive
                // market, so they stay off until Load turns the market on.
                market.scoopShop = new GameObject("Scoop Shop").AddComponent<IceCreamStore>();
                market.retailer = new GameObject("Retailer").AddComponent<IceCreamStore>();
                foreach (IceCreamStore store in new[] { market.scoopShop, market.retailer })
                {
                    store.transform.SetParent(market.transform, false);
                    store.controller = controller;
                    store.market = market;
                }
                market.scoopShop.type = ShopType.ScoopShop;
                market.retailer.type = ShopType.Retailer;
                // Each market starts assigned to the centre at the same index.
                dc.assignedMarkets.Add(market);
                markets.Add(market);
            }
            controller.DCs.AddRange(dcs);
            controller.markets.AddRange(markets);

            // Only the plant, Mingo's centre and Mingo's market get locations, so the route graph
            // holds just these three.
            SLLocation dcLocation = Dc.gameObject.AddComponent<SLLocation>();
            SLLocation marketLocation = Market.gameObject.AddComponent<SLLocation>();
            // The plant stays at the origin. These positions make each leg 100 long, which the
            // freight costs in the tests rely on.
            Dc.transform.position = new Vector3(100, 0, 0);
            Market.transform.position = new Vector3(100, 0, 100);
            Connect(plantLocation, dcLocation);
            Connect(dcLocation, marketLocation);
            finder.nodes = new List<SLLocation> { plantLocation, dcLocation, marketLocation };

            setup = Make<SetupMaster>("Setup");
            // With bypassSetup, the first frame starts the game without the setup windows.
            setup.bypassSetup = true;
            setup.controller = controller;
            setup.plant = plant;
        }

        // The KPI dashboards, wired to the clock's day event as the dashboards' scene wires them;
        // the sales KPI (profit) comes last, reading what the others worked out.
        public SalesKPI AddKpis()
        {
            // Remembers where the dashboards begin in scene so they can be moved to the front
            // afterwards.
            int before = scene.Count;
            var transportation = Make<TransportationCostsKPI>("Transportation Costs");
            transportation.time = time;
            transportation.controller = controller;
            transportation.plant = plant;
            transportation.dcToMarketCosts.mingo = markets[0];
            transportation.dcToMarketCosts.mason = markets[1];
            transportation.dcToMarketCosts.marion = markets[2];
            transportation.dcToMarketCosts.marshall = markets[3];
            transportation.dcToMarketCosts.morgan = markets[4];

            var detention = Make<DetentionKPI>("Detention");
            detention.time = time;
            detention.plant = plant;
            detention.aggregatedDCs.AddRange(dcs);

            var handling = Make<HandlingCostsKPI>("Handling Costs");
            handling.time = time;
            handling.plant = plant;

            // Sets the per-centre fields named from Names, such as "mingoDC", on three cost
            // objects. A name with no matching public field makes GetField return null and throws.
            foreach (var named in new object[] { transportation.plantToDCCosts, detention.dcDetentionCosts, handling.dcHandlingCosts })
            {
                for (int i = 0; i < Names.Length; i++)
                    named.GetType().GetField(Names[i].ToLower() + "DC").SetValue(named, dcs[i]);
            }

            var procurement = Make<ProcurementKPI>("Procurement");
            procurement.time = time;
            procurement.plant = plant;

            var production = Make<ProductionKPI>("Production");
            production.time = time;
            production.plant = plant;
            // The two production tables are told which figure each one reports.
            production.COGS.type = ProductionKPIType.COGS;
            production.unitCosts.type = ProductionKPIType.Unit;

            var inventory = Make<InventoryKPI>("Inventory");
            inventory.time = time;
            inventory.plant = plant;
            inventory.dcInventoryCosts.aggregatedDCs.AddRange(dcs);
            inventory.customerService.aggregatedMarkets.AddRange(markets);

            var sales = Make<SalesKPI>("Sales");
            sales.time = time;
            sales.plant = plant;
            sales.controller = controller;
            sales.transportationCosts = transportation;
            sales.detentionCosts = detention;
            sales.procurementCosts = procurement;
            sales.handlingCosts = handling;
            sales.productionCosts = production;
            sales.inventoryCosts = inventory;
            sales.totalRevenueKpi.revenueType = RevenueType.Total;

            foreach (AbstractKPI kpi in new AbstractKPI[] { transportation, detention, handling, procurement, production, inventory, sales })
                time.dayBeginEvent.AddListener(kpi.UpdateStats);
            // The dashboards start before the clock raises its first day.
            List<GameObject> added = scene.GetRange(before, scene.Count - before);
            scene.RemoveRange(before, added.Count);
            scene.InsertRange(0, added);
            return sales;
        }

        public T Make<T>(string name) where T : Component
        {
            // The object is made inactive before the component is added, so Unity does not call
            // the component's Awake or OnEnable until Load.
            GameObject go = new GameObject(name);
            go.SetActive(false);
            scene.Add(go);
            return go.AddComponent<T>();
        }

        // Switches the scene on; its first frame starts the game (SetupMaster.bypassSetup).
        public void Load()
        {
            // Activates in list order. Objects nested under these, such as the stores, come on
            // with their parents.
            foreach (GameObject go in scene)
                go.SetActive(true);
        }

        public void RunUntil(int day, int hour)
        {
            // Waits until both the day and the hour have been reached, with at most 40 sim days of
            // frames at an hour a frame. Otherwise it throws.
            if (!EngineLoop.RunUntil(() => time.day >= day && time.hours >= hour, 24 * 40))
                throw new TimeoutException("the sim clock did not reach day " + day);
        }

        // A retailer's order placed with the company today, as IceCreamStore.GenerateDemand places it.
        public StoreOrder PlaceRetailOrder(Market market, Flavor flavor, int quantity, DateTime date)
        {
            // Takes the controller's next retail order number. The order goes into the store's
            // list and the controller's list for its flavour, so both sides see it.
            StoreOrder order = new StoreOrder(controller.retailOrderNum++, false, date, 1, quantity, market.retailer, flavor);
            (flavor == Flavor.Chocolate ? market.retailer.chocoOrders : market.retailer.vanillaOrders).Add(order);
            (flavor == Flavor.Chocolate ? controller.chocoRetailOrders : controller.vanillaRetailOrders).Add(order);
            return order;
        }

        private CarrierData MakeCarrier(string name)
        {
            // The carrier is made through Make, so it is in scene and wakes with everything else.
            CarrierData carrier = Make<CarrierData>(name);
            // 50 a hour; a full truck costs 2 a distance unit, a part load by its pallets.
            carrier.goodReefer.speed = 50;
            carrier.goodReefer.loadCost = 2;
            // Breakpoints and lessThanLoadCosts are parallel arrays: pallets 1–9 at 3, 10–19 at
            // 2.5, 20 and up at 2, each per distance unit.
            carrier.goodReefer.breakpoints = new[] { 1, 10, 20 };
            carrier.goodReefer.lessThanLoadCosts = new[] { 3f, 2.5f, 2f };
            return carrier;
        }

        /// <summary>
        /// Every raw material gets the same plwg and bom of 1.
        /// </summary>
        private static void SetMaterial(RawMaterialData data, RawMaterial material)
        {
            data.material = material;
            data.plwg = 1;
            data.bom = 1;
        }

        private static void Connect(SLLocation a, SLLocation b)
        {
            // Adds the link in both directions, as the path finder needs.
            a.Neighbors.Add(new SLRoute(b, true, 0));
            b.Neighbors.Add(new SLRoute(a, true, 0));
        }
    }
}
