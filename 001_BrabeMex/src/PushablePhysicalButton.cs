/*
 * Drives a VR button that slides toward endPoint while a local player's hand is detected by a
 * sphere cast from its face, and back toward startPoint once the hand leaves. FixedUpdate detects
 * hand enter and exit and sets the _beginPress and _beginUnPress flags. Update consumes those
 * flags, moving the button each frame and acting once it reaches either end. In a Photon room,
 * only the PhotonView owner raises the local events, sound and haptics, and sends the Press and
 * UnPress telegrams; a non-owner whose hand presses first requests ownership from a coroutine.
 * Because position sync is disabled, remote copies animate from the BeginPress and BeginUnPress
 * telegrams, which are handled only after LazyRegister binds them.
 */
using System.Collections;
using Autohand;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(AudioSource))]
public class PushablePhysicalButton : MonoBehaviour, ILazyTelegram
{
    [Header("Properties")]
    [SerializeField] private float buttonPressSpeed = 0.1f;

    /// <summary>
    /// Distance in world units under which the button counts as having reached an end point.
    /// </summary>
    [SerializeField] private float buttonPressThreshold = 0.001f;

    [Header("Refs")]
    [SerializeField] private AnimationCurve movementCurve;

    [SerializeField] private bool usesFingerAutoPose;

    [SerializeField] private LayerMask pushButtonMask;

    [SerializeField] private float raycastDistance = 0.04f;

    [SerializeField] private float raycastRadius = 0.03f;

    [SerializeField] private PhotonView photonView;

    [Header("Transform Points")]
    [SerializeField] private Transform startPoint;

    [SerializeField] private Transform endPoint;

    /// <summary>
    /// A local offset from the button for the sphere-cast origin. It is converted once in OnEnable.
    /// </summary>
    [SerializeField] public Vector3 transformOffset;

    [Header("Audio")]
    [SerializeField] private AudioClip buttonPressSound;

    [SerializeField] private AudioClip buttonUnPressSound;

    [Header("Cooldown")]
    [SerializeField] private bool usesCooldown;

    [ShowIf("usesCooldown")]
    [SerializeField] private float cooldownTime;

    private bool isOnCooldown;

    public UnityEvent pressedEvent;

    public UnityEvent unPressedEvent;

    public UnityEvent localPressedEvent;

    public UnityEvent localUnPressedEvent;

    [HideInInspector]
    public bool pressed;

    private Vector3 _raycastDirection = Vector3.zero;

    /// <summary>
    /// SphereCastNonAlloc fills at most these 5 entries; further hits are not returned.
    /// </summary>
    private readonly RaycastHit[] _results = new RaycastHit[5];

    private AudioSource audioSource;

    private GameObject currentlyPressingHandObj;

    private bool _beginPress;

    private bool _beginUnPress;

    private Coroutine _ownershipRoutine;

    private WaitForSeconds _ownershipCheckDelay;

    private Vector3 _castOriginInStartPoint;

    private bool _notifiedBeginPress;

    private bool _notifiedBeginUnPress;

    /// <summary>
    /// Either 0 or 1, recording whether a local hand was found on the previous physics step.
    /// </summary>
    private int _oldCount;

    private float cachedStartingCooldownTime;

    [Button]
    public void SimulateButtonClick()
    {
        localPressedEvent?.Invoke();
        pressedEvent?.Invoke();
        localUnPressedEvent?.Invoke();
        unPressedEvent?.Invoke();
    }

    private void Awake()
    {
        cachedStartingCooldownTime = cooldownTime;
    }

    private void OnEnable()
    {
        transform.position = startPoint.position;
        if (startPoint && endPoint)
        {
            _raycastDirection = startPoint.position - endPoint.position;
        }

        audioSource = GetComponent<AudioSource>();

        if (!usesFingerAutoPose && GetComponent<HandPoseArea>())
        {
            GetComponent<HandPoseArea>().enabled = false;
        }

        // Starting at zero means the first hand entry after enabling runs its countdown out in one
        // frame. Later entries wait the full cooldownTime before the button moves. Example: with a
        // configured value of 1, the second press starts about 1 s after the hand arrives.
        cooldownTime = 0f;

        if (startPoint)
        {
            // The origin is stored in startPoint's space because the button itself moves during a
            // press, and the cast must stay fixed relative to the rest position.
            _castOriginInStartPoint = startPoint.InverseTransformPoint(transform.TransformPoint(transformOffset));
        }

        // With Takeover, RequestOwnership transfers ownership without the current owner having to
        // approve it.
        if (photonView && photonView.OwnershipTransfer != OwnershipOption.Takeover)
        {
            photonView.OwnershipTransfer = OwnershipOption.Takeover;
        }

        DisableNetworkedPositionSync();
    }

