/*
 * Turns a factory piece into a host that absorbs sticky pieces on contact, merging them into one
 * grabbable composite with combined mass, capabilities, visuals and a name key. Stick checks
 * CanAcceptIncoming, plays effects, records the incoming renderers and updates counts and flags
 * through ApplyIncomingToComposite. It then strips the incoming object in stages: disabled and
 * parented at once, its components destroyed a frame later, and its colliders tied back to the
 * host's Grabbable after a second. ResetCompositeState rebuilds the counts, recorded types,
 * negative parity and renderer list from the host's own piece, both in Awake and after
 * ConsumeAllAttached.
 */
using Autohand;
using Autohand.Demo;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Misc.Tags;

/// <summary>
/// Stickable: stays in scene, accepts incoming sticky pieces, consumes them, and updates one composite visual.
/// Rules:
///  - Negative pieces can stick an unlimited number of times (color preference = negative).
///  - All other pieces can stick at most maxNonNegativePieces times.
///  - Only 2 non-negative piece types can combine into composites.
/// </summary>
[DisallowMultipleComponent]
public class FactoryPieceStickable : MonoBehaviour
{
    [Header("Sticky Settings")]
    [SerializeField] Rigidbody body;

    [Tooltip("This index must match the sticky object to stick")]
    public int stickIndex;

    [Tooltip("How strong the joint is between the stickable and this")]
    [SerializeField] private float stickStrength = 1f;
    [Tooltip("Multiplier for required stick speed to activate")]
    public float stickSpeedMultiplier = 1;

    [Header("FX")]
    [SerializeField] ParticleSystem stickSparks;
    [SerializeField] AudioSource combineSound;
    [SerializeField] AudioSource sparksSound;

    /// <summary>
    /// Both branches of the parenting call in SpawnStickFx pass this transform, so the value of
    /// this flag does not change where the sparks end up.
    /// </summary>
    [SerializeField] bool parentFxToStickable;

    [Header("Rules")]
    [SerializeField, Min(1)] private int maxNonNegativePieces = 2;

    [Header("Composite Physics")]
    [SerializeField] private bool disableHostGravityWhenAntiGravPresent = true;

    [Header("Event")]
    public UnityEvent OnStick;
    public UnityEvent EndStick;

    [HideInInspector] public Grabbable grabbable;

    /// <summary>
    /// Pairs a pool with a network view ID so that ConsumeAllAttached can return each absorbed
    /// object to the pool it came from.
    /// </summary>
    [System.Serializable]
    private struct ConsumedRecord
    {
        public ObjPool pool;
        public int viewId;
        public ConsumedRecord(ObjPool pool, int viewId)
        {
            this.pool = pool;
            this.viewId = viewId;
        }
    }

    readonly List<ConsumedRecord> consumed = new List<ConsumedRecord>();

    // Composite rendering and physics state
    readonly List<MeshRenderer> compositeRenderers = new List<MeshRenderer>();
    /// <summary>
    /// Keyed by renderer, this holds the material seen when the renderer was first registered.
    /// ResetCompositeState does not clear it, so the first recorded material is always the one
    /// restored.
    /// </summary>
    readonly Dictionary<MeshRenderer, Material> positiveMaterials = new Dictionary<MeshRenderer, Material>();
    bool antiGravPresent;
    /// <summary>
    /// The host's own gravity setting, captured once so it can be restored after an anti-gravity
    /// piece is no longer counted.
    /// </summary>
    bool defaultHostUseGravity;
    bool cachedDefaultGravity;

    // Reference to the currently-sticking sticky piece.
    private FactoryPieceSticky stickSource = null;

    /// <summary>
    /// A negative host starts with negativeCount at 1 after ResetCompositeState, so it reports true
    /// even before anything has stuck to it.
    /// </summary>
    public bool IsCompositeHost => consumed.Count > 0 || nonNegativeCount > 1 || negativeCount > 0;

