using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A route from the location that holds it to another location. As a neighbor it is one direct
/// leg; in ShortestPaths its subRoutes are the legs, in order, that make up the shortest way there.
/// </summary>
[Serializable]
public class SLRoute
{
    public SLLocation location;
    public bool directConn;
    public double travelDistance;
    [NonSerialized] public bool finished;
    [NonSerialized] public List<SLRoute> subRoutes = new List<SLRoute>();

    public SLRoute(SLLocation location_, bool directConn_, double travelDistance_)
    {
        location = location_;
        directConn = directConn_;
        travelDistance = travelDistance_;
    }

    /// <summary>
    /// Sets travelDistance to the distance between the owning location and this route's location.
    /// </summary>
    public void GetDistance(SLLocation from)
    {
        travelDistance = Vector3.Distance(from.transform.position, location.transform.position);
    }
}
