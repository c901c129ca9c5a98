/*
 * Records what a plant ships to one distribution center on a day, split into four SKU entries, one
 * for each flavor and shop type pair. Each entry keeps its own quantity, pallet, truckload and
 * leftover counts, and GetRemainderPallets adds up the four remainder counts.
 */
using UnityEngine;

[System.Serializable]
public class PlantShipmentRecord
{
    public int wkday;
    public UDateTime date;
    public DistributionCenter dc;
    public SKUInfo chocoScoopSKU;
    public SKUInfo vanillaScoopSKU;
    public SKUInfo chocoRetailSKU;
    public SKUInfo vanillaRetailSKU;

    public PlantShipmentRecord(int wkday_, UDateTime date_, DistributionCenter dc_)
    {
        wkday = wkday_;
        date = date_;
        dc = dc_;
        // All four SKU entries are created here, so none is null after construction and each
        // starts with zero counts.
        chocoScoopSKU = new SKUInfo(Flavor.Chocolate, ShopType.ScoopShop);
        vanillaScoopSKU = new SKUInfo(Flavor.Vanilla, ShopType.ScoopShop);
        chocoRetailSKU = new SKUInfo(Flavor.Chocolate, ShopType.Retailer);
        vanillaRetailSKU = new SKUInfo(Flavor.Vanilla, ShopType.Retailer);
    }

    public int GetRemainderPallets()
    {
        // Example: remainders of 3, 0, 5 and 1 give 9.
        return chocoScoopSKU.remainderPallets + vanillaScoopSKU.remainderPallets
            + chocoRetailSKU.remainderPallets + vanillaRetailSKU.remainderPallets;
    }
}

[System.Serializable]
public class SKUInfo
{
    public Flavor flavor;
    public ShopType type;
    public int quantity;
    public int pallets;
    public int truckLoads;
    public int remainderPallets;
    public int leftovers;
    public int balancedPallets;
    public int mixTLs;

    public SKUInfo(Flavor flavor_, ShopType type_)
    {
        flavor = flavor_;
        type = type_;
        quantity = 0;
        pallets = 0;
        truckLoads = 0;
        remainderPallets = 0;
        leftovers = 0;
        balancedPallets = 0;
        mixTLs = 0;
    }
}
