/*
 * Moves the aim of hand-tracked XR ray interactors from the hand to the head for world-space UI.
 * Each ray under the bound hands gets a RayRigState and a proxy transform. A ray whose real UI
 * raycast hits the configured target while its line is visibly drawn takes that proxy as its ray
 * origin; the proxy sits at the hand but turns with the camera's forward. Update and LateUpdate
 * re-prepare rays and smooth the proxies, and LateUpdate also hands control back when the physical
 * hand points away long enough. Before render, the proxies are smoothed again and each hand picks
 * at most one head-controlled owner, which alone among the prepared rays keeps its UI press,
 * scroll and hover-to-select input. Tracking loss or disabling restores every interactor and
 * destroys the proxies.
 */
using System.Collections.Generic;
using Autohand;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.Interactors.Visuals;
using VXRLToolsMenuWatch = SELSABEXToolsMenuWatch;

/// <summary>
/// The large negative order runs this component's Update and LateUpdate ahead of scripts with
/// higher order values, so proxy poses are already moved when those scripts read them in the same
/// phase.
/// </summary>
[DefaultExecutionOrder(-10_000)]
public class HandTrackingUIHandler : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private HandTrackingLinker handTrackingLinker;

    [Header("Ray Priority")]
    [Tooltip("The GameObject layer identifying short rays. A qualifying short ray takes priority over long rays on the same hand.")]
    [SerializeField] private string shortRayObjectLayerName = "TeleportRay";

    [SerializeField] [HideInInspector] private bool requireVisibleHandRayForAcquire = true;

    [Header("Visible Ray Acquisition")]
    [Tooltip("A ray can acquire gaze only when its line gradient alpha multiplied by its material tint alpha exceeds this value.")]
    [SerializeField, Range(0f, 1f)] private float minimumVisibleRayAlpha = 0.001f;

    [Tooltip("Minimum interval between opacity checks for a hand-controlled ray that is hitting UI. Checks stop after gaze acquisition.")]
    [SerializeField, Min(0.02f)] private float opacityCheckInterval = 0.05f;

    [Tooltip("Optional shader color property used for material alpha. Leave empty for automatic _BaseColor, _Color or _TintColor detection. Assumes the shader multiplies vertex alpha by this tint.")]
    [SerializeField] private string materialTintColorProperty = "";

    [Header("Per-Ray Head Handoff")]
    [Tooltip("Once a hand owns head control, the physical hand must move farther than this angle away from the UI direction before ownership is returned to the hand.")]
    [SerializeField] private float handReleaseAimAngle = 50f;
    [Tooltip("How long the physical hand must remain outside the release cone before returning that ray to hand control. Prevents tracking jitter from releasing ownership.")]
    [SerializeField] private float handReleaseGraceTime = 0.12f;
    [Tooltip("Time the short gaze ray must remain off UI before a qualified long hand ray can take over. Prevents brief canvas-edge misses from switching rays.")]
    [SerializeField, Min(0f)] private float shortToLongSwitchGraceTime = 0.08f;
    [Tooltip("When true, a head-controlled line visual is shown only while the head-driven XRI ray is actually hitting the configured UI target.")]
    [SerializeField] private bool hideHeadRayWhenNotOverUI = true;

    [Header("Legacy Head Aim Validation")]
    [Tooltip("Retained for prefab/inspector compatibility. The v3 handoff no longer uses an angular head gate; XRI's actual UI result is authoritative while head-controlled.")]
    [SerializeField] private bool requireHeadLookingAtUITarget = true;
    [Tooltip("Retained for prefab/inspector compatibility. Exact XRI UI hits now decide whether the head-controlled ray is visible.")]
    [SerializeField] private float maxHeadAimAngle = 35f;

    [Header("Head-Controlled Ray Offset")]
    [Tooltip("Local-space position offset applied to each ray while it is head-controlled. Runtime Inspector changes take effect immediately.")]
    public Vector3 headControlledRayLocalPositionOffset = Vector3.zero;

    [Header("Follow Smoothing")]
    [SerializeField] private bool smoothProxyFollow = true;
    /// <summary>
    /// Rate for the exponential position follow. UpdateHeadControlledProxy shows a worked per-frame
    /// factor.
    /// </summary>
    [SerializeField] private float proxyPositionSmoothSpeed = 22f;
    [Tooltip("Retained for serialized compatibility. Head rotation uses the Aim Smoothing settings below.")]
    [SerializeField] private float proxyRotationSmoothSpeed = 18f;
    /// <summary>
    /// World units. When the proxy is at least this far from the hand position, it jumps there
    /// instead of smoothing.
    /// </summary>
    [SerializeField] private float proxySnapDistance = 0.08f;
    [Tooltip("Retained for serialized compatibility. Position snapping is distance-based in this implementation.")]
    [SerializeField] private float proxySnapAngle = 20f;

    [Header("Aim Smoothing")]
    [SerializeField] private bool smoothAim = true;
    /// <summary>
    /// Three rotation rates, one for each phase that smooths proxies: Update, LateUpdate and before
    /// render. Each runs the same exponential slerp with its own speed and delta time.
    /// </summary>
    [SerializeField] private float updateAimSmoothSpeed = 18f;
    [SerializeField] private float lateUpdateAimSmoothSpeed = 12f;
    [SerializeField] private float beforeRenderAimSmoothSpeed = 20f;
    /// <summary>
    /// Degrees. A gap of this size or more between the proxy rotation and head forward snaps the
    /// proxy instead of slerping.
    /// </summary>
    [SerializeField] private float aimSnapIfAngleGreaterThan = 20f;

    [Header("Debug")]
    [SerializeField] private bool debugRayState = false;

    [Header("Audio")]
    [SerializeField] private AudioSource muteAudioSource;
    /// <summary>
    /// These three are found lazily. HandleTrackingLost clears miniMenuLinker and muteSelf but
    /// leaves toolsMenu cached.
    /// </summary>
    private MiniMenuLinker miniMenuLinker;
    private VXRLToolsMenuWatch toolsMenu;
    private MuteSelf muteSelf;

    /// <summary>
    /// Set by CacheTintColorProperty. When the flag is false, the ID is 0 and is never used.
    /// </summary>
    private bool hasCustomTintColorProperty;
    private int customTintColorPropertyId;
    /// <summary>
    /// Built-in tint property IDs, tried in this order after the custom one.
    /// </summary>
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    private static readonly int ColorId = Shader.PropertyToID("_Color");
    private static readonly int TintColorId = Shader.PropertyToID("_TintColor");

    /// <summary>
    /// True from a successful HandleTrackingReady until HandleTrackingLost or OnEnable/OnDisable
    /// resets it. It gates the per-frame work and the public toggles.
    /// </summary>
    private bool initialized;
    private Camera cachedMainCamera;
    private Transform cachedMainCameraTransform;
    /// <summary>
    /// Null means any UI raycast result qualifies, and release is then measured against the hand
    /// direction at acquisition.
    /// </summary>
    private Transform uiAimTarget;
    /// <summary>
    /// Parent for every proxy: the main camera's parent, else the camera, else this transform.
    /// </summary>
    private Transform stableProxyParent;
    /// <summary>
    /// Squared length below which a direction is treated as zero, i.e. shorter than 0.01 world
    /// units.
    /// </summary>
    private const float MinAimDirectionSqrMagnitude = 0.0001f;

    /// <summary>
    /// Per-interactor bookkeeping. It has readonly identity (hand, short/long, the discovered
    /// interactor), references that exist only while the ray is prepared, and saved original values
    /// that must be written back to the interactor, line visual and renderer.
    /// </summary>
    private sealed class RayRigState
    {
        public readonly bool isLeft;
        public readonly bool isShort;
        /// <summary>
        /// Set when this short ray lost ownership to a long ray. It blocks re-acquisition until the
        /// ray's UI hit on the target ends, because IsQualifiedForAcquisition clears it on the
        /// first frame without a hit.
        /// </summary>
        public bool waitForHandUIExit;
        /// <summary>
        /// siblingSuppressed records that this code forced the line off.
        /// forceRenderingOffBeforeSuppression keeps the renderer's own value so it can be restored.
        /// </summary>
        public bool siblingSuppressed;
        public bool forceRenderingOffBeforeSuppression;
        /// <summary>
        /// The original readers are saved only on the false-to-true transition, so repeated
        /// suppress calls never overwrite them with the Unused readers.
        /// </summary>
        public bool uiInputsSuppressed;
        public UnityEngine.XR.Interaction.Toolkit.Inputs.Readers.XRInputButtonReader originalUIPressInput;
        public UnityEngine.XR.Interaction.Toolkit.Inputs.Readers.XRInputValueReader<Vector2> originalUIScrollInput;
        public bool originalHoverToSelect;
        /// <summary>
        /// Stable identity used for duplicate checks and priority ties. The interactor field below
        /// holds the same object only while the rig is prepared.
        /// </summary>
        public readonly XRRayInteractor discoveredInteractor;
        /// <summary>
        /// Frame of the latest preparation or release. Acquisition and release checks skip that
        /// frame so they read a raycast taken after the origin change.
        /// </summary>
        public int preparedFrame;
        /// <summary>
        /// Unscaled time before which opacity checks are skipped. 0 makes the next check run at
        /// once.
        /// </summary>
        public float nextOpacityCheckTime;
        public float lastVisibleAlpha;
        public bool hasLastAcquisitionVisibility;
        public bool lastAcquisitionVisible;
        /// <summary>
        /// Readers in InputSourceMode.Unused. They are swapped onto the interactor so non-owner
        /// rays produce no UI press or scroll.
        /// </summary>
        public readonly UnityEngine.XR.Interaction.Toolkit.Inputs.Readers.XRInputButtonReader suppressedUIPressInput = new(null, null, false, UnityEngine.XR.Interaction.Toolkit.Inputs.Readers.XRInputButtonReader.InputSourceMode.Unused);
        public readonly UnityEngine.XR.Interaction.Toolkit.Inputs.Readers.XRInputValueReader<Vector2> suppressedUIScrollInput = new(null, UnityEngine.XR.Interaction.Toolkit.Inputs.Readers.XRInputValueReader.InputSourceMode.Unused);

        public XRRayInteractor interactor;
        public XRInteractorLineVisual lineVisual;
        public LineRenderer lineRenderer;
        public Transform cachedInteractorTransform;
        /// <summary>
        /// Parent and local pose of the interactor captured once per interactor transform.
        /// GetOriginalTargetWorldPose rebuilds a world pose from them.
        /// </summary>
        public Transform originalParent;
        public Vector3 originalLocalPosition;
        public Quaternion originalLocalRotation;
        public bool transformCached;
        /// <summary>
        /// Proxy object that survives ClearRuntimeRefs and is destroyed only by ClearAllRayRigs.
        /// </summary>
        public Transform proxyRoot;
        /// <summary>
        /// The interactor's own ray origin, captured at preparation and again at acquisition. It is
        /// written back on release.
        /// </summary>
        public Transform originalRayOriginTransform;
        public bool originalLineOverrideInteractorLineOrigin;
        public Transform originalLineOriginTransform;
        /// <summary>
        /// Whether the line visual was enabled before acquisition. A missing line visual counts as
        /// enabled.
        /// </summary>
        public bool lineVisualEnabledBeforeHeadControl;
        public bool rigActive;
        public bool headControlLatched;
        public bool aimInitialized;
        public bool proxyInitialized;
        /// <summary>
        /// Seconds the raw hand has been continuously outside the release cone while
        /// head-controlled.
        /// </summary>
        public float handOutsideReleaseConeTime;
        /// <summary>
        /// Raw hand forward at acquisition, the release reference when no UI aim target is set.
        /// </summary>
        public Vector3 handForwardAtAcquire;
        public bool lastHeadRayOnTargetUI;
        public bool hasLastHeadRayOnTargetUI;
        /// <summary>
        /// Unscaled time the short owner first missed its target, or -1 while it is hitting or not
        /// owning.
        /// </summary>
        public float shortUIHitLostAt = -1f;
        /// <summary>
        /// Reused material list and property blocks, refilled on each opacity check rather than
        /// reallocated.
        /// </summary>
        public readonly List<Material> sharedMaterials = new(2);
        public readonly MaterialPropertyBlock rendererProperties = new();
        public readonly MaterialPropertyBlock materialProperties = new();

        public RayRigState(bool isLeftHand, bool isShortRay, XRRayInteractor source)
        {
            isLeft = isLeftHand;
            isShort = isShortRay;
            discoveredInteractor = source;
        }

        /// <summary>
        /// Resets per-preparation state only. The proxy, the cached original transform and the
        /// suppression flags with their saved originals are kept, so RestoreRayRig undoes
        /// suppression before calling this.
        /// </summary>
        public void ClearRuntimeRefs()
        {
            interactor = null;
            lineVisual = null;
            lineRenderer = null;
            headControlLatched = false;
            aimInitialized = false;
            proxyInitialized = false;
            handOutsideReleaseConeTime = 0f;
            hasLastHeadRayOnTargetUI = false;
            nextOpacityCheckTime = 0f;
            hasLastAcquisitionVisibility = false;
            shortUIHitLostAt = -1f;
            waitForHandUIExit = false;
        }
    }

    /// <summary>
    /// Holds every discovered ray on both hands. It is rebuilt only through ClearAllRayRigs
    /// followed by DiscoverRayInteractors.
    /// </summary>
    private readonly List<RayRigState> rayRigs = new(4);

    /// <summary>
    /// The first two are true when any prepared ray exists on that hand. The head variants also
    /// require a ray latched to head control.
    /// </summary>
    public bool IsLeftRayRigActive => HasRayState(true, false);
    public bool IsRightRayRigActive => HasRayState(false, false);
    public bool IsAnyRayRigActive => IsLeftRayRigActive || IsRightRayRigActive;
    public bool IsLeftHeadControlled  => HasRayState(true, true);
    public bool IsRightHeadControlled => HasRayState(false, true);

    /// <summary>
    /// Linear scan over rayRigs, matching hand and rigActive, plus headControlLatched when
    /// requested.
    /// </summary>
    private bool HasRayState(bool isLeft, bool requireHeadControl)
    {
        for (int i = 0; i < rayRigs.Count; i++)
        {
            RayRigState state = rayRigs[i];
            if (state.isLeft == isLeft && state.rigActive && (!requireHeadControl || state.headControlLatched))
            {
                return true;
            }
        }
        return false;
    }

    // ─────────────────────────────────────────────────────────────────────
    // Lifecycle
    // ─────────────────────────────────────────────────────────────────────

    private void OnEnable()
    {
        // Setup waits for HandleTrackingReady, which sets this flag again only when the linker can
        // rig UI rays.
        initialized = false;
        CacheMainCamera();
        CacheStableProxyParent();
        CacheTintColorProperty();
        // Both handlers are removed in OnDisable. The acquisition handler is ordered last among
        // before-render callbacks by its attribute.
        Application.onBeforeRender += HandleBeforeRender;
        Application.onBeforeRender += EvaluateAcquisitionAfterLineVisuals;

        if (!handTrackingLinker) return;

        handTrackingLinker.TrackingReady += HandleTrackingReady;
        handTrackingLinker.TrackingLost += HandleTrackingLost;
        handTrackingLinker.LeftHandInputModeChanged += HandleHandInputModeChanged;
        handTrackingLinker.RightHandInputModeChanged += HandleHandInputModeChanged;

        // A linker that is already ready is handled now, without waiting for an event.
        if (handTrackingLinker.CanRigHandTrackingUIRays())
        {
            HandleTrackingReady();
        }
    }

    private void OnDisable()
    {
        // Unsubscribing here matches OnEnable, so a re-enable does not register handlers twice.
        Application.onBeforeRender -= HandleBeforeRender;
        Application.onBeforeRender -= EvaluateAcquisitionAfterLineVisuals;

        if (handTrackingLinker != null)
        {
            handTrackingLinker.TrackingReady -= HandleTrackingReady;
            handTrackingLinker.TrackingLost -= HandleTrackingLost;
            handTrackingLinker.LeftHandInputModeChanged -= HandleHandInputModeChanged;
            handTrackingLinker.RightHandInputModeChanged -= HandleHandInputModeChanged;
        }

        initialized = false;
        // Restores every interactor to its saved origins and inputs and destroys the proxies.
        ClearAllRayRigs();
    }

    private void Update()
    {
        // False before initialization. It also tears everything down if the linker stopped
        // allowing UI rays.
        if (!ValidateTrackingStillReady()) return;

        // Prepares newly available rays and restores ones that became unavailable before any proxy
        // is moved.
        RefreshPreparedRayRigs();
        UpdateHeadControlledProxies(updateAimSmoothSpeed, Time.deltaTime);
    }

    private void LateUpdate()
    {
        if (!ValidateTrackingStillReady()) return;

        float deltaTime = Time.deltaTime;
        RefreshPreparedRayRigs();
        UpdateHeadControlledProxies(lateUpdateAimSmoothSpeed, deltaTime);
        // Release is decided after this frame's smoothing, using the same scaled delta time.
        for (int i = 0; i < rayRigs.Count; i++)
        {
            EvaluatePerHandControlState(rayRigs[i], deltaTime);
        }
    }

    private void HandleBeforeRender()
    {
        // Smoothing only, with no preparation or teardown. Teardown happens in Update and
        // LateUpdate.
        if (!initialized) return;
        if (handTrackingLinker == null || !handTrackingLinker.CanRigHandTrackingUIRays()) return;

        // In edit mode the delta is 0, so UpdateHeadControlledProxy and ApplyAimRotation snap
        // instead of smoothing.
        float deltaTime = Application.isPlaying ? Time.unscaledDeltaTime : 0f;
        UpdateHeadControlledProxies(beforeRenderAimSmoothSpeed, deltaTime);
    }

    /// <summary>
    /// Shared guard for Update and LateUpdate. An uninitialized state is left alone, while a lost
    /// capability triggers full teardown.
    /// </summary>
    private bool ValidateTrackingStillReady()
    {
        if (!initialized) return false;
        if (handTrackingLinker == null || !handTrackingLinker.CanRigHandTrackingUIRays())
        {
            HandleTrackingLost();
            return false;
        }
        return true;
    }

    // ─────────────────────────────────────────────────────────────────────
    // Public API
    // ─────────────────────────────────────────────────────────────────────

    public void ToggleMenuOpen()
    {
        if (!initialized || miniMenuLinker == null) return;
        miniMenuLinker.OpenMenu();
    }

    public void ToggleToolsMenuOpen()
    {
        if (!initialized || toolsMenu == null) return;
        // Flips the tools menu object's active state without checking what it was set to
        // elsewhere.
        toolsMenu.gameObject.SetActive(!toolsMenu.gameObject.activeSelf);
    }

    public void SetUIAimTarget(Transform target)
    {
        // Release cone and hit tests both depend on the target, so every ray returns to hand
        // control before the target changes. Passing the current target is a no-op.
        if (uiAimTarget == target) return;
        for (int i = 0; i < rayRigs.Count; i++)
        {
            ReleaseHeadControl(rayRigs[i], false);
        }
        uiAimTarget = target;
    }

    public void ClearUIAimTarget()
    {
        // Unlike SetUIAimTarget, this releases all rays even when the target is already null.
        for (int i = 0; i < rayRigs.Count; i++)
        {
            ReleaseHeadControl(rayRigs[i], false);
        }
        uiAimTarget = null;
    }

    public void ToggleMute()
    {
        if (!initialized || muteSelf == null) return;

        // The pitch is chosen from the mute state read before the toggle: 1.2 while muted, 0.8
        // otherwise.
        if (LocalPlayerManager.NetworkPlayerRef.NametagManager.IsMuted)
        {
            muteAudioSource.pitch = 1.2f;
        }
        else
        {
            muteAudioSource.pitch = 0.8f;
        }
        muteAudioSource.Play();
        muteSelf.ToggleMuteOnWatch();
    }

    public void ForceRecheck()
    {
        // A full teardown followed by a rebuild. Every ray is rediscovered and gets a new proxy.
        HandleTrackingLost();

        if (handTrackingLinker != null && handTrackingLinker.CanRigHandTrackingUIRays())
        {
            HandleTrackingReady();
        }
    }

    /// <summary>
    /// Returns the cached MiniMenuLinker reference, looking it up once if
    /// we haven't done so yet.
    /// </summary>
    public MiniMenuLinker GetMiniMenuLinker()
    {
        // HandleTrackingLost clears this field, so the next call after tracking loss searches the
        // scene again.
        if (miniMenuLinker == null)
        {
            miniMenuLinker = FindAnyObjectByType<MiniMenuLinker>();
        }
        return miniMenuLinker;
    }

    public VXRLToolsMenuWatch GetToolsMenu()
    {
        if (toolsMenu == null)
        {
            // Includes inactive objects, since ToggleToolsMenuOpen can deactivate this menu.
            toolsMenu = FindAnyObjectByType<VXRLToolsMenuWatch>(FindObjectsInactive.Include);
        }
        return toolsMenu;
    }

    public MuteSelf GetMuteSelf()
    {
        if (muteSelf == null)
        {
            muteSelf = FindAnyObjectByType<MuteSelf>(FindObjectsInactive.Include);
        }
        return muteSelf;
    }

    // ─────────────────────────────────────────────────────────────────────
    // Supports Setup
    // ─────────────────────────────────────────────────────────────────────

    private void HandleHandInputModeChanged(Hand hand, HandInputMode previousMode, HandInputMode newMode)
    {
        // Only crosses the ready/lost boundary. A mode change that keeps the current capability
        // leaves the rigs untouched.
        if (handTrackingLinker == null) return;

        if (handTrackingLinker.CanRigHandTrackingUIRays())
        {
            if (!initialized)
            {
                HandleTrackingReady();
            }
        }
        else if (initialized)
        {
            HandleTrackingLost();
        }
    }

    private void HandleTrackingReady()
    {
        if (handTrackingLinker == null || !handTrackingLinker.CanRigHandTrackingUIRays())
        {
            HandleTrackingLost();
            return;
        }

        // Set first so the rest of setup and the per-frame checks treat the handler as live.
        initialized = true;

        if (miniMenuLinker == null)
        {
            miniMenuLinker = FindAnyObjectByType<MiniMenuLinker>();
        }
        if (muteSelf == null)
        {
            muteSelf = FindAnyObjectByType<MuteSelf>(FindObjectsInactive.Include);
        }
        if (toolsMenu == null)
        {
            toolsMenu = FindAnyObjectByType<VXRLToolsMenuWatch>(FindObjectsInactive.Include);
        }

        CacheMainCamera();
        CacheStableProxyParent();
        // Clears old rigs before discovery, so every ray starts from a fresh RayRigState and
        // proxy.
        ClearAllRayRigs();
        DiscoverRayInteractors(true);
        DiscoverRayInteractors(false);
        RefreshPreparedRayRigs();
    }

    private void HandleTrackingLost()
    {
        // toolsMenu is not cleared here, unlike the other two lookups.
        initialized = false;
        miniMenuLinker = null;
        muteSelf = null;
        ClearAllRayRigs();
    }

    private void CacheAndPrepareRay(RayRigState rayState, XRRayInteractor interactor)
    {
        // Clears runtime state, then binds the interactor, its line components, the cached
        // transform and the proxy. It leaves the ray hand-controlled with UI inputs suppressed and
        // marks the current frame as its preparation frame.
        rayState.ClearRuntimeRefs();
        rayState.interactor = interactor;
        if (rayState.interactor == null) return;

        rayState.lineVisual = rayState.interactor.GetComponent<XRInteractorLineVisual>();
        rayState.lineRenderer = rayState.interactor.GetComponent<LineRenderer>();
        CacheOriginalTransform(rayState);
        EnsureProxyExists(rayState);
        rayState.originalRayOriginTransform = rayState.interactor.rayOriginTransform;
        if (rayState.lineVisual != null)
        {
            rayState.originalLineOverrideInteractorLineOrigin = rayState.lineVisual.overrideInteractorLineOrigin;
            rayState.originalLineOriginTransform = rayState.lineVisual.lineOriginTransform;
        }
        // Writes the captured origins back, so a prepared ray starts with the interactor's own ray
        // origin and line origin.
        rayState.interactor.rayOriginTransform = rayState.originalRayOriginTransform;
        RestoreOriginalLineOrigin(rayState);

        // Puts the proxy at the hand pose plus offset, so the first acquisition starts near the
        // hand.
        GetRawHandRayPose(rayState, out Vector3 rawWorldPosition, out Quaternion rawWorldRotation);
        Vector3 initialWorldPosition = ApplyLocalPositionOffset(rawWorldPosition, rawWorldRotation);
        rayState.proxyRoot.SetPositionAndRotation(initialWorldPosition, rawWorldRotation);

        // Filled once here. GetMaximumMaterialTintAlpha refills it on each opacity check.
        rayState.sharedMaterials.Clear();
        if (rayState.lineRenderer != null)
        {
            rayState.lineRenderer.GetSharedMaterials(rayState.sharedMaterials);
        }
        rayState.rigActive = true;
        rayState.preparedFrame = Time.frameCount;
        rayState.headControlLatched = false;
        rayState.proxyInitialized = false;
        rayState.aimInitialized = false;
        rayState.handOutsideReleaseConeTime = 0f;
        // Hand-controlled rays get no UI press, scroll or hover-to-select. Only acquiring head
        // control lifts this for the owner.
        SetUIInputsSuppressed(rayState, true);
    }

    private void DiscoverRayInteractors(bool isLeft)
    {
        Hand hand = isLeft ? handTrackingLinker.BoundLeftHand : handTrackingLinker.BoundRightHand;
        if (hand == null) return;
        // -1 when the layer name is undefined, which makes the isShort test below false for all
        // rays.
        int shortLayer = LayerMask.NameToLayer(shortRayObjectLayerName);

        // Includes inactive children, so rays that are currently off are tracked and prepared once
        // RefreshPreparedRayRigs sees them enabled.
        XRRayInteractor[] found = hand.GetComponentsInChildren<XRRayInteractor>(true);
        for (int i = 0; i < found.Length; i++)
        {
            XRRayInteractor candidate = found[i];
            if (candidate == null) continue;

            // Skips an interactor already tracked, so the same interactor is never listed twice.
            bool alreadyKnown = false;
            for (int j = 0; j < rayRigs.Count; j++)
            {
                if (rayRigs[j].discoveredInteractor == candidate)
                {
                    alreadyKnown = true;
                    break;
                }
            }
            if (alreadyKnown) continue;

            bool isShort = shortLayer >= 0 && candidate.gameObject.layer == shortLayer;
            var state = new RayRigState(isLeft, isShort, candidate);
            rayRigs.Add(state);

            if (debugRayState)
            {
                Debug.Log($"[HandTrackingUIHandler] Discovered {HandName(state)}, UI enabled={candidate.enableUIInteraction}", this);
            }
        }
    }

    /// <summary>
    /// Runs every Update and LateUpdate. A ray that becomes enabled with UI interaction is
    /// prepared, and an active rig whose ray is disabled or has UI interaction off is restored.
    /// </summary>
    private void RefreshPreparedRayRigs()
    {
        for (int i = 0; i < rayRigs.Count; i++)
        {
            RayRigState state = rayRigs[i];
            if (IsRayAvailable(state.discoveredInteractor))
            {
                if (!state.rigActive) CacheAndPrepareRay(state, state.discoveredInteractor);
            }
            else if (state.rigActive)
            {
                if (debugRayState) Debug.Log($"[HandTrackingUIHandler] {HandName(state)} restored: ray disabled or UI interaction disabled", this);
                RestoreRayRig(state);
            }
        }
    }

    /// <summary>
    /// A ray counts as available while it exists, is active and enabled, and has UI interaction on.
    /// </summary>
    private static bool IsRayAvailable(XRRayInteractor interactor) => interactor != null && interactor.isActiveAndEnabled && interactor.enableUIInteraction;
    /// <summary>
    /// Beyond availability, UI is unusable while the ray holds a selection with
    /// blockUIOnInteractableSelection set, or while its interaction group blocks it.
    /// </summary>
    private static bool CanRayProcessUI(RayRigState state) => state.rigActive && IsRayAvailable(state.interactor) && (!state.interactor.blockUIOnInteractableSelection || !state.interactor.hasSelection) && !state.interactor.IsBlockedByInteractionWithinGroup();

    /// <summary>
    /// Restores before destroying, so the interactor no longer references a proxy when that proxy
    /// goes away. Destroy takes effect at the end of the frame.
    /// </summary>
    private void ClearAllRayRigs()
    {
        for (int i = 0; i < rayRigs.Count; i++)
        {
            RayRigState state = rayRigs[i];
            RestoreRayRig(state);
            if (state.proxyRoot != null)
            {
                Destroy(state.proxyRoot.gameObject);
            }
        }
        rayRigs.Clear();
    }

    /// <summary>
    /// Captures the parent and local pose once per interactor transform. Later preparations of the
    /// same transform keep the first capture.
    /// </summary>
    private void CacheOriginalTransform(RayRigState rayState)
    {
        if (rayState.interactor == null)
        {
            return;
        }

        Transform interactorTransform = rayState.interactor.transform;
        if (rayState.transformCached && rayState.cachedInteractorTransform == interactorTransform)
        {
            return;
        }

        rayState.cachedInteractorTransform = interactorTransform;
        rayState.originalParent = interactorTransform.parent;
        rayState.originalLocalPosition = interactorTransform.localPosition;
        rayState.originalLocalRotation = interactorTransform.localRotation;
        rayState.transformCached = true;
    }

    /// <summary>
    /// Creates the proxy once per state and parents it to stableProxyParent, looking that parent up
    /// again if it is missing.
    /// </summary>
    private void EnsureProxyExists(RayRigState rayState)
    {
        if (rayState.proxyRoot != null)
        {
            return;
        }

        if (stableProxyParent == null)
        {
            CacheStableProxyParent();
        }

        GameObject proxy = new GameObject($"{HandName(rayState)}_UIRayProxy");
        rayState.proxyRoot = proxy.transform;
        // With worldPositionStays false, the proxy starts at its parent's origin until
        // CacheAndPrepareRay places it.
        rayState.proxyRoot.SetParent(stableProxyParent, false);
    }

    /// <summary>
    /// Order matters. Releasing head control first writes back the ray origin and then
    /// re-suppresses inputs, and only the later unsuppress restores the saved originals before
    /// ClearRuntimeRefs drops the interactor.
    /// </summary>
    private void RestoreRayRig(RayRigState rayState)
    {
        ReleaseHeadControl(rayState, false);
        SetSiblingSuppressed(rayState, false);
        SetUIInputsSuppressed(rayState, false);
        rayState.rigActive = false;
        rayState.ClearRuntimeRefs();
    }

    /// <summary>
    /// Runs in LateUpdate for latched rays. It updates the head ray's visibility from the live UI
    /// hit, then releases control once the raw hand has stayed outside the release cone for
    /// handReleaseGraceTime.
    /// </summary>
    private void EvaluatePerHandControlState(RayRigState rayState, float deltaTime)
    {
        if (!rayState.rigActive || rayState.interactor == null) return;
        if (!CanRayProcessUI(rayState))
        {
            ReleaseHeadControl(rayState, false);
            return;
        }
        // Skips the preparation or release frame, whose raycast may predate the origin change.
        if (Time.frameCount <= rayState.preparedFrame) return;
        if (!rayState.headControlLatched) return;

        bool handRayOnUITarget = HasCurrentUIHitOnTarget(rayState);
        // Visibility follows the head-driven ray's own UI hit, which acquisition left hidden until
        // now.
        if (hideHeadRayWhenNotOverUI)
        {
            SetHeadControlledVisualAllowed(rayState, handRayOnUITarget);
        }
        if (debugRayState && (!rayState.hasLastHeadRayOnTargetUI || rayState.lastHeadRayOnTargetUI != handRayOnUITarget))
        {
            Debug.Log($"[HandTrackingUIHandler] {HandName(rayState)} HEAD ray target hit = {handRayOnUITarget}", this);
        }
        rayState.lastHeadRayOnTargetUI = handRayOnUITarget;
        rayState.hasLastHeadRayOnTargetUI = true;

        // Any frame back inside the cone resets the grace timer, so only a continuous absence
        // counts.
        if (IsRawHandStillParticipating(rayState))
        {
            rayState.handOutsideReleaseConeTime = 0f;
            return;
        }

        // With a 0.12 s grace at about 0.0139 s per frame, release happens on roughly the ninth
        // consecutive frame outside the cone.
        rayState.handOutsideReleaseConeTime += Mathf.Max(0f, deltaTime);

        if (rayState.handOutsideReleaseConeTime >= handReleaseGraceTime)
        {
            ReleaseHeadControl(rayState, true);
        }
    }

    /// <summary>
    /// A hand-controlled ray qualifies after its preparation frame when its live UI hit is on the
    /// target, it is not waiting for a UI exit, a throttled opacity check is due, and that check
    /// finds the line visibly drawn.
    /// </summary>
    private bool IsQualifiedForAcquisition(RayRigState rayState)
    {
        if (rayState.headControlLatched || !CanRayProcessUI(rayState) || Time.frameCount <= rayState.preparedFrame)
            return false;
        // Losing the hit ends any wait set by a short-to-long switch, so the ray can qualify on
        // its next hit.
        if (!HasCurrentUIHitOnTarget(rayState))
        {
            rayState.waitForHandUIExit = false;
            return false;
        }
        if (rayState.waitForHandUIExit) return false;

        float now = Time.unscaledTime;
        // With a 0.05 s interval, a check at t=1.00 sets the next one to 1.05, and calls at 1.02
        // return false without checking.
        if (now < rayState.nextOpacityCheckTime) return false;
        rayState.nextOpacityCheckTime = now + Mathf.Max(0.02f, opacityCheckInterval);

        bool visible = IsHandRayVisiblyActive(rayState);
        if (debugRayState && (!rayState.hasLastAcquisitionVisibility || rayState.lastAcquisitionVisible != visible))
        {
            Debug.Log($"[HandTrackingUIHandler] {HandName(rayState)} HAND UI hit: visible={visible}, alpha={rayState.lastVisibleAlpha:F4}", this);
        }
        rayState.hasLastAcquisitionVisibility = true;
        rayState.lastAcquisitionVisible = visible;
        return visible;
    }

    /// <summary>
    /// int.MaxValue orders this after other before-render callbacks with lower order values, so the
    /// line renderer it inspects reflects this frame's earlier updates.
    /// </summary>
    [BeforeRenderOrder(int.MaxValue)]
    private void EvaluateAcquisitionAfterLineVisuals()
    {
        if (!initialized || handTrackingLinker == null || !handTrackingLinker.CanRigHandTrackingUIRays())
            return;

        EvaluateHandAcquisition(true);
        EvaluateHandAcquisition(false);
    }

    /// <summary>
    /// For one hand, this keeps a usable owner, decides whether a new candidate may be chosen,
    /// switches ownership to the best qualified candidate, and then applies line hiding and input
    /// suppression to every prepared ray on that hand.
    /// </summary>
    private void EvaluateHandAcquisition(bool isLeft)
    {
        RayRigState owner = null;
        RayRigState selected = null;
        // A latched ray that can no longer process UI is released here rather than kept as owner.
        for (int i = 0; i < rayRigs.Count; i++)
        {
            RayRigState state = rayRigs[i];
            if (state.isLeft != isLeft || !state.headControlLatched) continue;
            if (CanRayProcessUI(state)) owner = state;
            else ReleaseHeadControl(state, false);
        }

        // Despite its name, this flag means candidates may be searched. It stays true when there
        // is no owner or the owner is long.
        bool ownerStillHitsUI = true;
        if (owner != null && owner.isShort)
        {
            // A short owner still on target blocks every switch for this frame.
            if (HasCurrentUIHitOnTarget(owner))
            {
                owner.shortUIHitLostAt = -1f;
                ownerStillHitsUI = false;
            }
            else
            {
                // Hand against the headset/chest can transiently miss or target
                // the wrong canvas. Keep the short owner through this window and
                // let ordinary qualification run only when the grace expires.
                if (owner.shortUIHitLostAt < 0f) owner.shortUIHitLostAt = Time.unscaledTime;
                // With 0.08 s grace and a miss first seen at t=10.00, no search runs at 10.05 and
                // a search runs at 10.09.
                ownerStillHitsUI = Time.unscaledTime - owner.shortUIHitLostAt >= Mathf.Max(0f, shortToLongSwitchGraceTime);
            }
        }

        if (ownerStillHitsUI)
        {
            for (int i = 0; i < rayRigs.Count; i++)
            {
                RayRigState candidate = rayRigs[i];
                if (candidate.isLeft != isLeft || candidate == owner) continue;
                // An owned long ray can only be replaced by a short ray.
                if (owner != null && !owner.isShort && !candidate.isShort) continue;
                // Among qualified candidates, short rays win, then the lower instance ID.
                if (IsQualifiedForAcquisition(candidate) && IsHigherPriority(candidate, selected)) selected = candidate;
            }
        }

        // Releasing every other latched ray first lets AcquireHeadControl pass its
        // one-owner-per-hand guard.
        if (selected != null)
        {
            for (int i = 0; i < rayRigs.Count; i++)
            {
                RayRigState old = rayRigs[i];
                if (old.isLeft != isLeft || old == selected || !old.headControlLatched) continue;
                bool shortSwitch = old.isShort && !selected.isShort;
                ReleaseHeadControl(old, false);
                // Set after release, because release clears this flag. Only a short ray giving way
                // to a long one has to wait for its UI hit to end.
                old.waitForHandUIExit = shortSwitch;
            }
            // Clears any hiding left from a previous owner before the new owner's line is taken
            // over.
            SetSiblingSuppressed(selected, false);
            AcquireHeadControl(selected);
            // Acquisition returns early without a main camera, which leaves the hand without an
            // owner.
            owner = selected.headControlLatched ? selected : null;
        }

        // When an owner exists, its siblings' lines are hidden. Every prepared non-owner has UI
        // input suppressed, including all rays when there is no owner.
        for (int i = 0; i < rayRigs.Count; i++)
        {
            RayRigState state = rayRigs[i];
            if (state.isLeft != isLeft || !state.rigActive) continue;
            SetSiblingSuppressed(state, owner != null && state != owner);
            SetUIInputsSuppressed(state, state != owner);
        }
    }

    /// <summary>
    /// A null current always loses. For two long rays with IDs -120 and -84, the one with -120
    /// wins.
    /// </summary>
    private static bool IsHigherPriority(RayRigState candidate, RayRigState current)
    {
        if (current == null) return true;
        if (candidate.isShort != current.isShort) return candidate.isShort;
        return candidate.discoveredInteractor.GetInstanceID() < current.discoveredInteractor.GetInstanceID();
    }

    /// <summary>
    /// Saves the renderer's forceRenderingOff only when suppression begins, and writes it back only
    /// when this code had suppressed it, so a renderer that was already off stays off.
    /// </summary>
    private void SetSiblingSuppressed(RayRigState state, bool suppressed)
    {
        if (state.lineRenderer != null)
        {
            if (suppressed && !state.siblingSuppressed)
            {
                state.forceRenderingOffBeforeSuppression = state.lineRenderer.forceRenderingOff;
            }

            if (suppressed)
            {
                state.lineRenderer.forceRenderingOff = true;
            }
            else if (state.siblingSuppressed)
            {
                state.lineRenderer.forceRenderingOff = state.forceRenderingOffBeforeSuppression;
            }
        }
        state.siblingSuppressed = suppressed;
        if (suppressed && state.lineVisual != null)
        {
            // Reticles are switched off while suppressed. Nothing here turns them back on.
            if (state.lineVisual.reticle != null) state.lineVisual.reticle.SetActive(false);
            if (state.lineVisual.blockedReticle != null) state.lineVisual.blockedReticle.SetActive(false);
        }
    }

    /// <summary>
    /// Swaps in the Unused readers and disables hover-to-select, or writes the saved originals
    /// back. A call matching the current state, or a null interactor, does nothing.
    /// </summary>
    private void SetUIInputsSuppressed(RayRigState state, bool suppressed)
    {
        if (state.interactor == null || state.uiInputsSuppressed == suppressed) return;
        if (suppressed)
        {
            state.originalUIPressInput = state.interactor.uiPressInput;
            state.originalUIScrollInput = state.interactor.uiScrollInput;
            state.originalHoverToSelect = state.interactor.hoverToSelect;
            state.interactor.uiPressInput = state.suppressedUIPressInput;
            state.interactor.uiScrollInput = state.suppressedUIScrollInput;
            state.interactor.hoverToSelect = false;
        }
        else
        {
            state.interactor.uiPressInput = state.originalUIPressInput;
            state.interactor.uiScrollInput = state.originalUIScrollInput;
            state.interactor.hoverToSelect = state.originalHoverToSelect;
        }
        state.uiInputsSuppressed = suppressed;
    }

    /// <summary>
    /// Redirects a ray's XRI origin and line origin to its proxy, placed at the hand but rotated to
    /// head forward. It returns without change if the ray is latched, lacks an interactor or proxy,
    /// another ray on the hand owns control, or there is no usable camera forward.
    /// </summary>
    private void AcquireHeadControl(RayRigState rayState)
    {
        if (rayState.headControlLatched || rayState.interactor == null || rayState.proxyRoot == null)
        {
            return;
        }

        // Defensive guard: no second head-controlled ray may coexist on the same hand.
        for (int i = 0; i < rayRigs.Count; i++)
        {
            RayRigState other = rayRigs[i];
            if (other != rayState && other.isLeft == rayState.isLeft && other.headControlLatched) return;
        }

        // v3 intentionally does not require the head to point toward the UI.
        // Acquisition is already gated by the actual XRI raycast result on the
        // configured UI target plus a visible line and non-zero UI alpha. This
        // lets a straight-ahead head hand off even if the target object differs
        // from the canvas/root selected by the UI aim validation.
        if (!TryGetHeadForwardRotation(out Quaternion headWorldRotation)) return;

        // Captured again here because the interactor's origin may have changed since preparation.
        // Release writes these values back.
        rayState.originalRayOriginTransform = rayState.interactor.rayOriginTransform;
        if (rayState.lineVisual != null)
        {
            rayState.originalLineOverrideInteractorLineOrigin = rayState.lineVisual.overrideInteractorLineOrigin;
            rayState.originalLineOriginTransform = rayState.lineVisual.lineOriginTransform;
        }

        GetRawHandRayPose(rayState, out Vector3 acquiredRawPosition, out Quaternion acquiredRawRotation);
        acquiredRawPosition = ApplyLocalPositionOffset(acquiredRawPosition, acquiredRawRotation);
        // The position offset does not change the direction, so this is the raw hand ray's
        // forward.
        rayState.handForwardAtAcquire = acquiredRawRotation * Vector3.forward;
        rayState.handOutsideReleaseConeTime = 0f;
        // The proxy starts at the offset hand position with the head rotation, and the flags below
        // make the next update smooth from this pose instead of snapping.
        rayState.proxyRoot.SetPositionAndRotation(acquiredRawPosition, headWorldRotation);
        rayState.proxyInitialized = true;
        rayState.aimInitialized = true;
        // Recorded before SetHeadControlledVisualAllowed below can disable the visual, so release
        // restores the pre-acquisition state.
        rayState.lineVisualEnabledBeforeHeadControl = rayState.lineVisual == null || rayState.lineVisual.enabled;
        // From here on, XRI casts the UI ray from the proxy.
        rayState.interactor.rayOriginTransform = rayState.proxyRoot;

        if (rayState.lineVisual != null)
        {
            rayState.lineVisual.overrideInteractorLineOrigin = true;
            rayState.lineVisual.lineOriginTransform = rayState.proxyRoot;
            if (hideHeadRayWhenNotOverUI)
            {
                // Starts hidden. EvaluatePerHandControlState shows the line once the head-driven
                // ray hits the target.
                SetHeadControlledVisualAllowed(rayState, false);
            }
        }

        rayState.headControlLatched = true;
        rayState.shortUIHitLostAt = -1f;
        rayState.waitForHandUIExit = false;
        rayState.hasLastHeadRayOnTargetUI = false;

        if (debugRayState)
        {
            Debug.Log($"[HandTrackingUIHandler] {HandName(rayState)} HAND -> HEAD", this);
        }
    }

    /// <summary>
    /// Writes back the ray origin, line origin and line visual state, re-suppresses UI inputs, and
    /// resets the timers. Marking the current frame as prepared keeps the ray from re-qualifying on
    /// the same frame.
    /// </summary>
    private void ReleaseHeadControl(RayRigState rayState, bool logTransition = true)
    {
        if (!rayState.headControlLatched)
        {
            return;
        }

        if (rayState.interactor != null)
        {
            rayState.interactor.rayOriginTransform = rayState.originalRayOriginTransform;
        }
        RestoreOriginalLineOrigin(rayState);

        if (rayState.lineVisual != null)
        {
            rayState.lineVisual.enabled = rayState.lineVisualEnabledBeforeHeadControl;
        }

        rayState.headControlLatched = false;
        // The returning ray is hand-controlled again, so it loses UI press, scroll and
        // hover-to-select.
        SetUIInputsSuppressed(rayState, true);
        rayState.proxyInitialized = false;
        rayState.aimInitialized = false;
        rayState.handOutsideReleaseConeTime = 0f;
        rayState.hasLastHeadRayOnTargetUI = false;
        rayState.preparedFrame = Time.frameCount;
        // Zero lets the first opacity check after release run immediately.
        rayState.nextOpacityCheckTime = 0f;
        rayState.hasLastAcquisitionVisibility = false;
        rayState.shortUIHitLostAt = -1f;
        rayState.waitForHandUIExit = false;

        if (debugRayState && logTransition)
        {
            Debug.Log($"[HandTrackingUIHandler] {HandName(rayState)} HEAD -> HAND (physical hand moved away)", this);
        }
    }

    private void RestoreOriginalLineOrigin(RayRigState rayState)
    {
        if (rayState.lineVisual == null)
        {
            return;
        }

        rayState.lineVisual.overrideInteractorLineOrigin = rayState.originalLineOverrideInteractorLineOrigin;
        rayState.lineVisual.lineOriginTransform = rayState.originalLineOriginTransform;
    }

    /// <summary>
    /// True only when the ray can process UI, XRI reports a current UI raycast result with a
    /// GameObject, and that object belongs to the configured target.
    /// </summary>
    private bool HasCurrentUIHitOnTarget(RayRigState rayState)
    {
        if (!CanRayProcessUI(rayState))
        {
            return false;
        }

        if (!rayState.interactor.TryGetCurrentUIRaycastResult(out UnityEngine.EventSystems.RaycastResult result))
        {
            return false;
        }

        if (result.gameObject == null)
        {
            return false;
        }

        return IsHitPartOfConfiguredUITarget(result.gameObject.transform);
    }

    /// <summary>
    /// A hit belongs to the target when it is the target, a child of it, or a parent of it, or when
    /// its nearest canvas equals the target's nearest canvas.
    /// </summary>
    private bool IsHitPartOfConfiguredUITarget(Transform hitTransform)
    {
        if (hitTransform == null) return false;

        // No explicit target configured: any real UI raycast result is acceptable.
        if (uiAimTarget == null)
        {
            return true;
        }

        if (hitTransform == uiAimTarget ||
            hitTransform.IsChildOf(uiAimTarget) ||
            uiAimTarget.IsChildOf(hitTransform))
        {
            return true;
        }

        // GetComponentInParent returns the nearest canvas, so a hit under a nested canvas compares
        // unequal to an outer target canvas.
        Canvas targetCanvas = uiAimTarget.GetComponentInParent<Canvas>();
        if (targetCanvas == null)
        {
            targetCanvas = uiAimTarget.GetComponent<Canvas>();
        }
        if (targetCanvas == null) return false;

        return hitTransform.GetComponentInParent<Canvas>() == targetCanvas;
    }

    /// <summary>
    /// Decides whether the hand ray's line is drawn visibly, and records the alpha it found in
    /// lastVisibleAlpha for logging.
    /// </summary>
    private bool IsHandRayVisiblyActive(RayRigState rayState)
    {
        rayState.lastVisibleAlpha = 0f;
        if (!CanRayProcessUI(rayState))
        {
            return false;
        }

        if (rayState.lineVisual != null && !rayState.lineVisual.isActiveAndEnabled)
        {
            return false;
        }

        LineRenderer lineRenderer = rayState.lineRenderer;
        // A renderer forced off counts as hidden unless the only reason is this code's sibling
        // suppression over an originally visible renderer, which lets a hidden short ray still
        // qualify while a long ray owns the hand.
        if (lineRenderer == null ||
            !lineRenderer.gameObject.activeInHierarchy ||
            !lineRenderer.enabled ||
            (lineRenderer.forceRenderingOff && (!rayState.siblingSuppressed || rayState.forceRenderingOffBeforeSuppression)) ||
            lineRenderer.positionCount < 2 ||
            lineRenderer.widthMultiplier <= 0f)
        {
            return false;
        }

        // Material alpha alone must exceed the threshold before vertex alpha is considered.
        float materialAlpha = GetMaximumMaterialTintAlpha(rayState);
        if (materialAlpha <= minimumVisibleRayAlpha)
        {
            return false;
        }

        // With material alpha 0.5 and endpoint alphas 0 and 0.6, the product is 0.3, which passes
        // at the default threshold.
        float vertexAlpha = Mathf.Max(Mathf.Clamp01(lineRenderer.startColor.a), Mathf.Clamp01(lineRenderer.endColor.a));
        rayState.lastVisibleAlpha = vertexAlpha * materialAlpha;
        // Check the endpoint colors first; only enumerate the gradient's
        // alpha keys when the endpoints are not visible enough.
        if (rayState.lastVisibleAlpha > Mathf.Clamp01(minimumVisibleRayAlpha))
        {
            return true;
        }

        // Falls back to the highest gradient alpha key. Material alpha 0.5 with a key at 0.4 gives
        // 0.2.
        Gradient gradient = lineRenderer.colorGradient;
        GradientAlphaKey[] alphaKeys = gradient.alphaKeys;
        float gradientAlpha = 0f;
        for (int i = 0; i < alphaKeys.Length; i++)
        {
            gradientAlpha = Mathf.Max(gradientAlpha, Mathf.Clamp01(alphaKeys[i].alpha));
        }

        rayState.lastVisibleAlpha = gradientAlpha * materialAlpha;
        return rayState.lastVisibleAlpha > Mathf.Clamp01(minimumVisibleRayAlpha);
    }

    /// <summary>
    /// Recomputed on enable and validate, so Inspector edits take effect without a restart.
    /// </summary>
    private void CacheTintColorProperty()
    {
        hasCustomTintColorProperty = !string.IsNullOrEmpty(materialTintColorProperty);
        customTintColorPropertyId = hasCustomTintColorProperty
            ? Shader.PropertyToID(materialTintColorProperty)
            : 0;
    }

    /// <summary>
    /// Clamps the serialized ranges and refreshes the tint property ID whenever the Inspector
    /// changes a value.
    /// </summary>
    private void OnValidate()
    {
        minimumVisibleRayAlpha = Mathf.Clamp01(minimumVisibleRayAlpha);
        opacityCheckInterval = Mathf.Max(0.02f, opacityCheckInterval);
        shortToLongSwitchGraceTime = Mathf.Max(0f, shortToLongSwitchGraceTime);
        CacheTintColorProperty();
    }

    /// <summary>
    /// Returns the highest tint alpha among the renderer's shared materials. It is 0 with no
    /// materials, and 1 if any material has none of the tint properties.
    /// </summary>
    private float GetMaximumMaterialTintAlpha(RayRigState rayState)
    {
        LineRenderer lineRenderer = rayState.lineRenderer;
        lineRenderer.GetSharedMaterials(rayState.sharedMaterials);
        if (rayState.sharedMaterials.Count == 0)
        {
            return 0f;
        }

        // Read renderer-level overrides once; a material without a tint
        // property is treated as fully visible.
        rayState.rendererProperties.Clear();
        lineRenderer.GetPropertyBlock(rayState.rendererProperties);

        float maxAlpha = 0f;
        for (int i = 0; i < rayState.sharedMaterials.Count; i++)
        {
            Material mat = rayState.sharedMaterials[i];
            if (!mat) continue;

            int tintPropertyId;
            // The custom property is used only when this material has it. Otherwise the built-in
            // names are tried in order.
            if (hasCustomTintColorProperty && mat.HasProperty(customTintColorPropertyId))
            {
                tintPropertyId = customTintColorPropertyId;
            }
            else if (mat.HasProperty(BaseColorId)) tintPropertyId = BaseColorId;
            else if (mat.HasProperty(ColorId)) tintPropertyId = ColorId;
            else if (mat.HasProperty(TintColorId)) tintPropertyId = TintColorId;
            else
            {
                // An untinted material is treated as fully opaque, and later materials cannot
                // lower the result because it is a maximum.
                maxAlpha = 1f;
                continue;
            }

            rayState.materialProperties.Clear();
            lineRenderer.GetPropertyBlock(rayState.materialProperties, i);
            // A non-empty per-material block takes precedence. An empty one falls back to the
            // renderer-wide block, and a block lacking the property falls back to the material's
            // own color.
            MaterialPropertyBlock overrides = rayState.materialProperties.isEmpty
                ? rayState.rendererProperties
                : rayState.materialProperties;
            Color tint = overrides.HasProperty(tintPropertyId)
                ? overrides.GetColor(tintPropertyId)
                : mat.GetColor(tintPropertyId);
            maxAlpha = Mathf.Max(maxAlpha, Mathf.Clamp01(tint.a));
        }

        return maxAlpha;
    }

    /// <summary>
    /// After gaze acquisition, a raw hand pose change cancels head-control as
    /// soon as it exits the aim cone. No different/not-yet-hit target is
    /// evaluated here because that path produced boundary ownership flicker.
    /// </summary>
    private bool IsRawHandStillParticipating(RayRigState rayState)
    {
        // Reads the hand's own origin, never the proxy, so head-driven motion cannot hold
        // ownership.
        GetRawHandRayPose(rayState, out Vector3 rayOrigin, out Quaternion rayRotation);
        Vector3 rawRayForward = rayRotation * Vector3.forward;
        if (rawRayForward.sqrMagnitude < MinAimDirectionSqrMagnitude)
        {
            return false;
        }

        // With an explicit configured target, preserve the original release-cone
        // semantics relative to that target.
        if (uiAimTarget != null)
        {
            // With the hand ray's origin almost on the target position, no direction exists, and
            // the hand is treated as participating.
            Vector3 toUI = uiAimTarget.position - rayOrigin;
            if (toUI.sqrMagnitude < MinAimDirectionSqrMagnitude)
            {
                return true;
            }

            // A target behind the hand ray releases regardless of angle.
            if (Vector3.Dot(rawRayForward, toUI) <= 0f) return false;
            float rawAngle = Vector3.Angle(rawRayForward, toUI.normalized);
            // At the default 50°, a hand ray 30° off the target direction keeps control.
            return rawAngle <= handReleaseAimAngle;
        }

        // No explicit target is configured in this v3 path. The actual XRI
        // UI raycast already proved the target is being hit. Only release
        // the hand once the raw hand ray has moved by the configured angle
        // from the direction that was current when it acquired the head.
        if (rayState.handForwardAtAcquire.sqrMagnitude < MinAimDirectionSqrMagnitude)
        {
            return true;
        }

        // With handForwardAtAcquire straight ahead, turning the hand 55° sideways exceeds 50° and
        // starts the grace timer.
        return Vector3.Angle(rawRayForward, rayState.handForwardAtAcquire) <= handReleaseAimAngle;
    }

    /// <summary>
    /// The line visual can be shown only if it was enabled before acquisition. When it is not
    /// allowed, the LineRenderer is disabled as well as the line visual component.
    /// </summary>
    private void SetHeadControlledVisualAllowed(RayRigState rayState, bool allowed)
    {
        if (rayState.lineVisual == null) return;
        bool targetEnabled = rayState.lineVisualEnabledBeforeHeadControl && allowed;
        // Toggle the line visual only when the UI hit actually changes.
        if (rayState.lineVisual.enabled != targetEnabled)
            rayState.lineVisual.enabled = targetEnabled;
        if (!targetEnabled && rayState.lineRenderer != null)
            rayState.lineRenderer.enabled = false;
    }

    /// <summary>
    /// Updates only rays that are currently head-controlled. Logic is per-ray and
    /// independent: no shared focus owner, no all-ray broadcast transitions.
    /// </summary>
    private void UpdateHeadControlledProxies(float aimSmoothSpeed, float deltaTime)
    {
        // The head rotation is read once per call and shared by every latched ray. Without a
        // camera, no proxy moves this call.
        bool hasHeadTarget = false;
        Quaternion headTargetRotation = Quaternion.identity;
        for (int i = 0; i < rayRigs.Count; i++)
        {
            RayRigState rayState = rayRigs[i];
            if (!rayState.headControlLatched || !CanRayProcessUI(rayState)) continue;
            if (!hasHeadTarget)
            {
                if (!TryGetHeadForwardRotation(out headTargetRotation)) return;
                hasHeadTarget = true;
            }
            UpdateHeadControlledProxy(rayState, headTargetRotation, aimSmoothSpeed, deltaTime);
        }
    }

    /// <summary>
    /// Follows the hand position exponentially, or snaps on the first update, at zero delta, or at
    /// large distances, then turns the proxy toward head forward.
    /// </summary>
    private void UpdateHeadControlledProxy(RayRigState rayState, Quaternion headTargetRotation, float aimSmoothSpeed, float deltaTime)
    {
        if (rayState.proxyRoot == null)
        {
            return;
        }

        GetRawHandRayPose(rayState, out Vector3 rawWorldPosition, out Quaternion rawWorldRotation);
        rawWorldPosition = ApplyLocalPositionOffset(rawWorldPosition, rawWorldRotation);

        // Snaps when smoothing is off, on the first update after preparation or release, or when
        // delta time is zero, as in edit mode before render.
        if (!smoothProxyFollow || !rayState.proxyInitialized || deltaTime <= 0f)
        {
            rayState.proxyRoot.position = rawWorldPosition;
            rayState.proxyInitialized = true;
        }
        else
        {
            float distance = Vector3.Distance(rayState.proxyRoot.position, rawWorldPosition);
            if (distance >= proxySnapDistance)
            {
                rayState.proxyRoot.position = rawWorldPosition;
            }
            else
            {
                // The factor does not depend on frame rate. At speed 22 and 1/72 s, t is about
                // 0.263, closing roughly 26% of the gap per frame.
                float t = 1f - Mathf.Exp(-proxyPositionSmoothSpeed * deltaTime);
                rayState.proxyRoot.position = Vector3.Lerp(rayState.proxyRoot.position, rawWorldPosition, t);
            }
        }

        // proxyRoot is the XRI ray origin, so proxy FORWARD is the aim ray.
        // While head-controlled this is always the head-forward ray, not the
        // physical hand direction. Its local Z must point along world-forward.
        ApplyAimRotation(rayState, aimSmoothSpeed, deltaTime, headTargetRotation);
    }

    /// <summary>
    /// Builds a rotation from the main camera's forward and up. It fails without a camera or with a
    /// near-zero forward.
    /// </summary>
    private bool TryGetHeadForwardRotation(out Quaternion rotation)
    {
        rotation = Quaternion.identity;
        if (!TryGetMainCameraTransform(out Transform headTransform)) return false;
        Vector3 forward = headTransform.forward;
        if (forward.sqrMagnitude < MinAimDirectionSqrMagnitude) return false;
        rotation = Quaternion.LookRotation(forward.normalized, headTransform.up);
        return true;
    }

    /// <summary>
    /// Snaps when smoothing is off, on first use, with non-positive delta or speed, or when the gap
    /// reaches aimSnapIfAngleGreaterThan. Otherwise it slerps.
    /// </summary>
    private void ApplyAimRotation(RayRigState rayState, float smoothSpeed, float deltaTime, Quaternion targetRotation)
    {
        if (rayState.proxyRoot == null)
        {
            return;
        }

        if (!smoothAim || !rayState.aimInitialized || deltaTime <= 0f || smoothSpeed <= 0f)
        {
            rayState.proxyRoot.rotation = targetRotation;
            rayState.aimInitialized = true;
            return;
        }

        float angle = Quaternion.Angle(rayState.proxyRoot.rotation, targetRotation);
        if (angle >= aimSnapIfAngleGreaterThan)
        {
            rayState.proxyRoot.rotation = targetRotation;
            rayState.aimInitialized = true;
            return;
        }

        // At the LateUpdate speed of 12 and 1/72 s, rotationT is about 0.154, so each frame closes
        // about 15% of the remaining angle.
        float rotationT = 1f - Mathf.Exp(-smoothSpeed * deltaTime);
        rayState.proxyRoot.rotation = Quaternion.Slerp(rayState.proxyRoot.rotation, targetRotation, rotationT);
        rayState.aimInitialized = true;
    }

    /// <summary>
    /// The offset rotates with the hand ray. An offset of (0, 0, 0.05) moves the origin 0.05 units
    /// along the hand ray's forward.
    /// </summary>
    private Vector3 ApplyLocalPositionOffset(Vector3 worldPosition, Quaternion worldRotation)
    {
        return worldPosition + (worldRotation * headControlledRayLocalPositionOffset);
    }

    /// <summary>
    /// Prefers the saved original ray origin and ignores it when it is the proxy, so the pose never
    /// feeds back from the head-driven transform.
    /// </summary>
    private void GetRawHandRayPose(RayRigState rayState, out Vector3 worldPosition, out Quaternion worldRotation)
    {
        if (rayState.originalRayOriginTransform != null && rayState.originalRayOriginTransform != rayState.proxyRoot)
        {
            worldPosition = rayState.originalRayOriginTransform.position;
            worldRotation = rayState.originalRayOriginTransform.rotation;
            return;
        }

        GetOriginalTargetWorldPose(rayState, out worldPosition, out worldRotation);
    }

    /// <summary>
    /// Falls back to the cached parent and local pose, then to the interactor transform, and
    /// finally to this component's transform, so callers always get some pose.
    /// </summary>
    private void GetOriginalTargetWorldPose(RayRigState rayState, out Vector3 worldPosition, out Quaternion worldRotation)
    {
        if (rayState.originalParent != null)
        {
            worldPosition = rayState.originalParent.TransformPoint(rayState.originalLocalPosition);
            worldRotation = rayState.originalParent.rotation * rayState.originalLocalRotation;
            return;
        }

        if (rayState.cachedInteractorTransform != null)
        {
            worldPosition = rayState.cachedInteractorTransform.position;
            worldRotation = rayState.cachedInteractorTransform.rotation;
            return;
        }

        worldPosition = transform.position;
        worldRotation = transform.rotation;
    }

    /// <summary>
    /// Re-reads Camera.main when either cached reference is missing, so a replaced main camera is
    /// found on the next call.
    /// </summary>
    private bool TryGetMainCameraTransform(out Transform camTransform)
    {
        if (cachedMainCamera == null || cachedMainCameraTransform == null)
        {
            CacheMainCamera();
        }

        if (cachedMainCameraTransform == null)
        {
            camTransform = null;
            return false;
        }

        camTransform = cachedMainCameraTransform;
        return true;
    }

    /// <summary>
    /// Camera.main returns the first enabled camera tagged MainCamera, or null. Both cached fields
    /// are null when there is none.
    /// </summary>
    private void CacheMainCamera()
    {
        cachedMainCamera = Camera.main;
        cachedMainCameraTransform = cachedMainCamera != null ? cachedMainCamera.transform : null;
    }

    /// <summary>
    /// Parents proxies to the camera's parent when there is one, so they share the camera's space
    /// and move with that parent.
    /// </summary>
    private void CacheStableProxyParent()
    {
        if (cachedMainCameraTransform == null)
        {
            CacheMainCamera();
        }

        if (cachedMainCameraTransform != null && cachedMainCameraTransform.parent != null)
        {
            stableProxyParent = cachedMainCameraTransform.parent;
        }
        else if (cachedMainCameraTransform != null)
        {
            stableProxyParent = cachedMainCameraTransform;
        }
        else
        {
            stableProxyParent = transform;
        }
    }

    /// <summary>
    /// Builds log and proxy names from the hand, the short or long kind, and the discovered
    /// interactor's name and instance ID.
    /// </summary>
    private static string HandName(RayRigState rayState)
    {
        string hand = rayState.isLeft ? "LEFT" : "RIGHT";
        XRRayInteractor interactor = rayState.discoveredInteractor;
        string kind = rayState.isShort ? "SHORT" : "LONG";
        return interactor ? $"{hand} {kind} / {interactor.name} ({interactor.GetInstanceID()})" : $"{hand} {kind} / missing ray";
    }
}
