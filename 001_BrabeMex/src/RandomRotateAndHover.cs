/*
 * Spins an object about a random local axis at a random speed and bobs it up and down around its
 * starting local position on a sine wave. It stops when the object is grabbed directly or picked
 * by distance grabbing. Awake rolls the random values and caches the grab components, Start
 * subscribes to their events, and OnDestroy removes those subscriptions. Grabbing disables the
 * component, leaving the object where it was.
 */
using UnityEngine;
using Autohand;

public class RandomRotateAndHover : MonoBehaviour
{
    [Header("Rotation")]
    [SerializeField] private bool rotateX = true;
    [SerializeField] private bool rotateY = true;
    [SerializeField] private bool rotateZ = true;
    /// <summary>
    /// Minimum and maximum speed in degrees per second. One value is picked in Awake.
    /// </summary>
    [SerializeField] private Vector2 rotationSpeedRange = new Vector2(10f, 30f);

    [Header("Hover")]
    [SerializeField] private bool hover = true;
    [SerializeField] private float hoverHeight = 0.25f;
    [SerializeField] private float hoverSpeed = 1f;

    [Header("Randomization")]
    [SerializeField] private bool randomizeStartOffset = true;

    private Vector3 rotationAxis;
    private float rotationSpeed;
    private Vector3 startPosition;
    private float hoverOffset;
    
    private Grabbable grabbable;
    private DistanceGrabbable distanceGrabbable;

    private void Awake()
    {
        // Hover writes all three local coordinates from this captured value each frame, so any
        // other local move made while enabled is overwritten.
        startPosition = transform.localPosition;

        // Each enabled axis gets a random component in [-1, 1] and disabled axes get 0, before
        // normalising. With only rotateY, the result is (0, ±1, 0).
        rotationAxis = new Vector3(
            rotateX ? Random.Range(-1f, 1f) : 0f,
            rotateY ? Random.Range(-1f, 1f) : 0f,
            rotateZ ? Random.Range(-1f, 1f) : 0f
        ).normalized;

        // With all axes off, the vector is zero and normalising leaves it zero, so the object
        // falls back to spinning about up.
        if (rotationAxis == Vector3.zero)
        {
            rotationAxis = Vector3.up;
        }

        rotationSpeed = Random.Range(rotationSpeedRange.x, rotationSpeedRange.y);
        // A random phase in radians from 0 to 2π keeps several objects from bobbing in step.
        hoverOffset = randomizeStartOffset ? Random.Range(0f, Mathf.PI * 2f) : 0f;
        
        // Cache the grab components
        grabbable = GetComponent<Grabbable>();
        distanceGrabbable = GetComponent<DistanceGrabbable>();
    }

    private void Start()
    {
        // Subscribe to grab events
        if (grabbable != null)
        {
            grabbable.OnGrabEvent += HandleDirectGrab;
        }
        
        // The null check lets objects whose distance-grab component has no event assigned still
        // subscribe to direct grabs.
        if (distanceGrabbable != null && distanceGrabbable.StartSelecting != null)
        {
            distanceGrabbable.StartSelecting.AddListener(HandleDistanceGrabSelected);
        }
    }

    private void Update()
    {
        RotateObject();
        HoverObject();
    }

    private void RotateObject()
    {
        // Turns by speed times frame time each frame, for example about 0.33 degrees per frame at
        // 20 deg/s and 60 fps.
        transform.Rotate(rotationAxis, rotationSpeed * Time.deltaTime, Space.Self);
    }

    private void HoverObject()
    {
        // With hover off, only rotation runs and the position is never touched.
        if (!hover) return;

        // The offset swings between -hoverHeight and +hoverHeight. With the defaults that is ±0.25
        // around the start y, over a period of 2π / hoverSpeed, about 6.28 s.
        float offset = Mathf.Sin(Time.time * hoverSpeed + hoverOffset) * hoverHeight;

        transform.localPosition = new Vector3(
            startPosition.x,
            startPosition.y + offset,
            startPosition.z
        );
    }

    private void HandleDirectGrab(Hand hand, Grabbable grab)
    {
        DisableHoverPermanently();
    }

    private void HandleDistanceGrabSelected(Hand hand, Grabbable grab)
    {
        DisableHoverPermanently();
    }

    private void DisableHoverPermanently()
    {
        // Disabling stops Update, which ends both rotation and hover. Nothing in this class
        // enables it again, and later grabs only disable it once more.
        enabled = false;
    }
    
    private void OnDestroy()
    {
        // Unsubscribe from events to prevent memory leaks
        if (grabbable != null)
        {
            grabbable.OnGrabEvent -= HandleDirectGrab;
        }
        
        if (distanceGrabbable != null && distanceGrabbable.StartSelecting != null)
        {
            distanceGrabbable.StartSelecting.RemoveListener(HandleDistanceGrabSelected);
        }
    }
}
