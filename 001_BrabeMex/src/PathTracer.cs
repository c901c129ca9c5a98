/*
 * Draws the route from the From transform to this object along the waypoint graph and tracks
 * whether From stays near it. On enable it asks the PathGenerator for a route, searched backwards
 * when invertPath is set. It lays out points as two helpers for From's position and its
 * projection, then the waypoint transforms, then a helper at the end for the snapped point near
 * this object. Each Update re-projects From onto the nearest waypoint link, trims or refills path
 * so it starts there, and hands it to drawnLine. Moving past one unit from that projection pauses
 * or resumes the current GameTask's incorrect time.
 */
using SolreTix;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class PathTracer : MonoBehaviour
{
    #region Hidden Vars

    public List<Transform> path = new List<Transform>();

    /// <summary>
    /// Holds the generator's cachedPath list itself, so the reverse and insert in OnEnable also
    /// change that list.
    /// </summary>
    private List<Waypoint> waypoints = new List<Waypoint>();

    [SerializeField] private List<Transform> points = new List<Transform>();

    #endregion Hidden Vars

    #region Variable Declarations

    // Configurables
    public bool invertPath = false; // If the paths are inverted

    public PathGenerator pathGenerator;
    public Transform From;

    public Transform To
    {
        get { return this.transform; }
    }

    public DrawnLine drawnLine;

    private bool onTrack = true;

    #endregion Variable Declarations

    #region SETUPS
    private Transform startPoint; // Start point of the path.
    private Transform startIntersection; // Intersection we are on.
    private Transform endIntersection; // Destination intersection of the path.
    [SerializeField] private AssigmentManager assigmentManager;
    #endregion SETUPS

    private void Awake()
    {
        // Set started Index transform
        startPoint = new GameObject("StartPoint").transform;
        startPoint.parent = this.transform;

        startIntersection = new GameObject("StartIntersection").transform;
        startIntersection.parent = this.transform;

        // Set destination Index transform
        endIntersection = new GameObject("EndIntersection").transform;
        endIntersection.parent = this.transform;

        // Default Inits
        
        points.Add(startPoint);

        points.Add(startIntersection);

        points.Add(endIntersection);
    }

    private void OnEnable()
    {
        // Added on every enable, as OnDisable removes it.
        assigmentManager.OnTaskComplete.AddListener(OnTaskComplete);

        Vector3 endIntersection = Vector3.zero;
        if (invertPath)
        {
            waypoints = pathGenerator.GeneratePath(To, From, out endIntersection);
        }
        else
        {
            waypoints = pathGenerator.GeneratePath(From, To, out endIntersection);
        }

        // Both branches put the marker on the route point nearest this object, because before
        // reversing, waypoints[0] of the backwards search is the waypoint nearest this object.
        this.endIntersection.position = invertPath ? waypoints[0].GetIntersection(waypoints[0].GetShortestIntersection(To.position), To.position) : endIntersection;

        //Input reset and inverter
        if (invertPath)
        {
            waypoints.Reverse();

            waypoints.Insert(waypoints.Count - 1, waypoints[waypoints.Count - 1].GetDirectionOut(waypoints[waypoints.Count - 1].GetShortestIntersection(To.position)));
        }

        //Memory reset
        for (int i = points.Count - 2; i >= 2; i--)
        {
            points.RemoveAt(i);
        }

        // Adds waypoints.Count - 1 transforms before the end helper, skipping the first waypoint
        // when not inverted and the last when inverted. For example, 5 waypoints, not inverted,
        // add indices 1 to 4, giving 7 points.
        int index = invertPath ? 0 : 1;
        while (points.Count < waypoints.Count + 2)
        {
            points.Insert(points.Count - 1, waypoints[index].transform);

            index++;
        }

        // A copy, so Update can trim it without losing points.
        path = points.ToList();

        prevStartIndex = 0;

        drawnLine.enabled = true;

    }

    private void OnDisable()
    {
        Debug.Log("Disabled", this);
        assigmentManager.OnTaskComplete.RemoveListener(OnTaskComplete);
        drawnLine.enabled = false;
    }

    private int prevStartIndex;
    private void Update()
    {
        Vector3 startPoint = From.position; // The point the tracer starts from
        int index = CalcNearestIndex(startPoint); // This will calculate which waypoints we are on, start and end.

        Waypoint testWaypoint = waypoints[index];
        Waypoint.Direction intersection = testWaypoint.GetShortestIntersection(startPoint);
        float t = testWaypoint.GetT0(intersection, startPoint);
        Vector3 intersectionPoint = MathExtensions.CalcIntersection(testWaypoint.Position, testWaypoint.GetDirectionOut(intersection).Position - testWaypoint.Position, t);

        // The size the drawn path should have: the two helpers plus the points from 2 + index
        // onward. For example, 7 points at index 2 give 5.
        int startCount = points.Count - index;

        this.startPoint.position = startPoint;
        startIntersection.position = intersectionPoint;

        // Makes sure the path is correct by adding or removing points.
        if (startCount > path.Count)
        {
            int i = invertPath ? 1 : 2;
            // Refills when From moves back. For example, not inverted, with 7 points, a path of 5
            // and index now 1, points[3] goes in at slot 2.
            while(path.Count < startCount)
            {
                path.Insert(i, points[index+i]);
                i++;
            }
        }
        if (startCount < path.Count)
        {
            while(path.Count > startCount)
            {
                // Removing at 2 drops the earliest waypoint and keeps both helpers; for example,
                // [sp, si, p2..p6] cut to 5 keeps p4 to p6.
                path.RemoveAt(2);
            }
        }

        drawnLine.points = path;

        bool isOnTrack = (startPoint - intersectionPoint).magnitude < 1f;

        // Only changes of state act, so the task is told once per crossing and incorrect time runs
        // only while off track.
        if (isOnTrack && !onTrack)
        {
            onTrack = true;
            GameTask currentTask = assigmentManager.CurrentTask;
            if(currentTask != null)
                currentTask.PauseIncorrectTime?.Invoke(currentTask);
            Debug.Log("Call On Track: " + Time.deltaTime);
        }
        else if(!isOnTrack && onTrack)
        {
            Debug.Log("Call Off Track: " + Time.deltaTime);
            onTrack = false;
            
            GameTask currentTask = assigmentManager.CurrentTask;
            if(currentTask != null)
                currentTask.ResumeIncorrectTime?.Invoke(currentTask);
        }
    }


    private void OnTaskComplete()
    {
        // A task completed while off track restarts incorrect time on whatever task is current
        // when the event fires.
        if (!onTrack)
        {
            GameTask currentTask = assigmentManager.CurrentTask;
            if(currentTask != null)
                currentTask.ResumeIncorrectTime?.Invoke(currentTask);
        }
    }

    /// <summary>
    /// Ties keep the lowest index, and an empty list gives 0.
    /// </summary>
    public int CalcNearestIndex(Vector3 intersector)
    {
        float distance = Mathf.Infinity;

        int intersectionIndex = 0;
        for (int i = 0; i < waypoints.Count; i++)
        {
            float currentDistance = waypoints[i].GetShortestIntersectionDistance(intersector);
            if (currentDistance < distance)
            {
                distance = currentDistance;
                intersectionIndex = i;
            }
        }

        return intersectionIndex;
    }
}
