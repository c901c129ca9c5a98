/*
 * Scales each line's points into a width by height box and draws each line through its own
 * LineRenderer. Lines come from CreateNewLine, which gives them a renderer. Points go into the
 * line's list, and UpdateChart then redraws every line.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// A line chart of lines of points. Each line draws through its own LineRenderer in the chart's
/// local space: x over xRange (or the largest x when xRange is 0) across width, y over the largest
/// y of all lines up height.
/// </summary>
public class LineChart : ChartInterface
{
    public class Point
    {
        public Line line;
        public Vector2 coordinate;
        public string label;

        public Point(Line line_, float x, float y, string label_)
        {
            line = line_;
            coordinate = new Vector2(x, y);
            label = label_;
        }
    }

    public class Line
    {
        public Color color;
        public List<Point> points = new List<Point>();
        public LineRenderer renderer;
    }

    public List<Line> lines = new List<Line>();
    public float xRange;
    public float width = 1;
    public float height = 1;
    public string yAxisLabel;
    public TMP_Text yAxisLabelTmp;

    public Line CreateNewLine()
    {
        GameObject go = new GameObject("Line " + lines.Count);
        go.transform.SetParent(transform, false);
        LineRenderer renderer = go.AddComponent<LineRenderer>();
        // Positions are local to the chart, so moving or scaling the chart carries the drawn lines
        // with it.
        renderer.useWorldSpace = false;
        Line line = new Line { renderer = renderer };
        lines.Add(line);
        return line;
    }

    public override void UpdateChart()
    {
        // A positive xRange fixes the x maximum; otherwise the largest x of all points is used.
        // maxY starts at 0, so negative y values never set the scale.
        float maxX = xRange;
        float maxY = 0;
        foreach (Line line in lines)
        {
            foreach (Point p in line.points)
            {
                if (xRange <= 0)
                    maxX = Mathf.Max(maxX, p.coordinate.x);
                maxY = Mathf.Max(maxY, p.coordinate.y);
            }
        }

        foreach (Line line in lines)
        {
            line.renderer.startColor = line.color;
            line.renderer.endColor = line.color;
            line.renderer.positionCount = line.points.Count;
            for (int i = 0; i < line.points.Count; i++)
            {
                Vector2 c = line.points[i].coordinate;
                // With maxX 10 and width 2, a point at x 5 lands at 1. A zero maximum puts every
                // point at 0 rather than dividing by zero.
                float x = maxX > 0 ? c.x / maxX * width : 0;
                float y = maxY > 0 ? c.y / maxY * height : 0;
                line.renderer.SetPosition(i, new Vector3(x, y, 0));
            }
        }

        if (yAxisLabelTmp != null)
            yAxisLabelTmp.text = yAxisLabel;
    }
}
