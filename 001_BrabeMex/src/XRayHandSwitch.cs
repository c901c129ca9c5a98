/*
 * Turns a thumbstick press into events while this object is held. Grabbing hooks the grabbing
 * hand's thumbstick action, so performed fires onClick and canceled fires onUnclick. Releasing
 * unhooks it. Both actions are enabled once in Start, and Awake requires a Grabbable on the same
 * object.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class XRayHandSwitch : MonoBehaviour
{
    [SerializeField]
    private InputAction rightThumbstick;
    [SerializeField]
    private InputAction leftThumbstick;

    public UnityEvent onClick;
    public UnityEvent onUnclick;

    private Grabbable grab;

    private void Awake()
    {
        grab = GetComponent<Grabbable>();
        grab.OnGrabEvent += Grab;
        grab.OnReleaseEvent += Release;
    }

    private void Start()
    {
        rightThumbstick.Enable();
        leftThumbstick.Enable();
    }

    public void Grab(Hand hand, Grabbable _grab)
    {
        // Only the grabbing hand's stick is hooked. After a left-hand grab, the left stick fires
        // the events while the right stick does nothing.
        if (hand.left)
        {
            leftThumbstick.performed += Click;
            leftThumbstick.canceled += Unclick;
        }
        else
        {
            rightThumbstick.performed += Click;
            rightThumbstick.canceled += Unclick;
        }
    }

    public void Release(Hand hand, Grabbable _grab)
    {
        if (hand.left)
        {
            leftThumbstick.performed -= Click;
            leftThumbstick.canceled -= Unclick;
        }
        else
        {
            rightThumbstick.performed -= Click;
            rightThumbstick.canceled -= Unclick;
        }
    }

    public void Click(InputAction.CallbackContext context)
    {
        onClick?.Invoke();
    }

    public void Unclick(InputAction.CallbackContext context)
    {
        onUnclick?.Invoke();
    }
}