    AlgebraPiece algebraPiece;

    /// <summary>
    /// These record the first two non-negative types in the composite, which decide the name key.
    /// Any further non-negative pieces are still counted, but they are not recorded here and add no
    /// capability.
    /// </summary>
    private AlgebraPieceType? nnTypeA = null;
    private AlgebraPieceType? nnTypeB = null;

    /// <summary>
    /// Flips with each negative piece, so an even number of negatives leaves the composite
    /// positive. For example, host plus negative plus negative gives false.
    /// </summary>
    bool compositeIsNegative;
    int nonNegativeCount;
    int negativeCount;

    /// <summary>
    /// Guards against re-entry, for example when an event raised inside Stick leads to another
    /// Stick call before the first has finished.
    /// </summary>
    bool isSticking;

    private void Awake()
    {
        grabbable = GetComponent<Grabbable>();
        algebraPiece = GetComponent<AlgebraPiece>();
        if (!body)
        {
            body = GetComponent<Rigidbody>();
        }

        // Gravity is cached before ResetCompositeState runs, because that method may switch
        // gravity off when the host is itself an anti-gravity module.
        if (body && cachedDefaultGravity == false)
        {
            defaultHostUseGravity = body.useGravity;
            cachedDefaultGravity = true;
        }

        ResetCompositeState();
    }

    public void InitializeSparks(ParticleSystem sparks, AudioSource combine, AudioSource sparksLoop)
    {
        stickSparks = sparks;
        combineSound = combine;
        sparksSound = sparksLoop;
    }

    public void Stick(FactoryPieceSticky source, Vector3 contactPoint, Vector3 contactNormal)
    {
        if (isSticking) return;
        isSticking = true;

        // The finally block clears isSticking on every early return and on any exception, so a
        // rejected piece never blocks later sticks.
        try
        {
            if (!source) return;

            // Evaluate rules first. Rejected incoming does nothing.
            if (!CanAcceptIncoming(source)) return;

            AlgebraPiece sourcePiece = source.algebraPiece;
            ObjPool sourcePool = sourcePiece != null ? sourcePiece.GetPool : null;
            // The pool and view are read here, before MakeIncomingInertAndParent and the delayed
            // destroy begin changing the source's components.
            global::Photon.Pun.PhotonView sourceView = source.GetComponent<global::Photon.Pun.PhotonView>();

            // --- Player-side visual acknowledgment ---
            stickSource = source;
            SpawnStickFx(contactPoint, contactNormal);

            // Capture the incoming renderers NOW (the object will be inert before we destroy).
            RegisterRenderersFrom(source.gameObject, sourcePiece);

            // Update composite found piece count/capability.
            ApplyIncomingToComposite(source);

            // --- Algebraic calibration (if the source exposes it) ---
            if (sourcePiece != null)
            {
                sourcePiece.CalbirateCollision();
            }

            LocalPlayerManager.GetInstance.RightHand.Hand.PlayHapticVibration(0.5f, 0.5f);
            LocalPlayerManager.GetInstance.LeftHand.Hand.PlayHapticVibration(0.5f, 0.5f);

            // Tell sticky host it has been consumed (prevents release)
            source.MarkConsumed();


            // The incoming body's mass is added to the host grabbable's target mass. For example,
            // a target mass of 1 plus an incoming mass of 0.5 gives 1.5. This must be read before
            // the incoming Rigidbody is destroyed on the next frame.
            if(grabbable != null && source.body != null)
                grabbable.UpdateGrabbableRigidbodySettings(0, .05f, grabbable.targetMass + source.body.mass);
            // Strip the incoming piece so it can never be grabbed, thrown or simulated again.
            MakeIncomingInertAndParent(source);

            // Destroy the incoming piece's components on the next frame.
            StartCoroutine(DestroyIncomingEndOfFrame(source));

            // Track consumption so detach/destruction can release it back into its pool.
            if (sourcePool != null && sourceView != null)
            {
                // A piece with no pool or no PhotonView is absorbed but not recorded, so
                // ConsumeAllAttached never returns it to a pool.
                consumed.Add(new ConsumedRecord(sourcePool, sourceView.ViewID));
            }

            // Remake grabbable
            StartCoroutine(MakeChildrenGrabbableAfterDelay(grabbable));

            OnStick?.Invoke();
        }
        finally
        {
            isSticking = false;
        }
    }

