/*
 * Represents a node in a path network where each waypoint has an outgoing and an incoming link on
 * each of the four compass sides. The public setters keep every link paired with the opposite-side
 * link on the neighbour. The generic Get/SetDirection calls route by Direction and Channel to
 * those properties. A cost that can be written once per search, plus a visited flag, hold
 * per-search bookkeeping until ResetCost clears them. The intersection queries test a point
 * against every outgoing segment and cache the results for the last point, so repeated queries
 * with the same point reuse them.
 */
using System;
using SolreTix;
using UnityEngine;
using Color = UnityEngine.Color;
using Vector3 = UnityEngine.Vector3;

public class Waypoint : MonoBehaviour
{
    public enum Channel
    {
        In, Out
    }
    public enum Direction
    {
        North, South, East, West, None
    }
    /// <summary>
    /// Zero times infinity gives NaN in each component, and Unity's Vector3 equality is false
    /// against NaN, so the first query with any point always recomputes.
    /// </summary>
    private Vector3 cachedIntersector = Vector3.zero * float.PositiveInfinity;

    private Direction cachedDirection = Direction.None;
    /// <summary>
    /// Distance from the last queried point to the nearest outgoing segment's intersection; it
    /// stays infinite when the waypoint has no outgoing links.
    /// </summary>
    public float cachedShortestDistance = float.PositiveInfinity;
    private Vector3 cachedIntersectionNorth = Vector3.zero;
    private Vector3 cachedIntersectionSouth = Vector3.zero;
    private Vector3 cachedIntersectionEast = Vector3.zero;
    private Vector3 cachedIntersectionWest = Vector3.zero;
    
    /// <summary>
    /// Per-side t0 values written by MathExtensions.GetIntersection for the last queried point;
    /// each starts infinite until its side has an outgoing link.
    /// </summary>
    private float t0north = float.PositiveInfinity;
    private float t0south = float.PositiveInfinity;
    private float t0east = float.PositiveInfinity;
    private float t0west = float.PositiveInfinity;
    
    /// <summary>
    /// These serialized backing fields can be wired in the inspector, which assigns them directly
    /// without the pairing done by the property setters. The setters write the neighbour's backing
    /// field directly, so they never recurse.
    /// </summary>
    [SerializeField] private Waypoint northOut;
    [SerializeField] private Waypoint northIn;
    [SerializeField] private Waypoint southOut;
    [SerializeField] private Waypoint southIn;
    [SerializeField] private Waypoint eastOut;
    [SerializeField] private Waypoint eastIn;
    [SerializeField] private Waypoint westOut;
    [SerializeField] private Waypoint westIn;

    /// <summary>
    /// Setting NorthOut first clears the southIn link of the previous north neighbour, then points
    /// the new neighbour's southIn back at this waypoint. Example: a.NorthOut = b leaves b.SouthIn
    /// == a. A later a.NorthOut = c sets b's southIn to null and c's southIn to a. Assigning null
    /// only clears the old neighbour.
    /// </summary>
    public Waypoint NorthOut
    {
        get => northOut;
        set
        {
            if (northOut != null && northOut.southIn != null)
            {
                northOut.southIn = null;
            }
            northOut = value;
            if (northOut)
            {
                northOut.southIn = this;
            }
        }
    }
    /// <summary>
    /// The other seven setters follow the same pattern. An Out link pairs with the In link on the
    /// opposite side of the neighbour, and an In link pairs with the neighbour's opposite Out link.
    /// </summary>
    public Waypoint NorthIn
    {
        get => northIn;
        set
        {
            if (northIn && northIn.southOut)
            {
                northIn.southOut = null;
            }
            northIn = value;
            if (northIn)
            {
                northIn.southOut = this;
            }
        }
    }

