/*
 * Links Autohand grab events and collisions with the player's hands to UnityEvents and haptics.
 * Grab and release set a flag and fire OnSelectEvent and OnDeselectEvent. While the flag is set,
 * Update invokes OnShake every frame. A collision from either local player hand plays a vibration
 * on that hand, throttled by its own cooldown timer.
 */
using Autohand;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;


public class SimpleShakable : SimpleMachine
{
    [SerializeField] private Transform controllerOverride;
    [SerializeField] private float hapticAmplitude = 0.7f;
    [SerializeField] private float hapticDuration = 0.02f;
    /// <summary>
    /// For example, with 0.08: a hit at 1.00 s vibrates, a hit at 1.05 s is skipped, and a hit at
    /// 1.08 s vibrates again.
    /// </summary>
    [SerializeField] private float hapticCooldown = 0.08f;

    Autohand.Hand playerRightHand;

    Autohand.Hand PlayerRightHand
    {
        get
        {
            // Looked up once from LocalPlayerManager and cached; the lookup repeats while the
            // result is still null.
            if(playerRightHand == null)
            {
                playerRightHand = LocalPlayerManager.GetInstance.RightHand.Hand;
            }
            return playerRightHand;
        }
    }
    
    Autohand.Hand playerLeftHand;

    Autohand.Hand PlayerLeftHand
    {
        get
        {
            if(playerLeftHand == null)
            {
                playerLeftHand = LocalPlayerManager.GetInstance.LeftHand.Hand;
            }
            return playerLeftHand;
        }
    }
    
    public Transform ControllerOverride => controllerOverride;

    public UnityEvent OnSelectEvent;
    public UnityEvent OnDeselectEvent;
    public FloatEvent OnShake;

    private bool isGrabbing;

    private float _leftHandNextHapticTime;
    private float _rightHandNextHapticTime;

    private Autohand.Grabbable grabbable;

    internal override void Awake()
    {
        base.Awake();

        // Requires a Grabbable on the same GameObject, since its events are subscribed straight
        // away.
        grabbable = GetComponent<Autohand.Grabbable>();
        grabbable.OnGrabEvent += OnGrab;
        grabbable.OnReleaseEvent += OnRelease;
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Hands are matched through the Rigidbody's GameObject, so contacts without a Rigidbody
        // are ignored.
        if (collision.rigidbody == null)
        {
            return;
        }

        var otherObject = collision.rigidbody.gameObject;

        // Compares against the GameObjects of the player's hands, fetched through the properties.
        if (PlayerLeftHand != null && otherObject == PlayerLeftHand.gameObject)
        {
            TryPlayLeftHandHaptic();
            // Returning here gives the left hand priority if both checks could match.
            return;
        }

        if (PlayerRightHand != null && otherObject == PlayerRightHand.gameObject)
        {
            TryPlayRightHandHaptic();
        }
    }

    private void TryPlayLeftHandHaptic()
    {
        if (Time.time < _leftHandNextHapticTime)
        {
            return;
        }

        // The next allowed time is stored before playing, so collisions during this cooldown are
        // dropped.
        _leftHandNextHapticTime = Time.time + hapticCooldown;
        PlayerLeftHand.PlayHapticVibration(hapticAmplitude, hapticDuration);
    }

    private void TryPlayRightHandHaptic()
    {
        if (Time.time < _rightHandNextHapticTime)
        {
            return;
        }

        _rightHandNextHapticTime = Time.time + hapticCooldown;
        PlayerRightHand.PlayHapticVibration(hapticAmplitude, hapticDuration);
    }

    private void OnGrab(Hand hand, Autohand.Grabbable grabbable)
    {
        isGrabbing = true;

        OnSelectEvent?.Invoke();
    }
    private void OnRelease(Hand hand, Autohand.Grabbable grabbable)
    {
        isGrabbing = false;

        OnDeselectEvent?.Invoke();
    }

    private void Update()
    {
        if (isGrabbing)
        {
            OnVelocityChange();
        }
    }

    private void OnVelocityChange()
    {
        // Passes a fixed 0.22 each frame, whatever the hand's actual motion.
        OnShake?.Invoke(0.22f);
    }
}