    /// <summary>
    /// Loops backwards so that RemoveAt does not shift entries that have not been visited yet.
    /// Records whose pool is gone are dropped without being consumed. The composite is then rebuilt
    /// as if only the host piece existed.
    /// </summary>
    public void ConsumeAllAttached()
    {
        for (int i = consumed.Count - 1; i >= 0; i--)
        {
            ConsumedRecord consumed_record = consumed[i];
            if (consumed_record.pool == null)
            {
                consumed.RemoveAt(i);
                continue;
            }

            consumed_record.pool.ConsumeViewId(consumed_record.viewId);
            consumed.RemoveAt(i);
        }
        stickSource = null;
        ResetCompositeState();
    }

    /// <summary>
    /// A negative host counts as one negative and has no recorded type, so
    /// RefreshDisplayNameAndDescription leaves its name alone until a non-negative piece arrives.
    /// </summary>
    void ResetCompositeState()
    {
        if (algebraPiece != null && algebraPiece.pieceType == AlgebraPieceType.Negative)
        {
            nonNegativeCount = 0;
            negativeCount = 1;

            nnTypeA = null;
            nnTypeB = null;
        }
        else
        {
            nonNegativeCount = 1;
            negativeCount = 0;

            nnTypeA = (algebraPiece != null) ? algebraPiece.pieceType : (AlgebraPieceType?)null;
            nnTypeB = null;
        }

        compositeIsNegative = false;
        compositeRenderers.Clear();

        // Register own visuals (as a non-negative piece).
        // Negative pieces don’t register neutral colors into composite.
        RegisterRenderersFrom(base.gameObject, algebraPiece);

        RefreshDisplayNameAndDescription();

        // Anti-gravity is re-derived only from the host's own type here, so pieces absorbed
        // earlier no longer keep gravity off.
        antiGravPresent = algebraPiece != null && algebraPiece.pieceType == AlgebraPieceType.AntiGravModule;

        ApplyCompositePhysics();
    }

    void ApplyCompositePhysics()
    {
        // When the option is off, this method never touches useGravity.
        if (!disableHostGravityWhenAntiGravPresent) return;
        if (!body) return;

        if (antiGravPresent)
        {
            body.useGravity = false;
        }
        else
        {
            if (cachedDefaultGravity)
                body.useGravity = defaultHostUseGravity;
        }
    }

    // ----------------------------------------------------------------
    // RULE EVALUATION
    // ----------------------------------------------------------------
    public bool CanAcceptIncoming(FactoryPieceSticky incoming)
    {
        // A piece without an AlgebraPiece is always rejected, even when it is sticky.
        if (incoming == null || incoming.algebraPiece == null) return false;

        // Negative unlimited.
        if (incoming.algebraPiece.pieceType == AlgebraPieceType.Negative)
            return true;

        // Non-negative capped.
        return nonNegativeCount < maxNonNegativePieces;
    }

