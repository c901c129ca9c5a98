/*
 * Local-only push button. A fixed-length ray from the button's current position detects any
 * collider in pushButtonMask, and while something is hit, the button slides toward endPoint, then
 * back to startPoint once the ray is clear. FixedUpdate turns changes in the hit count into the
 * begin flags. Update moves the button at a constant speed and raises pressedEvent or
 * unPressedEvent once each time an end point is reached.
 */
using UnityEngine;
using UnityEngine.Events;

public class PushablePhysicalButtonNonNetworked :  MonoBehaviour
{
    [SerializeField] private float buttonPressSpeed = 0.1f;
    [SerializeField] private float buttonPressThreshold = 0.001f;
    [SerializeField] private LayerMask pushButtonMask;
    [SerializeField] private float raycastDistance = 0.05f;
    [SerializeField] private Transform startPoint;
    [SerializeField] private Transform endPoint;

    public UnityEvent pressedEvent;
    public UnityEvent unPressedEvent;
    [HideInInspector] public bool pressed;

    private Vector3 _raycastDirection = Vector3.zero;
    private readonly RaycastHit[] _results = new RaycastHit[5];
    private bool _beginPress;
    private bool _beginUnPress;
    private int _oldCount;

    /// <summary>
    /// Read-only access to the end point transforms, exposing the serialized references as they
    /// are.
    /// </summary>
    public Transform GetEndPoint => endPoint;
    public Transform GetStartPoint => startPoint;

    private void OnEnable()
    {
        transform.position = startPoint.position;
        if (startPoint && endPoint)
        {
            // The direction is computed only here and from OnValidate, so moving the points at
            // runtime does not change it. The ray origin does follow the button, because it is
            // transform.position.
            _raycastDirection = startPoint.position - endPoint.position;
        }
    }

    private void OnValidate()
    {
        // Runs in the editor when values change, and re-snaps the button to startPoint.
        if (startPoint.hasChanged)
        {
            OnEnable();
        }
    }

    private void FixedUpdate()
    {
        // Triggers are ignored, and any collider in the mask counts, not only hands.
        int hitCount = Physics.RaycastNonAlloc(transform.position, _raycastDirection, _results, raycastDistance, pushButtonMask, QueryTriggerInteraction.Ignore);
        if (hitCount > 0 && _oldCount == 0)
        {
            OnHandEnterRaycast();
        }
        else if (hitCount == 0 && _oldCount > 0)
        {
            OnHandExitRaycast();
        }

        // Stores the raw count; only zero versus non-zero matters for the comparisons above.
        _oldCount = hitCount;
    }

    private void OnHandEnterRaycast()
    {
        if (_beginPress)
        {
            return;
        }

        _beginPress = true;
        _beginUnPress = false;
    }

    private void OnHandExitRaycast()
    {
        if (_beginUnPress)
        {
            return;
        }

        _beginUnPress = true;
        _beginPress = false;
    }

    private void Update()
    {
        if (_beginPress && !pressed)
        {
            ButtonPress();
            // Clears the release flag each frame while pressing, so a release cannot run in the
            // same frame.
            _beginUnPress = false;
        }

        // Stays set after the button returns, so the button is held at startPoint until the next
        // hit.
        if (_beginUnPress)
        {
            ButtonUnPress();
            _beginPress = false;
        }
    }

    private void ButtonPress()
    {
        float movementStep = buttonPressSpeed * Time.deltaTime;

        // Constant speed. Example: 0.1 units per second at 60 fps moves about 0.00167 per frame,
        // so 0.01 of travel takes about 6 frames.
        transform.position = 
            Vector3.MoveTowards(
                transform.position, 
                endPoint.position, 
                movementStep);

        // The pressed guard makes pressedEvent fire once per press, in the frame the button gets
        // within the threshold of endPoint.
        if (!pressed && Vector3.Distance(transform.position, endPoint.position) < buttonPressThreshold)
        {
            pressedEvent?.Invoke();
            pressed = true;
        }
    }

    private void ButtonUnPress()
    {
        float movementStep = buttonPressSpeed * Time.deltaTime;

        transform.position = 
            Vector3.MoveTowards(
                transform.position, 
                startPoint.position, 
                movementStep);
        
        // unPressedEvent fires only if a press had completed. Releasing partway through a press
        // returns the button without any event.
        if (pressed && Vector3.Distance(transform.position, startPoint.position) < buttonPressThreshold)
        {
            unPressedEvent?.Invoke();
            pressed = false;
        }
    }
}
