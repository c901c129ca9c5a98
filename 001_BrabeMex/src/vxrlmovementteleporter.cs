/*
 * Draws a teleport aim arc from one active VXRLTeleportSource and, when asked, moves the player to
 * the chosen target through an AutohandTeleporter. A caller begins aiming with StartTeleport.
 * Every frame before rendering, EarlyUpdate runs CalculateTeleport, which fills lineArr with arc
 * points, tests each segment with linecasts and raycasts, stores the result in teleportPoint, the
 * highlight fields and the show flags, and then calls UpdateIndicator to place the line, circles,
 * full-body preview and particles. The Teleport coroutine acts on that stored state, and
 * CancelTeleport hides the visuals, clears the state and ends any highlight events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Autohand;
using BrabeMex.Startup;
using BrabeMex.Misc;


/// <summary>
/// VXRLMovementTeleporter - Source-Based Architecture
/// 
/// Calculates and draws the teleport arc and hands the actual teleport over to the AutohandTeleporter.
/// 
/// The teleporter manages one active VXRLTeleportSource at a time, providing:
/// - Indirect references between components
/// - Support for multiple teleport locations
/// - Clean separation of teleport logic and spatial setup
/// </summary>
public class VXRLMovementTeleporter : MonoBehaviour
{
    #region Inspector Fields
    
    /// <summary>
    /// Awake disables the component when this or the teleporter is missing. The player's
    /// bodyCollider and maxStepAngle size every clearance capsule and slope test below.
    /// </summary>
    [Header("References")]
    [SerializeField] private AutoHandPlayer ahPlayer;
    /// <summary>
    /// Performs the actual move in Teleport. While its CurrentlyTeleporting flag is set,
    /// StartTeleport, CalculateTeleport and Teleport all back out.
    /// </summary>
    [SerializeField] private AutohandTeleporter teleporter;
    
    [Header("Teleport Settings")]
    [Min(0)] public float distanceMultiplier = 1f;
    /// <summary>
    /// Scales the straight anti-gravity line, which is 6 * multiplier * i/60 per point and uses
    /// only half of lineSegments. At 1 and 50 segments, the last point (i = 24) is 2.4 units ahead.
    /// </summary>
    [Min(0)] public float antiGravDistanceMultiplier = 1f;
    /// <summary>
    /// Scales the vertical offset iFraction - (4.9 * iFraction)^2. At i = 30 (iFraction 0.5) the
    /// offset is 0.5 - 6.0025 = -5.5025 times this value. The arc peaks near i = 1.25, so it barely
    /// rises before it drops.
    /// </summary>
    [Min(0)] public float curveStrength = 1f;
    /// <summary>
    /// A hit surface must lie on one of these layers to be a destination. These layers are also
    /// left out of the clearance capsules, so the floor under the player does not count as an
    /// obstruction.
    /// </summary>
    [Tooltip("Layers You Can Teleport On")] public LayerMask teleportableLayer;
    [Tooltip("Maximum Length of The Teleport Line"), Range(10, 100)]
    public int lineSegments = 50;
    [Tooltip("Adds additional time to when the fade is fully opaque. Good for Garbage Collection.")]
    public float fullyFadedTime = 0.25f;
    
    [Header("Visual Settings")]
    public Gradient canTeleportColor;
    public Gradient cantTeleportColor;
    public Gradient fadedCantTeleColor;
    
    [Header("Collision Settings")]
    [Tooltip("Layers to ignore when checking for walls between face and hand")]
    [SerializeField] private LayerMask wallFixIgnoreLayers = 67325988;
    [Tooltip("Layers that raycasts can pass through")]
    [SerializeField] private LayerMask canRaycastThrough = 1 << 2; // Ignore Raycast layer
    [Tooltip("Layers to ignore during capsule checks")]
    [SerializeField] private LayerMask layerCapsuleCheck = 495649408;
    [Tooltip("Maximum segment distance for raycast checks (smaller = more accurate, prevents wall penetration)")]
    [Min(0.01f)] public float maxRaycastSegmentDistance = 0.5f;
    
    #endregion
    
    #region State
    
    /// <summary>
    /// Set by ToggleCanTeleport and checked only when StartTeleport begins an aim; an aim already
    /// running is not stopped by it.
    /// </summary>
    private bool canTeleport = true;
    private Camera mainCamera;
    /// <summary>
    /// Found lazily in StartTeleport and read in Teleport.
    /// </summary>
    private HandTeleportGuard[] teleportGuards;

    // Property to check if teleport sequence is currently running
    public bool TeleportSequenceRunning { get; private set; } = false;

    // Active teleport source (the one currently being aimed)
    private bool aiming;
    /// <summary>
    /// Overwritten by StartTeleport and cleared by CancelTeleport; Teleport leaves it set until its
    /// own cleanup.
    /// </summary>
    private VXRLTeleportSource activeTeleportSource;

    // Teleport state (simplified from AutohandTeleporter)
    private TeleportPoint teleportPoint;
    /// <summary>
    /// Arc points; only the first arcLength entries are valid in any frame.
    /// </summary>
    private Vector3[] lineArr;

    // Highlighting
    private TelePortalBase highlightedTeleportal;
    private TelePortalBase lastHighlightedTeleportal;
    /// <summary>
    /// Tells whether an end event is still owed to lastHighlightedTeleportal; the TeleTarget flag
    /// below plays the same role.
    /// </summary>
    private bool highlightedTeleportalLastFrame;
    private bool highlightedTeleTargetLastFrame;
    /// <summary>
    /// Sit triggers fire no highlight events; this field only steers the secondary circle's
    /// placement and which action Teleport takes.
    /// </summary>
    private VXRLSitTrigger highlightedSitTrigger;
    private VXRLTeleTarget highlightedTeleTarget;
    private VXRLTeleTarget lastHighlightedTeleTarget;

    // Indicator state
    private bool hitting;
    /// <summary>
    /// Each success path sets exactly one of showCircle, showSecondary and showFullBody, and clears
    /// the other two. CalculateTeleport resets all three at the start of every frame.
    /// </summary>
    private bool showCircle;
    private bool showSecondary;
    private bool showFullBody;
    /// <summary>
    /// True for a teleportal whose circle is shown. The secondary circle is then turned by its
    /// billboard component instead of facing the surface normal, and the particles are hidden.
    /// </summary>
    private bool secondaryBillboard;
    /// <summary>
    /// Added to the target transform's position when UpdateIndicator places the secondary circle.
    /// </summary>
    private Vector3 secondaryOffset;

    #endregion

    // Reusable buffers to avoid per-frame allocation (GC spikes)
    private readonly RaycastHit[] wallFixHits = new RaycastHit[10];
    private readonly RaycastHit[] segmentHits = new RaycastHit[20]; // Increased for multiple colliders
    /// <summary>
    /// Kept apart from segmentHits because CheckSegmentForHits fills it during the arc loops. Each
    /// result is copied out as a RaycastHit struct before the buffer can be reused.
    /// </summary>
    private readonly RaycastHit[] triggerHits = new RaycastHit[20]; // Separate buffer for trigger checks

    /// <summary>
    /// midAir tells an anti-gravity end point, which has no surface, apart from a surface hit.
    /// UpdateIndicator only moves the secondary circle for non-midAir points that have a collider.
    /// </summary>
    private class TeleportPoint
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider collider;
        public bool midAir;

        public TeleportPoint()
        {
            point = Vector3.zero;
            normal = Vector3.zero;
            collider = null;
            midAir = false;
        }

        public void SetValues(RaycastHit hit)
        {
            point = hit.point;
            normal = hit.normal;
            collider = hit.collider;
            midAir = false;
        }

        public void SetValues(Vector3 point)
        {
            this.point = point;
            normal = Vector3.zero;
            collider = null;
            midAir = true;
        }

    }

    /// <summary>
    /// Turns a segment index into the arc parameter, iFraction = i / 60.
    /// </summary>
    private const float ARC_TIME_DIVISOR = 60f;

    #region Unity Lifecycle

    /// <summary>
    /// Returns early and disables the component when either reference is missing. lineArr is sized
    /// from lineSegments only here.
    /// </summary>
    private void Awake()
    {
        if (ahPlayer == null)
        {
            enabled = false;
            return;
        }

        if (teleporter == null)
        {
            enabled = false;
            return;
        }

        lineArr = new Vector3[lineSegments];
        teleportPoint = new TeleportPoint();

        // Cache camera reference
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            // Fallback when no camera is tagged as main. If no camera exists at all, the wall
            // check always returns false.
            mainCamera = FindFirstObjectByType<Camera>();
        }
    }

    private void OnEnable()
    {
        // Runs the arc just before rendering, so it uses the aimer's pose for this frame.
        // OnDisable removes the handler so a disabled component gets no more calls.
        Application.onBeforeRender += EarlyUpdate;
    }

    private void OnDisable()
    {
        Application.onBeforeRender -= EarlyUpdate;
    }

    /// <summary>
    /// BNG calculates teleport arcs in Update() before rendering, so for optimal performance
    /// and minimal latency we calculate it within a method that is called before rendering
    /// </summary>
    private void EarlyUpdate()
    {
        // Without an active source there is nothing to draw or hide.
        if (!teleporter || !ahPlayer || activeTeleportSource == null)
        {
            return;
        }

        // A missing LocalPlayerManager or a tele-freeze is handled like not aiming: the line is
        // emptied and the indicator hidden.
        if (aiming && LocalPlayerManager.GetInstance != null && !LocalPlayerManager.GetInstance.IsTeleFrozen)
        {
            CalculateTeleport();
        }
        else
        {
            if (activeTeleportSource.indicator != null)
            {
                // Hide preview line and indicators when not aiming (matching BNG exactly)
                activeTeleportSource.indicator.line.positionCount = 0;
                if (activeTeleportSource.indicator.indicator != null)
                {
                    activeTeleportSource.indicator.indicator.SetActive(false);
                }
            }
        }
    }

    #endregion

    #region Source-Based Methods

    /// <summary>
    /// Toggles can teleport state
    /// </summary>
    public void ToggleCanTeleport(bool toggle) => canTeleport = toggle;
    
    /// <summary>
    /// Gets the currently active teleport source (null if none active)
    /// </summary>
    public VXRLTeleportSource GetActiveTeleportSource()
    {
        return activeTeleportSource;
    }
    
    /// <summary>
    /// Checks if a specific source is the currently active one
    /// </summary>
    public bool IsSourceActive(VXRLTeleportSource sourceComponent)
    {
        // False once Teleport clears aiming, even while the source is still stored.
        return aiming && activeTeleportSource == sourceComponent;
    }
    
    /// <summary>
    /// Checks if any source is currently active and aiming
    /// </summary>
    public bool IsAnySourceActive()
    {
        return aiming && activeTeleportSource != null;
    }
    
    /// <summary>
    /// Starts aiming the teleporter from a specific teleport source component
    /// </summary>
    /// <param name="sourceComponent">The VXRLTeleportSource component providing the structure</param>
    public bool StartTeleport(VXRLTeleportSource sourceComponent)
    {
        if (sourceComponent == null)
        {
            Debug.LogWarning("VXRLTeleportSource component is null!");
            return false;
        }
        
        if (sourceComponent.aimer == null)
        {
            Debug.LogWarning($"VXRLTeleportSource on {sourceComponent.gameObject.name} has no aimer assigned!", this);
            return false;
        }
        
        if (sourceComponent.indicator == null)
        {
            Debug.LogWarning($"VXRLTeleportSource on {sourceComponent.gameObject.name} has no indicator assigned!", this);
            return false;
        }
        
        if (teleporter == null || teleporter.CurrentlyTeleporting || !canTeleport)
        {
            return false;
        }
        
        // Cache teleport guards
        if (teleportGuards == null || teleportGuards.Length == 0 || teleportGuards[0] == null)
        {
            teleportGuards = FindObjectsByType<HandTeleportGuard>(FindObjectsSortMode.None);
        }
        
        // Set active source
        activeTeleportSource = sourceComponent;
        
        aiming = true;
        // Shows the indicator at the stored teleportPoint straight away, before the first
        // EarlyUpdate recomputes it.
        UpdateIndicator();
        return true;
    }
    
    /// <summary>
    /// Cancels teleport targeting
    /// </summary>
    public void CancelTeleport()
    {
        // Hide indicators immediately (BNG sets positionCount = 0)
        if (activeTeleportSource != null && activeTeleportSource.indicator != null)
        {
            // Emptying positionCount hides the line without disabling the renderer.
            activeTeleportSource.indicator.line.positionCount = 0;
            activeTeleportSource.indicator.indicator.SetActive(false);
        }
        
        hitting = false;
        aiming = false;
        activeTeleportSource = null;
        // The current highlights are cleared, but the last* fields stay set until their end events
        // fire below.
        highlightedTeleportal = null;
        highlightedTeleTarget = null;

        // Inform highlighted teleportal to disable, if any
        if (highlightedTeleportalLastFrame && lastHighlightedTeleportal != null)
        {
            lastHighlightedTeleportal.onHighlightEnd?.Invoke();
            highlightedTeleportalLastFrame = false;
            lastHighlightedTeleportal = null;
        }

        // Inform highlighted teleTarget to disable, if any
        if (highlightedTeleTargetLastFrame && lastHighlightedTeleTarget != null)
        {
            lastHighlightedTeleTarget.onHighlightEnd?.Invoke();
            highlightedTeleTargetLastFrame = false;
            lastHighlightedTeleTarget = null;
        }
    }

    #endregion

    #region Calculation

    /// <summary>
    /// Calculates the teleport arc, updates the line and highlight state
    /// </summary>
    private void CalculateTeleport()
    {
        if (teleporter.CurrentlyTeleporting || activeTeleportSource == null)
        {
            // Hide indicators
            if (activeTeleportSource != null && activeTeleportSource.indicator != null)
            {
                activeTeleportSource.indicator.line.positionCount = 0;
            }
            return;
        }

        // These snapshots must be taken before the resets below, or the transition checks could
        // not see what was highlighted in the previous frame.
        lastHighlightedTeleportal = highlightedTeleportal;
        lastHighlightedTeleTarget = highlightedTeleTarget;

        // Check if using menu (BNG pattern)
        bool usingMenu = VXRSettingsManager.Instance != null && (
                        VXRSettingsManager.Instance.TeleportButtonRight ? PlayerRaycastHandler.Instance != null && PlayerRaycastHandler.Instance.IsRaycastingRight :
                        PlayerRaycastHandler.Instance != null && PlayerRaycastHandler.Instance.IsRaycastingLeft);
        
        // Check wall between face and hand
        bool hitWall = CheckWallBetweenFaceAndHand(activeTeleportSource.aimer);
        
        // Per-frame reset; only the arc methods and ProcessTriggerCollider set these again.
        hitting = false;
        showCircle = false;
        showSecondary = false;
        showFullBody = false;
        secondaryBillboard = false;
        highlightedTeleportal = null;
        highlightedSitTrigger = null;
        highlightedTeleTarget = null;
        
        // Set initial color based on state
        if (activeTeleportSource.indicator != null)
        {
            // Default color; success paths overwrite it with canTeleportColor.
            activeTeleportSource.indicator.line.colorGradient = usingMenu ? fadedCantTeleColor : cantTeleportColor;
        }
        
        // Calculate arc
        int arcLength;
        // The straight anti-gravity line is tried first. If it gives no destination, the normal
        // arc refills lineArr from index 0 and its count replaces the first one.
        if (activeTeleportSource.tpAntigravDetector != null && activeTeleportSource.tpAntigravDetector.value)
        {
            arcLength = CalculateAntiGravArc(usingMenu, hitWall, activeTeleportSource.aimer, antiGravDistanceMultiplier);
            if (!hitting)
            {
                arcLength = CalculateNormalArc(usingMenu, hitWall, activeTeleportSource.aimer, distanceMultiplier, curveStrength);
            }
        }
        else
        {
            arcLength = CalculateNormalArc(usingMenu, hitWall, activeTeleportSource.aimer, distanceMultiplier, curveStrength);
        }
        
        // Update line
        if (activeTeleportSource.indicator != null)
        {
            // A count of 1 leaves only the aimer point, which is the case when the menu or a wall
            // cut the arc short.
            activeTeleportSource.indicator.line.positionCount = arcLength;
            if (arcLength > 0)
            {
                activeTeleportSource.indicator.line.SetPositions(lineArr);
            }
        }
        
        // Handle highlight transitions
        if (highlightedTeleportal == null && highlightedTeleportalLastFrame && lastHighlightedTeleportal != null)
        {
            lastHighlightedTeleportal.onHighlightEnd?.Invoke();
            highlightedTeleportalLastFrame = false;
            lastHighlightedTeleportal = null;
        }
        else if (highlightedTeleportal != null && highlightedTeleportal != lastHighlightedTeleportal)
        {
            if (lastHighlightedTeleportal != null)
            {
                lastHighlightedTeleportal.onHighlightEnd?.Invoke();
            }
            highlightedTeleportal.onHighlightStart?.Invoke();
            highlightedTeleportalLastFrame = true;
        }

        if (highlightedTeleTarget == null && highlightedTeleTargetLastFrame && lastHighlightedTeleTarget != null)
        {
            lastHighlightedTeleTarget.onHighlightEnd?.Invoke();
            highlightedTeleTargetLastFrame = false;
            lastHighlightedTeleTarget = null;
        }
        else if (highlightedTeleTarget != null && highlightedTeleTarget != lastHighlightedTeleTarget)
        {
            if (lastHighlightedTeleTarget != null)
            {
                lastHighlightedTeleTarget.onHighlightEnd?.Invoke();
            }
            highlightedTeleTarget.onHighlightStart?.Invoke();
            highlightedTeleTargetLastFrame = true;
        }
        
        // Runs after the highlight handling, so the indicator reflects this frame's flags.
        UpdateIndicator();
    }

    /// <summary>
    /// Checks if there's a wall/obstruction between the player's face and hand using a raycast.
    /// </summary>
    /// <param name="aimerTransform">The aimer transform to check from</param>
    /// <returns>True if there's an obstruction, false otherwise</returns>
    private bool CheckWallBetweenFaceAndHand(Transform aimerTransform)
    {
        if (mainCamera == null || aimerTransform == null) return false;
        
        Vector3 direction = (aimerTransform.position - mainCamera.transform.position).normalized;
        float distance = Vector3.Distance(mainCamera.transform.position, aimerTransform.position);
        
        int wallHitCount = Physics.RaycastNonAlloc(
            mainCamera.transform.position - 0.2f * direction,
            direction,
            wallFixHits,
            distance + 0.2f,
            ~wallFixIgnoreLayers
        );

        for (int i = 0; i < wallHitCount; i++)
        {
            RaycastHit hit = wallFixHits[i];
            GameObject hitObject = hit.collider.gameObject;
            
            // Skip triggers and specified layers
            if (hit.collider.isTrigger || (wallFixIgnoreLayers.value & (1 << hitObject.layer)) != 0)
                continue;
            
            // Skip grabbables
            if (hit.collider.attachedRigidbody != null && 
                hit.collider.attachedRigidbody.gameObject.GetComponent<Grabbable>() != null)
                continue;
            
            // Found an obstruction
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Calculates an anti-gravity teleport arc (flat trajectory)
    /// </summary>
    private int CalculateAntiGravArc(bool usingMenu, bool hitWall, Transform aimerTransform, float antiGravMultiplier)
    {
        int numUpdates = 0;
        int arcSegments = lineSegments / 2;

        for (int i = 0; i < arcSegments; i++)
        {
            float iFraction = i / ARC_TIME_DIVISOR;

            // Calculate arc position - using same constant multipliers as BNG
            lineArr[i] = aimerTransform.position;
            lineArr[i] += 6.0f * antiGravMultiplier * iFraction * aimerTransform.forward;

            // The first point is always the aimer itself and is never tested.
            if (i == 0)
            {
                numUpdates++;
                continue;
            }

            // Leaves a one-point line when the menu ray is in use or a wall was found.
            if (usingMenu || hitWall)
            {
                break;
            }

            // Check for collision
            Vector3 p0 = lineArr[i - 1];
            Vector3 p1 = lineArr[i];
            float segmentLength = Vector3.Distance(p0, p1);

            LayerMask rayLayerMask = ~(HandBase.GetHandsLayerMask() | canRaycastThrough);

            // Check for non-trigger collisions first (walls block even if trigger is behind them)
            // For long segments, use multiple shorter raycasts to prevent wall penetration
            bool foundNonTriggerCollision = false;
            
            // At multiplier 1 each step is 0.1 units, so with the default limit of 0.5 the split
            // only happens when the multiplier is above 5.
            if (segmentLength > maxRaycastSegmentDistance)
            {
                // Long segment - use multiple shorter raycasts
                int numSubSegments = Mathf.CeilToInt(segmentLength / maxRaycastSegmentDistance);
                Vector3 currentPoint = p0;
                
                for (int subSegment = 1; subSegment <= numSubSegments; subSegment++)
                {
                    Vector3 nextPoint = Vector3.Lerp(p0, p1, (float)subSegment / numSubSegments);
                    var (hitDetected, hit, checkForSpecialTriggers) = CheckSegmentForHits(currentPoint, nextPoint, rayLayerMask);
                    
                    // Solid colliders and special triggers stop the line; ordinary triggers are
                    // passed through.
                    if (hitDetected && ((!hit.collider.isTrigger) || checkForSpecialTriggers))
                    {
                        foundNonTriggerCollision = true;
                        break;
                    }
                    currentPoint = nextPoint;
                }
                
                if (foundNonTriggerCollision)
                {
                    break; // Wall blocks teleport
                }
            }
            else
            {
                // Short segment - check normally
                Vector3 rayDirection = p1 - p0;
                int segmentHitCount = Physics.RaycastNonAlloc(p0, rayDirection.normalized, segmentHits, segmentLength, rayLayerMask);

                RaycastHit segmentHit;
                bool foundNonTriggerInSegment = false;
                for (int hitIdx = 0; hitIdx < segmentHitCount; hitIdx++)
                {
                    if (!segmentHits[hitIdx].collider.isTrigger)
                    {
                        foundNonTriggerInSegment = true;
                        break;
                    }
                }
                
                if (Physics.Linecast(p0, p1, out segmentHit, rayLayerMask))
                {
                    if (foundNonTriggerInSegment)
                    {
                        break; // Wall blocks teleport
                    }
                }
            }

            // Process line segment for trigger zones
            numUpdates++;

            // Check end point for collision (only for last segment)
            if (i == arcSegments - 1)
            {
                // Check if falling past a certain height (anti-grav specific)
                float capsuleHeight = ahPlayer.bodyCollider.height / 2f - ahPlayer.bodyCollider.radius;
                Vector3 capsuleBottom = lineArr[i] + (Vector3.up * (-capsuleHeight + 0.005f));
                Vector3 capsuleTop = lineArr[i] + (Vector3.up * (capsuleHeight + 0.2f));
                bool hasObstruction = Physics.CheckCapsule(
                    capsuleBottom, capsuleTop,
                    ahPlayer.bodyCollider.radius,
                    ~layerCapsuleCheck, QueryTriggerInteraction.Ignore
                );

                if (!hasObstruction)
                {
                    showFullBody = true;
                    showCircle = false;
                    showSecondary = false;
                    if (activeTeleportSource != null && activeTeleportSource.indicator != null)
                    {
                        activeTeleportSource.indicator.line.colorGradient = canTeleportColor;
                    }
                    // Feet position: half the body height below the point plus 0.005, e.g. 0.995
                    // below for height 2. The Vector3 overload also marks the point midAir.
                    teleportPoint.SetValues(lineArr[i] + (Vector3.up * (-(ahPlayer.bodyCollider.height / 2f) + 0.005f)));
                    hitting = true;
                }
            }
        }

        return numUpdates;
    }

    /// <summary>
    /// Calculates a normal parabolic teleport arc.
    /// </summary>
    private int CalculateNormalArc(bool usingMenu, bool hitWall, Transform aimerTransform, float distanceMult, float curveStr)
    {
        int numUpdates = 0;
        LayerMask rayLayerMask = ~(HandBase.GetHandsLayerMask() | canRaycastThrough);

        for (int i = 0; i < lineSegments; i++)
        {
            float iFraction = i / ARC_TIME_DIVISOR;

            // Calculate arc position - using same constant multipliers as BNG
            lineArr[i] = aimerTransform.position;
            lineArr[i] += 15f * distanceMult * iFraction * aimerTransform.forward;
            // Only y is bent; the horizontal reach comes from the forward term above.
            lineArr[i].y += curveStr * (iFraction - Mathf.Pow(4.9f * iFraction, 2));

            if (i == 0)
            {
                numUpdates++;
                continue;
            }

            if (usingMenu || hitWall)
            {
                break;
            }

            // Check for collision using regular line raycast
            Vector3 p0 = lineArr[i - 1];
            Vector3 p1 = lineArr[i];
            float segmentLength = Vector3.Distance(p0, p1);

            // Holds the first blocking or special hit found in this segment.
            bool hitDetected = false;
            RaycastHit hit = default(RaycastHit);

            // For long segments, use multiple shorter raycasts to prevent wall penetration
            // This is more accurate and still efficient since most segments are short
            if (segmentLength > maxRaycastSegmentDistance)
            {
                // Split long segment into multiple shorter raycast checks
                int numSubSegments = Mathf.CeilToInt(segmentLength / maxRaycastSegmentDistance);
                Vector3 currentPoint = p0;
                
                for (int subSegment = 1; subSegment <= numSubSegments; subSegment++)
                {
                    Vector3 nextPoint = Vector3.Lerp(p0, p1, (float)subSegment / numSubSegments);
                    var (subHit, subHitResult, subCheckForSpecialTriggers) = CheckSegmentForHits(currentPoint, nextPoint, rayLayerMask);
                    
                    // A solid collider or a special trigger stops the search at once.
                    if (subHit && ((!subHitResult.collider.isTrigger) || subCheckForSpecialTriggers))
                    {
                        hit = subHitResult;
                        hitDetected = true;
                        break;
                    }
                    
                    // Check for special triggers between subsegments
                    if (subHit && subHitResult.collider.isTrigger)
                    {
                        // For teleportals and sit triggers, check if hit point is on ground
                        if (Vector3.Distance(subHitResult.point, p1) > 0.01f)
                        {
                            var (groundSubHit, groundSubHitResult, groundSubCheckForSpecialTriggers) = CheckSegmentForHits(subHitResult.point, p1, rayLayerMask);
                            if (groundSubHit && groundSubHitResult.collider.isTrigger && IsSpecialTrigger(groundSubHitResult.collider))
                            {
                                hit = groundSubHitResult;
                                hitDetected = true;
                                break;
                            }
                            
                            // Regular linecast for non-special triggers or ground checks
                            RaycastHit groundSubHitLinecast;
                            if (Physics.Linecast(subHitResult.point, p1, out groundSubHitLinecast, rayLayerMask, QueryTriggerInteraction.Ignore))
                            {
                                hit = groundSubHitLinecast;
                                hitDetected = true;
                                break;
                            }
                        }
                    }
                    
                    currentPoint = nextPoint;
                }
            }
            else
            {
                // Short segment - check normally
                var (segHit, segHitResult, checkForNonTriggers) = CheckSegmentForHits(p0, p1, rayLayerMask);
                if (segHit && ((!segHitResult.collider.isTrigger) || checkForNonTriggers))
                {
                    hit = segHitResult;
                    hitDetected = true;
                }
            }

            if (hitDetected)
            {
                // Stored before validation, so a rejected hit still leaves its point in
                // teleportPoint.
                teleportPoint.SetValues(hit);

                // Check for special trigger zones (teleportal, sit trigger, teletarget)
                if (hit.collider.isTrigger)
                {
                    if (IsSpecialTrigger(hit.collider))
                    {
                        // Special trigger confirmed
                        if (!ProcessTriggerCollider(hit))
                        {
                            // Trigger wasn't valid for highlighting, continue searching
                            continue;
                        }
                        numUpdates++;
                        hitting = true;
                        break;
                    }
                    else if (Vector3.Distance(hit.point, p1) > 0.01f)
                    {
                        // For teleportals and sit triggers, check if hit point is on ground after trigger
                        var (newHit, newHitResult, newCheckForSpecialTriggers) = CheckSegmentForHits(hit.point, p1, rayLayerMask);
                        if (newHit && newHitResult.collider.isTrigger && IsSpecialTrigger(newHitResult.collider))
                        {
                            hit = newHitResult;
                            teleportPoint.SetValues(hit);
                            // Now process this as our special trigger
                            if (!ProcessTriggerCollider(hit))
                            {
                                continue;
                            }
                            numUpdates++;
                            hitting = true;
                            break;
                        }
                        
                        // Regular linecast for non-special triggers or ground checks
                        RaycastHit hit2;
                        // Trigger-ignoring ground hit; when nothing solid is found, the arc
                        // continues to the next segment.
                        if (Physics.Linecast(hit.point, p1, out hit2, rayLayerMask, QueryTriggerInteraction.Ignore))
                        {
                            hit = hit2;
                            teleportPoint.SetValues(hit);
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

                // Check if valid teleport surface
                bool isValidSurface = 
                    Vector3.Angle(hit.normal, Vector3.up) <= ahPlayer.maxStepAngle &&
                    (teleportableLayer.value & (1 << hit.collider.gameObject.layer)) != 0;

                if (!isValidSurface)
                {
                    break;
                }

                // Check for obstructions
                Vector3 capsuleBottom = hit.point + (Vector3.up * (ahPlayer.bodyCollider.radius + 0.005f));
                Vector3 capsuleTop = hit.point + (Vector3.up * (ahPlayer.bodyCollider.height - ahPlayer.bodyCollider.radius + 0.2f));

                bool hasObstruction = Physics.CheckCapsule(
                    capsuleBottom, capsuleTop,
                    ahPlayer.bodyCollider.radius,
                    ~(teleportableLayer | layerCapsuleCheck), QueryTriggerInteraction.Ignore
                );

                if (hasObstruction)
                {
                    break;
                }

                showCircle = true;
                showSecondary = false;
                showFullBody = false;
                if (activeTeleportSource != null && activeTeleportSource.indicator != null)
                {
                    activeTeleportSource.indicator.line.colorGradient = canTeleportColor;
                }
                numUpdates++;
                hitting = true;
                break;
            }

            // The segment was clear, so its end point is drawn and the next one is tested.
            numUpdates++;
        }

        return numUpdates;
    }

    #endregion

    #region Trigger Detection

    /// <summary>
    /// Checks if a collider is a special trigger zone (teleportal, sit trigger, or teletarget)
    /// </summary>
    private bool IsSpecialTrigger(Collider collider)
    {
        if (collider == null || !collider.isTrigger) return false;
        
        GameObject obj = collider.gameObject;
        if (obj.IsTaggedAs("teleportal")) return true;
        if (obj.IsTaggedAs("vxrl-sit-trigger")) return true;
        if (obj.IsTaggedAs("teletarget")) return true;
        
        return false;
    }

    /// <summary>
    /// Performs a raycast on a segment and checks for both valid and invalid colliders.
    /// Returns flags indicating what we found.
    /// </summary>
    private (bool hitDetected, RaycastHit hit, bool checkForNonTriggers) CheckSegmentForHits(Vector3 start, Vector3 end, LayerMask mask)
    {
        // First check for non-trigger collisions
        RaycastHit hit;
        if (Physics.Linecast(start, end, out hit, mask, QueryTriggerInteraction.Ignore))
        {
            return (true, hit, false);
        }

        // Then check for trigger collisions
        float distance = Vector3.Distance(start, end);
        int hitCount = Physics.RaycastNonAlloc(
            start,
            (end - start).normalized,
            triggerHits,
            distance,
            mask,
            QueryTriggerInteraction.Collide);

        // Track what we find
        RaycastHit specialTriggerHit = default;
        RaycastHit regularTriggerHit = default;
        bool foundSpecialTrigger = false;
        bool foundRegularTrigger = false;

        // RaycastNonAlloc does not sort its results, so each trigger kind keeps its own nearest
        // hit by comparing distances.
        for (int i = 0; i < hitCount; i++)
        {
            RaycastHit currentHit = triggerHits[i];
            if (currentHit.collider.isTrigger)
            {
                if (IsSpecialTrigger(currentHit.collider))
                {
                    if (!foundSpecialTrigger || currentHit.distance < specialTriggerHit.distance)
                    {
                        specialTriggerHit = currentHit;
                        foundSpecialTrigger = true;
                    }
                }
                else
                {
                    if (!foundRegularTrigger || currentHit.distance < regularTriggerHit.distance)
                    {
                        regularTriggerHit = currentHit;
                        foundRegularTrigger = true;
                    }
                }
            }
        }

        // Prioritize special triggers over regular triggers
        if (foundSpecialTrigger)
        {
            return (true, specialTriggerHit, true);
        }
        else if (foundRegularTrigger)
        {
            return (true, regularTriggerHit, false);
        }

        return (false, default, false);
    }

    /// <summary>
    /// Processes a trigger zone collision (teleportal, sit trigger, or teletarget)
    /// </summary>
    private bool ProcessTriggerCollider(RaycastHit hit)
    {
        GameObject obj = hit.collider.gameObject;

        if (activeTeleportSource == null || activeTeleportSource.indicator == null)
        {
            return false;
        }

        if (obj.IsTaggedAs("teleportal"))
        {
            highlightedTeleportal = obj.GetComponentInParent<TelePortalBase>();

            if (highlightedTeleportal != null)
            {
                showSecondary = !highlightedTeleportal.hideTeleportCircle;
                showCircle = false;
                showFullBody = false;
                secondaryBillboard = !highlightedTeleportal.hideTeleportCircle;
                // Pulls the secondary circle 0.05 units back along its own forward.
                secondaryOffset = activeTeleportSource.indicator.secondaryCircle.transform.forward * -0.05f;

                activeTeleportSource.indicator.line.colorGradient = canTeleportColor;
                return true;
            }
        }
        else if (obj.IsTaggedAs("vxrl-sit-trigger"))
        {
            // The sit trigger is looked up below the tag object's parent. It must face up within
            // maxStepAngle and fit 85% of the body radius, e.g. 0.255 for a radius of 0.3.
            VXRLSitTrigger sitTrigger = obj.transform.parent.gameObject.GetComponentInChildren<VXRLSitTrigger>();

            if (sitTrigger != null &&
                Vector3.Angle(sitTrigger.transform.up, Vector3.up) <= ahPlayer.maxStepAngle &&
                sitTrigger.DoesPlayerFit(ahPlayer.bodyCollider.radius * 0.85f))
            {
                showSecondary = true;
                showCircle = false;
                showFullBody = false;
                secondaryBillboard = false;
                secondaryOffset = Vector3.zero;

                activeTeleportSource.indicator.line.colorGradient = canTeleportColor;
                highlightedSitTrigger = sitTrigger;
                return true;
            }
        }
        else if (obj.IsTaggedAs("teletarget"))
        {
            VXRLTeleTarget teleTarget = obj.GetComponentInParent<VXRLTeleTarget>();

            // teleportRegardlessOfStepAngle skips the tilt test. The clearance capsule is built at
            // the target's transform, not at the hit point.
            if (teleTarget != null &&
                (teleTarget.teleportRegardlessOfStepAngle ||
                 Vector3.Angle(teleTarget.transform.up, Vector3.up) <= ahPlayer.maxStepAngle))
            {
                // Check for obstructions at teleport target
                Vector3 targetCapsuleBottom = teleTarget.transform.position +
                                              (Vector3.up * (ahPlayer.bodyCollider.radius + 0.005f));
                Vector3 targetCapsuleTop = teleTarget.transform.position +
                                           (Vector3.up * (ahPlayer.bodyCollider.height - ahPlayer.bodyCollider.radius + 0.2f));

                bool hasObstruction = Physics.CheckCapsule(
                    targetCapsuleBottom, targetCapsuleTop,
                    ahPlayer.bodyCollider.radius,
                    ~(teleportableLayer | layerCapsuleCheck), QueryTriggerInteraction.Ignore
                );

                if (!hasObstruction)
                {
                    showSecondary = true;
                    showCircle = false;
                    showFullBody = false;
                    secondaryBillboard = false;
                    secondaryOffset = (teleTarget.transform.position - hit.collider.transform.position) +
                                      (teleTarget.transform.up * 0.01f);

                    activeTeleportSource.indicator.line.colorGradient = canTeleportColor;
                    highlightedTeleTarget = teleTarget;
                    return true;
                }
            }
        }

        return false;
    }

    #endregion

    #region Indicator Update

    /// <summary>
    /// Updates the visual indicator (matches BNG exactly)
    /// </summary>
    private void UpdateIndicator()
    {
        // Nothing is drawn without a source or an indicator.
        if (activeTeleportSource == null || activeTeleportSource.indicator == null)
        {
            return;
        }

        VXRLTeleportIndicator indicator = activeTeleportSource.indicator;

        // Hide or show the entire indicator
        if (!aiming)
        {
            indicator.indicator.SetActive(false);
            return;
        }

        // Show it and position it
        indicator.indicator.SetActive(true);
        indicator.indicator.transform.position = teleportPoint.point;
        // Mid-air points store a zero normal, so the indicator faces up for them.
        indicator.indicator.transform.forward = teleportPoint.normal != Vector3.zero ? teleportPoint.normal : Vector3.up;

        // The same color tints the circles and the full-body sprites.
        Color col = indicator.line.colorGradient.Evaluate(0);
        
        indicator.circle.gameObject.SetActive(showCircle);
        if (showCircle)
        {
            indicator.circle.color = col;
        }

        indicator.secondaryCircle.gameObject.SetActive(showSecondary);
        if (showSecondary)
        {
            indicator.secondaryCircle.color = col;
            // Placement order is sit trigger, then teletarget, then the hit collider's transform.
            // A billboarded circle is moved but not turned.
            if (!teleportPoint.midAir && teleportPoint.collider != null)
            {
                Vector3 parentPosition;
                Vector3 parentNormal;

                if (highlightedSitTrigger != null)
                {
                    parentPosition = highlightedSitTrigger.transform.position + secondaryOffset;
                    parentNormal = highlightedSitTrigger.transform.up;
                }
                else if (highlightedTeleTarget != null)
                {
                    parentPosition = highlightedTeleTarget.transform.position + secondaryOffset;
                    parentNormal = highlightedTeleTarget.transform.up;
                }
                else
                {
                    parentPosition = teleportPoint.collider.gameObject.transform.position + secondaryOffset;
                    parentNormal = teleportPoint.collider.gameObject.transform.up;
                }
                
                indicator.secondaryCircle.transform.position = parentPosition;
                if (!secondaryBillboard)
                {
                    indicator.secondaryCircle.transform.forward = parentNormal;
                }
            }
            // Writes the enabled state only when it changes.
            if (indicator.secondaryBillboard.enabled != secondaryBillboard)
            {
                indicator.secondaryBillboard.enabled = secondaryBillboard;
            }
        }

        indicator.fullBodyParent.gameObject.SetActive(showFullBody);
        // Two sprites mark the feet and the head height, facing up and down.
        if (showFullBody)
        {
            indicator.fullBodyParent.transform.position = teleportPoint.point;
            indicator.fullBody1.transform.position = teleportPoint.point;
            indicator.fullBody2.transform.position = teleportPoint.point +
                (Vector3.up * ahPlayer.bodyCollider.height);
            indicator.fullBody1.color = col;
            indicator.fullBody2.color = col;
            indicator.fullBody1.transform.forward = Vector3.up;
            indicator.fullBody2.transform.forward = Vector3.down;
        }

        
        // Particles show for plain surfaces, sit triggers and teletargets, but not for a
        // billboarded teleportal or a full-body preview. They follow the secondary circle when it
        // is shown.
        if (hitting && !secondaryBillboard && !showFullBody)
        {
            indicator.particle.gameObject.SetActive(true);
            if (showSecondary)
            {
                indicator.particle.gameObject.transform.SetPositionAndRotation(
                    indicator.secondaryCircle.transform.position,
                    indicator.secondaryCircle.transform.rotation
                );
            }
            else
            {
                indicator.particle.gameObject.transform.SetPositionAndRotation(
                    teleportPoint.point,
                    Quaternion.LookRotation(teleportPoint.normal != Vector3.zero ? teleportPoint.normal : Vector3.up)
                );
            }
        }
        else
        {
            indicator.particle.gameObject.SetActive(false);
            // Reset local transform
            indicator.particle.gameObject.transform.localPosition = Vector3.zero;
            indicator.particle.gameObject.transform.localEulerAngles = Vector3.zero;
        }
    }

    #endregion

    #region Coroutines

    /// <summary>
    /// Executes the teleport to the current target (teleportal, sit trigger, teletarget or ground point).
    /// Does nothing if the teleporter is missing or already teleporting.
    /// </summary>
    public IEnumerator Teleport()
    {
        if (teleporter == null || teleporter.CurrentlyTeleporting)
        {
            yield break;
        }

        TeleportSequenceRunning = true;
        // onBeforeRender runs before the end of the frame, so this frame's arc and target are
        // final when the coroutine resumes.
        yield return new WaitForEndOfFrame();

        // Cache teleport guard positions
        Queue<Vector3> teleportGuardPossQueue = new Queue<Vector3>();
        if (teleportGuards != null)
        {
            foreach (var guard in teleportGuards)
            {
                if (guard != null && guard.gameObject.activeInHierarchy)
                {
                    teleportGuardPossQueue.Enqueue(guard.transform.position);
                }
            }
        }

        if (hitting)
        {
            // Stop aiming immediately to prevent new teleports starting
            aiming = false;
            
            // Execute teleport based on what we're targeting
            if (highlightedTeleportal != null)
            {
                highlightedTeleportal.SkipTriggerTeleport();
            }
            else if (highlightedSitTrigger != null)
            {
                highlightedSitTrigger.StartSitting();
            }
            else
            {
                // Determine destination and rotation for teleport
                VXRLTeleTarget teleTarget = highlightedTeleTarget;
                Vector3 destPos = teleTarget ? teleTarget.transform.position : teleportPoint.point;
                // A plain ground point keeps the player's facing: rotatePlayer is false without a
                // teletarget.
                Quaternion destRot = teleTarget ? teleTarget.transform.rotation : Quaternion.identity;
                bool rotatePlayer = teleTarget && teleTarget.rotatePlayerOnTeleport;
                
                // Prepare callbacks
                System.Action beforeTeleportCallback = null;
                System.Action teleportCallback = null;
                System.Action afterTeleportCallback = null;
                
                // Each UnityEvent's Invoke is passed as a System.Action, so only the events that
                // exist are wired up.
                if (teleTarget)
                {
                    if (teleTarget.onBeforeTeleport != null)
                        beforeTeleportCallback = teleTarget.onBeforeTeleport.Invoke;
                    if (teleTarget.onTeleport != null)
                        teleportCallback = teleTarget.onTeleport.Invoke;
                    if (teleTarget.onAfterTeleport != null)
                        afterTeleportCallback = teleTarget.onAfterTeleport.Invoke;
                }
                
                // Use Autohand teleporter
                teleporter.InternalTeleport(
                    destPos,
                    rotatePlayer,
                    destRot,
                    null,
                    null,
                    false,
                    false,
                    beforeTeleportCallback,
                    teleportCallback,
                    afterTeleportCallback,
                    null
                );
            }

            // Wait for teleport fade to complete
            yield return new WaitForSeconds(teleporter.TeleportFadeTime * 2f);

            // Additional wait for fully faded time
            yield return new WaitForSeconds(fullyFadedTime);
            
            // Clean up unless a new aim has started in the meantime
            if (!aiming)
            {
                CancelTeleport();
            }
        }
        else
        {
            // Without a hit there is nothing to teleport to, so only the aim state is cleared.
            CancelTeleport();
        }

        TeleportSequenceRunning = false;
        yield return null;
    }
    
    #endregion
}
