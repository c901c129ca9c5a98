/*
 * Subclasses supply UpdateChart, which Unity's Start calls once for the initial draw.
 */
using UnityEngine;

public abstract class ChartInterface : MonoBehaviour
{
    private void Start()
    {
        UpdateChart();
    }
    public abstract void UpdateChart();
}
