using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pie chart of named slices. Slices are added once with their colour and later changed by name;
/// UpdateChart works out each slice's share of the whole. Values are shown divided by the
/// multiplier (e.g. 1000 shows thousands).
/// </summary>
public class PieChartInterface : ChartInterface
{
    private class Slice
    {
        public string name;
        public float value;
        public Color color;
        public float share;
    }

    public PieChartMeshController piechartMeshController;
    private readonly List<Slice> slices = new List<Slice>();
    private float multiplier = 1;

    public void AddElement(string name, float value, Color color)
    {
        slices.Add(new Slice { name = name, value = value, color = color });
    }

    public void AddElements(params (string name, float value, Color color)[] elements)
    {
        foreach (var e in elements)
            AddElement(e.name, e.value, e.color);
    }

    /// <summary>
    /// Sets the value of the slice with this name; an unknown name changes nothing.
    /// </summary>
    public void ChangeElement(string name, float value)
    {
        Slice slice = slices.Find(x => x.name == name);
        if (slice != null)
            slice.value = value;
    }

    public void ChangeElements(params (string name, float value)[] elements)
    {
        foreach (var e in elements)
            ChangeElement(e.name, e.value);
    }

    public void SetMultiplier(float multiplier_)
    {
        multiplier = multiplier_;
    }

    /// <summary>
    /// Each slice's share of the total; with a zero total every share is 0.
    /// </summary>
    public override void UpdateChart()
    {
        float total = 0;
        foreach (Slice s in slices)
            total += s.value;
        foreach (Slice s in slices)
            s.share = total > 0 ? s.value / total : 0;
    }
}
