/*
 * Holds two Inspector-set references, a TimeControl and a ManufacturingPlant, and has no behavior
 * of its own.
 */
using UnityEngine;

public class KPIManager : MonoBehaviour
{

    public TimeControl time;
    public ManufacturingPlant plant;
}