    /// <summary>
    /// Negatives only flip the parity and recolour the composite. They add no renderers and no
    /// capability, and they never count against maxNonNegativePieces.
    /// </summary>
    void ApplyIncomingToComposite(FactoryPieceSticky incoming)
    {
        AlgebraPiece incomingPiece = incoming.algebraPiece;
        if (!incomingPiece || !algebraPiece) return;

        if (incomingPiece.pieceType == AlgebraPieceType.Negative)
        {
            negativeCount++;
            compositeIsNegative = !compositeIsNegative;

            // Apply negative to host color.
            algebraPiece.ApplyNegative();
            // Recolours every registered renderer to match the new parity, so a second negative
            // restores the recorded positive materials.
            ApplyNegativeToAllCompositeRenderers();

            RefreshDisplayNameAndDescription();
            return;
        }

        nonNegativeCount++;

        if (incomingPiece.pieceType == AlgebraPieceType.AntiGravModule)
            antiGravPresent = true;

        // record for descriptions
        if (nnTypeA == null)
            nnTypeA = incomingPiece.pieceType;
        else if (nnTypeB == null)
            nnTypeB = incomingPiece.pieceType;
        else
            return;

        // Add effect components running AddCapability(codified)
        algebraPiece.AddCapability(incomingPiece.Capability);

        // Apply composite physics without double-apply
        ApplyCompositePhysics();

        // Renderers from the piece that just arrived were registered with their positive look, so
        // they are recoloured here while the composite is negative.
        if (compositeIsNegative)
            ApplyNegativeToAllCompositeRenderers();

        RefreshDisplayNameAndDescription();
    }