    public Waypoint SouthOut
    {
        get => southOut;
        set
        {
            if (southOut && southOut.northIn)
            {
                southOut.northIn = null;
            }
            southOut = value;
            if (southOut)
            {
                southOut.northIn = this;
            }
        }
    }
    public Waypoint SouthIn
    {
        get => southIn;
        set
        {
            if (southIn && southIn.northOut)
            {
                southIn.northOut = null;
            }
            southIn = value;
            if (southIn)
            {
                southIn.northOut = this;
            }
        }
    }
    public Waypoint EastOut
    {
        get => eastOut;
        set
        {
            if (eastOut && eastOut.westIn)
            {
                eastOut.westIn = null;
            }
            eastOut = value;
            if (eastOut)
            {
                eastOut.westIn = this;
            }
        }
    }
    public Waypoint EastIn
    {
        get => eastIn;
        set
        {
            if (eastIn && eastIn.westOut)
            {
                eastIn.westOut = null;
            }
            eastIn = value;
            if (eastIn)
            {
                eastIn.westOut = this;
            }
        }
    }
    public Waypoint WestOut
    {
        get => westOut;
        set
        {
            if (westOut && westOut.eastIn)
            {
                westOut.eastIn = null;
            }
            westOut = value;
            if (westOut)
            {
                westOut.eastIn = this;
            }
        }
    }
    public Waypoint WestIn
    {
        get => westIn;
        set
        {
            if (westIn && westIn.eastOut)
            {
                westIn.eastOut = null;
            }
            westIn = value;
            if (westIn)
            {
                westIn.eastOut = this;
            }
        }
    }

    /// <summary>
    /// Channel.In reads the incoming links; any other channel value falls through to the outgoing
    /// ones.
    /// </summary>
    public Waypoint GetDirection(Direction direction, Channel channel)
    {
        return channel switch
        {
            Channel.In => GetDirectionIn(direction),
            _ => GetDirectionOut(direction)
        };
    }

    /// <summary>
    /// Direction.None yields null here and in GetDirectionIn, so a caller sees it the same way as a
    /// missing neighbour.
    /// </summary>
    public Waypoint GetDirectionOut(Direction direction)
    {
        return direction switch
        {
            Direction.North => NorthOut,
            Direction.South => SouthOut,
            Direction.East => EastOut,
            Direction.West => WestOut,
            _ => null
        };
    }
    public Waypoint GetDirectionIn(Direction direction)
    {
        return direction switch
        {
            Direction.North => NorthIn,
            Direction.South => SouthIn,
            Direction.East => EastIn,
            Direction.West => WestIn,
            _ => null
        };
    }

    /// <summary>
    /// Assignments go through the pairing setters; Direction.None matches no case and leaves every
    /// link unchanged.
    /// </summary>
    public void SetDirection(Direction direction, Channel channel, Waypoint waypoint)
    {
        switch (channel)
        {
            case Channel.In:
                SetDirectionIn(direction, waypoint);
                break;
            case Channel.Out:
                SetDirectionOut(direction, waypoint);
                break;
        }
    }

    public void SetDirectionOut(Direction direction, Waypoint waypoint)
    {
        switch (direction)
        {
            case Direction.North:
                NorthOut = waypoint;
                break;
            case Direction.South:
                SouthOut = waypoint;
                break;
            case Direction.East:
                EastOut = waypoint;
                break;
            case Direction.West:
                WestOut = waypoint;
                break;
        }
    }

    public void SetDirectionIn(Direction direction, Waypoint waypoint)
    {
        switch (direction)
        {
            case Direction.North:
                NorthIn = waypoint;
                break;
            case Direction.South:
                SouthIn = waypoint;
                break;
            case Direction.East:
                EastIn = waypoint;
                break;
            case Direction.West:
                WestIn = waypoint;
                break;
        }
    }

    public Vector3 Position => transform.position;

    private bool visited;
    private int cachedCost;

    /// <summary>
    /// The cost can be written only once per search: the first assignment sets it and marks the
    /// waypoint visited, and later assignments are ignored until ResetCost. Example: setting 5 then
    /// 3 leaves CachedCost at 5.
    /// </summary>
    public int CachedCost
    {
        get => cachedCost;
        set
        {
            if (visited) return;
            visited = true;
            cachedCost = value;
        }
    }

    public bool Visited => visited;

    /// <summary>
    /// Each waypoint needs this before a new search, otherwise the cost from the previous search
    /// stays locked in.
    /// </summary>
    public void ResetCost()
    {
        cachedCost = 0;
        visited = false;
    }

    /// <summary>
    /// Refreshes the cache for a new point, then returns the stored t0 for the requested side;
    /// Direction.None throws.
    /// </summary>
    public float GetT0(Direction direction, Vector3 intersector)
    {
        if (intersector != cachedIntersector || direction != cachedDirection)
        {
            UpdateIntersections(intersector);
        }
        return direction switch
        {
            Direction.North => t0north,
            Direction.South => t0south,
            Direction.East => t0east,
            Direction.West => t0west,
            _ => throw new ArgumentException("direction cannot be none", "direction")
        };
    }
    
