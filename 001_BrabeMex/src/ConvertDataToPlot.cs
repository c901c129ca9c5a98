using BarGraph.VittorCloud;
using System.Collections.Generic;
using UnityEngine;

public class ConvertDataToPlot
{
    /// <summary>
    /// Describes a single point in the data set.
    /// </summary>
    public struct DataPointRep
    {
        public float value;
        public string label;
        public DataPointRep(float _value, string _label)
        {
            value = _value;
            label = _label;
        }
    }
    /// <summary>
    /// Converts the given DataPointRep into a singular BarGraphDataSet, and displays a singular bar graph.
    /// </summary>
    /// <param name="graph">Graph to display</param>
    /// <param name="reps">Array of DataPointReps</param>
    public static void AddDataPoints(BarGraphGenerator graph, params DataPointRep[] reps)
    {
        // Set up the bar graph data set.
        var bds = new BarGraphDataSet();
        bds.barColor = Color.green;
        bds.ListOfBars = new List<XYBarValues>();
        // Bars keep the order of the reps array.
        foreach (DataPointRep d in reps)  // For each DataPointRep
        {
            // Create a XYBarValue and push it to the bds
            XYBarValues b = new XYBarValues();
            b.XValue = d.label;
            b.YValue = d.value;
            bds.ListOfBars.Add(b);
        }
        // Builds a new graph from one green data set; call once before UpdatePlot, which expects
        // ListOfDataSet[0] to exist.
        graph.GeneratBarGraph(new List<BarGraphDataSet>() { bds }, Vector3.one);
    }

    /// <summary>
    /// Updated the bar graph.
    /// Assumes single data set and single bar graph only.
    /// </summary>
    /// <param name="graph">The graph to plot on</param>
    /// <param name="reps">The dataset(s)</param>
    public static void UpdatePlot(BarGraphGenerator graph, params DataPointRep[] reps)
    {
        var bds = new BarGraphDataSet();
        bds.barColor = Color.green;
        bds.ListOfBars = new List<XYBarValues>();
        foreach (DataPointRep d in reps)  // For each DataPointRep
        {
            // Create a XYBarValue and push it to the bds
            XYBarValues b = new XYBarValues();
            b.XValue = d.label;
            b.YValue = d.value;
            bds.ListOfBars.Add(b);
        }
        // Replaces only the first data set, so any further sets on the graph stay as they were.
        graph.ListOfDataSet[0] = bds;
        graph.ParseTheDataset();
    }

}
