/*
 * Moves one electron through the lattice of a LatticeManager. It walks in a straight line toward
 * the next lattice point, and at each point it keeps its direction or picks one of the valid
 * directions the lattice reports. A sine sway across the direction of travel and a periodic push
 * away from nearby electrons are added on top as oscillationOffset, which is removed from the
 * transform each frame to recover the path position. ElectronMovementManager calls UpdateElectron
 * once per frame with all positions, and the lattice's change event moves the electron along with
 * the lattice.
 */
using UnityEngine;

public class ElectronMovement : MonoBehaviour
{
    [Header("Movement Settings")]
    public float baseSpeed = 2f;
    [Range(0f, 1f)] public float speedVariation = 0.2f;
    [Range(0f, 1f)] public float baseDirectionChangeChance = 0.3f;
    [Range(0f, 1f)] public float directionChangeVariation = 0.1f;

    [Header("Electron Properties")]
    public float oscillationFrequency = 8f;
    public float oscillationAmplitude = 0.1f;
    public float repulsionRange = 2f;
    public float repulsionForce = 1f;

    [Header("Debug")]
    public bool showDebugGizmos = false;

    [SerializeField] private LatticeManager latticeManager;

    private Vector3 currentDirection;
    private Vector3 targetPosition;
    private Vector3 lastDirection;
    /// <summary>
    /// Visual displacement added on top of the path position; transform.position minus this gives
    /// the point that actually walks the lattice.
    /// </summary>
    private Vector3 oscillationOffset;

    /// <summary>
    /// Set from baseSpeed at Start and exposed through ActualSpeed so the temperature control can
    /// tween it.
    /// </summary>
    private float actualSpeed;
    private float actualDirectionChangeChance;
    /// <summary>
    /// Kept in 0..1; it starts in 0.5..1 and drifts by up to 0.1 on each random turn.
    /// </summary>
    private float energy;

    private float stuckTimer = 0f;
    private bool isStuck = false;

    /// <summary>
    /// Distance under which the electron counts as having reached its target and snaps onto it.
    /// </summary>
    private static readonly float REPATH_THRESHOLD = 0.01f;
    private const float REPULSION_CHECK_TIME = 0.1f;
    private float repulsionTimer = 0f;

    private float oscillationTimer;
    private Vector3 previousLatticePosition;
    public float Energy => energy;
    public float ActualSpeed
    {
        get { return actualSpeed; }
        set { actualSpeed = value; }
    }

    /// <summary>
    /// Shared by every instance and rewritten by each GetValidDirectionsNonAlloc and
    /// SetRandomDirection call, so its contents hold only right after being filled; its six slots
    /// cap how many directions a query can return.
    /// </summary>
    private static Vector3[] directionBuffer = new Vector3[6];

    private void Start()
    {
        latticeManager.OnLatticeTransformChanged += OnLatticeTransformed;
        InitializeElectronProperties();

        // Snaps onto the lattice first so that the direction query is made at an exact lattice
        // point.
        transform.position = latticeManager.GetNearestLatticePoint(transform.position);
        int n = latticeManager.GetValidDirectionsNonAlloc(transform.position, directionBuffer);
        SetRandomDirection(directionBuffer, n);

        UpdateTargetPosition();
        previousLatticePosition = latticeManager.transform.position;
    }

    private void OnDestroy()
    {
        if (latticeManager != null)
        {
            latticeManager.OnLatticeTransformChanged -= OnLatticeTransformed;
        }
    }

    public void UpdateElectron(Vector3[] allElectronPositions, int index)
    {
        // Removes last frame's offset to get the on-lattice position, which all the movement below
        // works in.
        Vector3 pos = transform.position - oscillationOffset;
        oscillationOffset = Vector3.zero;
        UpdateOscillation();

        repulsionTimer += Time.deltaTime;
        // Repulsion runs every 0.1 s rather than every frame, and it only adds to that frame's
        // offset, so other frames show the sway alone.
        if (repulsionTimer >= REPULSION_CHECK_TIME)
        {
            ApplyRepulsion(allElectronPositions, index, pos);
            repulsionTimer = 0f;
        }

        if (!isStuck)
        {
            Vector3 move = (targetPosition - pos).normalized;
            // Capping the step at the remaining distance keeps a fast electron from overshooting
            // the target.
            float step = Mathf.Min(actualSpeed * Time.deltaTime, (targetPosition - pos).magnitude);
            pos += move * step;
            transform.position = pos + oscillationOffset;

            // Within 0.01 units the electron snaps exactly onto the lattice point before it
            // chooses its next direction.
            if ((targetPosition - pos).sqrMagnitude < REPATH_THRESHOLD * REPATH_THRESHOLD)
            {
                transform.position = targetPosition + oscillationOffset;
                TryChangeDirection();
            }
        }
        else
        {
            // While stuck the electron stays in place (still swaying), and after more than 0.5 s
            // it forces a new random direction.
            transform.position = pos + oscillationOffset;
            stuckTimer += Time.deltaTime;
            if (stuckTimer > 0.5f)
                ResetElectronMovement();
        }


    }