    /// <summary>
    /// Calculate the intersection points from all sides
    /// </summary>
    private void UpdateIntersections(Vector3 intersector)
    {
        // The comparison uses Unity's approximate Vector3 equality, so a point within a tiny
        // distance of the cached one reuses the previous results.
        if (intersector == cachedIntersector) return;
        float shortestDistance = float.PositiveInfinity;
        // Each outgoing link defines a segment from this waypoint to its neighbour, and the side
        // whose intersection lies closest to the point wins. Example: a north intersection 2 units
        // away and an east one 1.5 away pick East. Only a strictly smaller distance replaces the
        // current winner, so ties keep the earlier side in North, South, East, West order.
        if (NorthOut)
        {
            cachedIntersectionNorth = MathExtensions.GetIntersection(LineType.Segment, Position, NorthOut.Position, intersector, out t0north);
            float distance = (cachedIntersectionNorth - intersector).magnitude;
            if (distance < shortestDistance)
            {
                shortestDistance = distance;
                cachedDirection = Direction.North;
            }
        }
        if (SouthOut)
        {
            cachedIntersectionSouth = MathExtensions.GetIntersection(LineType.Segment, Position, SouthOut.Position, intersector, out t0south);
            float distance = (cachedIntersectionSouth - intersector).magnitude;
            if (distance < shortestDistance)
            {
                shortestDistance = distance;
                cachedDirection = Direction.South;
            }
        }
        if (EastOut)
        {
            cachedIntersectionEast = MathExtensions.GetIntersection(LineType.Segment, Position, EastOut.Position, intersector, out t0east);
            float distance = (cachedIntersectionEast - intersector).magnitude;
            if (distance < shortestDistance)
            {
                shortestDistance = distance;
                cachedDirection = Direction.East;
            }
        }
        if (WestOut)
        {
            cachedIntersectionWest = MathExtensions.GetIntersection(LineType.Segment, Position, WestOut.Position, intersector, out t0west);
            float distance = (cachedIntersectionWest - intersector).magnitude;
            if (distance < shortestDistance)
            {
                shortestDistance = distance;
                cachedDirection = Direction.West;
            }
        }

        // The point is stored last because it is the key for every result cached above.
        cachedShortestDistance = shortestDistance;
        cachedIntersector = intersector;
    }

    /// <summary>
    /// Returns infinity when no outgoing link exists.
    /// </summary>
    public float GetShortestIntersectionDistance(Vector3 intersector)
    {
        if (intersector != cachedIntersector)
        {
            UpdateIntersections(intersector);
        }

        return cachedShortestDistance;
    }
    
    /// <summary>
    /// Gives the side whose segment intersection lies nearest the point, as chosen in
    /// UpdateIntersections.
    /// </summary>
    public Direction GetShortestIntersection(Vector3 intersector)
    {
        if (intersector == cachedIntersector) return cachedDirection;
        
        UpdateIntersections(intersector);
        return cachedDirection;
    }

    /// <summary>
    /// Returns the cached intersection point for one side; Direction.None throws.
    /// </summary>
    public Vector3 GetIntersection(Direction direction, Vector3 intersector)
    {
        if (intersector != cachedIntersector) UpdateIntersections(intersector);
        return direction switch
        {
            Direction.North => cachedIntersectionNorth,
            Direction.South => cachedIntersectionSouth,
            Direction.East => cachedIntersectionEast,
            Direction.West => cachedIntersectionWest,
            _ => throw new ArgumentException("direction cannot be none", "direction")
        };
    }

    /// <summary>
    /// Counts only outgoing links, and two or more make an intersection. A pass-through with north
    /// and south out-links therefore counts as one.
    /// </summary>
    public bool IsIntersection
    {
        get{
            int connections = 0;
            if (NorthOut) connections += 1;
            if (SouthOut) connections += 1;
            if (EastOut) connections += 1;
            if (WestOut) connections += 1;
            return connections > 1;
        }
    }

    /// <summary>
    /// True only when no outgoing link is set; incoming links are ignored.
    /// </summary>
    public bool IsDeadEnd
    {
        get{
            int connections = 0;
            if (NorthOut) connections += 1;
            if (SouthOut) connections += 1;
            if (EastOut) connections += 1;
            if (WestOut) connections += 1;
            return connections < 1;
        }
    }
    
    private void OnDrawGizmos()
    {
    }
}
