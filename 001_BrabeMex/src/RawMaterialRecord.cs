/*
 * Snapshot of one raw material on one day: beginning inventory, safety stock and open orders are
 * given at creation, while usage starts at zero and is meant to total both flavors.
 */
using UnityEngine;

[System.Serializable]
public class RawMaterialRecord
{
    public UDateTime date;
    public int wkday;
    public int boh; //beginning-of-day inventory
    public int safetyStock;
    public int outstandingOrders;
    public int usage; //total raw material usage of both flavors

    public RawMaterialRecord(UDateTime date_, int wkday_, int boh_, int safetyStock_, int outstandingOrders_)
    {
        date = date_;
        wkday = wkday_;
        boh = boh_;
        safetyStock = safetyStock_;
        outstandingOrders = outstandingOrders_;
        usage = 0;
    }
}
