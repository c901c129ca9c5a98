using UnityEngine;

/// <summary>
/// Holds a production schedule for the plant: one production day per weekday for the scoop line
/// and for the retail line. In setup it is written to the plant at once; on the main screen it is
/// a pending schedule that the plant applies on the next Sunday (ManufacturingPlant.ProcessChanges).
/// </summary>
public class ProductionScheduleUI : MonoBehaviour
{
    public ManufacturingPlant plant;
    public ProductionDay[] scoopSchedule;
    public ProductionDay[] retailSchedule;

    /// <summary>
    /// Setup's choice becomes the plant's schedule.
    /// </summary>
    public void ExecuteSetup()
    {
        plant.scoopShifts = CopySchedule(scoopSchedule);
        plant.retailShifts = CopySchedule(retailSchedule);
    }

    /// <summary>
    /// The main-screen schedule starts from the plant's current one.
    /// </summary>
    public void InitializeSetup()
    {
        scoopSchedule = CopySchedule(plant.scoopShifts);
        retailSchedule = CopySchedule(plant.retailShifts);
    }

    /// <summary>
    /// Writes the pending schedule into the plant's schedule arrays and clears the plant's flag.
    /// </summary>
    public void ApplySchedule(ProductionDay[] retailShifts, ProductionDay[] scoopShifts)
    {
        CopyInto(retailSchedule, retailShifts);
        CopyInto(scoopSchedule, scoopShifts);
        plant.updateSchedule = false;
    }

    private static void CopyInto(ProductionDay[] from, ProductionDay[] to)
    {
        for (int i = 0; i < from.Length && i < to.Length; i++)
            to[i] = CopyDay(from[i]);
    }

    private static ProductionDay[] CopySchedule(ProductionDay[] schedule)
    {
        ProductionDay[] copy = new ProductionDay[schedule.Length];
        CopyInto(schedule, copy);
        return copy;
    }

    private static ProductionDay CopyDay(ProductionDay day)
    {
        ProductionDay copy = new ProductionDay();
        copy.shifts = new Shift[day.shifts.Length];
        for (int i = 0; i < day.shifts.Length; i++)
        {
            Shift s = day.shifts[i];
            copy.shifts[i] = new Shift
            {
                shiftNum = s.shiftNum,
                hours = s.hours,
                prodCost = s.prodCost,
                flavor = s.flavor,
                processBackorders = s.processBackorders,
                quantity = s.quantity
            };
        }
        return copy;
    }
}
