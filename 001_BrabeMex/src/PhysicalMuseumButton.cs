/*
 * A push button moved by hands. Each physics step sphere-casts from transformOffset along the
 * start-minus-end direction. A change from no hits to some hits starts a press, and the reverse
 * starts a release. Update then moves the button toward endPoint or startPoint until it is within
 * buttonPressThreshold. At that point it fires the local event and sends a telegram so every
 * client invokes pressedEvent or unPressedEvent. ButtonPress(true) and ButtonUnPress(true) jump
 * straight to the target point instead of moving over frames.
 */
using System;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;

public class PhysicalMuseumButton : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField]
    private float buttonPressSpeed = 0.1f;
    [SerializeField]
    private float buttonPressThreshold = 0.001f;
    [SerializeField]
    private LayerMask pushButtonMask;
    [SerializeField]
    private Transform startPoint;
    [SerializeField]
    private Transform endPoint;
    [SerializeField]
    public Vector3 transformOffset;
    [SerializeField]
    private float raycastDistance = 0.04f;
    [SerializeField]
    private float raycastRadius = 0.03f;

    /// <summary>
    /// stayPressed latches the button down until the next touch; hostOnly blocks presses from
    /// non-master clients.
    /// </summary>
    public bool hostOnly;
    public bool pressed;
    public bool canPress;
    public bool canUnpress;
    public bool stayPressed;

    /// <summary>
    /// pressedEvent and unPressedEvent run on all clients through the telegram; the local events
    /// run only where the button moved.
    /// </summary>
    public UnityEvent pressedEvent;
    public UnityEvent unPressedEvent;

    public UnityEvent localPressedEvent;
    public UnityEvent localUnPressedEvent;

    /// <summary>
    /// Computed once in world space in OnEnable, so it does not follow the button if the button
    /// turns later.
    /// </summary>
    private Vector3 _raycastDirection = Vector3.zero;

    private bool _beginPress;
    private bool _beginUnPress;
    /// <summary>
    /// Hit count from the previous step, used to detect entering and leaving.
    /// </summary>
    private int _oldCount;
    /// <summary>
    /// The cast returns at most five hits; only the count is used.
    /// </summary>
    private readonly RaycastHit[] _results = new RaycastHit[5];

    public void LazyRegister ()
    {
        Telegram.Register (
            "InvokePressEventOnNetwork",
            photonView,
            (Action)InvokePressEventOnNetwork
        );

        Telegram.Register (
            "InvokeUnPressEventOnNetwork",
            photonView,
            (Action)InvokeUnPressEventOnNetwork
        );
    }

	/// <summary>
	/// Snaps the button to its start point each time it is enabled, without changing pressed.
	/// </summary>
	private void OnEnable()
	{
		transform.position = startPoint.position;

		if (startPoint && endPoint)
		{
			_raycastDirection = (startPoint.position - endPoint.position);
		}
	}


    private void FixedUpdate()
    {
        var localStartPoint = transformOffset;
        var worldStart = transform.TransformPoint(localStartPoint);

        var resultCount = Physics.SphereCastNonAlloc
        (
            worldStart,
            raycastRadius,
            _raycastDirection.normalized,
            _results,
            raycastDistance,
            pushButtonMask,
            QueryTriggerInteraction.Ignore
        );

        // Only changes count as events: going from 0 to 2 hits fires enter once, 2 to 3 fires
        // nothing, and 3 to 0 fires exit.
        if (resultCount > 0 && _oldCount == 0)
        {
            OnHandEnterRaycast();
        }
        else if (resultCount == 0 && _oldCount > 0)
        {
            OnHandExitRaycast();
        }

        _oldCount = resultCount;

    }

    private void OnHandEnterRaycast()
    {
        if (_beginPress || (!PhotonNetwork.IsMasterClient && hostOnly)) return;

        // A latched button that is touched again schedules a release instead of a press.
        if (pressed && stayPressed && canUnpress)
        {
            _beginPress = false;
            _beginUnPress = true;
            return;
        }

        _beginPress = true;
        _beginUnPress = false;
    }

    private void OnHandExitRaycast()
    {
        // Latched buttons ignore the hand leaving, so they stay down.
        if (_beginUnPress || stayPressed) return;
        _beginUnPress = true;
        _beginPress = false;
    }

    /// <summary>
    /// Moves a little every frame while a flag holds. At speed 0.1 and 60 frames per second a step
    /// is about 0.00167, so a travel of 0.02 takes about 12 frames.
    /// </summary>
    private void Update()
    {
        if (_beginPress && !pressed && canPress)
        {
            ButtonPress(false);
        }

        if (_beginUnPress && pressed && canUnpress)
        {
            ButtonUnPress(false);
        }
    }

    public void ButtonPress(bool auto)
    {
        if (auto)
        {
            transform.position = endPoint.position;
        }
        else
        {
            var movementAmount = buttonPressSpeed * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, endPoint.position, movementAmount);
        }

        Debug.Log ("Attempting press for: " + gameObject.name);
        // A press completes only once the button is within buttonPressThreshold of endPoint; until
        // then the flags stay set and Update keeps moving it.
        if (!pressed && Vector3.Distance(transform.position, endPoint.position) < buttonPressThreshold)
        {
            pressed = true;
            _beginPress = false;
            _beginUnPress = false;

            Debug.Log ("Press successful for: " + gameObject.name);
            localPressedEvent.Invoke ();

            // Without a PhotonView only the local event fires.
            if (photonView)
            {
                Debug.Log ("Attempting Press invoke for: " + gameObject.name);
                // RpcTarget.All is not buffered, so late joiners do not replay presses.
                photonView.SendTelegram (
                    "InvokePressEventOnNetwork",
                    RpcTarget.All
                );
            }
        }
        else
        {
            Debug.Log ("Press unsuccessful for: " + gameObject.name);
            if (auto)
            {
                transform.position = startPoint.position;
            }
        }
    }

    public void ButtonUnPress(bool auto)
    {
        if (auto)
        {
            transform.position = startPoint.position;
        }
        else
        {
            var movementAmount = buttonPressSpeed * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, startPoint.position, movementAmount);
        }

        Debug.Log ("Attempting unpress for: " + gameObject.name);
        // Mirrors ButtonPress, measuring distance to startPoint.
        if (pressed && Vector3.Distance(transform.position, startPoint.position) < buttonPressThreshold)
        {
            pressed = false;
            _beginPress = false;
            _beginUnPress = false;

            Debug.Log ("Unpress successful for: " + gameObject.name);
            localUnPressedEvent.Invoke ();

            if (photonView)
            {
                Debug.Log ("Attempting Unpress invoke for: " + gameObject.name);
                photonView.SendTelegram (
                    "InvokeUnPressEventOnNetwork",
                    RpcTarget.All
                );
            }
        }
        else
        {
            Debug.Log ("Unpress unsuccessful for: " + gameObject.name);
            if (auto)
            {
                transform.position = endPoint.position;
            }
        }
    }

    /// <summary>
    /// Registered in LazyRegister; runs on each client that receives the telegram.
    /// </summary>
    void InvokePressEventOnNetwork ()
    {
        Debug.Log ("Invoking Press Actions for: " + gameObject.name);
        pressedEvent.Invoke ();
    }

    void InvokeUnPressEventOnNetwork ()
    {
        Debug.Log ("Invoking UnPress Actions for: " + gameObject.name);
        unPressedEvent.Invoke ();
    }
}