    private void OnDisable()
    {
        // Clears the handle as well, so that TryClaimOwnership can start a new coroutine after the
        // component is re-enabled.
        if (_ownershipRoutine == null)
        {
            return;
        }

        StopCoroutine(_ownershipRoutine);
        _ownershipRoutine = null;
    }

    private void FixedUpdate()
    {
        // Recomputed every step so that a moved or rotated button casts correctly. The direction
        // points from endPoint toward startPoint, outward from the face.
        _raycastDirection = startPoint.position - endPoint.position;
        var hitCount = Physics.SphereCastNonAlloc(startPoint.TransformPoint(_castOriginInStartPoint), raycastRadius, _raycastDirection.normalized, _results, raycastDistance, pushButtonMask, QueryTriggerInteraction.Ignore);
        var hand = FindLocalHand(hitCount);
        // Edge detection: enter and exit fire only on a change between "no hand" and "hand" across
        // physics steps.
        if (hand && _oldCount == 0)
        {
            OnHandEnterRaycast(hand);
        }
        else if (!hand && _oldCount > 0)
        {
            OnHandExitRaycast();
        }

        _oldCount = hand ? 1 : 0;
    }

    private void OnHandEnterRaycast(GameObject hand)
    {
        if (_beginPress)
        {
            return;
        }

        currentlyPressingHandObj = hand;

        if (usesCooldown)
        {
            // The cooldown starts when the hand enters, not after a completed press, and it gates
            // only the press path, not the release.
            isOnCooldown = true;
        }

        _beginPress = true;
        _beginUnPress = false;
        _notifiedBeginPress = false;
        _notifiedBeginUnPress = false;
        // Requests ownership as soon as the hand arrives, so it may already be granted by the time
        // Update wants to press.
        TryClaimOwnership();
    }

    private void OnHandExitRaycast()
    {
        if (_beginUnPress)
        {
            return;
        }

        currentlyPressingHandObj = null;

        _beginUnPress = true;
        _beginPress = false;
    }

    private void Update()
    {
        if (usesCooldown && isOnCooldown)
        {
            cooldownTime -= Time.deltaTime;
            if (cooldownTime <= 0f)
            {
                isOnCooldown = false;
                cooldownTime = cachedStartingCooldownTime;
            }
        }

        // While ownership is pending, the button stays still. TryClaimOwnership does nothing while
        // the coroutine is already running.
        if (!isOnCooldown && _beginPress && !pressed)
        {
            if (IsWaitingForLocalAuthority())
            {
                TryClaimOwnership();
            }
            else
            {
                NotifyOthersBeginPress();
                ButtonPress();
                _beginUnPress = false;
            }
        }

        // The flag stays set until the next hand entry, so the button keeps being pulled back to
        // startPoint every frame. ButtonUnPress stops firing once pressed is false.
        if (_beginUnPress)
        {
            // After exit, currentlyPressingHandObj is null, so this is false. The release then
            // animates locally even without ownership, but only the owner fires the release
            // actions.
            if (IsWaitingForLocalAuthority())
            {
                TryClaimOwnership();
            }
            else
            {
                NotifyOthersBeginUnPress();
                ButtonUnPress();
                _beginPress = false;
            }
        }
    }

    private bool HasNetworkAuthority()
    {
        // Outside a room, or without a PhotonView, the local client acts as the authority.
        if (!photonView || !PhotonNetwork.InRoom)
        {
            return true;
        }

        return photonView.IsMine;
    }

    private void TryClaimOwnership()
    {
        if (!PhotonNetwork.InRoom || HasNetworkAuthority() || _ownershipRoutine != null)
        {
            return;
        }

        _ownershipRoutine = StartCoroutine(AttemptOwnership());
    }

    private IEnumerator AttemptOwnership()
    {
        // Allocated once and reused, so repeated waits do not create new objects.
        _ownershipCheckDelay ??= new WaitForSeconds(0.05f);

        // Requests ownership every 0.05 s until it is granted, the client leaves the room, or the
        // view is destroyed.
        while (PhotonNetwork.InRoom && photonView && !photonView.IsMine)
        {
            photonView.RequestOwnership();
            yield return _ownershipCheckDelay;
        }

        _ownershipRoutine = null;
    }

    private bool IsWaitingForLocalAuthority()
    {
        return currentlyPressingHandObj && !HasNetworkAuthority();
    }

    /// <summary>
    /// Disables networked position sync so remote clients rely on the
    /// BeginPress/BeginUnPress telegrams to animate the button.
    /// </summary>
    private void DisableNetworkedPositionSync()
    {
        if (TryGetComponent(out PhotonTransformViewModified viewModified))
        {
            viewModified.m_SynchronizePosition = false;
        }

        if (TryGetComponent(out PhotonTransformView view))
        {
            view.m_SynchronizePosition = false;
        }
    }

