/*
 * Fills a bar graph's data sets from live object fields, then hands them to the BarGraphGenerator
 * on the same object. Bar labels taken from the first data set are matched to SLDataObjects by
 * objName. Each group name is matched to a field on that object, and the field's float value
 * becomes the bar height. When includeTotal is set, each group also gets a Total bar that sums its
 * bars.
 */
using System.Collections.Generic;
using UnityEngine;
using BarGraph.VittorCloud;
using System.Reflection;
using UnityEngine.Events;

public class SLBarGraphData : MonoBehaviour
{
    public Vector3 graphScale;
    public bool includeTotal;
    public List<SLDataObject> dataObjects;
    public List<BarGraphDataSet> exampleDataSet;

    private BarGraphGenerator barGraphGenerator;

    void Start()
    {
        barGraphGenerator = GetComponent<BarGraphGenerator>();

        //Validate For Empty Data Set
        if (exampleDataSet.Count == 0)
        {
            Debug.LogError("ExampleDataSet is Empty!");
            return;
        }

        LoadDataSet();

        // The graph is generated only here, so calling LoadDataSet later does not redraw it from
        // this class.
        barGraphGenerator.GeneratBarGraph(exampleDataSet, graphScale);
    }

    public void LoadDataSet()
    {
        List<string> objStrings = new List<string>();
        if(exampleDataSet.Count > 0)
        {
            BarGraphDataSet dataSet = exampleDataSet[0];
            for (int i = 0; i < dataSet.ListOfBars.Count; i++)
            {
                objStrings.Add(dataSet.ListOfBars[i].XValue);
            }
        }

        for (int i = 0; i < objStrings.Count; i++)
        {
            SLDataObject dataObject = dataObjects.Find(x => x.objName == objStrings[i]);
            if(dataObject != null)
            {
                for (int j = 0; j < exampleDataSet.Count; j++)
                {
                    SLDataField dataField = dataObject.GetDataField(exampleDataSet[j].GroupName);
                    if (dataField != null)
                    {
                        // The FieldInfo is looked up again before reading, because GetFloatField
                        // uses it without a null check.
                        dataField.GetField();
                        // A group without a bar for this label is skipped.
                        XYBarValues bar = exampleDataSet[j].ListOfBars.Find(x => x.XValue == objStrings[i]);
                        if (bar != null)
                            bar.YValue = dataField.GetFloatField();
                    }
                    else
                        Debug.Log("No data field for " + objStrings[i] + " in " + exampleDataSet[j].GroupName);
                }
            }
        }
        // Appends one Total bar per group. For example, bars of 2, 3 and 5 give a Total of 10.
        if(includeTotal)
        {
            for (int j = 0; j < exampleDataSet.Count; j++)
            {
                float total = 0;
                for (int i = 0; i < exampleDataSet[j].ListOfBars.Count; i++)
                {
                    total += exampleDataSet[j].ListOfBars[i].YValue;
                }
                XYBarValues newValue = new XYBarValues();
                newValue.XValue = "Total";
                newValue.YValue = total;
                exampleDataSet[j].ListOfBars.Add(newValue);
            }
        }
    }
}
