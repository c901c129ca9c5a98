/*
 * Finds a route between two transforms over the graph of Waypoint components under this object. On
 * first use it collects every child waypoint, inactive ones included, and chains their ResetCost
 * into one delegate so each search starts from reset costs. A search snaps both ends to their
 * nearest waypoints and runs a breadth-first search over outgoing links, storing depth in
 * CachedCost, then walks incoming links back by falling depth. The route is written into
 * cachedPath, one list that each call clears and refills and that the overloads return by
 * reference.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PathGenerator : MonoBehaviour
{
    /// <summary>
    /// Once set, the waypoint list and reset delegate are never rebuilt, so waypoints added later
    /// are not searched.
    /// </summary>
    private bool initialized = false;
    private System.Action ResetWaypointCosts = null;

    public PathSolution solution = PathSolution.LeftHandRule;
    public Transform from;
    public Transform to;
    public Waypoint startWaypoint;
    public Waypoint endWaypoint;

    public List<Waypoint> cachedPath = new List<Waypoint>();
    public List<Waypoint> Queue = new List<Waypoint>();
    private List<Waypoint> allWayPoints = new List<Waypoint>();
    private Vector3 endIntersection = Vector3.zero;

    private bool Init()
    {
        if (initialized) return false;

        allWayPoints = new List<Waypoint>(GetComponentsInChildren<Waypoint>(true));
        ResetWaypointCosts = null;

        foreach (Waypoint w in allWayPoints)
        {
            ResetWaypointCosts += w.ResetCost;
        }

        return initialized = true;
    }

    /// <summary>
    /// NaughtyAttributes shows this as an inspector button, so it runs on the from and to fields as
    /// they are set. Costs are reset first because both the search and the backtrack read
    /// CachedCost.
    /// </summary>
    [Button]
    public void GeneratePath()
    {
        Init();
        ResetWaypointCosts?.Invoke();
        cachedPath.Clear();

        Vector3 startIntersection = from.position;
        Vector3 endPoint = to.position;

        endWaypoint = CalcNearestIntersection(endPoint);
        // This is the point on the end waypoint's nearest link that lies closest to the target,
        // and the out overload returns it.
        endIntersection = endWaypoint.GetIntersection(endWaypoint.GetShortestIntersection(endPoint), endPoint);

        startWaypoint = CalcNearestIntersection(startIntersection);

        if (startWaypoint == endWaypoint)
        {
            cachedPath.Insert(0, startWaypoint);
            return;
        }

        Waypoint.Direction shortestIntersection = startWaypoint.GetShortestIntersection(startIntersection);
        // The search begins at the neighbour along the link nearest the From point, so the route
        // first follows that link.
        Waypoint currentStart = startWaypoint.GetDirectionOut(shortestIntersection);
        Waypoint currentEnd = null;

        Queue.Clear();
        Queue.Add(currentStart);

        // CachedCost holds the search depth: children of currentStart get 0 and every other child
        // one more than its parent; the backtrack below relies on exactly that numbering.
        // Stops once the end waypoint is dequeued or the queue empties; if it empties, currentEnd
        // is the last node dequeued, not endWaypoint.
        while (currentEnd != endWaypoint && Queue.Count > 0)
        {
            currentEnd = Queue[0];
            int childCost = currentEnd == currentStart ? 0 : currentEnd.CachedCost + 1;

            if (currentEnd.WestOut != null && !currentEnd.WestOut.Visited)
            {
                Queue.Add(currentEnd.WestOut);
                currentEnd.WestOut.CachedCost = childCost;
            }
            if (currentEnd.NorthOut != null && !currentEnd.NorthOut.Visited)
            {
                Queue.Add(currentEnd.NorthOut);
                currentEnd.NorthOut.CachedCost = childCost;
            }
            if (currentEnd.EastOut != null && !currentEnd.EastOut.Visited)
            {
                Queue.Add(currentEnd.EastOut);
                currentEnd.EastOut.CachedCost = childCost;
            }
            if (currentEnd.SouthOut != null && !currentEnd.SouthOut.Visited)
            {
                Queue.Add(currentEnd.SouthOut);
                currentEnd.SouthOut.CachedCost = childCost;
            }

            Queue.RemoveAt(0);
        }

        // Backtrack example: an end with CachedCost 2 finds an in-neighbour with cost 1, then one
        // with cost 0. Prepending currentStart and startWaypoint gives startWaypoint,
        // currentStart, cost 0, cost 1, end. Ties between in-neighbours resolve in the order
        // North, South, East, West.
        cachedPath.Insert(0, currentEnd);

        for (int i = currentEnd.CachedCost; i > 0; i--)
        {
            if (currentEnd.NorthIn != null && currentEnd.NorthIn.CachedCost == i - 1)
            {
                currentEnd = currentEnd.NorthIn;
                cachedPath.Insert(0, currentEnd);
            }
            else if (currentEnd.SouthIn != null && currentEnd.SouthIn.CachedCost == i - 1)
            {
                currentEnd = currentEnd.SouthIn;
                cachedPath.Insert(0, currentEnd);
            }
            else if (currentEnd.EastIn != null && currentEnd.EastIn.CachedCost == i - 1)
            {
                currentEnd = currentEnd.EastIn;
                cachedPath.Insert(0, currentEnd);
            }
            else if (currentEnd.WestIn != null && currentEnd.WestIn.CachedCost == i - 1)
            {
                currentEnd = currentEnd.WestIn;
                cachedPath.Insert(0, currentEnd);
            }
        }

        cachedPath.Insert(0, currentStart);
        cachedPath.Insert(0, startWaypoint);
    }

    /// <summary>
    /// Linear scan of the list Init filled. The strict &lt; keeps the earliest waypoint on ties,
    /// and null comes back while that list is empty, as it is before the first GeneratePath.
    /// </summary>
    public Waypoint CalcNearestIntersection(Vector3 intersector)
    {
        float distance = Mathf.Infinity;

        Waypoint intersection = null;
        foreach (Waypoint w in allWayPoints)
        {
            float currentDistance = w.GetShortestIntersectionDistance(intersector);
            if (currentDistance < distance)
            {
                distance = currentDistance;
                intersection = w;
                w.GetShortestIntersection(intersector);
            }
        }

        return intersection;
    }

    #region Getters
    /// <summary>
    /// Returns the shared cachedPath itself, so a caller that keeps it sees it cleared and refilled
    /// by the next search.
    /// </summary>
    public List<Waypoint> GeneratePath(Transform from, Transform to)
    {
        this.from = from;
        this.to = to;

        GeneratePath();
        return cachedPath;
    }
    public List<Waypoint> GeneratePath(Transform from, Transform to, out Vector3 endIntersection)
    {
        GeneratePath(from, to);

        endIntersection = this.endIntersection;
        return cachedPath;
    }
    #endregion

    public enum PathSolution
    {
        RightHandRule,
        LeftHandRule,
    }
}
