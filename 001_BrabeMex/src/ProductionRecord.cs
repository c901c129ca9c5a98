/*
 * Captures one shift's output for a shop type: units made, backorders, labor cost scaled by shift
 * hours, raw material costs summed into a total, and a cost per sales unit derived from those.
 */
using System;
using UnityEngine;


[System.Serializable]
public class ProductionRecord
{
    public UDateTime date;
    public int wkday;
    public int shiftNum;
    public ShopType type;
    public int quantity; //MU produced
    public int backorderQuantity; 
    public int runningBackorderQuantity; //the total backorders being produced, can include multiple old days
    public int productionCost;
    public float perSalesUnit;
    public int hhCost;
    public int hcCost;
    public int flavCost;
    public int adCost; //add-in (inclusions) cost
    public int pkCost; //packaging (cones) cost
    public int totalRMCost; //hh + hc + flav + ad + pk

    public ProductionRecord(UDateTime date_, int wkday_, Shift shift, ShopType type_, int quantity_, int backorderQuantity_, 
        float productionCost_, int hhCost_, int hcCost_, int flavCost_, int adCost_, int pkCost_)
    {
        date = date_;
        wkday = wkday_;
        shiftNum = shift.shiftNum;
        type = type_;
        quantity = quantity_;
        backorderQuantity = backorderQuantity_;
        // The running backorder count starts equal to this record's own backorders.
        runningBackorderQuantity = backorderQuantity;
        // Rate times shift hours, rounded up: a rate of 12.5 over 8 hours gives 100.
        productionCost = Mathf.CeilToInt(productionCost_ * shift.hours);
        hhCost = hhCost_;
        hcCost = hcCost_;
        flavCost = flavCost_;
        adCost = adCost_;
        pkCost = pkCost_;
        totalRMCost = hhCost + hcCost + flavCost + adCost + pkCost;

        // Example: 100 production plus 400 raw material over 100 units is 5, then divided by 2.5
        // for scoop shops gives 2, or by 2 otherwise gives 2.5; zero quantity yields 0.
        if (quantity > 0)
        {
            if (type == ShopType.ScoopShop)
                perSalesUnit = (float)(productionCost + totalRMCost) / quantity / 2.5f;
            else
                perSalesUnit = (float)(productionCost + totalRMCost) / quantity / 2f;
        }
        else
            perSalesUnit = 0;
    }
}
