using UnityEngine;

public class OrbitingObject : MonoBehaviour
{
    [SerializeField]
    private Transform orbitingObject;

    [SerializeField]
    private float radius = 0.2f;

    [SerializeField]
    private Axis orbitAxis = Axis.Y;

    private Camera cachedCamera;

    public enum Axis
    {
        X,
        Y,
        Z
    }

    // Start is called before the first frame update
    void Start()
    {
        // Cached once, so a camera tagged or swapped later is not picked up.
        cachedCamera = Camera.main;
    }

    // Update is called once per frame
    void Update()
    {
        // Places the orbiter radius away from this object, sideways to the camera, in the plane
        // perpendicular to the axis. With the Y axis and the camera on +Z, the cross product is
        // +X.
        if (orbitingObject == null)
        {
            return; 
        }

        // With no MainCamera at Start this stays null and the orbiter never moves.
        if (cachedCamera == null)
        {
            return;
        }

        // Get direction from the central object to the camera
        Vector3 directionFromCamera = cachedCamera.transform.position - transform.position;

        // Get normalized vector 
        Vector3 toCamera = GetNormalizedVector(directionFromCamera);

        // Perpendicular to the orbit axis and the central-object-to-camera vector
        Vector3 crossProduct = Vector3.Cross(GetAxisVector(), toCamera).normalized;

        // Opposite cross product computed above
        Vector3 negativeCrossProduct = -crossProduct;

        // Check if the camera is on the right side of the central object along the axis being used
        Vector3 offsetDirection = Vector3.Dot(directionFromCamera, cachedCamera.transform.right) > 0 ? negativeCrossProduct : crossProduct;

        // Calculate the orbiting object's position
        Vector3 orbitingObjectPosition = transform.position + offsetDirection * radius;

        // Update orbiting object position
        orbitingObject.position = orbitingObjectPosition;
    }

    /// <summary>
    /// Projects onto the plane perpendicular to the orbit axis. A camera directly on the axis gives
    /// zero, which leaves the orbiter at the centre.
    /// </summary>
    Vector3 GetNormalizedVector(Vector3 toCamera)
    {
        return orbitAxis switch
        {
            Axis.X => new Vector3(0, toCamera.y, toCamera.z).normalized,
            Axis.Y => new Vector3(toCamera.x, 0, toCamera.z).normalized,
            Axis.Z => new Vector3(toCamera.x, toCamera.y, 0).normalized,
            _ => Vector3.zero,
        };
    }

    /// <summary>
    /// Unit axis used for the cross product. The default arm is never reached by the enum.
    /// </summary>
    Vector3 GetAxisVector()
    {
        return orbitAxis switch
        {
            Axis.X => Vector3.right,
            Axis.Y => Vector3.up,
            Axis.Z => Vector3.forward,
            _ => Vector3.zero,
        };
    }

    /// <summary>
    /// The orbiter is shown only while this component is enabled.
    /// </summary>
    private void OnEnable()
    {
        orbitingObject.gameObject.SetActive(true);
    }

    private void OnDisable()
    {
        orbitingObject.gameObject.SetActive(false);
    }


    void OnDrawGizmosSelected()
    {
        // Draw a line from the central object to the orbiting object
        if (orbitingObject != null)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(transform.position, orbitingObject.position);
        }

        // Draw the radius
        Gizmos.color = Color.red;
        DrawRadiusGizmo();
    }

    private void DrawRadiusGizmo()
    {
        Vector3 axis = Vector3.zero;
        switch (orbitAxis)
        {
            case Axis.X:
                axis = Vector3.forward * radius;
                break;
            case Axis.Y:
                axis = Vector3.right * radius;
                break;
            case Axis.Z:
                axis = Vector3.up * radius;
                break;
        }

        // Calculate the starting point based on the object's position and the selected axis
        Vector3 start = transform.position + axis;

        // Draw a circle with the defined radius
        for (int i = 0; i <= 360; i += 10)
        {
            // 0 to 360 inclusive gives 37 points, so the last segment returns to the start angle.
            float rad = Mathf.Deg2Rad * i;
            Vector3 end = transform.position + new Vector3(Mathf.Cos(rad) * axis.x, Mathf.Sin(rad) * axis.y, Mathf.Sin(rad) * axis.z);
            Gizmos.DrawLine(start, end);
            start = end;
        }
    }
}