    /// <summary>
    /// The true argument also collects renderers on inactive children. Each renderer is listed
    /// once, and its first material is kept as its positive look.
    /// </summary>
    void RegisterRenderersFrom(GameObject root, AlgebraPiece piece)
    {
        if (!root || piece == null) return;
        if (piece.pieceType == AlgebraPieceType.Negative) return;

        MeshRenderer[] renderers = root.GetComponentsInChildren<MeshRenderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            MeshRenderer r = renderers[i];
            if (r && !compositeRenderers.Contains(r))
                compositeRenderers.Add(r);
            if (r && !positiveMaterials.ContainsKey(r))
                positiveMaterials[r] = r.sharedMaterial;
        }
    }

    void ApplyNegativeToAllCompositeRenderers()
    {
        if (!algebraPiece) return;

        Material neg = algebraPiece.GetNegativeMaterialForComposite();
        if (!neg) return;

        // Renderers destroyed since they were registered compare as null and are removed, which is
        // why the loop runs backwards.
        for (int i = compositeRenderers.Count - 1; i >= 0; i--)
        {
            MeshRenderer r = compositeRenderers[i];
            if (!r) { compositeRenderers.RemoveAt(i); continue; }
            // A second negative turns the composite positive again, so each renderer gets back
            // the material it had when it was registered.
            if (compositeIsNegative) r.material = neg;
            else if (positiveMaterials.TryGetValue(r, out var positive)) r.sharedMaterial = positive;
        }
    }

    void RefreshDisplayNameAndDescription()
    {
        if (!algebraPiece) return;

        // With no recorded type there is nothing to name, so the piece keeps its current key and
        // inverted flag.
        if (nnTypeA == null) return;

        if(nnTypeB == null)
        {
            ApplyTranslationInfoToPiece(GetSingleName(nnTypeA.Value));
            return;
        }

        ApplyTranslationInfoToPiece(GetComboName(nnTypeA.Value, nnTypeB.Value));
    }

    void ApplyTranslationInfoToPiece(string nameKey)
    {
        if (!algebraPiece) return;

        // Only these two values are written here. Turning the key and flag into text on screen is
        // left to AlgebraPiece.
        algebraPiece.LatestPieceInverted = compositeIsNegative;
        algebraPiece.LatestTranslationKey = nameKey;
    }

    void MakeIncomingInertAndParent(FactoryPieceSticky source)
    {
        if (!source) return;

        Grabbable grab = source.GetComponent<Grabbable>();
        Rigidbody rb = source.GetComponent<Rigidbody>();

        FactoryPieceSticky sticky = source.GetComponent<FactoryPieceSticky>();
        Tags tags = source.GetComponent<Tags>();
        DistanceGrabbable distanceGrabbable = source.GetComponent<DistanceGrabbable>();
        GrabbableNetworkController netController = source.GetComponent<GrabbableNetworkController>();
        InspectSpin3D spin = source.GetComponent<InspectSpin3D>();
        GazeNumberTarget gazeNumberTarget = source.GetComponent<GazeNumberTarget>();

        if (grab)
        {
            // Hands are made to let go before the Grabbable is disabled, so no player keeps
            // holding the piece being absorbed.
            grab.ForceHandsRelease();
            grab.enabled = false;
        }
        if(sticky) sticky.enabled = false;

        if (distanceGrabbable) distanceGrabbable.enabled = false;
        if (netController) netController.enabled = false;
        if (spin) spin.enabled = false;
        if (tags) tags.enabled = false;
        if (gazeNumberTarget) gazeNumberTarget.enabled = false;

        if (rb)
        {
            // Kinematic with collisions off, the child moves with the host and stops pushing
            // against the host's own colliders.
            rb.isKinematic = true;
            rb.detectCollisions = false;
        }

        // Parent under host (or host container body).
        source.transform.SetParent(body ? body.transform : this.transform, true);
    }

    /// <summary>
    /// Waiting one frame lets the calls made this frame, such as the disabling and MarkConsumed,
    /// run before the components are removed. The check afterwards covers the whole object being
    /// destroyed in the meantime.
    /// </summary>
    System.Collections.IEnumerator DestroyIncomingEndOfFrame(FactoryPieceSticky source)
    {
        yield return null;
        if (!source) yield break;

        if(source.GetComponent<GazeNumberTarget>()) Destroy(source.GetComponent<GazeNumberTarget>());
        Destroy(source.GetComponent<Rigidbody>());
        Destroy(source.GetComponent<GrabbableNetworkController>());
        Destroy(source.GetComponent<DistanceGrabbable>());
        Destroy(source.GetComponent<Tags>());
        Destroy(source.GetComponent<InspectSpin3D>());
        Destroy(source.GetComponent<Grabbable>());
        Destroy(source.GetComponent<AlgebraPiece>());
        Destroy(source.GetComponent<FactoryPieceSticky>());
    }

    /// <summary>
    /// The one-second wait lets the frame-delayed removal of the incoming Grabbable finish. The
    /// recursion below does not descend under an object that still has a Grabbable, so it can only
    /// reach the absorbed piece's colliders once that component is gone.
    /// </summary>
    System.Collections.IEnumerator MakeChildrenGrabbableAfterDelay(Grabbable grab)
    {
        if(grab == null) yield break;

        yield return new WaitForSeconds(1);

        MakeChildrenGrabbable(grab);
    }

    private void MakeChildrenGrabbable(Grabbable grab)
    {
        // Skip self
        for (int i = 0; i < transform.childCount; i++)
        {
            AddChildGrabbableRecursive(transform.GetChild(i));
        }

        // Recursive method for child objects
        void AddChildGrabbableRecursive(Transform obj)
        {
            Collider collider;
            IGrabbableEvents ignore_grabbable;
            GrabbableChild gC;
            PlacePoint placePoint;
            // Only solid colliders are linked to the host. Triggers, objects with their own grab
            // events, existing GrabbableChild components and place points are left alone.
            if (obj.CanGetComponent(out collider) && !collider.isTrigger && !obj.CanGetComponent(out ignore_grabbable) && !obj.CanGetComponent(out gC) && !obj.CanGetComponent(out placePoint))
            {
                // Grabbing any absorbed collider then grabs the host's Grabbable, so the composite
                // moves as one object.
                obj.gameObject.AddComponent<GrabbableChild>().grabParent = grab;
            }

            for (int i = 0; i < obj.childCount; i++)
            {
                Grabbable g;
                if (!obj.CanGetComponent(out g))
                {
                    AddChildGrabbableRecursive(obj.GetChild(i));
                }
            }
        }
    }

    private void SpawnStickFx(Vector3 point, Vector3 normal)
    {
        if (!stickSparks) return;
        // LookRotation cannot use a zero vector, so a normal shorter than 0.01 in length falls
        // back to the identity rotation.
        Quaternion rot = normal.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(normal) : Quaternion.identity;

        stickSparks.transform.SetParent(parentFxToStickable ? transform : transform, true);
        stickSparks.transform.SetPositionAndRotation(point, rot);
        stickSparks.Play(true);

        if (combineSound) combineSound.Play();
        if (sparksSound) sparksSound.Play();
    }

    /// <summary>
    /// stickSource keeps the last piece that stuck until ConsumeAllAttached clears it, so this can
    /// reach a piece that has already been absorbed.
    /// </summary>
    public void ForceReleaseStick()
    {
        if (stickSource)
            stickSource.ForceRelease(this);
    }

    // Naming ============================
    private string GetSingleName(AlgebraPieceType piece)
    {
        // Types not listed return an empty key.
        switch (piece)
        {
            case AlgebraPieceType.Bolt: return "algebra_factory_item_bolt";
            case AlgebraPieceType.Gear: return "algebra_factory_item_gear";
            case AlgebraPieceType.AntiGravModule: return "algebra_factory_item_gravity";
            case AlgebraPieceType.Hammer: return "algebra_factory_item_hammer";
            case AlgebraPieceType.Microcontroller: return "algebra_factory_item_microcontroller";
            case AlgebraPieceType.Negative: return "algebra_factory_item_negative";
            default: return "";
        }
    }

    private string GetComboName(AlgebraPieceType a, AlgebraPieceType b)
    {
        // Sorting the pair makes the key the same for either order. For example, (Gear, Bolt) and
        // (Bolt, Gear) both reach the Bolt case with hi set to Gear.
        AlgebraPieceType lo = a <= b ? a : b;
        AlgebraPieceType hi = a <= b ? b : a;

        // Each pair is listed once, under the member treated as lower. Any pair that does not
        // match a case falls through to the empty key at the end.
        switch (lo)
        {
            case AlgebraPieceType.Bolt:
                switch (hi)
                {
                    case AlgebraPieceType.Bolt: return "algebra_factory_upgrade_reinforced_bolt";
                    case AlgebraPieceType.Gear: return "algebra_factory_upgrade_drive_stud";
                    case AlgebraPieceType.Hammer: return "algebra_factory_upgrade_impact_bolt";
                    case AlgebraPieceType.Microcontroller: return "algebra_factory_upgrade_smart_fastener";
                    case AlgebraPieceType.AntiGravModule: return "algebra_factory_upgrade_float_anchor";
                }
                break;

            case AlgebraPieceType.Gear:
                switch (hi)
                {
                    case AlgebraPieceType.Gear: return "algebra_factory_upgrade_compound_gear";
                    case AlgebraPieceType.Hammer: return "algebra_factory_upgrade_crank_driver";
                    case AlgebraPieceType.Microcontroller: return "algebra_factory_upgrade_servo_gear";
                    case AlgebraPieceType.AntiGravModule: return "algebra_factory_upgrade_zerog_rotor";
                }
                break;

            case AlgebraPieceType.Hammer:
                switch (hi)
                {
                    case AlgebraPieceType.Hammer: return "algebra_factory_upgrade_dual_driver";
                    case AlgebraPieceType.Microcontroller: return "algebra_factory_upgrade_auto_hammer";
                    case AlgebraPieceType.AntiGravModule: return "algebra_factory_upgrade_mass_driver";
                }
                break;

            case AlgebraPieceType.Microcontroller:
                switch (hi)
                {
                    case AlgebraPieceType.Microcontroller: return "algebra_factory_upgrade_logic_cluster";
                    case AlgebraPieceType.AntiGravModule: return "algebra_factory_upgrade_stability_core";
                }
                break;

            case AlgebraPieceType.AntiGravModule:
                if (hi == AlgebraPieceType.AntiGravModule) return "algebra_factory_upgrade_gravity_null";
                break;
        }
        return "";
    }
}
