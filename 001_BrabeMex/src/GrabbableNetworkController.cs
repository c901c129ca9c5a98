using Autohand;
using NaughtyAttributes;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using TelegramSystem;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using static BrabeMex.Network.RoomManager;

[RequireComponent(typeof(Autohand.Grabbable))] 
public class GrabbableNetworkController : MonoBehaviourPunCallbacks, ILazyTelegram, IOnPhotonViewOwnerChange
{
    [Tooltip("Turn this off for objects that cannot be moved around the play space freely. (Ex. Dials, Levers, Buttons)")]
    [SerializeField, Label("Can Be Moved Freely")]
    private bool toggleKinematic = true;
    [SerializeField]
    private bool setFallAfter = true;
    /// <summary>
    /// Standard networked objects set master as const. owner. Don't want that since another client might grab first.
    /// </summary>
    [ShowIf("setFallAfter"), SerializeField]
    private bool letOwnerHandlePhysics = true;
    [SerializeField, HideIf("setFallAfter")]
    private bool makeZeroG = false;
    [SerializeField]
    private bool onlyOwnerGrabbing = false; //Use this for XR grabbables w/ networking to keep things from getting stolen. Only really should be used on tools.
    [ShowNativeProperty]
    public bool IsHeldNetworked => grabComponent && (grabComponent.IsHeld() || _isBeingGrabbed || IsPlacePointGrabbed || _isHeldByXR);
    public Action OnOwnershipTransfer;


    #region PrivateVars
    private WaitForSeconds _ownershipCheckDelay;
    private bool _startKinematic = false;
    private bool _isBeingGrabbed; //From master controller
    private bool _isHeldByXR; //See XR Grabbables for what this means. 
    private bool _originalInstantGrab;

    private Coroutine _changingKinematic, _changingJointBreak;
    #endregion

    #region PublicGetters
    public Grabbable GetGrabbable => grabComponent;
    public float StartMass { get; private set; }
    public float StartDrag { get; private set; }
    public float StartAngularDrag { get; private set; }
    public float StartJointBreak { get; private set; }
    public bool IsPlacePointGrabbed { get; private set; }
    public bool IsChangingOwnership {  get; private set; }
    public bool FallAfterwards => setFallAfter;
    public Vector3 GetStartPos { get; private set; }
    public Quaternion GetStartRot { get; private set; }
    public Vector3 GetStartPosLocal { get; private set; }
    public Quaternion GetStartRotLocal { get; private set; }
    #endregion

    #region PublicVars
    [SerializeField]
    private Grabbable grabComponent;
    #endregion

    /// <summary>
    /// Derives the physics flags from the rigidbody: a dynamic body with gravity falls after
    /// release, a dynamic body without gravity is zero-G, and a kinematic body gets neither.
    /// </summary>
    public void InitializeManually(Rigidbody rb, bool containsClimbable)
    {
        toggleKinematic = containsClimbable;
        setFallAfter = !rb.isKinematic && rb.useGravity;
        makeZeroG = !rb.isKinematic && !rb.useGravity;
    }

    private void Awake()
    {
        _ownershipCheckDelay = new WaitForSeconds(0.05f);

        if (!grabComponent)
            grabComponent = GetComponent<Grabbable>();


        // A non-owner of an owner-only object stays ungrabbable and skips capturing start state,
        // so the start pose and start physics values keep their defaults on that client.
        if (onlyOwnerGrabbing && !photonView.IsMine)
        {
            if (grabComponent)
                grabComponent.isGrabbable = false;
            return;
        }

        Transform trans = transform;
        GetStartPos = trans.position;
        GetStartRot = trans.rotation;
        GetStartPosLocal = trans.localPosition;
        GetStartRotLocal = trans.localRotation;

        //This means it's a rigidbody
        if (grabComponent.body)
        {
            if (!setFallAfter) //Override physics for physics leaning on the owner rather then the physics owner
                grabComponent.body.useGravity = false;

            // A DistanceGrabbable is added only when none exists, so a configured one keeps its
            // settings.
            if (!grabComponent.gameObject.TryGetComponent<DistanceGrabbable>(out var dg))
            {
                dg = grabComponent.gameObject.AddComponent<DistanceGrabbable>();
                dg.instantPull = false;
                dg.grabType = DistanceGrabType.Linear;
            }

            // These starting values are what release and reset restore after a grab has overridden
            // them.
            _startKinematic = grabComponent.body.isKinematic;
            StartMass = grabComponent.body.mass;
            StartDrag = grabComponent.body.linearDamping;
            StartAngularDrag = grabComponent.body.angularDamping;
            StartJointBreak = grabComponent.jointBreakForce;
        }

        _originalInstantGrab = grabComponent.instantGrab;
    }