    /// <summary>
    /// Multiplayer: tell remote clients the press has begun
    /// so they start animating toward endPoint before the owner finishes.
    /// </summary>
    private void NotifyOthersBeginPress()
    {
        // Sent at most once per press. It is re-armed by OnHandEnterRaycast.
        if (_notifiedBeginPress || !photonView || !HasNetworkAuthority())
        {
            return;
        }

        _notifiedBeginPress = true;
        // Re-arms the release notice so the coming release can announce itself.
        _notifiedBeginUnPress = false;
        photonView.SendTelegram("BeginPress", RpcTarget.Others);
    }

    /// <summary>
    /// Multiplayer: tell remote clients the release has begun
    /// so they start animating back toward startPoint before the owner finishes.
    /// </summary>
    private void NotifyOthersBeginUnPress()
    {
        if (_notifiedBeginUnPress || !photonView || !HasNetworkAuthority())
        {
            return;
        }

        _notifiedBeginUnPress = true;
        photonView.SendTelegram("BeginUnPress", RpcTarget.Others);
    }

    /// <summary>
    /// On a remote client, these flags let Update animate the button. ButtonPress sets pressed
    /// there but returns before any events, because that client lacks authority.
    /// </summary>
    private void OnNetworkBeginPress()
    {
        _beginPress = true;
        _beginUnPress = false;
    }

    private void OnNetworkBeginUnPress()
    {
        _beginUnPress = true;
        _beginPress = false;
    }

    /// <summary>
    /// Returns the first hit whose rigidbody belongs to a local hand. Hits from other players'
    /// hands or other objects are skipped.
    /// </summary>
    private GameObject FindLocalHand(int hitCount)
    {
        for (int i = 0; i < hitCount; i++)
        {
            var rigidbody = _results[i].rigidbody;
            if (rigidbody && IsLocalHand(rigidbody.gameObject))
            {
                return rigidbody.gameObject;
            }
        }

        return null;
    }

    private static bool IsLocalHand(GameObject obj)
    {
        var hand = obj.GetComponentInParent<Autohand.Hand>();
        if (!hand)
        {
            return false;
        }

        var localPlayer = AutoHandPlayer.Instance;
        if (!localPlayer)
        {
            // With no AutoHandPlayer instance, any Hand is treated as local.
            return true;
        }

        return hand == localPlayer.handLeft || hand == localPlayer.handRight;
    }

    private void ButtonPress()
    {
        float movementStep = buttonPressSpeed * Time.deltaTime;

        transform.position =
            Vector3.MoveTowards(
                transform.position,
                endPoint.position,
                movementCurve.Evaluate(movementStep) * 100);

        // Moves first and only then checks arrival, so the press completes in the same frame the
        // threshold is crossed. The pressed check makes it fire once per press.
        if (pressed || !(Vector3.Distance(transform.position, endPoint.position) < buttonPressThreshold))
        {
            return;
        }

        pressed = true;

        // Non-owners stop here. Their pressed flag follows the animation, but no local actions
        // run.
        if (!HasNetworkAuthority())
        {
            return;
        }

        localPressedEvent.Invoke();
        audioSource.PlayOneShot(buttonPressSound);

        if (currentlyPressingHandObj != null)
        {
            currentlyPressingHandObj.GetComponent<Hand>().PlayHapticVibration();
        }

        if (photonView)
        {
            // RpcTarget.All names every client including this one, so pressedEvent is meant to be
            // raised through the telegram rather than directly.
            photonView.SendTelegram("Press", RpcTarget.All);
        }
    }

    private void ButtonUnPress()
    {
        float movementStep = buttonPressSpeed * Time.deltaTime;

        transform.position =
            Vector3.MoveTowards(
                transform.position,
                startPoint.position,
                movementCurve.Evaluate(movementStep) * 100);

        if (!pressed || !(Vector3.Distance(transform.position, startPoint.position) < buttonPressThreshold))
        {
            return;
        }

        pressed = false;

        if (!HasNetworkAuthority())
        {
            return;
        }

        localUnPressedEvent.Invoke();
        audioSource.PlayOneShot(buttonUnPressSound);

        if (photonView)
        {
            photonView.SendTelegram("UnPress", RpcTarget.All);
        }
    }

    /// <summary>
    /// Reached only through the "Press" telegram registered in LazyRegister.
    /// </summary>
    private void InvokePressEventOnNetwork()
    {
        pressedEvent.Invoke();
    }

    private void InvokeUnPressEventOnNetwork()
    {
        unPressedEvent.Invoke();
    }

    /// <summary>
    /// Binds each telegram name to its handler on this photonView. The names must match those
    /// passed to SendTelegram above.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("Press", photonView, InvokePressEventOnNetwork);
        Telegram.Register("UnPress", photonView, InvokeUnPressEventOnNetwork);
        Telegram.Register("BeginPress", photonView, OnNetworkBeginPress);
        Telegram.Register("BeginUnPress", photonView, OnNetworkBeginUnPress);
    }
}
