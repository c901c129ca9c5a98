/*
 * Holds the state of one weld attempt on a piece of metal: start and end nodes, sampled inter
 * nodes with timestamps, and the lesson point indices already welded, which Weld fills during
 * contact. Path vertices go to the station's line renderer, and line and point checks are
 * forwarded to the station for grading.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeldableObject : WeldMetal
{
    [System.Serializable]
    public struct WeldNode
    {
        public bool IsSet;
        public Vector3 Position;
    }
    
    public WeldNode StartNode, EndNode;
    public List<Vector3> InterNodes;
    public List<float> InterNodeTime;
    public Dictionary<int, Vector3> WeldedPoints;
    public List<Vector3> SlagPoints;

    protected override void Start()
    {
        StartNode.IsSet = EndNode.IsSet = false;
        InterNodes = new List<Vector3>();
        InterNodeTime = new List<float>();
        WeldedPoints = new Dictionary<int, Vector3>();
        base.Start();
    }

    public override void Reset()
    {
        InterNodes = new List<Vector3>();
        InterNodeTime = new List<float>();
        WeldedPoints = new Dictionary<int, Vector3>();
        base.Reset();
    }

    protected override void InterNodeReset()
    {
        base.InterNodeReset();
        // After the base reset, the collections are replaced only when an attempt left inter nodes
        // or welded points.
        if (InterNodes.Count > 0)
        {
            Reset();
        }
        else if (WeldedPoints.Count > 0)
        {
            Reset();
        }
    }

    public override void StartAndEndReset()
    {
        base.StartAndEndReset();
        StartNode.IsSet = EndNode.IsSet = false;
        station.SetParticles();
        station.SlagParticles();
    }

    public void AddLineNode(Vector3 point)
    {
        // A cutter draws a line half as wide, 0.0075 against 0.015.
        station.path.startWidth = GetTool() == Weld.Tool.Cutter ? 0.0075f: 0.015f;
        // The new point goes in the second-to-last slot so the last one stays the cursor Weld
        // moves each frame.
        station.path.positionCount++;
        station.path.SetPosition(station.path.positionCount - 2, point + new Vector3(0, 0.001f, 0));
    }

    public void AddInterNode(Vector3 point)
    {
        InterNodes.Add(point);
        InterNodeTime.Add(Time.time);
    }

    public void TryLine()
    {
        station.CheckIfCorrect(WeldingLesson.Goal.Line);
    }
    
    public void TryPoints()
    {
        station.CheckIfCorrect(WeldingLesson.Goal.Point);
    }
    
    public bool TryPoint(Vector3 weldPoint, out int i)
    {
        // A point weld counts only if it ended within 0.1 of where it started; then the first
        // lesson point within 0.1 of it, converted from local to world space, gives the index.
        if (Vector3.Distance(StartNode.Position, weldPoint) < 0.1f)
        {
            for (i = 0; i < station.CurrentStep.points.Length; i++)
            {
                var point = station.CurrentStep.points[i];
                if (Vector3.Distance(transform.TransformPoint(point), weldPoint) < 0.1f)
                {
                    // Clears the start and end nodes so the next spot starts fresh.
                    StartAndEndReset();
                    return true;
                }
            }
        }

        i = -1;
        return false;
    }
    
    internal override bool CheckForWeldPoint(int i)
    {
        // False while the dictionary is null.
        return WeldedPoints is { } && WeldedPoints.ContainsKey(i);
    }

    public void AddSlag(Vector3 slagPoint)
    {
        SlagPoints.Add(slagPoint);
    }
}
