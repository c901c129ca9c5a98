/*
 * Aggregates freight costs over a configurable window for three legs: DC to market, plant to DC,
 * and supplier to plant. TransportationCostsKPI passes the shared TimeControl to three
 * serializable sub-KPI objects in Awake, plus the controller and plant for the supplier leg. Each
 * UpdateStats call then refreshes only the sub-KPIs whose own timePeriod is due, or all of them
 * when forced. Each sub-KPI sums freight from records whose order date falls in the window and can
 * divide it by units or pallets. It stores per-location costs and their shares of the total, then
 * fires its UnityEvent. GetTotalCost on each sub-KPI returns an absolute, rounded-up total for any
 * period.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The three sub-KPIs are plain serializable objects, not components, so they receive their
/// references only through Initialize.
/// </summary>
public class TransportationCostsKPI : AbstractKPI
{
    public TimeControl time;
    public SLGameController controller;
    public ManufacturingPlant plant;
    #region Sub-KPIs
    public DCToMarketFreightCosts dcToMarketCosts;
    public PlantToDCFreightCosts plantToDCCosts;
    public SupplierToPlantFreightCosts supplierToPlantCosts;
    #endregion

    /// <summary>
    /// Initialize must run before any UpdateStats or GetTotalCost call, because the sub-KPIs read
    /// time, controller and plant from the fields set here.
    /// </summary>
    private void Awake()
    {
        dcToMarketCosts.Initialize(time);
        plantToDCCosts.Initialize(time);
        supplierToPlantCosts.Initialize(time, controller, plant);
    }

    void Update()
    {
    }

    public override void UpdateStats(bool forceUpdate)
    {
        // Each sub-KPI keeps its own timePeriod, so the three can refresh on different schedules.
        if (time.ShouldUpdate(time.GetDate(), dcToMarketCosts.timePeriod) | forceUpdate)
        {
            dcToMarketCosts.UpdateStats();
        }
        if (time.ShouldUpdate(time.GetDate(), plantToDCCosts.timePeriod) | forceUpdate)
        {
            plantToDCCosts.UpdateStats();
        }
        if (time.ShouldUpdate(time.GetDate(), supplierToPlantCosts.timePeriod) | forceUpdate)
        {
            supplierToPlantCosts.UpdateStats();
        }
    }
}

/// <summary>
/// Freight from DCs to five fixed markets, read from each market's scoop-shop and retailer inbound
/// shipments.
/// </summary>
[Serializable]
public class DCToMarketFreightCosts
{
    private TimeControl time;
    public Market mingo;
    public Market mason; 
    public Market marion;
    public Market marshall;
    public Market morgan;
    public TimePeriod timePeriod;
    /// <summary>
    /// When true, each market cost is freight per chocolate-plus-vanilla unit instead of total
    /// freight.
    /// </summary>
    public bool perUnit;
    public float totalCost;
    public float mingoCost; 
    public float masonCost; 
    public float marionCost; 
    public float marshallCost; 
    public float morganCost;
    /// <summary>
    /// These shares are rewritten only when totalCost is above zero, so a window with no cost
    /// leaves the previous shares in place.
    /// </summary>
    public float mingoProportion;
    public float masonProportion;
    public float marionProportion;
    public float marshallProportion;
    public float morganProportion;

    public UnityEvent freightCostsUpdate;

    public void Initialize(TimeControl time_)
    {
        time = time_;
    }

    /// <summary>
    /// In per-unit mode totalCost is the sum of five per-unit averages, not an amount of freight.
    /// This is why GetTotalCost recomputes in absolute terms when perUnit is set.
    /// </summary>
    public void UpdateStats()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);
        mingoCost = GetFreightCost(startingDay, days, mingo, perUnit);
        marionCost = GetFreightCost(startingDay, days, marion, perUnit);
        masonCost = GetFreightCost(startingDay, days, mason, perUnit);
        marshallCost = GetFreightCost(startingDay, days, marshall, perUnit);
        morganCost = GetFreightCost(startingDay, days, morgan, perUnit);

        totalCost = mingoCost + marionCost + masonCost + marshallCost + morganCost;
        if (totalCost > 0)
        {
            mingoProportion = mingoCost / totalCost;
            masonProportion = masonCost / totalCost;
            marionProportion = marionCost / totalCost;
            marshallProportion = marshallCost / totalCost;
            morganProportion = morganCost / totalCost;
        }

        freightCostsUpdate.Invoke();
    }

    /// <summary>
    /// Always returns absolute cost; a cached total is reused only when the period matches and
    /// that total was not computed per unit.
    /// </summary>
    public int GetTotalCost(TimePeriod newPeriod)
    {
        if (newPeriod != timePeriod || perUnit)
        {
            DateTime startingDay = time.GetYesterday();
            int days = time.GetDaysForAggregation(newPeriod, ref startingDay);
            float mingoFreightCost = GetFreightCost(startingDay, days, mingo, false);
            float marionFreightCost = GetFreightCost(startingDay, days, marion, false);
            float masonFreightCost = GetFreightCost(startingDay, days, mason, false);
            float marshallFreightCost = GetFreightCost(startingDay, days, marshall, false);
            float morganFreightCost = GetFreightCost(startingDay, days, morgan, false);

            // Market costs are summed without rounding and only the grand total is rounded up, so
            // 120.2 + 80.5 gives 201.
            return Mathf.CeilToInt(mingoFreightCost + marionFreightCost + masonFreightCost + marshallFreightCost + morganFreightCost);
        } else return Mathf.CeilToInt(totalCost);
    }

    /// <summary>
    /// Closed markets give 0. The perUnit parameter shadows the field, which lets GetTotalCost
    /// force absolute totals. Example: two matched records with freight 300 and 500 and unit counts
    /// 40 and 60 give 800 absolute, or 800 / 100 = 8 per unit.
    /// </summary>
    public float GetFreightCost(DateTime startingDay, int days, Market market, bool perUnit)
    {
        if (market.open)
        {
            int cumulativeFreightCost = 0;
            int totalChocoAndVanilla = 0;
            for (int day = days-1; day >= 0; day--)
            {
                DateTime dayToFind = startingDay.AddDays(day);
                List<OutboundShipmentRecord> scoopShopRecords = market.scoopShop.inboundShipments.FindAll(x => x.orderDate.dateTime.CompareTo(dayToFind) == 0);
                List<OutboundShipmentRecord> retailRecords = market.retailer.inboundShipments.FindAll(x => x.orderDate.dateTime.CompareTo(dayToFind) == 0);
                for (int recordIndex = 0; recordIndex < scoopShopRecords.Count; recordIndex++)
                {
                    cumulativeFreightCost += (scoopShopRecords[recordIndex].freightCost);
                    totalChocoAndVanilla += (scoopShopRecords[recordIndex].chocoQuantity + scoopShopRecords[recordIndex].vanillaQuantity);
                }
                for (int recordIndex = 0; recordIndex < retailRecords.Count; recordIndex++)
                {
                    cumulativeFreightCost += (retailRecords[recordIndex].freightCost);
                    totalChocoAndVanilla += (retailRecords[recordIndex].chocoQuantity + retailRecords[recordIndex].vanillaQuantity);
                }
            }
            if (perUnit)
            {
                // A per-unit request with no units falls through to return 0 rather than dividing
                // by zero.
                if (totalChocoAndVanilla > 0)
                {
                    return (float)cumulativeFreightCost / totalChocoAndVanilla;
                }
            } else
            {
                return cumulativeFreightCost;
            }

        }
        return 0;
    }
}

/// <summary>
/// Freight from the plant to five DCs, read from each DC's inbound shipments and optionally divided
/// by pallet count.
/// </summary>
[Serializable]
public class PlantToDCFreightCosts
{
    /// <summary>
    /// When set, all five cost fields are computed from mingoDC alone, so each one equals the mingo
    /// cost.
    /// </summary>
    public bool testMode;
    private TimeControl time;
    public DistributionCenter mingoDC;
    public DistributionCenter masonDC;
    public DistributionCenter marionDC;
    public DistributionCenter marshallDC;
    public DistributionCenter morganDC;
    public TimePeriod timePeriod;
    /// <summary>
    /// When true, costs are freight per pallet, with pallets taken from each record's
    /// GetTotalPallets.
    /// </summary>
    public bool perPallet;
    public float totalCost;
    public float mingoCost;
    public float masonCost;
    public float marionCost;
    public float marshallCost;
    public float morganCost;
    public float mingoProportion;
    public float masonProportion;
    public float marionProportion;
    public float marshallProportion;
    public float morganProportion;

    public UnityEvent freightCostsUpdate;

    public void Initialize(TimeControl time_)
    {
        time = time_;
    } 

    public void UpdateStats()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);
        if (testMode)
        {
            mingoCost = GetFreightCost(startingDay, days, mingoDC, perPallet);
            marionCost = GetFreightCost(startingDay, days, mingoDC, perPallet);
            masonCost = GetFreightCost(startingDay, days, mingoDC, perPallet);
            marshallCost = GetFreightCost(startingDay, days, mingoDC, perPallet);
            morganCost = GetFreightCost(startingDay, days, mingoDC, perPallet);
        }
        else
        {
            mingoCost = GetFreightCost(startingDay, days, mingoDC, perPallet);
            marionCost = GetFreightCost(startingDay, days, marionDC, perPallet);
            masonCost = GetFreightCost(startingDay, days, masonDC, perPallet);
            marshallCost = GetFreightCost(startingDay, days, marshallDC, perPallet);
            morganCost = GetFreightCost(startingDay, days, morganDC, perPallet);
        }

        totalCost = mingoCost + marionCost + masonCost + marshallCost + morganCost;
        // As with the market sub-KPI, the shares keep their old values when totalCost is zero.
        if (totalCost > 0)
        {
            mingoProportion = mingoCost / totalCost;
            masonProportion = masonCost / totalCost;
            marionProportion = marionCost / totalCost;
            marshallProportion = marshallCost / totalCost;
            morganProportion = morganCost / totalCost;
        }

        freightCostsUpdate.Invoke();
    }

    public int GetTotalCost(TimePeriod newPeriod)
    {
        // This recomputation always reads the five real DCs, whatever testMode is set to.
        if (newPeriod != timePeriod || perPallet)
        {
            DateTime startingDay = time.GetYesterday();
            int days = time.GetDaysForAggregation(newPeriod, ref startingDay);
            float mingoFreightCost = GetFreightCost(startingDay, days, mingoDC, false);
            float marionFreightCost = GetFreightCost(startingDay, days, marionDC, false);
            float masonFreightCost = GetFreightCost(startingDay, days, masonDC, false);
            float marshallFreightCost = GetFreightCost(startingDay, days, marshallDC, false);
            float morganFreightCost = GetFreightCost(startingDay, days, morganDC, false);

            return Mathf.CeilToInt(mingoFreightCost + marionFreightCost + masonFreightCost + marshallFreightCost + morganFreightCost);
        } else return Mathf.CeilToInt(totalCost);
    }

    /// <summary>
    /// Same shape as the market version: a closed DC gives 0, pallets are counted only when
    /// perPallet is set, and a per-pallet request with zero pallets returns 0.
    /// </summary>
    public float GetFreightCost(DateTime startingDay, int days, DistributionCenter dc, bool perPallet)
    {
        if (dc.open)
        {
            int cumulativeFreightCost = 0;
            int totalPalletCount = 0;
            for (int day = days - 1; day >= 0; day--)
            {
                DateTime dayToFind = startingDay.AddDays(day);
                List<InboundShipmentRecord> dcRecords = dc.inboundShipments.FindAll(x => x.orderDate.dateTime.CompareTo(dayToFind) == 0);
                for (int recordIndex = 0; recordIndex < dcRecords.Count; recordIndex++)
                {
                    cumulativeFreightCost += (dcRecords[recordIndex].freightCost);
                    if (perPallet)
                    {
                        totalPalletCount += dcRecords[recordIndex].GetTotalPallets();
                    }
                }
            }
            if (perPallet)
            {
                if (totalPalletCount > 0)
                {
                    return (float)cumulativeFreightCost / totalPalletCount;
                }
            } else
            {
                return cumulativeFreightCost;
            }

        }
        return 0;
    }
}

/// <summary>
/// Freight for raw materials reaching the plant, split by leg. RM1 covers both sugars over
/// supplier-to-port, port-to-port and port-to-plant legs. RM2 covers additives over those three
/// legs or one direct leg, depending on the controller's selection. RM3 covers both packagings, and
/// dairy covers half-and-half and heavy cream; each is costed as a single domestic leg.
/// </summary>
[Serializable]
public class SupplierToPlantFreightCosts
{
    private TimeControl time;
    private SLGameController controller;
    private ManufacturingPlant plant;
    public RawMaterialSupplier rm1Supplier;
    public RawMaterialSupplier rm2Supplier;
    public RawMaterialSupplier rm3Supplier;
    public TimePeriod timePeriod;
    public bool perUnit;
    /// <summary>
    /// These fields hold absolute freight per leg, or freight per ordered unit when perUnit is set.
    /// </summary>
    public double totalCost;
    public double rm1SupplierToPort;
    public double rm1PortToPort;
    public double rm1PortToPlant;
    public double rm2SupplierToPort;
    public double rm2PortToPort;
    public double rm2PortToPlant;
    public double rm2SupplierToPlant;
    public double rm3SupplierToPlant;
    public double dairyCost;
    public double rm1SupplierToPortProportion;
    public double rm1PortToPortProportion;
    public double rm1PortToPlantProportion;
    public double rm2SupplierToPortProportion;
    public double rm2PortToPortProportion;
    public double rm2PortToPlantProportion;
    public double rm2SupplierToPlantProportion;
    public double rm3SupplierToPlantProportion;
    public double dairyProportion;

    public UnityEvent freightCostsUpdate;

    public void Initialize(TimeControl time_, SLGameController controller_, ManufacturingPlant plant_)
    {
        time = time_;
        controller = controller_;
        plant = plant_;
    }

    public void UpdateStats()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);
        if (controller.RM1LM1.selected) rm1Supplier = controller.RM1LM1;
        else rm1Supplier = controller.RM1LM2;
        GetFreightCosts(startingDay, days, plant.chocoSugar, plant.vanillaSugar, true, false, ref rm1SupplierToPort, ref rm1PortToPort, ref rm1PortToPlant, perUnit);
        if (controller.RM2LM1.selected)
        {
            rm2Supplier = controller.RM2LM1;
            // If the RM2 choice flips, the legs of the branch not taken are cleared so they do not
            // enter the total.
            rm2SupplierToPlant = 0;
            GetFreightCosts(startingDay, days, plant.additives, null, true, false, ref rm2SupplierToPort, ref rm2PortToPort, ref rm2PortToPlant, perUnit);
        } else
        {
            // In the direct case the same field is passed for all three legs. This works because
            // international is false: the call zeroes that field, adds only domestic cost into it,
            // and divides it once in per-unit mode.
            rm2Supplier = controller.RM2LM3;
            rm2SupplierToPort = 0;
            rm2PortToPort = 0;
            rm2PortToPlant = 0;
            GetFreightCosts(startingDay, days, plant.additives, null, false, false, ref rm2SupplierToPlant, ref rm2SupplierToPlant, ref rm2SupplierToPlant, perUnit);
        }
        GetFreightCosts(startingDay, days, plant.retailPackaging, plant.scoopPackaging, false, false, ref rm3SupplierToPlant, ref rm3SupplierToPlant, ref rm3SupplierToPlant, perUnit);
        // dairy = true makes the domestic amount come from each order's transportationCost instead
        // of its domestic segment.
        GetFreightCosts(startingDay, days, plant.halfAndHalf, plant.heavyCream, false, true, ref dairyCost, ref dairyCost, ref dairyCost, perUnit);

        // With perUnit set, this adds per-unit averages from different materials, so the shares
        // are shares of those averages.
        totalCost = rm1SupplierToPort + rm1PortToPort + rm1PortToPlant + rm2SupplierToPort + rm2PortToPort + rm2SupplierToPlant + rm2PortToPlant + rm3SupplierToPlant + dairyCost;
        if (totalCost > 0)
        {
            rm1SupplierToPortProportion = rm1SupplierToPort / totalCost;
            rm1PortToPortProportion = rm1PortToPort / totalCost;
            rm1PortToPlantProportion = rm1PortToPlant / totalCost;
            rm2SupplierToPortProportion = rm2SupplierToPort / totalCost;
            rm2PortToPortProportion = rm2PortToPort / totalCost;
            rm2PortToPlantProportion = rm2PortToPlant / totalCost;
            rm2SupplierToPlantProportion = rm2SupplierToPlant / totalCost;
            rm3SupplierToPlantProportion = rm3SupplierToPlant / totalCost;
            dairyProportion = dairyCost / totalCost;
        }

        freightCostsUpdate.Invoke();
    }

    public int GetTotalCost(TimePeriod newPeriod)
    {
        if (newPeriod != timePeriod || perUnit)
        {
            // These locals shadow the fields, so this always-absolute recomputation leaves the
            // cached values untouched.
            double rm1SupplierToPort = 0;
            double rm1PortToPort = 0;
            double rm1PortToPlant = 0;
            double rm2SupplierToPort1 = 0;
            double rm2PortToPort1 = 0;
            double rm2PortToPlant1 = 0;
            double rm2SupplierToPlant = 0;
            double rm3SupplierToPlant = 0;
            double dairyCost = 0;
            DateTime startingDay = time.GetYesterday();
            int days = time.GetDaysForAggregation(newPeriod, ref startingDay);
            GetFreightCosts(startingDay, days, plant.chocoSugar, plant.vanillaSugar, true, false, ref rm1SupplierToPort, ref rm1PortToPort, ref rm1PortToPlant, false);
            if (controller.RM2LM1.selected)
            {
                GetFreightCosts(startingDay, days, plant.additives, null, true, false, ref rm2SupplierToPort1, ref rm2PortToPort1, ref rm2PortToPlant1, false);
            }
            else
            {
                GetFreightCosts(startingDay, days, plant.additives, null, false, false, ref rm2SupplierToPlant, ref rm2SupplierToPlant, ref rm2SupplierToPlant, false);
            }
            GetFreightCosts(startingDay, days, plant.retailPackaging, plant.scoopPackaging, false, false, ref rm3SupplierToPlant, ref rm3SupplierToPlant, ref rm3SupplierToPlant, false);
            GetFreightCosts(startingDay, days, plant.halfAndHalf, plant.heavyCream, false, true, ref dairyCost, ref dairyCost, ref dairyCost, false);
            // The legs are summed as doubles and rounded up once, so 10.2 + 5.1 gives 16.
            return (int)Math.Ceiling(rm1SupplierToPort + rm1PortToPort + rm1PortToPlant + rm2SupplierToPort1 + rm2PortToPort1 + rm2SupplierToPlant + rm2PortToPlant1 + rm3SupplierToPlant + dairyCost);
        }
        else return (int)Math.Ceiling(totalCost);
    }

    /// <summary>
    /// Zeroes its three outputs, then adds each day's costs from one or two materials into them.
    /// Units and costs from both materials are pooled before any division. Example: foreign 200,
    /// international 600 and domestic 100 over 50 units give 4, 12 and 2 per unit. With zero units,
    /// all three outputs are zero.
    /// </summary>
    private void GetFreightCosts(DateTime startingDay, int days, RawMaterialData rawMaterial1, RawMaterialData rawMaterial2, bool international, bool dairy, ref double foreignCost, ref double internationalCost, ref double domesticCost, bool perUnit)
    {
        foreignCost = 0;
        internationalCost = 0;
        domesticCost = 0;
        int totalUnits = 0;
        for (int day = days - 1; day >= 0; day--)
        {
            DateTime dayToFind = startingDay.AddDays(day);
            GetDailyFreightCost(dayToFind, rawMaterial1, international, dairy, ref foreignCost, ref internationalCost, ref domesticCost, ref totalUnits);
            if (rawMaterial2 != null)
            {
                GetDailyFreightCost(dayToFind, rawMaterial2, international, dairy, ref foreignCost, ref internationalCost, ref domesticCost, ref totalUnits);
            }
        }
        if (perUnit)
        {
            if (totalUnits > 0)
            {
                // Foreign and international costs are divided only for international routes, so
                // when a caller passes one variable for all three outputs, that variable is
                // divided once.
                if (international)
                {
                    foreignCost = foreignCost / totalUnits;
                    internationalCost = internationalCost / totalUnits;
                }
                domesticCost = domesticCost / totalUnits;
            }
            else
            {
                foreignCost = 0;
                internationalCost = 0;
                domesticCost = 0;
            }
        }

    }

    /// <summary>
    /// Orders are matched on exact orderDate equality. Each matched order's quantity adds to
    /// totalUnits, whichever legs are costed.
    /// </summary>
    private void GetDailyFreightCost(DateTime dayToFind, RawMaterialData rawMaterial, bool international, bool dairy, ref double cumulativeForeignCost, ref double cumulativeInternationalCost, ref double cumulativeDomesticCost, ref int totalUnits)
    {
        List<RawMaterialOrder> records = rawMaterial.orders.FindAll(x => x.orderDate.dateTime.CompareTo(dayToFind) == 0);
        
        for (int recordIndex = 0; recordIndex < records.Count; recordIndex++)
        {
            if (international)
            {
                cumulativeForeignCost += (records[recordIndex].foreignSegment.cost);
                cumulativeInternationalCost += (records[recordIndex].internationalSegment.cost);
            }
            if (dairy) cumulativeDomesticCost += (records[recordIndex].transportationCost);
            else cumulativeDomesticCost += (records[recordIndex].domesticSegment.cost);
            totalUnits += records[recordIndex].quantity;
        }
    }
}
