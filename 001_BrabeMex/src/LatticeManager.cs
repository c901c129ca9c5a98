/*
 * Models a cube of gridSize points per side that is centred on this object and turns with it, and
 * answers queries about it: snapping a world position to the nearest point, listing the axis
 * directions that stay inside the cube, and testing whether a position sits on a point. Every
 * query moves the position into lattice-local coordinates by subtracting the cached corner origin
 * and undoing the current rotation, then works in units of gridSpacing. Awake fills the cache, and
 * Update refreshes it and raises OnLatticeTransformChanged whenever position or rotation changes.
 * Object scale plays no part in the math.
 */
using UnityEngine;
using System.Collections.Generic;

public class LatticeManager : MonoBehaviour
{
    [Header("Lattice Configuration")]
    [Tooltip("Size of the lattice cube (number of grid points per side)")]
    public int gridSize = 5;
    [Tooltip("Spacing between lattice points")]
    public float gridSpacing = 1f;
    [Header("Debug")]
    public bool showDebugGizmos = true;
    /// <summary>
    /// World position of lattice point (0,0,0), one corner of the cube; with gridSize 5 and
    /// gridSpacing 1 it lies at position minus rotation*(2,2,2).
    /// </summary>
    private Vector3 latticeOrigin;
    /// <summary>
    /// Edge length in world units and the upper clamp for local coordinates; gridSize 5 and spacing
    /// 1 give 4.
    /// </summary>
    private float latticeSize;
    /// <summary>
    /// Pose at the last refresh, compared in Update to detect movement.
    /// </summary>
    private Vector3 lastPosition;
    private Quaternion lastRotation;

    public delegate void LatticeTransformChanged();
    /// <summary>
    /// Raised only from Update after the cache is refreshed, not from Awake.
    /// </summary>
    public event LatticeTransformChanged OnLatticeTransformChanged;

    void Awake()
    {
        // Fills the cache before other scripts' Start methods can query the lattice.
        UpdateLatticeTransform();
    }

    // Update is called once per frame
    void Update()
    {
        // Check if transform has changed
        if (transform.position != lastPosition || transform.rotation != lastRotation)
        {
            // The refresh runs before the event so handlers already see the new origin.
            UpdateLatticeTransform();
            OnLatticeTransformChanged?.Invoke();
        }
    }
    
    private void UpdateLatticeTransform()
    {
        lastPosition = transform.position;
        lastRotation = transform.rotation;
        // Centre minus the rotated half-diagonal of the cube.
        latticeOrigin = transform.position - (transform.rotation * Vector3.one * ((gridSize - 1) * gridSpacing) * 0.5f);
        latticeSize = (gridSize - 1) * gridSpacing;
    }

    /// <summary>
    /// Rounds each local coordinate to a multiple of gridSpacing, then clamps it to [0,
    /// latticeSize], so positions outside the cube snap to a boundary point; with spacing 1 and
    /// size 4, local (2.4, -1, 5.6) becomes (2, 0, 4).
    /// </summary>
    public Vector3 GetNearestLatticePoint(Vector3 position)
    {
        Vector3 localPos = Quaternion.Inverse(transform.rotation) * (position - latticeOrigin);
        
        float x = Mathf.Round(localPos.x / gridSpacing) * gridSpacing;
        float y = Mathf.Round(localPos.y / gridSpacing) * gridSpacing;
        float z = Mathf.Round(localPos.z / gridSpacing) * gridSpacing;
        
        // Clamp values to the lattice boundaries
        x = Mathf.Clamp(x, 0, latticeSize);
        y = Mathf.Clamp(y, 0, latticeSize);
        z = Mathf.Clamp(z, 0, latticeSize);
        
        // Transform back to world space
        return latticeOrigin + (transform.rotation * new Vector3(x, y, z));
    }

    /// <summary>
    /// Rounds the position to integer indices and returns world-space unit directions for each
    /// neighbouring point that exists, in the order +x, -x, +z, -z, +y, -y. A corner gets 3
    /// directions and an interior point gets 6. Indices are not clamped, so at x = -2 only +x is
    /// offered.
    /// </summary>
    public Vector3[] GetValidDirections(Vector3 currentPosition)
    {
        Vector3 localPos = Quaternion.Inverse(transform.rotation) * (currentPosition - latticeOrigin);
        int x = Mathf.RoundToInt(localPos.x / gridSpacing);
        int y = Mathf.RoundToInt(localPos.y / gridSpacing);
        int z = Mathf.RoundToInt(localPos.z / gridSpacing);
        
        // A new list is allocated on every call; GetValidDirectionsNonAlloc writes into a caller
        // buffer instead.
        List<Vector3> validDirections = new List<Vector3>();

        // Check each direction and add to list if valid
        if (x < gridSize - 1) validDirections.Add(transform.rotation * Vector3.right);
        if (x > 0) validDirections.Add(transform.rotation * Vector3.left);
        if (z < gridSize - 1) validDirections.Add(transform.rotation * Vector3.forward);
        if (z > 0) validDirections.Add(transform.rotation * Vector3.back);
        if (y < gridSize - 1) validDirections.Add(transform.rotation * Vector3.up);
        if (y > 0) validDirections.Add(transform.rotation * Vector3.down);

        return validDirections.ToArray();
    }

