/*
 * Drives a simulated ice-cream supply chain through its clock and checks the figures it records:
 * stock, backorders, shipments, freight, detention, production, raw-material orders, setup steps
 * and sales KPIs. Each test builds a fresh SimCompany and adjusts its fields. UI components are
 * attached to new GameObjects, and private fields are set by reflection where needed. The test
 * then calls Load and advances time with RunUntil(day, hour) or the EngineLoop helpers before
 * asserting. Orders are placed before Load for their date, or mid-run for a later day. The
 * expected numbers are traced in the comments from the company's opening stock, 125-unit pallets
 * and 26-pallet trucks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.GSimHelpers
{
    // The supply-chain company run by its clock: TimeControl drives SLGameController through the
    // day, the distribution centre fills and ships its market's orders, reorders, and the plant
    // fills the reorder and trucks it to the centre.
    public class SupplyChainTests : EngineRun
    {
        /// <summary>
        /// Day 1 of RunUntil is Jan1 and day 2 is Jan2, so these midnight dates pin orders and
        /// daily records to the first two simulated days; records are matched by exact DateTime
        /// equality.
        /// </summary>
        private static readonly DateTime Jan1 = new DateTime(2023, 1, 1);
        private static readonly DateTime Jan2 = new DateTime(2023, 1, 2);

        [Fact]
        public void TheClockRunsTheCompanyThroughTheDay()
        {
            var company = new SimCompany();
            company.Load();

            // Stopping at hour 0 of day 3 leaves two whole days elapsed. Jan 1 2023 is a Sunday,
            // so the clock counts Sunday as weekday 1 and Tuesday the 3rd as 3.
            company.RunUntil(3, 0);

            Assert.True(company.time.loaded);
            Assert.Equal(2, company.time.daysElapsed);
            Assert.Equal(3, company.time.wkday); // Tuesday
            Assert.False(company.time.processPaused);
            // The centre's opening stock carries from day to day while nothing is ordered.
            var record = company.Dc.chocoScoopInventory.Find(x => x.date.dateTime == new DateTime(2023, 1, 3));
            Assert.Equal(20000, record.boh);
            // 18004 is the plant's chocolate scoop stock after day 1, the same figure the sales
            // KPI test values as plant stock.
            Assert.Equal(18004, company.plant.chocoScoopRecords.Last().boh);
        }

        [Fact]
        public void ADayFillsTheOrderFromStockBackordersTheRestAndShipsItByTruck()
        {
            var company = new SimCompany();
            StoreOrder order = company.PlaceRetailOrder(company.Market, Flavor.Chocolate, 40000, Jan1);
            company.Load();

            // By hour 5 of day 1 the day's retail orders have been filled and shipped, which is
            // what every assertion below reads.
            company.RunUntil(1, 5);

            // 38000 in stock against 40000 ordered: all of it ships and 2000 wait.
            var today = company.Dc.chocoRetailInventory.Single(x => x.date.dateTime == Jan1);
            // The centre's 38000 chocolate retail cases cap the amount to ship. 40000 - 38000 =
            // 2000 go to the market's running backorder, stock falls to 0, and the shortfall
            // counts as one stockout.
            Assert.Equal(38000, order.amountToShip);
            Assert.Equal(0, today.boh);
            Assert.Equal(2000, today.marketBackorders.Single(x => x.market == company.Market).runningBackorderQuantity);
            Assert.Equal(1, today.stockouts);

            // 38000 at 125 a pallet is 304 pallets on 12 trucks, the last carrying 18: eleven full
            // loads at 2 a unit over 100, plus the last at the 10-19 pallet rate of 2.5.
            var shipment = company.Dc.outboundRetailShipments.Single();
            // 38000 / 125 = 304 pallets. 304 / 26 = 11 full trucks (286 pallets) with 18 left, so
            // 12 trucks. Freight is 11 × 200 + 250 = 2450, the same figure used as cost of goods
            // in the statements and sales KPI tests.
            Assert.Equal(304, shipment.pallets);
            Assert.Equal(12, shipment.truckLoads);
            Assert.Equal(11 * 100 * 2 + 100 * 2.5, shipment.freightCost);
            Assert.Equal(1, shipment.orderLeadTime);
            // Assert.Same shows the retailer's inbound list holds the very shipment object the
            // centre recorded.
            Assert.Same(shipment, company.Market.retailer.inboundShipments.Single());
        }

        [Fact]
        public void AShipmentThatFillsItsLastTruckPaysForThatTruck()
        {
            var company = new SimCompany();
            // 26 × 125 = 3250 units is exactly 26 pallets, one truck with nothing left over.
            company.PlaceRetailOrder(company.Market, Flavor.Chocolate, 26 * 125, Jan1);
            company.Load();

            company.RunUntil(1, 5);

            // 26 pallets fill one truck, charged at the 20-26 pallet rate of 2 over 100.
            var shipment = company.Dc.outboundRetailShipments.Single();
            Assert.Equal(1, shipment.truckLoads);
            Assert.Equal(100 * 2, shipment.freightCost);
        }

        [Fact]
        public void TheDaysShipmentLeavesTheCentreAsATruckThatDrivesItsRouteToTheMarketAndIsGone()
        {
            var company = new SimCompany();
            // The populator sits on the centre, so the trucks it spawns become children of the
            // centre's transform, where Find looks for "AIBot 0".
            var populator = company.Dc.gameObject.AddComponent<AiPrefabPopulator>();
            var prefab = new GameObject("Truck").AddComponent<SimpleAiPathFollow>();
            prefab.Started = false;
            prefab.DestroyOnComplete = true;
            company.time.secondsToIncrement = 0.1f; // a sim hour in 6 frames: a day is 2.4 seconds
            // These fields are private, so GetField needs the NonPublic flag and the exact field
            // names; a wrong name would make GetField return null and SetValue throw.
            foreach (var (field, value) in new (string, object)[] { ("AIPrefab", prefab.gameObject), ("TimeController", company.time) })
                typeof(AiPrefabPopulator).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(populator, value);
            company.PlaceRetailOrder(company.Market, Flavor.Chocolate, 40000, Jan1);
            company.Load();
            company.RunUntil(1, 5);

            // The order's one day of lead time is the truck's 2.4 seconds on the road.
            populator.SpawnAIBots();
            EngineLoop.Tick();
            SimpleAiPathFollow truck = company.Dc.transform.Find("AIBot 0").GetComponent<SimpleAiPathFollow>();
            Assert.Equal(new[] { company.Market.transform }, truck.PathPoints);
            // MovementTime is the order's one day of lead time at 2.4 seconds a simulated day.
            Assert.Equal(2.4f, truck.MovementTime, 3);
            Assert.Equal(1, truck.leadTime);
            EngineLoop.Run(71); // half way: 1.2 seconds after it left
            // At half the movement time the truck is at z 50, checked to one decimal place.
            Assert.Equal(50, truck.transform.position.z, 1);
            EngineLoop.Run(75);
            // Unity overloads == so a destroyed object compares equal to null even though the C#
            // reference is still held; this proves the truck was destroyed at the end of its
            // route.
            Assert.True(truck == null);
        }

        [Fact]
        public void AtTheReorderPointThePlantShipsTheReorderWhichArrivesAndFillsTheBackorder()
        {
            var company = new SimCompany();
            DistributionCenter dc = company.Dc;
            // Both retail flavours get the same reorder settings, so the check below shows that
            // only the flavour whose stock fell under 10000 reorders.
            dc.chocoRetailReorderPoint = 10000;
            dc.chocoRetailReorderQuantity = 30000;
            dc.vanillaRetailReorderPoint = 10000;
            dc.vanillaRetailReorderQuantity = 30000;
            company.PlaceRetailOrder(company.Market, Flavor.Chocolate, 40000, Jan1);
            company.Load();

            company.RunUntil(2, 5);

            // Only chocolate fell to its reorder point (vanilla still holds 31000).
            var reorder = dc.chocoRetailReplenish.Single();
            // The plant holds 33757 chocolate retail cases, enough to ship the whole 30000,
            // leaving 33757 - 30000 = 3757 on Jan 2.
            Assert.Equal(30000, reorder.orderQuantity);
            Assert.Empty(dc.vanillaRetailReplenish);

            // The plant ships it from its 33757 in stock: 240 pallets make 9 full trucks and 6
            // pallets stay behind as 750 units for the next day's trucks.
            Assert.Equal(30000, reorder.amountToShip);
            Assert.Equal(3757, company.plant.chocoRetailRecords.Single(x => x.date.dateTime == Jan2).boh);
            var plantShipment = company.plant.shipments.Single(x => x.date.dateTime == Jan1 && x.dc == dc);
            // 30000 / 125 = 240 pallets. 9 trucks carry 234, and the 6 pallets over are 6 × 125 =
            // 750 units held back.
            Assert.Equal(9, plantShipment.chocoRetailSKU.truckLoads);
            Assert.Equal(750, plantShipment.chocoRetailSKU.leftovers);
            var inbound = dc.inboundShipments.Single();
            Assert.Equal(9, inbound.truckLoads.Count);
            // Only full trucks leave, each at 200, so 9 × 200 = 1800, arriving the day after the
            // order.
            Assert.Equal(9 * 100 * 2, inbound.freightCost);
            Assert.Equal(Jan2, inbound.arrivalDate.dateTime);

            // On day 2 the trucks unload 9 x 26 x 125 = 29250 units, of which 2000 fill the backorder.
            var day2 = dc.chocoRetailInventory.Single(x => x.date.dateTime == Jan2);
            // Of the 29250 unloaded, 2000 go to the backorder, leaving 27250. The 750 leftovers
            // still count as outstanding, and nothing remains backordered.
            Assert.Equal(29250 - 2000, day2.boh);
            Assert.Equal(30000 - 29250, day2.outstandingOrders);
            Assert.Equal(0, day2.runningBackorderQuantity);
            StoreOrder backorder = company.Market.retailer.chocoOrders.Single(x => x.backorder);
            Assert.Equal(2000, backorder.amountToShip);
            var backorderShipment = dc.outboundRetailShipments.Last();
            // The 2000 backordered cases are 16 pallets on one truck, in the 10-19 band at 2.5, so
            // 250.
            Assert.Equal(16, backorderShipment.pallets);
            Assert.Equal(100 * 2.5, backorderShipment.freightCost);
        }

        [Fact]
        public void ATruckThatFindsTheCentreFullWaitsInDetentionAndIsChargedPastTheFreeDays()
        {
            var company = new SimCompany();
            DistributionCenter dc = company.Dc;
            dc.chocoRetailReorderPoint = 1000;
            // 3250 units is 26 pallets, one full truck; the 38000 order below empties chocolate
            // retail stock and drops it under the reorder point of 1000.
            dc.chocoRetailReorderQuantity = 3250; // one full truck
            dc.freeDays = 1;
            dc.detentionRate = 100;
            // The centre's 613 pallets of opening stock leave room for 20 more, not a truck of 26.
            dc.totalPallets = 613 + 20;
            company.PlaceRetailOrder(company.Market, Flavor.Chocolate, 38000, Jan1);
            company.Load();

            company.RunUntil(2, 5);
            Assert.Single(dc.detentionQueue);
            // The truck is queued but no cost is recorded yet; the cost appears only once it has
            // unloaded.
            Assert.Empty(dc.detentionCosts);

            // An order takes vanilla out on day 4; the truck unloads the next morning, three days
            // after it came: two days past the free day at 100 a day.
            company.PlaceRetailOrder(company.Market, Flavor.Vanilla, 31000, new DateTime(2023, 1, 4));
            company.RunUntil(4, 5);
            Assert.Single(dc.detentionQueue);
            company.RunUntil(5, 5);
            Assert.Empty(dc.detentionQueue);
            var cost = dc.detentionCosts.Single();
            // It came on day 2 and unloaded on day 5, three days. Less the one free day that
            // leaves 2 days at 100, so 200, for the truck's 3250 units.
            Assert.Equal((3 - 1) * 100, cost.cost);
            Assert.Equal(26 * 125, cost.units);
        }

        [Fact]
        public void ThePlantOrdersPackagingFromTheHomeSupplierAtItsReorderPointAndReceivesIt()
        {
            var company = new SimCompany();
            // Selecting the supplier with full fill rate and quality, and making the minimum, mode
            // and maximum production all 3, fixes the lead time at 3 days as asserted below.
            RawMaterialSupplier supplier = company.controller.RM3LM3;
            supplier.selected = true;
            supplier.fillRate = 1;
            supplier.quality = 1;
            supplier.oneMonthLeadTime.minProduction = 3;
            supplier.oneMonthLeadTime.modeProduction = 3;
            supplier.oneMonthLeadTime.maxProduction = 3;
            // The supplier gets a location 200 from the plant with routes both ways, and is added
            // to the finder's nodes so a path to the plant can be found.
            SLLocation supplierLocation = supplier.gameObject.AddComponent<SLLocation>();
            supplier.transform.position = new UnityEngine.Vector3(0, 0, -200);
            SLLocation plantLocation = company.plant.GetComponent<SLLocation>();
            supplierLocation.Neighbors.Add(new SLRoute(plantLocation, true, 0));
            plantLocation.Neighbors.Add(new SLRoute(supplierLocation, true, 0));
            company.finder.nodes.Add(supplierLocation);
            DomesticTransportData truck = company.plant.carrier.goodTruck;
            truck.type = TransportType.Road;
            truck.speed = 50;
            truck.maxLoad = 10;
            truck.loadCost = 2;
            // The breakpoints and part-load rates pair up by index; with them the order's
            // transport cost comes to (1 × 2 + 0.5) × 200 = 500 below.
            truck.breakpoints = new[] { 1, 5 };
            truck.lessThanLoadCosts = new[] { 1f, 0.5f };
            RawMaterialData packaging = company.plant.scoopPackaging;
            packaging.rop = 2000;     // the 1600 in stock is below it
            packaging.quantity = 10;  // cases of 380
            packaging.procurementPrice = 38;
            company.Load();

            // Packaging stock of 1600 under the reorder point of 2000 makes the plant order on day
            // 1, and running to day 2 is enough to see the order.
            company.RunUntil(2, 0);

            // 10 cases of 380 ordered on day 1: three days to make, a day on the road (200 at 50 an
            // hour), one full load of 10 at 2 plus the part-load rate 0.5, over 200.
            RawMaterialOrder order = packaging.orders.Single();
            // 10 cases of 380 = 3800 units, priced at 38 a case: 38 × 3800 / 380 = 380. It leaves
            // on Jan 4 after 3 days of production and arrives Jan 5.
            Assert.Equal(3800, order.quantity);
            Assert.Equal(3, order.procurementLeadTime);
            Assert.Equal(new DateTime(2023, 1, 5), order.arrivalDate.dateTime);
            Assert.Equal(38 * 3800 / 380, order.procurementCost);
            Assert.Equal((int)((1 * 2 + 0.5) * 200), order.transportationCost);
            Assert.Equal(new DateTime(2023, 1, 4), order.domesticSegment.departureDate.dateTime);
            Assert.Equal(3800, packaging.records.Last().outstandingOrders);
            // Part of it is lost on the road (0.9% a unit); the rest arrives.
            Assert.InRange(order.totalInventoriedQuantity, 3600, 3800);

            company.RunUntil(6, 0);
            var day6 = packaging.records.Single(x => x.date.dateTime == new DateTime(2023, 1, 6));
            // Day 6's stock is the opening 1600 plus what arrived, and only the lost part stays on
            // order.
            Assert.Equal(1600 + order.totalInventoriedQuantity, day6.boh);
            // What arrived is no longer on order, so the reorder check sees the stock as it is.
            Assert.Equal(3800 - order.totalInventoriedQuantity, day6.outstandingOrders);
            // No second packaging order was placed by day 6.
            Assert.Single(packaging.orders);
        }

        [Fact]
        public void AtTheNewYearTheClockStopsForTheYearlySetupUntilThePlayerStartsTheNextYear()
        {
            var company = new SimCompany();
            // Starting on Dec 30 puts the new year within the 72 hours allowed to RunUntil below.
            company.time.startMonth = 12;
            company.time.startDay = 30;
            company.controller.setupMaster = company.setup;
            company.setup.windows = new List<SetupWindow>();
            // Twelve windows all marked to show, with only index 10 active, so the test can see
            // setup reopen at another window and the later ones change.
            for (int i = 0; i < 12; i++)
            {
                var window = new GameObject("Window " + i).AddComponent<SetupWindow>();
                window.shouldDisplay = true;
                window.gameObject.SetActive(i == 10); // the one open when setup finished
                company.setup.windows.Add(window);
            }
            int yearly = 0;
            company.time.yearlyEvent.AddListener(() => yearly++);
            company.Load();
            EngineLoop.Tick();
            company.setup.gameObject.SetActive(false); // hidden once the game has started

            Assert.True(EngineLoop.RunUntil(() => company.time.year == 2024, 24 * 3));
            // 24 more frames leave the hour at 0 with processing paused, which shows the clock
            // stopped at the new year instead of running on.
            EngineLoop.Run(24);
            Assert.Equal(0, company.time.hours);
            Assert.True(company.time.processPaused);
            // The yearly event fired exactly once across the year boundary.
            Assert.Equal(1, yearly);
            // Setup opens again at its third window; the windows past the ninth are skipped this year.
            Assert.True(company.setup.gameObject.activeSelf);
            Assert.True(company.setup.windows[2].gameObject.activeSelf);
            Assert.False(company.setup.windows[10].gameObject.activeSelf);
            Assert.False(company.setup.windows[9].shouldDisplay);
            Assert.True(company.setup.windows[11].shouldDisplay);

            // StartNextYear hides setup and lets the clock run again; GetDate carries no hour,
            // since it equals midnight of Jan 1 2024 at hour 5.
            company.setup.StartNextYear();
            Assert.False(company.setup.gameObject.activeSelf);
            company.RunUntil(1, 5);
            Assert.False(company.time.processPaused);
            Assert.Equal(new DateTime(2024, 1, 1), company.time.GetDate());
        }

        [Fact]
        public void ACentreAcquiredInSetupOpensOnMarchFirstAndTakesOverItsMarket()
        {
            var company = new SimCompany();
            // Index 1 of the company's centres and markets is Mason.
            DistributionCenter mason = company.dcs[1];
            Market masonMarket = company.markets[1];
            masonMarket.open = true;
            masonMarket.dc = company.Dc; // served from Mingo until its own centre opens
            company.Dc.assignedMarkets.Add(masonMarket);
            var panel = company.Make<OpenDCUI>("Mason Panel");
            panel.dc = mason;
            mason.openDCUI = panel;
            panel.palletCapacityUI = company.Make<PalletCapacityUI>("Mason Capacity");
            panel.tabs = new GameObject("Mason Tabs");
            panel.tabs.SetActive(false);
            panel.mesh = mason.gameObject.AddComponent<MeshRenderer>();
            panel.openMaterial = new Material(Shader.Find("Standard"));
            panel.acquireButton = new GameObject("Acquire").AddComponent<Button>();
            panel.cancelButton = new GameObject("Cancel").AddComponent<Button>();
            panel.buttonDescription = new GameObject("Description").AddComponent<Text>();
            panel.constructionText = new GameObject("Construction").AddComponent<Text>();
            panel.windowsToDisplay = new List<SetupWindow>();
            // OpenDCSetup followed by ExecuteSetup schedules the acquisition before Load starts
            // the clock.
            panel.OpenDCSetup();
            panel.ExecuteSetup();
            company.Load();

            // Jan has 31 days and Feb 28, so March 1 at hour 5 comes within the 62 days allowed.
            Assert.True(EngineLoop.RunUntil(() => company.time.month == 3 && company.time.hours == 5, 24 * 62));
            Assert.True(mason.open);
            Assert.Same(mason, masonMarket.dc);
            // Taking over means the market is both pointed at Mason and dropped from Mingo's list.
            Assert.DoesNotContain(masonMarket, company.Dc.assignedMarkets);
            Assert.False(panel.gameObject.activeSelf);
            Assert.True(panel.tabs.activeSelf);
            Assert.Same(panel.openMaterial, panel.mesh.material);
        }

        [Fact]
        public void CapacityBoughtInSetupIsBuiltInTwoMonthsAndAddedToTheCentre()
        {
            var company = new SimCompany();
            var panel = company.Make<PalletCapacityUI>("Mingo Capacity");
            // Every public field that holds a component, other than the centre and plant
            // references, gets a fresh component of its own type, so the panel's text and button
            // fields are all set.
            foreach (var field in typeof(PalletCapacityUI).GetFields())
                if (typeof(Component).IsAssignableFrom(field.FieldType) && field.FieldType != typeof(DistributionCenter) && field.FieldType != typeof(ManufacturingPlant))
                    field.SetValue(panel, new GameObject(field.Name).AddComponent(field.FieldType));
            panel.dc = company.Dc;
            company.Dc.palletCapacityUI = panel;
            panel.increment = 1000;
            panel.max = 3000;
            panel.expandCost = 50000;
            // With steps of 1000 and a cap of 3000 the size goes 1000, 2000, 3000, and the fourth
            // call stays at 3000. That costs 3 × 50000 = 150000, shown as $150k.
            for (int i = 0; i < 4; i++)
                panel.AddPallets();
            Assert.Equal(3000, panel.expandSize); // the fourth step would pass the most
            Assert.Equal("Purchase for $150k", panel.costText.text);
            panel.PurchaseExpansionSetup(2);
            panel.ExecuteSetup(company.Dc.expandDCDates, 2);
            company.Load();

            // March 1 at hour 1 is within the 62 days allowed.
            Assert.True(EngineLoop.RunUntil(() => company.time.month == 3 && company.time.hours == 1, 24 * 62));
            Assert.Equal(10000 + 3000, company.Dc.totalPallets);
            // The 10000 starting pallets plus 3000 give 13000, shown with 10 square feet a pallet:
            // 130000.
            Assert.Equal("Current Capacity: " + 13000.ToString("N0") + " pallets\n(" + 130000.ToString("N0") + " sq. ft.)", panel.currentCapacityText.text);
            Assert.True(panel.acquireButton.interactable);
        }

        [Fact]
        public void UpdatingAnOpenMarketsChannelsKeepsItWithItsCentreWhichStillFillsItsOrders()
        {
            var company = new SimCompany();
            var panel = company.Make<OpenMarketUI>("Mingo Market Panel");
            panel.market = company.Market;
            panel.dcs = company.dcs;
            panel.meshRenderer = company.Market.gameObject.AddComponent<MeshRenderer>();
            panel.title = new GameObject("Title").AddComponent<Text>();
            panel.buttonText = new GameObject("Button Text").AddComponent<Text>();
            panel.dcDropdown = new GameObject("Centre").AddComponent<Dropdown>();
            panel.dcDropdown.captionText = new GameObject("Caption").AddComponent<Text>();
            panel.channelDropdown = new GameObject("Channel").AddComponent<Dropdown>();
            panel.flavorDropdown = new GameObject("Flavour").AddComponent<Dropdown>();
            foreach (string option in new[] { "Both", "Retail Only", "Scoop Shop Only" })
                panel.channelDropdown.options.Add(new Dropdown.OptionData(option));
            company.Load();
            // One Tick lets the panel fill its title and centre caption from the market before
            // they are read.
            EngineLoop.Tick();
            Assert.Equal("Update Mingo Market", panel.title.text);
            Assert.Equal("Mingo DC", panel.dcDropdown.captionText.text);

            // Option index 1 is "Retail Only" in the order the options were added above.
            panel.channelDropdown.value = 1; // retail only
            panel.UpdateMarket();
            Assert.True(company.Market.servesRetail);
            Assert.False(company.Market.servesScoop);
            Assert.Same(company.Dc, company.Market.dc);
            Assert.Contains(company.Market, company.Dc.assignedMarkets);

            StoreOrder order = company.PlaceRetailOrder(company.Market, Flavor.Chocolate, 1000, Jan2);
            company.RunUntil(2, 5);
            // After the channel update the market keeps Mingo, which fills the 1000 from stock in
            // full.
            Assert.Same(company.Dc, order.DC);
            Assert.Equal(1000, order.amountToShip);
        }

        [Fact]
        public void ChocolateOnlyNarrowsEachMarketsChoiceAndTheStoresOrderNoVanilla()
        {
            var company = new SimCompany();
            var strategy = company.Make<MarketingStrategy>("Marketing");
            strategy.controller = company.controller;
            // Builds a dropdown whose option indices follow the given order, so value 1 picks the
            // second label.
            Dropdown Choice(string name, params string[] options)
            {
                var dropdown = new GameObject(name).AddComponent<Dropdown>();
                foreach (string option in options)
                    dropdown.options.Add(new Dropdown.OptionData(option));
                return dropdown;
            }
            var mix = company.Market.gameObject.AddComponent<ProductMarketMix>();
            mix.market = company.Market;
            mix.flavorDropdown = Choice("Flavour", "Both", "Chocolate Only", "Vanilla Only");
            mix.channelDropdown = Choice("Channel", "Both", "Retail Only", "Scoop Shop Only");
            strategy.marketMixes = new List<ProductMarketMix> { mix };
            strategy.flavorDropdown = Choice("Company Flavours", "Both", "Chocolate Only", "Vanilla Only");
            strategy.channelDropdown = Choice("Company Channels", "Both", "Retail Only", "Scoop Shop Only");

            // Value 1 is "Chocolate Only" for the company; the channel choice stays at index 0,
            // "Both".
            strategy.flavorDropdown.value = 1;
            strategy.UpdateFlavors();
            strategy.UpdateChannels();
            // The market's flavour list shrinks to the single allowed option, while its three
            // channel options are untouched.
            Assert.Equal(new[] { "Chocolate Only" }, mix.flavorDropdown.options.Select(o => o.text));
            Assert.Equal(3, mix.channelDropdown.options.Count);
            Assert.True(company.Market.servesChocolate && company.Market.servesRetail && company.Market.servesScoop);
            Assert.False(company.Market.servesVanilla);

            // Sunday the scoop shop orders its week, Monday the retailer a third of one: chocolate only.
            company.Load();
            // Jan 1 is a Sunday, when the scoop shop orders, and by hour 1 of Monday the retailer
            // has placed exactly one chocolate order.
            company.RunUntil(2, 1);
            Assert.NotEmpty(company.controller.chocoScoopOrders);
            Assert.Single(company.controller.chocoRetailOrders);
            Assert.Empty(company.controller.vanillaScoopOrders);
            Assert.Empty(company.controller.vanillaRetailOrders);
        }

        [Fact]
        public void TheMorningShiftMakesTheScheduledRetailChocolateFromTheDaysMaterials()
        {
            var company = new SimCompany();
            ManufacturingPlant plant = company.plant;
            Shift Make(int num, int quantity) => new Shift { shiftNum = num, hours = 8, prodCost = 12.4f, flavor = Flavor.Chocolate, quantity = quantity };
            // Only index 0, Sunday, gets shifts; Jan 1 is a Sunday, so the morning shift runs on
            // day 1.
            plant.retailShifts = new ProductionDay[7];
            plant.retailShifts[0] = new ProductionDay { shifts = new[] { Make(1, 1000), Make(2, 0), Make(3, 0) } }; // Sunday
            plant.chocoSugar.rmPrice = 0.5f;
            company.Load();
            company.RunUntil(1, 5);
            // Stock is read at hour 5, before the shift's output is booked, so the changes by hour
            // 7 are the shift's alone.
            int sugar = plant.chocoSugar.records.Last().boh, stock = plant.chocoRetailRecords.Last().boh;

            company.RunUntil(1, 7);

            // The 950 additives in stock make 950 of the 1000; the other 50 wait as a backorder.
            ProductionRecord made = plant.chocoRetailProdRecords.Single();
            Assert.Equal(950, made.quantity);
            Assert.Equal(50, made.backorderQuantity);
            // 12.4 × 8 = 99.2, rounded up to 100.
            Assert.Equal(100, made.productionCost); // 12.4 an hour for 8 hours, rounded up
            // 950 units of sugar at 0.5 = 475.
            Assert.Equal(475, made.totalRMCost);    // only the sugar is priced
            // (100 + 475) / 950 ≈ 0.605 a unit, halved for two units a case ≈ 0.3026.
            Assert.Equal(575f / 950 / 2, made.perSalesUnit, 4); // (100 + 475) / 950 a unit, two units a case
            Assert.Equal(0, plant.additives.records.Last().boh);
            Assert.Equal(sugar - 950, plant.chocoSugar.records.Last().boh);
            Assert.Equal(stock + 950 / 2, plant.chocoRetailRecords.Last().boh); // two units a retail case
        }

        [Fact]
        public void TheSalesKPIsProfitIsTheDaysRevenueLessEveryCostGroup()
        {
            var company = new SimCompany();
            SalesKPI sales = company.AddKpis();
            company.PlaceRetailOrder(company.Market, Flavor.Chocolate, 40000, Jan1);
            company.Load();

            company.RunUntil(2, 0);

            // Day 1: 38000 retail cases shipped at 50.
            Assert.Equal(38000 * 50, sales.totalRevenue);
            int dcHandling = 144;                         // 304 pallets at the 3% used rate
            int freight = 11 * 100 * 2 + 250;             // the trucks to the market
            int lease = 125000 / 365;                     // the open centre
            int depreciation = 260000 / 365 + 95000 / 365 + 125000 / 365 + 90000 / 365 + 60000 / 365;
            // A quarter a year of the stock's value held for the day: the plant's and the centre's.
            int plantStock = (int)Math.Ceiling(((18004 + 14730) * 60 + (33757 + 27619) * 50) * 0.25 / 365);
            int dcStock = (int)Math.Ceiling(((20000 + 16500) * 60 + 31000 * 50) * 0.25 / 365);
            Assert.Equal(dcHandling + freight + lease + depreciation + plantStock + dcStock, sales.totalExpense);
            Assert.Equal(sales.totalRevenue - sales.totalExpense, sales.profit);
            // Customer service: 38000 of the 40000 cases ordered went out.
            Assert.Equal(95, sales.inventoryCosts.customerService.chocoRetailService, 3);
        }

        [Fact]
        public void ThePlantsRawMaterialHandlingCountsEachProductLineOnce()
        {
            var company = new SimCompany();
            SalesKPI sales = company.AddKpis();
            company.Load();
            company.RunUntil(2, 0);
            ManufacturingPlant plant = company.plant;
            // Prices are set after the run, and the two records are added by hand, so the handling
            // cost reads only these two added production lines.
            plant.chocoSugar.rmPrice = plant.vanillaSugar.rmPrice = plant.additives.rmPrice = plant.retailPackaging.rmPrice = 1;
            plant.scoopPackaging.rmPrice = 2;
            Shift shift = new Shift { shiftNum = 1, hours = 8 };
            plant.chocoScoopProdRecords.Add(new ProductionRecord(Jan1, 1, shift, ShopType.ScoopShop, 0, 0, 0, 0, 0, 150000, 0, 20000));
            plant.vanillaRetailProdRecords.Add(new ProductionRecord(Jan1, 1, shift, ShopType.Retailer, 0, 0, 0, 0, 0, 150000, 0, 0));

            // 100 pallets of each sugar and one of cones (10000 at 2): 201 pallets at about 0.0498.
            Assert.Equal(11, sales.handlingCosts.UpdateRMHandlingCost(TimePeriod.Day));
        }

        [Fact]
        public void ThePlantsRawMaterialThroughputCountsEachProductLineOnce()
        {
            var company = new SimCompany();
            var kpi = company.Make<SpaceThroughputKPI>("Space Throughput");
            kpi.time = company.time;
            kpi.plant = company.plant;
            company.Load();
            company.RunUntil(2, 0);
            ManufacturingPlant plant = company.plant;
            plant.chocoSugar.rmPrice = plant.vanillaSugar.rmPrice = plant.additives.rmPrice = plant.scoopPackaging.rmPrice = plant.retailPackaging.rmPrice = 1;
            Shift shift = new Shift { shiftNum = 1, hours = 8 };
            // The two hand-added records are the only production the throughput reads, with every
            // raw-material price set to 1.
            plant.chocoScoopProdRecords.Add(new ProductionRecord(Jan1, 1, shift, ShopType.ScoopShop, 0, 0, 0, 0, 0, 1500, 0, 380));
            plant.vanillaRetailProdRecords.Add(new ProductionRecord(Jan1, 1, shift, ShopType.Retailer, 0, 0, 0, 0, 0, 1500, 0, 10000));

            kpi.UpdateRMThroughput();

            // A pallet each of both sugars, cones and retail packaging: 4 of the 5000-pallet capacity.
            Assert.Equal(0.08f, kpi.plantRMThroughput, 4);
        }
    }
}
