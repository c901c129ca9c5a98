/*
 * Holds one store's order for a quantity of one flavor, marked Serializable so Unity can save its
 * public fields.
 */
using UnityEngine;

[System.Serializable]
public class StoreOrder {
    public int orderNum;
    public bool backorder;
    public UDateTime date;
    public int simDaysElapsed;
    public int wkday;
    public int quantity;
    public IceCreamStore store;
    public Flavor flavor;
    public DistributionCenter DC;
    public int amountToShip;

    public StoreOrder(int orderNum_, bool backorder_, System.DateTime date_, int wkday_, int quantity_, IceCreamStore store_, Flavor flavor_) {
        orderNum = orderNum_;
        backorder = backorder_;
        date = date_;
        // The elapsed-day count starts at zero for every new order.
        simDaysElapsed = 0;
        wkday = wkday_;
        quantity = quantity_;
        store = store_;
        flavor = flavor_;
        // No distribution center or ship amount is set here, so DC reads as null and amountToShip
        // as zero until something assigns them.
        DC = null;
        amountToShip = 0;
    }
}
