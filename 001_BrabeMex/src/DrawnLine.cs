using System;
using System.Collections.Generic;
using UnityEngine;
using SolreTix;
using UnityEngine.InputSystem;
/// <summary>
/// Reveals a polyline through points by progress, with a marker at the growing tip.
/// </summary>
public class DrawnLine : MonoBehaviour
{
    public List<Transform> points; // List of points defining the line path
    public float[] distances; // Distances between consecutive points
    public Vector3 offset = Vector3.zero; // Offset applied to the drawn line

    Transform temp; // Temporary transform for animating the line
    public LineRenderer lineRenderer; // LineRenderer component for drawing the line

    float length; // Total length of the line
    float currentDistance; // Current distance along the line based on progress
    [SerializeField][Range(0, 1)] float progress; // Progress value for animating the line (0 to 1)

    public GameObject EndPoint; // GameObject representing the end point of the line
    [SerializeField] float drawSpeed = 1;
    [SerializeField] bool drawLineOnEnable;
    [SerializeField] bool resetProgressOnDisable;
    [SerializeField] bool tileTexture;
    float normal; // Normalized position between the two nearest points
    public float Progress
    {
        set
        {
            // Setting this redraws at once; otherwise the line is redrawn after every input
            // update.
            progress = value; // Update the progress value
            Evaluate(); // Recalculate the line based on the new progress
        }
    }
    void Start()
    {
    }

    void Evaluate()
    {
        // Cumulative distance from points[0], with distances[0] staying 0. Example: segments of 3
        // and 4 give {0, 3, 7} and length 7.
        distances = new float[points.Count];
        length = 0;

        for (int i = 1; i < points.Count; i++)// calculate the distances between each point
        {
            float distance = (points[i].position - points[i - 1].position).magnitude; // get the distance between the current segment
            distances[i] = distance + length; // add it to distances
            length += distance; // add it to the total length
        }
        currentDistance = progress * length;
        // This needs at least two points.
        float[] tempDistances = new float[distances.Length-1]; // temp distance excluding the start which is always 0
        Array.Copy(distances, 1, tempDistances, 0, distances.Length - 1);

        // The search runs on cumulative segment ends, and +1 turns the result into the index of
        // the segment's start point. Example: distance 5 on {0, 3, 7} gives 1, so the tip sits
        // halfway from points[1] to points[2].
        int closestNeigbor = NearestNeigbors(currentDistance, tempDistances) + 1;
        // At progress 1 the search lands on the last point. Clamping keeps the tip on the last
        // segment so index + 1 stays valid.
        if (closestNeigbor > points.Count - 2) closestNeigbor = points.Count - 2;
        try
        {
            normal = currentDistance.NormalizeBetween(distances[closestNeigbor], distances[closestNeigbor + 1]);
        }
        catch
        {
            return;
        }
        Vector3 newPosition = Vector3.zero;
        // Coincident points take the start point directly instead of interpolating across a
        // zero-length segment.
        if (points[closestNeigbor].position == points[closestNeigbor + 1].position)
            newPosition = points[closestNeigbor].position;
        else
            newPosition = Vector3.Lerp(points[closestNeigbor].position, points[closestNeigbor + 1].position, normal);
        temp.position = newPosition;
        temp.forward = -transform.forward;

        DrawPoints(closestNeigbor + 1);
    }

    /// <summary>
    /// Binary search over an ascending array. It returns an exact match's index, otherwise the last
    /// entry below value, or -1 when value is below the first entry.
    /// </summary>
    int NearestNeigbors(float value, float[] distances)
    {
        int leftIndex = 0;
        int rightIndex = distances.Length - 1;
        int middleIndex = 0;

        while (leftIndex <= rightIndex)
        {
            middleIndex = (leftIndex + rightIndex) / 2;

            int comparison = value.CompareTo(distances[middleIndex]);

            if (comparison == 0)
                return middleIndex;

            if (comparison < 0)
                rightIndex = middleIndex - 1;
            else
                leftIndex = middleIndex + 1;
        }

        middleIndex = rightIndex;

        if (middleIndex >= distances.Length)
            return leftIndex;

        return rightIndex;
    }

