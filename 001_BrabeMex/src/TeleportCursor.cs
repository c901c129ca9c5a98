/*
 * Marks where a teleport arc lands. UpdateCursor moves it to the hit point, turns it to the
 * controller's flattened heading plus the stick angle, and shows the valid or invalid cursor model
 * depending on whether a NavMesh point lies within 0.1 units. Position, Forward, Up and the
 * rotations are read from LookTransform, and Valid requires the cursor to be both enabled and on
 * the NavMesh.
 */
using UnityEngine;
using UnityEngine.AI;

public class TeleportCursor : MonoBehaviour
{

    private bool active = true;

    public Vector2 LookDirection;
    public Transform LookTransform;

    public GameObject ValidCursorPrefab;
    private GameObject validCursor;
    public GameObject InvalidCursorPrefab;
    private GameObject invalidCursor;

    private Transform ValidCursorTransform;
    private Transform InvalidCursorTransform;
    private bool valid;

    private void Awake()
    {
        if (LookTransform == null)
        {
            // Created when none is assigned, then placed at this object's origin as a child.
            LookTransform = new GameObject("LookTransform").transform;
        }
        LookTransform.parent = transform;
        LookTransform.localPosition = Vector3.zero;
        if (invalidCursor == null)
        {
            invalidCursor = Instantiate(InvalidCursorPrefab, transform, false);
        }
        if (validCursor == null)
        {
            // The valid model sits under LookTransform so it turns with the stick direction; the
            // invalid model sits under this object and only follows the hit.
            validCursor = Instantiate(ValidCursorPrefab, LookTransform, false);
        }

        ValidCursorTransform = validCursor.transform;
        InvalidCursorTransform = invalidCursor.transform;

    }
    public void UpdateCursor(RaycastHit hit, Vector3 forward, Vector2 lookDirection)
    {
        LookDirection = lookDirection;
        Enable();

        transform.position = hit.point;
        forward = Vector3.ProjectOnPlane(forward, Vector3.up);

        Quaternion rotation = Quaternion.LookRotation(forward, Vector3.up);
        transform.rotation = rotation;
        LookTransform.rotation = rotation;

        Vector2 direction = LookDirection.normalized;
        // Atan2(x, y) measures from the stick's up axis: (1,0) gives 90 degrees, (0,-1) gives 180,
        // and a zero vector gives 0, which keeps the controller heading.
        float angle = Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg;
        LookTransform.eulerAngles = new Vector3(0, angle + transform.eulerAngles.y, 0);

        // Tilts the valid model onto the surface normal while keeping its current forward.
        ValidCursorTransform.rotation = Quaternion.LookRotation(ValidCursorTransform.forward, hit.normal);
        InvalidCursorTransform.up = hit.normal;
        transform.position = hit.point;

        // Samples within 0.1 units using area mask 1; the models are only toggled when their state
        // changes.
        if (UnityEngine.AI.NavMesh.SamplePosition(hit.point, out  UnityEngine.AI.NavMeshHit hitAr, .1f, 1))
        {
            valid = true;
            if (!validCursor.activeSelf)
            {
                validCursor.SetActive(true);
            }
            if (invalidCursor.activeSelf)
            {
                invalidCursor.SetActive(false);
            }
        }
        else
        {
            valid = false;
            if (validCursor.activeSelf)
            {
                validCursor.SetActive(false);
            }
            if (!invalidCursor.activeSelf)
            {
                invalidCursor.SetActive(true);
            }
        }
    }

    public void Disable()
    {
        if (!active) return;
        active = false;
        gameObject.SetActive(false);
    }
    public void Enable()
    {
        if (active) return;
        active = true;
        gameObject.SetActive(true);
    }

    public Vector3 Forward { get { return LookTransform.forward; } }
    public Vector3 Position { get { return LookTransform.position; } }
    public Vector3 Up { get { return LookTransform.up; } }
    public Quaternion LookRotation { get { return Quaternion.LookRotation(Forward,Up); } }

    public Quaternion Rotation { get { return LookTransform.rotation; } }
    public bool Valid { get { return active && valid; } }
}