    public void Start()
    {
        //Alright so despite me attempting to keep check for if player is in room or not, I couldn't get checking the kinematic state to work when player was in room before loading in
        //Nor could I get it so checking if player took grab ownership went smoothly in the same manner
        //So when you initialize kinematic immediately on null, and OnPlayerEnteredRoom immediately when the local player joins (Tends to be those ActivationZones), you're done for. 

        if ((!setFallAfter && makeZeroG) || (letOwnerHandlePhysics && setFallAfter))
            StartCoroutine(InitializeKinematicOnJoin());
    }

    private void Update()
    {
        // If the object is still marked grabbed on its owner while neither a hand nor an XR tool
        // holds it, a release is sent. Place-point holds are exempt because no hand holds them.
        if (photonView.IsMine && !IsPlacePointGrabbed)
            if (_isBeingGrabbed && grabComponent.HeldCount() <= 0 && !_isHeldByXR) //Checking if being grabbed isn't getting set to false somehow
                ReleaseObject(null, grabComponent);
    }

    public override void OnEnable()
    {
        base.OnEnable();
        ObjectOwnershipGuard.Register(this);

        grabComponent.OnBeforeGrabEvent += OwnershipMethod;
        grabComponent.OnBeforeGrabEvent += ChangeJointBreakStart;
        grabComponent.OnGrabEvent += ControlObject;
        grabComponent.OnReleaseEvent += ReleaseObject;
        grabComponent.OnForceReleaseEvent += ReleaseObject;
        grabComponent.OnSqueezeEvent += OnActivateEvent;
        grabComponent.OnUnsqueezeEvent += OnDeactivateEvent;
    }    
    
    public override void OnDisable()
    {
        ObjectOwnershipGuard.Unregister(this);

        if (grabComponent)
        {
            grabComponent.OnBeforeGrabEvent -= OwnershipMethod;
            grabComponent.OnBeforeGrabEvent -= ChangeJointBreakStart;
            grabComponent.OnGrabEvent -= ControlObject;
            grabComponent.OnReleaseEvent -= ReleaseObject;
            grabComponent.OnForceReleaseEvent -= ReleaseObject;
            grabComponent.OnSqueezeEvent -= OnActivateEvent;
            grabComponent.OnUnsqueezeEvent -= OnDeactivateEvent;
        }

        base.OnDisable();
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);