    void OnEnable()
    {
        // Evaluation follows the Input System update, so positions read reflect that update's
        // input.
        InputSystem.onAfterUpdate += InputSystem_onAfterUpdate;

        if (lineRenderer == null)
        {
            lineRenderer = GetComponent<LineRenderer>();
        }
        // The marker is made once and reused, as a copy of EndPoint or as an empty object.
        if (!temp)
        {
            if (!EndPoint)
            {
                temp = new GameObject("Temp").transform; // Create a temporary transform
            }
            else
            {
                temp = Instantiate(EndPoint).transform; // Instantiate the end point GameObject as the temporary transform
                temp.gameObject.SetActive(true); // Activate the temporary transform
            }
        }
        // Until the first evaluation, only the start point is shown.
        lineRenderer.positionCount = 1; // Set the initial position count for the line renderer
        lineRenderer.SetPosition(0, points[0].position); // Set the first position of the line renderer
        temp.gameObject.SetActive(true); // Activate the temporary transform

        if (drawLineOnEnable || resetProgressOnDisable)
        {
            progress = 0;
        }
    }

    void InputSystem_onAfterUpdate()
    {
        Evaluate();

        if (drawLineOnEnable)
        {
            if (progress < 1)
            {
                // This advances drawSpeed per second; drawSpeed 1 draws the whole line in one
                // second. Evaluate ran first, so the drawn state trails by one update.
                progress = (Mathf.Clamp01(progress + (drawSpeed * Time.deltaTime))); // Increase the progress value over time
            }
        }
        if (tileTexture)
        {
            // These changes go on the shared material, so every renderer using it scrolls and
            // pulses too.
            lineRenderer.sharedMaterial.SetTextureOffset("_BaseMap", new Vector2(-Time.time, 0)); // set the texture offset
            Color color = lineRenderer.sharedMaterial.color;
            // Alpha swings between 0.5 and 1.5.
            color.a = Mathf.Sin(Time.time * 5) * 0.5f + 1; // change the alpha

            lineRenderer.sharedMaterial.color = color;
        }
    }

    void OnDisable()
    {
        InputSystem.onAfterUpdate -= InputSystem_onAfterUpdate;

        lineRenderer.positionCount = 0; // Clear the line renderer positions
        if (temp) temp.gameObject.SetActive(false); // Deactivate the temporary transform

        if (drawLineOnEnable)
        {
            progress = 0;
        }
    }

    /// <summary>
    /// Draws the segment start points plus the tip. A point within half the line width of the next
    /// is skipped, and inc shifts the later writes back by one per skip.
    /// </summary>
    void DrawPoints(int numToDraw) // clears the line renderer and draws the points
    {
        if (lineRenderer.positionCount != numToDraw + 1)
        {
            lineRenderer.positionCount = numToDraw + 1;
        }
        int inc = 0;
        for (int i = 0; i < numToDraw; i++)
        {
            if (i + 1 < numToDraw)
                if ((points[i + 1].position - points[i].position).magnitude < lineRenderer.widthMultiplier * .5f) // if the next one is close dont render it
                {
                    inc++;
                    lineRenderer.positionCount--;
                    continue;
                }
            lineRenderer.SetPosition(i - inc, points[i].position + offset);
        }

        // The tip is only drawn when it is more than half the line width from the drawn path;
        // otherwise the slot reserved for it is dropped.
        if ((temp.position - points[numToDraw - inc - 1].position).magnitude > lineRenderer.widthMultiplier * .5f) // draw final point if far enough away
        {
            lineRenderer.SetPosition(numToDraw - inc, temp.position + offset);
        }
        else
        {
            lineRenderer.positionCount--; // otherwise we dont need the final point
        }
    }
}