    private void ApplyRepulsion(Vector3[] allElectronPositions, int index, Vector3 pos)
    {
        Vector3 repulsionForceVector = Vector3.zero;
        float rangeSqr = repulsionRange * repulsionRange;
        int count = allElectronPositions.Length;
        for (int i = 0; i < count; i++)
        {
            if (i == index) continue;
            Vector3 diff = pos - allElectronPositions[i];
            float distSqr = diff.sqrMagnitude;
            if (distSqr < rangeSqr && distSqr > 0f)
            {
                float dist = Mathf.Sqrt(distSqr);
                // Closer neighbors weigh more (force / distance); coincident ones are skipped so
                // there is no division by zero.
                repulsionForceVector += diff.normalized * (repulsionForce / dist);
            }
        }
        if (repulsionForceVector != Vector3.zero)
        {
            // Only the summed direction is used, so the push always has length half the
            // oscillation amplitude, e.g. 0.05 with the default 0.1.
            oscillationOffset += repulsionForceVector.normalized * oscillationAmplitude * 0.5f;
        }
    }

    private void UpdateOscillation()
    {
        oscillationTimer += Time.deltaTime;
        // If the direction is parallel to the lattice's up axis, the cross product is zero and
        // there is no sway.
        Vector3 perpendicular = Vector3.Cross(currentDirection, latticeManager.transform.up).normalized;
        oscillationOffset = perpendicular * Mathf.Sin(oscillationTimer * oscillationFrequency) * oscillationAmplitude;
    }

    private void TryChangeDirection()
    {
        Vector3 pos = transform.position - oscillationOffset;
        int validCount = latticeManager.GetValidDirectionsNonAlloc(pos, directionBuffer);

        // At an intersection the electron may turn at random; elsewhere it turns only when its
        // current direction is no longer valid.
        if (latticeManager.IsAtIntersection(pos) && Random.value < actualDirectionChangeChance)
        {
            SetRandomDirection(directionBuffer, validCount);
            energy = Mathf.Clamp01(energy + Random.Range(-0.1f, 0.1f));
        }
        else if (!CanContinue(directionBuffer, validCount))
        {
            SetRandomDirection(directionBuffer, validCount);
        }

        // Checks again after any turn: if no direction still matches, the electron marks itself
        // stuck and the timer in UpdateElectron takes over.
        if (CanContinue(directionBuffer, validCount))
        {
            UpdateTargetPosition();
            isStuck = false;
        }
        else
        {
            isStuck = true;
            stuckTimer = 0f;
        }
    }

    private void ResetElectronMovement()
    {
        int n = latticeManager.GetValidDirectionsNonAlloc(transform.position, directionBuffer);
        SetRandomDirection(directionBuffer, n);
        UpdateTargetPosition();
        isStuck = false;
    }

    private void InitializeElectronProperties()
    {
        // Example: baseSpeed 2 with variation 0.2 gives a speed between 1.6 and 2.4.
        actualSpeed = baseSpeed * (1f + Random.Range(-speedVariation, speedVariation));
        actualDirectionChangeChance = Mathf.Clamp01(baseDirectionChangeChance + Random.Range(-directionChangeVariation, directionChangeVariation));
        energy = Random.Range(0.5f, 1f);
    }

    private void OnLatticeTransformed()
    {
        // Only translation is followed: the lattice's change in position is added to both the
        // electron and its target.
        Vector3 delta = latticeManager.transform.position - previousLatticePosition;
        transform.position += delta;
        targetPosition += delta;
        previousLatticePosition = latticeManager.transform.position;

        int n = latticeManager.GetValidDirectionsNonAlloc(transform.position, directionBuffer);
        if (!CanContinue(directionBuffer, n))
        {
            SetRandomDirection(directionBuffer, n);
            UpdateTargetPosition();
        }
    }

    private void SetRandomDirection(Vector3[] directions, int count)
    {
        if (count == 0) return;
        Vector3 oppositeDir = -lastDirection.normalized;

        int filteredCount = 0;
        for (int i = 0; i < count; i++)
        {
            // Drops any direction whose dot product with the reverse of the last direction is 0.99
            // or more, compacting the buffer in place, so an electron doubles back only when
            // nothing else is left and the full list is used.
            if (Vector3.Dot(directions[i].normalized, oppositeDir) < 0.99f)
            {
                directions[filteredCount++] = directions[i];
            }
        }

        if (filteredCount == 0)
        {
            filteredCount = count;
        }

        currentDirection = directions[Random.Range(0, filteredCount)].normalized;
        lastDirection = currentDirection;
    }

    private bool CanContinue(Vector3[] directions, int count)
    {
        for (int i = 0; i < count; i++)
        {
            // A dot product above 0.99 treats nearly identical unit vectors as the same direction
            // despite float error.
            if (Vector3.Dot(directions[i].normalized, currentDirection) > 0.99f)
                return true;
        }
        return false;
    }

    private void UpdateTargetPosition()
    {
        Vector3 next = transform.position + currentDirection * latticeManager.gridSpacing;
        // Snapping the one-spacing step keeps the target on an exact lattice point.
        targetPosition = latticeManager.GetNearestLatticePoint(next);
    }

    private void OnDrawGizmos()
    {
        if (!showDebugGizmos) return;
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, targetPosition);
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(targetPosition, 0.1f);
    }
}
