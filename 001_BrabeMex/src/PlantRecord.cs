/*
 * Stores one plant day's weekday, date and beginning inventory, with safety stock set to zero at
 * construction.
 */
using UnityEngine;

[System.Serializable]
public class PlantRecord
{
    public int wkday;
    public UDateTime date;
    public int boh; //beginning-of-day inventory
    public int safetyStock;
    
    public PlantRecord(int wkday_, UDateTime date_, int boh_)
    {
        wkday = wkday_;
        date = date_;
        boh = boh_;
        safetyStock = 0;
    }
}
