/*
 * Lets the local player sit on a seat and shares who is sitting over Photon. Initialize turns the
 * leave-trigger boxes into shape data and adds disabled floor and side-wall colliders.
 * StartSitting enables those colliders, reports the sitter to the master through SitTriggerHandler
 * and teleports the player onto the seat. While seated, FixedUpdate runs an overlap test each
 * physics step and stands the player up once their main collider is outside every leave box.
 * InformedOfSit stores who is sitting and switches the highlight triggers.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.Events;
using CreatorSpace;

public class VXRLSitTrigger : MonoBehaviourPunCallbacks
{
    public bool HideGizmos = false;
    public ExitingWalls exitingWalls;
    [SerializeField] bool showUnityEvents = false;
    [ShowIf("showUnityEvents")] public UnityEvent onEnterSeat;
    [ShowIf("showUnityEvents")] public UnityEvent onExitSeat;
    #region <InternalReferences>
    [SerializeField, Header("Internal References")] bool showInternalReferences = false;
    [SerializeField, ShowIf("showInternalReferences")] LayerMask playerLayer = 1 << 26;
    Collider[] highlightTriggers = new Collider[0];
    BoxCollider[] leaveTriggers = new BoxCollider[0];
    BoxCollider[] seatItselfColliders = new BoxCollider[0];
    List<BoxCollider> exitColliders = new List<BoxCollider>();
    /// <summary>
    /// Null means the seat is free. StartSitting refuses while it is set, and it changes only in
    /// InformedOfSit.
    /// </summary>
    Player whoIsSitting;
    bool HasPView = false;
    /// <summary>
    /// Turned on only by the teleport's end event, so FixedUpdate does not stand the player up
    /// while they are still being moved onto the seat.
    /// </summary>
    bool leaveTriggersEnabled = false;
    [ShowNativeProperty] public int SeatID { get; internal set; }
    [SerializeField, ShowIf("showInternalReferences")] Transform leavingTrigger;
    public Transform LeavingTrigger => leavingTrigger;
    [SerializeField, ShowIf("showInternalReferences")] Transform highlightingTrigger;
    public Transform HighlightingTrigger => highlightingTrigger;
    [SerializeField, ShowIf("showInternalReferences")] Transform exitingWallsTransform;
    /// <summary>
    /// Each true block flag makes Initialize add a thin solid wall on that side of every leave box.
    /// </summary>
    [System.Serializable] public struct ExitingWalls
    {
        public bool blockFront, blockBack, blockLeft, blockRight;
        public bool blockBackLegsOnly, blockLeftLegsOnly, blockRightLegsOnly;
    }
    #endregion

    #region <Creator Toolkit>
    /// <summary>
    /// Sizes the leave trigger to the box and the highlight trigger 30% larger, and blocks each
    /// side missing from exitSides, so Front alone walls off back, left and right. It matters only
    /// before Initialize, which builds colliders from these values once.
    /// </summary>
    public void SetUpForCreatorToolkit(Vector3 size, BrabeMex.CreatorToolkit.VXRL_CTK_SitLocation.SeatExit exitSides)
    {
        SetTriggerSize(leavingTrigger, size);
        SetTriggerSize(highlightingTrigger, size * 1.3f);
        exitingWalls = new ExitingWalls()
        {
            blockFront   = (exitSides & BrabeMex.CreatorToolkit.VXRL_CTK_SitLocation.SeatExit.Front) == 0,
            blockBack    = (exitSides & BrabeMex.CreatorToolkit.VXRL_CTK_SitLocation.SeatExit.Back) == 0,
            blockLeft    = (exitSides & BrabeMex.CreatorToolkit.VXRL_CTK_SitLocation.SeatExit.Left) == 0,
            blockRight   = (exitSides & BrabeMex.CreatorToolkit.VXRL_CTK_SitLocation.SeatExit.Right) == 0,

            blockBackLegsOnly  = false,
            blockLeftLegsOnly  = false,
            blockRightLegsOnly = false
        };
    }

    static void SetTriggerSize(Transform trigger, Vector3 size)
    {
        if (trigger == null) return;

        BoxCollider[] boxes = trigger.GetComponents<BoxCollider>();
        for (int i = 0; i < boxes.Length; i++)
        {
            boxes[i].size = size;

            // Keep the collider pivot contract: collider sits upward from the seat plane.
            Vector3 center = boxes[i].center;
            // Example: a height of 1.2 puts center y at 0.6, so the box spans 0 to 1.2; center x
            // and z are kept.
            center.y = size.y * 0.5f;
            boxes[i].center = center;
        }
    }
    #endregion

    void Start() => Initialize();

    /// <summary>
    /// Runs once. InformedOfSit also calls it, so a seat update that arrives before Start still
    /// finds the trigger arrays filled.
    /// </summary>
    public void Initialize()
    {
        if (initialized)
            return;

        HasPView = photonView != null;
        if (HasPView)
        {
            SeatID = photonView.ViewID;
            SitTriggerRegistry.AddToPViewRegistry(this);

            if (photonView.TryGetComponent(out SelectionBubble foundBubble))
            {
                SelectionBubble.OnBubbleReady(gameObject, bubble =>
                {
                    bubbleCache = bubble;
                    // Grabbing the seat's object stands the local sitter up. The bubble is cached
                    // so OnDestroy can unsubscribe.
                    bubble.GrabbedEvent += TryStopSitting;
                });
            }
        }

        highlightTriggers = highlightingTrigger.gameObject.GetComponents<Collider>();

        leaveTriggers = leavingTrigger.gameObject.GetComponents<BoxCollider>();
        // Each leave box gets a solid floor box 0.001 high with the same x/z footprint, disabled
        // until someone sits; DoesPlayerFit tests points against these.
        seatItselfColliders = new BoxCollider[leaveTriggers.Length];
        for (int i = 0; i < leaveTriggers.Length; i++)
        {
            seatItselfColliders[i] = leavingTrigger.gameObject.AddComponent<BoxCollider>();
            seatItselfColliders[i].isTrigger = false;
            seatItselfColliders[i].size = new Vector3(leaveTriggers[i].size.x, 0.001f, leaveTriggers[i].size.z);
            seatItselfColliders[i].center = new Vector3(leaveTriggers[i].center.x, 0.001f, leaveTriggers[i].center.z);
            seatItselfColliders[i].enabled = false;
            // From here the leave box is only shape data: IsPlayerInChairTrigger reads its center,
            // size and transform for an OverlapBox query.
            leaveTriggers[i].enabled = false;
        }

        exitingWallsTransform.localRotation = leavingTrigger.localRotation;
        exitColliders = new List<BoxCollider>();
        foreach (var trigger in leaveTriggers)
        {
            // Example: a box centered at z 0 with depth 0.6 gets front and back walls at z 0.3 and
            // -0.3, each 0.001 thick and spanning the box's width and height. Side walls use x the
            // same way.
            if (exitingWalls.blockFront)
            {
                BoxCollider tempBox = exitingWallsTransform.gameObject.AddComponent<BoxCollider>();
                tempBox.isTrigger = false;
                tempBox.center = new Vector3(trigger.center.x, trigger.center.y, trigger.center.z + trigger.size.z / 2f);
                tempBox.size = new Vector3(trigger.size.x, trigger.size.y, 0.001f);
                tempBox.enabled = false;
                exitColliders.Add(tempBox);
            }
            if (exitingWalls.blockBack)
            {
                BoxCollider tempBox = exitingWallsTransform.gameObject.AddComponent<BoxCollider>();
                tempBox.isTrigger = false;
                tempBox.center = new Vector3(trigger.center.x, trigger.center.y, trigger.center.z + (trigger.size.z / 2f) * -1f);
                tempBox.size = new Vector3(trigger.size.x, trigger.size.y, 0.001f);
                tempBox.enabled = false;
                exitColliders.Add(tempBox);
            }
            if (exitingWalls.blockRight)
            {
                BoxCollider tempBox = exitingWallsTransform.gameObject.AddComponent<BoxCollider>();
                tempBox.isTrigger = false;
                tempBox.center = new Vector3(trigger.center.x + (trigger.size.x / 2f), trigger.center.y, trigger.center.z);
                tempBox.size = new Vector3(0.001f, trigger.size.y, trigger.size.z);
                tempBox.enabled = false;
                exitColliders.Add(tempBox);
            }
            if (exitingWalls.blockLeft)
            {
                BoxCollider tempBox = exitingWallsTransform.gameObject.AddComponent<BoxCollider>();
                tempBox.isTrigger = false;
                tempBox.center = new Vector3(trigger.center.x + (trigger.size.x / 2f) * -1f, trigger.center.y, trigger.center.z);
                tempBox.size = new Vector3(0.001f, trigger.size.y, trigger.size.z);
                tempBox.enabled = false;
                exitColliders.Add(tempBox);
            }
        }
        initialized = true;
    }

    void OnDestroy()
    {
        if (HasPView)
            SitTriggerRegistry.RemoveFromPViewRegistry(this);

        // cachedPlayerSit is set only by the first leave check, so a seat the player never sat on
        // skips this.
        if (cachedPlayerSit && cachedPlayerSit.CurrentSeat == this)
            cachedPlayerSit.LeaveSeat(this);
        if (bubbleCache)
            bubbleCache.GrabbedEvent -= TryStopSitting;
    }

    /// <summary>
    /// Only the master acts. If the departing player was sitting here, it frees the seat by sending
    /// actor number -1.
    /// </summary>
    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        if (!PhotonNetwork.IsMasterClient)
            return;
        if (otherPlayer == whoIsSitting)
            SitTriggerHandler.TellMaster(HasPView, SeatID, -1);
    }

    /// <summary>
    /// The master is told before the teleport starts, so the floor and wall colliders turn on at
    /// once; leave checking starts only when the teleport ends.
    /// </summary>
    public void StartSitting()
    {
        if (whoIsSitting != null)
            return;

        InformMasterOfSit(PhotonNetwork.LocalPlayer);
        LocalPlayerManager.GetInstance.Teleporter.InternalTeleport(transform.position, true, transform.rotation,
            startEvent: () => LocalPlayerManager.GetInstance.SitComponent.SetSitting(this),
            endEvent: () => EnableDisableLeaveTriggers(true),
            midEvent: () => onEnterSeat?.Invoke()
        );
    }

    void EnableDisableLeaveTriggers(bool enable) => leaveTriggersEnabled = enable;

    /// <summary>
    /// Leaves the seat only if this is playerSit's current seat, but always reports the seat free
    /// and invokes onExitSeat.
    /// </summary>
    public void StopSitting(PlayerSit playerSit)
    {
        if (playerSit.CurrentSeat == this)
            playerSit.LeaveSeat(this);
        InformMasterOfSit(null);
        onExitSeat?.Invoke();
    }

    SelectionBubble bubbleCache;
    void TryStopSitting(SelectionBubble _)
    {
        if (cachedPlayerSit)
            StopSitting(cachedPlayerSit);
    }

    bool initialized = false;

    PlayerSit cachedPlayerSit;
    /// <summary>
    /// Caches the local PlayerSit, then queries each leave box in world space, with half extents
    /// scaled by lossyScale and trigger colliders included. Returns true as soon as a hit is the
    /// player's main collider.
    /// </summary>
    bool IsPlayerInChairTrigger()
    {
        if (!cachedPlayerSit)
            cachedPlayerSit = LocalPlayerManager.GetInstance.SitComponent;
        foreach (var leaveTrigger in leaveTriggers)
        {
            Vector3 worldCenter = leaveTrigger.transform.TransformPoint(leaveTrigger.center);
            Vector3 halfExtents = Vector3.Scale(leaveTrigger.size * .5f, leaveTrigger.transform.lossyScale);
            Quaternion worldRotation = leaveTrigger.transform.rotation;

            var hits = Physics.OverlapBox(worldCenter, halfExtents, worldRotation, playerLayer, QueryTriggerInteraction.Collide);
            foreach (var hit in hits)
            {
                if (cachedPlayerSit && hit == cachedPlayerSit.MainCollider)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Once checking is on, the first physics step the player is outside every leave box stands
    /// them up; StopSitting then turns checking off through InformMasterOfSit(null).
    /// </summary>
    void FixedUpdate()
    {
        if (!leaveTriggersEnabled)
            return;

        if (IsPlayerInChairTrigger())
            return;

        StopSitting(cachedPlayerSit);
    }

    /// <summary>
    /// Switches the local floor and wall colliders at once, then sends the sitter's actor number,
    /// or -1 for none. Outside a room and not in offline mode, it applies the change directly
    /// through InformedOfSit.
    /// </summary>
    void InformMasterOfSit(Player photonPlayer)
    {
        bool enableTriggers = photonPlayer != null;
        if (!enableTriggers)
            EnableDisableLeaveTriggers(enableTriggers);

        foreach (var trigger in seatItselfColliders)
            trigger.enabled = enableTriggers;
        foreach (var trigger in exitColliders)
            trigger.enabled = enableTriggers;

        int photonPlayerNum = photonPlayer != null ? photonPlayer.ActorNumber : -1;
        if (PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
            SitTriggerHandler.TellMaster(HasPView, SeatID, photonPlayerNum);
        else
            InformedOfSit(photonPlayer);
    }

    public void InformedOfSit(Player photonPlayer)
    {
        Initialize();

        bool someoneIsOnChair = photonPlayer != null;
        whoIsSitting = photonPlayer;

        // Highlight triggers are off while the seat is occupied and back on when it is freed.
        foreach (var trigger in highlightTriggers)
            trigger.enabled = !someoneIsOnChair;
    }

    /// <summary>
    /// Checks 16 points on a circle of playerRadius around the seat and returns true only if each
    /// one lies inside the x/z footprint of some floor box, with height ignored. Example: radius
    /// 0.3 on one 0.5 by 0.5 box centered there fails, since x 0.3 exceeds the half width of 0.25.
    /// With no boxes it returns false.
    /// </summary>
    public bool DoesPlayerFit(float playerRadius)
    {
        const int SAMPLE_POINTS = 16;
        for (int i = 0; i < SAMPLE_POINTS; i++)
        {
            float angle = 2f * Mathf.PI * i / SAMPLE_POINTS;
            Vector3 offset = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * playerRadius;
            Vector3 worldPoint = transform.position + offset;

            bool inside = false;
            foreach (var box in seatItselfColliders)
            {
                Vector3 localPoint = box.transform.InverseTransformPoint(worldPoint) - box.center;
                float halfX = box.size.x * 0.5f;
                float halfZ = box.size.z * 0.5f;
                if (Mathf.Abs(localPoint.x) <= halfX && Mathf.Abs(localPoint.z) <= halfZ)
                {
                    inside = true;
                    break;
                }
            }
            if (!inside) return false;
        }
        return true;
    }
}