    /// <summary>
    /// True when every local coordinate lies within 0.05 grid units of a whole number; with spacing
    /// 2, local x 4.08 gives 2.04 and passes. Bounds are not checked, so points past the cube edge
    /// also count.
    /// </summary>
    public bool IsAtIntersection(Vector3 position)
    {
        Vector3 localPos = Quaternion.Inverse(transform.rotation) * (position - latticeOrigin);
        float x = localPos.x / gridSpacing;
        float y = localPos.y / gridSpacing;
        float z = localPos.z / gridSpacing;
        
        // Check if position is near an intersection point (within small tolerance)
        bool xNearInt = Mathf.Abs(x - Mathf.Round(x)) < 0.05f;
        bool yNearInt = Mathf.Abs(y - Mathf.Round(y)) < 0.05f;
        bool zNearInt = Mathf.Abs(z - Mathf.Round(z)) < 0.05f;
        
        return xNearInt && yNearInt && zNearInt;
    }

    /// <summary>
    /// True only when every index lies in 0..gridSize-1.
    /// </summary>
    private bool IsValidGridPoint(int x, int y, int z)
    {
        // Check bounds
        if (x < 0 || x >= gridSize ||
            y < 0 || y >= gridSize ||
            z < 0 || z >= gridSize)
            return false;

        return true;
    }

    /// <summary>
    /// Performs the same round and clamp as GetNearestLatticePoint against the current origin and
    /// rotation.
    /// </summary>
    public Vector3 GetTransformedPosition(Vector3 oldPosition)
    {
        Vector3 localPos = Quaternion.Inverse(transform.rotation) * (oldPosition - latticeOrigin);
        
        float x = Mathf.Round(localPos.x / gridSpacing) * gridSpacing;
        float y = Mathf.Round(localPos.y / gridSpacing) * gridSpacing;
        float z = Mathf.Round(localPos.z / gridSpacing) * gridSpacing;
        
        // Clamp values to the lattice boundaries
        x = Mathf.Clamp(x, 0, latticeSize);
        y = Mathf.Clamp(y, 0, latticeSize);
        z = Mathf.Clamp(z, 0, latticeSize);
        
        // Transform back to world space
        return latticeOrigin + (transform.rotation * new Vector3(x, y, z));
    }

    /// <summary>
    /// Writes the same directions, in the same order, into buffer and returns how many were
    /// written. At most 6 are written, so a shorter buffer can throw IndexOutOfRangeException.
    /// </summary>
    public int GetValidDirectionsNonAlloc(Vector3 currentPosition, Vector3[] buffer)
    {
        Vector3 localPos = Quaternion.Inverse(transform.rotation) * (currentPosition - latticeOrigin);
        int x = Mathf.RoundToInt(localPos.x / gridSpacing);
        int y = Mathf.RoundToInt(localPos.y / gridSpacing);
        int z = Mathf.RoundToInt(localPos.z / gridSpacing);
        
        int count = 0;

        // Check each direction and add to buffer if valid
        if (x < gridSize - 1) buffer[count++] = transform.rotation * Vector3.right;
        if (x > 0) buffer[count++] = transform.rotation * Vector3.left;
        if (z < gridSize - 1) buffer[count++] = transform.rotation * Vector3.forward;
        if (z > 0) buffer[count++] = transform.rotation * Vector3.back;
        if (y < gridSize - 1) buffer[count++] = transform.rotation * Vector3.up;
        if (y > 0) buffer[count++] = transform.rotation * Vector3.down;

        return count;
    }

    private void OnDrawGizmos()
    {
        if (!showDebugGizmos) return;

        Gizmos.color = Color.grey;
        // Recomputes the origin from the live transform rather than from latticeOrigin, so the
        // drawing is correct in edit mode, where Awake has not run.
        Vector3 origin = transform.position - (transform.rotation * Vector3.one * ((gridSize - 1) * gridSpacing) * 0.5f);

        // Draw lattice lines in each direction
        for (int y = 0; y < gridSize; y++)
        {
            for (int z = 0; z < gridSize; z++)
            {
                Vector3 start = origin + transform.rotation * (new Vector3(0, y * gridSpacing, z * gridSpacing));
                Vector3 end = start + transform.rotation * (new Vector3((gridSize - 1) * gridSpacing, 0, 0));
                Gizmos.DrawLine(start, end);
            }
        }

        for (int x = 0; x < gridSize; x++)
        {
            for (int z = 0; z < gridSize; z++)
            {
                Vector3 start = origin + transform.rotation * (new Vector3(x * gridSpacing, 0, z * gridSpacing));
                Vector3 end = start + transform.rotation * (new Vector3(0, (gridSize - 1) * gridSpacing, 0));
                Gizmos.DrawLine(start, end);
            }
        }

        for (int x = 0; x < gridSize; x++)
        {
            for (int y = 0; y < gridSize; y++)
            {
                Vector3 start = origin + transform.rotation * (new Vector3(x * gridSpacing, y * gridSpacing, 0));
                Vector3 end = start + transform.rotation * (new Vector3(0, 0, (gridSize - 1) * gridSpacing));
                Gizmos.DrawLine(start, end);
            }
        }

        // Draw intersection points
        Gizmos.color = Color.yellow;
        // Marks all gridSize cubed points with spheres whose radius is a tenth of the spacing.
        for (int x = 0; x < gridSize; x++)
        {
            for (int y = 0; y < gridSize; y++)
            {
                for (int z = 0; z < gridSize; z++)
                {
                    Gizmos.DrawWireSphere(origin + transform.rotation * new Vector3(x * gridSpacing, y * gridSpacing, z * gridSpacing), gridSpacing * 0.1f);
                }
            }
        }
    }

}
