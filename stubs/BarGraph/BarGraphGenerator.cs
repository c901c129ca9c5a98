// Stands in for the Bar Graph asset's generator and data sets (BarGraph.VittorCloud): the data sets it is given are
// kept; no bars are built here.
using System.Collections.Generic;
using UnityEngine;

namespace BarGraph.VittorCloud
{
    [System.Serializable]
    public class XYBarValues
    {
        public string XValue;
        public float YValue;
    }

    [System.Serializable]
    public class BarGraphDataSet
    {
        public string GroupName;
        public Color barColor = Color.white;
        public List<XYBarValues> ListOfBars = new List<XYBarValues>();
    }

    public class BarGraphGenerator : MonoBehaviour
    {
        public List<BarGraphDataSet> ListOfDataSet = new List<BarGraphDataSet>();

        public void GeneratBarGraph(List<BarGraphDataSet> dataSet, Vector3 scale)
        {
            ListOfDataSet = dataSet;
            ParseTheDataset();
        }

        // Nothing to draw: the bars are the data sets themselves.
        public void ParseTheDataset() { }
    }
}
