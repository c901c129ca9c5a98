/*
 * Drives a LineChart for testing. It replaces the chart's lines with two new ones coloured red and
 * blue, then widens xRange by one and redraws every quarter second, forever.
 */
using UnityEngine;

public class TestLineChart : MonoBehaviour
{
    [SerializeField] private LineChart chart;

    private void Start()
    {
        // 直接初始化新线条集合
        chart.lines = new System.Collections.Generic.List<LineChart.Line>();

        chart.CreateNewLine();
        chart.CreateNewLine();

        chart.lines[0].color = Color.red;
        chart.lines[1].color = Color.blue;

        StartCoroutine(Tick());
    }

    System.Collections.IEnumerator Tick()
    {
        while (true)
        {
            chart.xRange += 1;
            chart.UpdateChart();

            yield return new WaitForSeconds(0.25f);
        }
    }
}