        // A player who joins mid-grab gets the current grab state from the master client, because
        // the earlier "grab_control" was sent before they joined.
        if (PhotonNetwork.IsMasterClient && _isBeingGrabbed)
            photonView.SendTelegram("grab_control", newPlayer, false);
    }

    public void OnOwnerChange(Player newOwner, Player previousOwner)
    {
        OnOwnershipTransfer?.Invoke();
    }

    #region RPCStuffThisTime

    public void LazyRegister()
    {
        Telegram.Register("grab_control", photonView, ControlObjectOnNetworkRPC);
        Telegram.Register("grab_release", photonView, ReleaseObjectOnNetworkRPC);
        Telegram.Register("grab_activated", photonView, OnActivatedRPC);
        Telegram.Register("grab_deactivated", photonView, OnDeactivatedRPC);
        Telegram.Register("toggle_kinematic", photonView, ToggleKinematicRPC);
    }

    /// <summary>
    /// Runs on every client. Non-owners turn kinematic on and drop any local hold, so only the
    /// owner simulates the held object.
    /// </summary>
    private void ControlObjectOnNetworkRPC(bool isHandNull) //this means that the kinematic state needs to be switched to false to work on non owned clients
    {
        _isBeingGrabbed = true;

        // With single-hand swapping, an instant grab lets another hand take the object over while
        // it is held.
        if (grabComponent.singleHandOnly && grabComponent.allowHeldSwapping)
            grabComponent.instantGrab = true;

        if (grabComponent.ignoreWeight)
        {
            // Weight-ignoring objects get a light, undamped body while held. The release path
            // restores the saved start values.
            grabComponent.body.mass = 0.5f;
            grabComponent.body.linearDamping = 0;
            grabComponent.body.angularDamping = 0;
        }

        if (!toggleKinematic)
            return; //Don't toggle kinematic off

        if (!photonView.IsMine)
        {
            grabComponent.isGrabbable = false;
            if (grabComponent.IsHeld())
                grabComponent.ForceHandsRelease();
        }

        // Any pending kinematic change is cancelled so an older coroutine cannot overwrite this
        // newer state.
        if (_changingKinematic != null)
            StopCoroutine(_changingKinematic);

        _changingKinematic = StartCoroutine(ChangeKinematic(isHandNull || !photonView.IsMine));
    }

    private void ReleaseObjectOnNetworkRPC()
    {
        _isBeingGrabbed = false;

        if (grabComponent.singleHandOnly && grabComponent.allowHeldSwapping)
            grabComponent.instantGrab = _originalInstantGrab;

        // Restores grabbability on release. For owner-only objects it is restored only on the
        // owner.
        grabComponent.isGrabbable = !onlyOwnerGrabbing || photonView.IsMine;

        if (grabComponent.ignoreWeight && grabComponent.body)
        {
            grabComponent.body.mass = StartMass;
            grabComponent.body.linearDamping = StartDrag;
            grabComponent.body.angularDamping = StartAngularDrag;
        }

        if (!toggleKinematic)
            return; //Don't toggle kinematic off

        if (_changingKinematic != null)
            StopCoroutine(_changingKinematic);

        var placepointMakeKinematic = (grabComponent.placePoint != null) && grabComponent.placePoint.makePlacedKinematic; //If were on a PlacePoint that makes the grabbable kinematic after (Ex. Liftable hog), then make it kinematic. 
        var noPhysicsSwitching = !setFallAfter && !makeZeroG; //No physics switching, some other component must deal with this. We automatically just want kinematic true afterwards.
        var cameraLock = !setFallAfter && makeZeroG && !photonView.IsMine; // We set no gravity but disregard setFallAfter (This is set when the Jump ipad is being held for example). When the local client grabs it, it gets owned by mainCam, so isMine is true -> OnRelease makes kinematic false b/c of this.
        var specialCaseIpad = setFallAfter && !photonView.IsMine && letOwnerHandlePhysics; // (Ex. Money Can't Buy bundle)
        // Kinematic stays on after release if any listed case holds. Otherwise the body goes
        // dynamic so it can fall or float.
        var doKinematic = specialCaseIpad || placepointMakeKinematic || noPhysicsSwitching || cameraLock;

        _changingKinematic = StartCoroutine(ChangeKinematic(doKinematic));
    }


    private void OnActivatedRPC()
    {
        // The owner already ran its squeeze locally, so only remote copies replay it.
        if (photonView.IsMine)
            return;

        grabComponent.onSqueeze.Invoke(null, grabComponent);
    }

    private void OnDeactivatedRPC()
    {
        if (photonView.IsMine)
            return;

        grabComponent.onUnsqueeze.Invoke(null, grabComponent);
    }

    private void ToggleKinematicRPC(bool kinematic)
    {
        toggleKinematic = kinematic;
    }
    #endregion

    public void ResetObjectTransform()
    {
        if (grabComponent.IsHeld())
            grabComponent.HandsRelease();

        transform.SetPositionAndRotation(GetStartPos, GetStartRot);
    }

    public void ResetObjectTransformLocal()
    {
        if (grabComponent.IsHeld())
            grabComponent.HandsRelease();

        transform.SetLocalPositionAndRotation(GetStartPosLocal, GetStartRotLocal);
    }

    #region AutohandShit
    public void ControlObject(Hand hand, Grabbable grabbable)
    {
        if (!grabComponent.isGrabbable)
            return;

        StartCoroutine(ControlObjectCoroutine(hand == null));
    }

    public void ReleaseObject(Hand hand, Grabbable grabbable)
    {
        if (!photonView.IsMine)
            return;

        // A release is sent only when no hand still holds the object. This keeps a two-hand hold
        // from being broken by letting go with one hand.
        if (grabbable.HeldCount(false, true, false) > 0)
            return;

        photonView.SendTelegram("grab_release", RpcTarget.All);
    } 
    #endregion

    public void ControlObjectXRTool(Grabbable grabbable)
    {
        if (!grabComponent.isGrabbable)
            return;

        _isHeldByXR = true;
        ControlObject(null, grabbable); 
    }

    public void ReleaseObjectXRTool(Grabbable grabbable)
    {
        if (!photonView.IsMine)
            return;

        _isHeldByXR = false;
        ReleaseObject(null, grabbable);
    }

    public void ToggleKinematicNetworked(bool kinematic)
    {
        photonView.SendTelegram("toggle_kinematic", RpcTarget.All, kinematic);
    }

    public void ResetObjectKinematic()
    {
        if (!grabComponent)
            return;

        if (grabComponent.body)
            grabComponent.body.useGravity = setFallAfter;

        if (_changingKinematic != null)
            StopCoroutine(_changingKinematic);

        _changingKinematic = StartCoroutine(ChangeKinematic(_startKinematic));
    }

    /// <summary>
    /// Force grab
    /// </summary>
    /// <param name="isGrabbedByPlacepoint">Grabbed by placepoint</param>
    public void SetPlacePointGrabbed(bool isGrabbedByPlacepoint)
    {
        // The place-point flag is set after the grab or release call. When releasing, the flag is
        // still true during the call, which skips the owner-only hold guard in Update.
        if (isGrabbedByPlacepoint)
            ControlObject(null, grabComponent);
        else
            ReleaseObject(null, grabComponent);

        IsPlacePointGrabbed = isGrabbedByPlacepoint;
    }

    private void OnActivateEvent(Hand hand, Grabbable grabbable)
    {
        if (photonView.IsMine)
            photonView.SendTelegram("grab_activated", RpcTarget.Others);
    }

    private void OnDeactivateEvent(Hand hand, Grabbable grabbable)
    {
        if (photonView.IsMine)
            photonView.SendTelegram("grab_deactivated", RpcTarget.Others);
    }

    public void OwnershipMethod(Hand hand, Grabbable grabbable)
    {
        if (!grabComponent.isGrabbable)
            return;

        if (photonView.IsMine)
            return; //End here if not calling object

        StartCoroutine(AttemptOwnership());
    }

    private void ChangeJointBreakStart(Hand hand, Grabbable grabbable)
    {
        if (!grabComponent.isGrabbable)
            return;

        // An infinite start break force needs no temporary raise.
        if (Single.IsPositiveInfinity(StartJointBreak)) //Eh
            return;

        if (_changingJointBreak != null)
            StopCoroutine(_changingJointBreak);

        _changingJointBreak = StartCoroutine(ChangeJointBreak());
    }

    #region ProperCoroutines
    IEnumerator ControlObjectCoroutine(bool isHandNull)
    {
        // The grab is announced only after any ownership request finishes, because Photon
        // transfers ownership asynchronously.
        yield return new WaitUntil(() => !IsChangingOwnership);

        if (photonView.IsMine)
        {
            if (grabComponent.body)
                grabComponent.body.useGravity = setFallAfter;

            photonView.SendTelegram("grab_control", RpcTarget.All, isHandNull);
        }
        else
            Debug.LogError($"Ownership change didnt work on {gameObject.name} because we don't own it");

        
    }
    IEnumerator AttemptOwnership()
    {
        IsChangingOwnership = true;
        // Requests ownership every 0.05 s until it is granted or the object stops being grabbable.
        // The loop never times out.
        while (grabComponent.isGrabbable && !photonView.IsMine)
        {
            photonView.RequestOwnership();
            yield return _ownershipCheckDelay;
        }

        photonView.SendTelegram("grab_control", RpcTarget.All, false);

        if (photonView.OwnershipTransfer != OwnershipOption.Takeover)
            Debug.LogError(
                $"Grabbing on {gameObject.name}: OwnershipTransfer is {photonView.OwnershipTransfer}; " +
                $"prefer Takeover so the host can reclaim remote theft.");

        IsChangingOwnership = false;
    }
    

    /// <summary>
    /// Waits until a rigidbody exists and ownership has settled before applying the state, so a
    /// pending transfer cannot cancel it.
    /// </summary>
    IEnumerator ChangeKinematic(bool kinematic)
    {
        while (grabComponent.body == null)
            yield return new WaitForEndOfFrame();

        while (IsChangingOwnership)
            yield return new WaitForEndOfFrame(); //This fixes things sometimes just not switching the kinematic state and making object not grabbable the fuck

        grabComponent.body.isKinematic = kinematic;

        _changingKinematic = null;
    }

    IEnumerator ChangeJointBreak()
    {
        // Joint breaking is turned off for 0.5 s after a grab starts, so the snap into the hand
        // does not break the joint.
        grabComponent.jointBreakForce = Single.PositiveInfinity;
        yield return new WaitForSeconds(0.5f);
        grabComponent.jointBreakForce = StartJointBreak;
    }

    /// <summary>
    /// Every object needs to be initialized again upon loading / changing rooms no matter what because NetworkableManager destroyYS THEM. 
    /// We can set the transform the same way as local stuff (Which will fail bc I never binded it to being RPC, and I only want to call it anyway from a client controlling it) AND mainclient setting it (Which has a perfectly good reason for it)
    /// What we have here is at start we have masterclient, after the transport is secure we can use the photon network to do whatever we want. 
    /// </summary>
    /// <returns></returns>
    IEnumerator InitializeKinematicOnJoin()
    {
        //Wait until master client is with us
        while (!PhotonNetwork.InRoom)
            yield return null;

        // The master client keeps its scene state. Other clients wait for a body and then become
        // kinematic unless they own the object.
        if (!PhotonNetwork.IsMasterClient)
            while (!grabComponent || !grabComponent.body)
                yield return null; //Every guy that isn't the owner waits until they get physics changes to change the state
        else
            yield break;

        // Objects already held when they come to life keep the state set by the grab.
        if (IsHeldNetworked)
            yield break; //Do not apply for things coming to life holding stuff.

        grabComponent.body.isKinematic = !photonView.IsMine;
        _startKinematic = grabComponent.body.isKinematic;
    } 
    #endregion
}
