/*
 * Aims and performs VR teleports. While aiming, a handler hooked to the frame's pre-render step
 * samples a path from the aimer and raycasts between neighbouring samples to find a destination.
 * The path is a short straight beam when the antigravity detector reports a value, with a falling
 * arc as the fallback. Each pass resets and refills shared fields (hitting, the show flags, the
 * highlighted targets, teleportPoint), which DrawIndicator then reads to place and colour the
 * visuals. StartTeleport turns aiming on, and the Teleport coroutine acts on the last result and
 * ends in CancelTeleport. The file also holds an indicator reference bundle, a height-driven
 * positioner and a Photon mute-button sync.
 */
using Autohand;
using ExitGames.Client.Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Experimental.Rendering;
using BrabeMex.Misc;
using BrabeMex.Startup;
using static UnityEngine.ParticleSystem;

/// <summary>
/// The straight beam and the arc both advance along this component's own transform.forward,
/// starting from the aimer's position, so this object's rotation sets the aim direction.
/// </summary>
public class MovementTeleporterModified : MonoBehaviour
{
    [Header("References")]
    public TeleportAntigravDetector tpAntigravDetector;

    //References
    [Header("Teleport")]
    [Tooltip("The object to teleport")]
    public AutoHandPlayer playerBody;
    /// <summary>
    /// Looked up in Awake on the parent of the player body's GameObject. It supplies the
    /// CurrentlyTeleporting checks, the fade time and the actual move.
    /// </summary>
    AutohandTeleporter autohandTeleporter;
    /// <summary>
    /// Awake clears this when it is the player body's own GameObject, so InternalTeleport is then
    /// handed null for it.
    /// </summary>
    public GameObject teleportObject = null;
    [Tooltip("Can be left empty - Used for if there is a container that should be teleported in addition to the main teleport object")]
    public Transform[] additionalTeleports = null;

    [Header("Aim Settings")]
    [Tooltip("The Object to Shoot the Beam From")]
    public Transform aimer;
    [Tooltip("Layers You Can Teleport On")]
    public LayerMask teleportableLayer;
    [Tooltip("This gameobject will match the position of the teleport point when aiming")]
    public VXRLTeleportIndicator indicator;
    //Parameters

    [Min(0)]
    public float distanceMultiplyer = 1;
    /// <summary>
    /// Scales the straight beam's length and is also handed to the detector once in Awake, so later
    /// inspector changes do not reach the detector.
    /// </summary>
    [Min(0)]
    public float antiGravDistanceMultiplier = 1;
    /// <summary>
    /// Scales only the vertical term of the arc; zero gives a flat line.
    /// </summary>
    [Min(0)]
    public float curveStrength = 1;
    /// <summary>
    /// Sizes lineArr once in Awake. The straight beam uses only the first half of the samples.
    /// </summary>
    [Tooltip("Maximum Length of The Teleport Line")]
    public int lineSegments = 50;


    // Internal
    Vector3[] lineArr;

    /// <summary>
    /// aiming is set by StartTeleport and cleared by CancelTeleport and Teleport. hitting is true
    /// only when the latest calculation found a usable destination.
    /// </summary>
    bool aiming = false;
    bool hitting = false;

    /// <summary>
    /// These flags are cleared at the start of every calculation and read by DrawIndicator in the
    /// same frame.
    /// </summary>
    bool showCircle = false;
    bool showSecondary = false;
    bool showFullBody = false;
    bool secondaryBillboard = false;
    /// <summary>
    /// Added to the hit collider's position to place the secondary circle.
    /// </summary>
    Vector3 secondaryOffset;

    /// <summary>
    /// Keeps its last values across frames. It is rewritten only on a segment hit or when the
    /// straight beam succeeds.
    /// </summary>
    TeleportPoint teleportPoint;

    /// <summary>
    /// Checked only by StartTeleport, so turning it off does not stop an aim already in progress.
    /// </summary>
    bool CanTeleport = true;

    /// <summary>
    /// Filled lazily by StartTeleport.
    /// </summary>
    Autohand.HandTeleportGuard[] teleportGuards;

    //Teleportial
    TelePortalBase highlightedTeleportal;
    /// <summary>
    /// Holds the previous frame's portal, so a change of portal can fire the end event on the old
    /// one and the start event on the new one.
    /// </summary>
    TelePortalBase lastHighlightedTeleportal;
    bool highlightedTeleportalLastFrame;

    //Trigger Seat

    VXRLSitTrigger highlightedSitTrigger;

    //Tele Target

    VXRLTeleTarget highlightedTeletarget;


    //Cached
    Camera _mainCamera;
    /// <summary>
    /// Caches Camera.main and queries it again while the cache is null, for example after the
    /// camera is destroyed.
    /// </summary>
    Camera MainCamera {
        get {
            if (_mainCamera == null)
            {
                _mainCamera = Camera.main;
            }
            return _mainCamera;
            
        }
    }

    //Wall Fixer

    [Header("Wall Fixer")]
    [SerializeField]
    private LayerMask wallFixIgnoreLayers = 67325988;
    /// <summary>
    /// Buffer reused by RaycastNonAlloc, so at most ten wall-fix hits are examined each frame.
    /// </summary>
    RaycastHit[] wallFixHits = new RaycastHit[10];


    //Set Layer Masks

    [Header("Ignore Raycast")]
    [SerializeField]
    LayerMask canRaycastThrough = 4; //Ignore Raycast

    /// <summary>
    /// Inverted with ~ when used, so these layers never block the body-clearance capsule checks.
    /// </summary>
    [SerializeField]
    LayerMask layerCapsuleCheck = 495649408;

    //Indicator (Line)
    [Header("Line Settings")]
    public Gradient canTeleportColor = new() { colorKeys = new GradientColorKey[] { new GradientColorKey(Color.green, 0.0f) } };

    /// <summary>
    /// cantTeleportColor is the default line colour. fadedCantTeleColor replaces it while the
    /// teleport hand is busy raycasting UI.
    /// </summary>
    public Gradient cantTeleportColor = new() { colorKeys = new GradientColorKey[] { new GradientColorKey(Color.red, 0.0f) } };
    public Gradient fadedCantTeleColor = new Gradient() { colorKeys = new GradientColorKey[] { new GradientColorKey(Color.red, 0.0f) } };


    [Header("Unity Events")]

    public UnityEvent OnStartTeleport;
    public UnityEvent OnStopTeleport;
    public UnityEvent OnTeleport;


    /// <summary>
    /// Setup order matters: the teleporter lookup needs playerBody to have a parent, and
    /// tpAntigravDetector must be assigned or the last call fails.
    /// </summary>
    private void Awake()
    {

        if (playerBody != null && playerBody.transform.gameObject == teleportObject)
        {
            teleportObject = null;
        }

        if (playerBody)
        {
            autohandTeleporter = playerBody.gameObject.transform.parent.gameObject.GetComponent<AutohandTeleporter>();
        }

        lineArr = new Vector3[lineSegments];

        teleportPoint = new TeleportPoint();
        tpAntigravDetector.SetPosition (antiGravDistanceMultiplier);

    }

    private void OnEnable()
    {
        // Running just before rendering means the path is computed after this frame's movement
        // updates. Removing the handler in OnDisable stops calls while the component is off.
        Application.onBeforeRender += EarlyUpdate;
    }

    private void OnDisable()
    {
        Application.onBeforeRender -= EarlyUpdate;
    }

    /// <summary>
    /// DrawIndicator runs every frame, even when not aiming, so the indicator gets hidden once
    /// aiming ends.
    /// </summary>
    private void EarlyUpdate()
    {

        if (!autohandTeleporter)
        {
            Debug.Log("Could not find AHTeleporter");
        }

        if (aiming && !LocalPlayerManager.GetInstance.IsTeleFrozen)
        {
            CalculateTeleport();
        }
        else
        {
            // Not aiming, or teleport frozen by the player manager, empties the line.
            indicator.line.positionCount = 0;
        }

        DrawIndicator();
    }


    /// <summary>
    /// Recomputes the destination from scratch. It returns early while a teleport is in progress,
    /// leaving the previous results in place.
    /// </summary>
    void CalculateTeleport()
    {
        if (autohandTeleporter.CurrentlyTeleporting)
        {
            return;
        }

        // Snapshot taken before the reset below, for the highlight-change checks.
        lastHighlightedTeleportal = highlightedTeleportal;

        // TeleportButtonRight selects which hand's UI raycast state applies. While that hand
        // raycasts, segment raycasts are skipped and the full line is drawn in the faded colour.
        bool isRaycastingSelectHand = VXRSettingsManager.Instance.TeleportButtonRight ? PlayerRaycastHandler.Instance.IsRaycastingRight : PlayerRaycastHandler.Instance.IsRaycastingLeft;

        indicator.line.colorGradient = isRaycastingSelectHand ? fadedCantTeleColor : cantTeleportColor;

        //Wall Fixer
        float backwardsOffset = 0.2f;
        // Wall fixer: a ray starts 0.2 behind the camera and runs through the aimer. For example,
        // with the aimer 0.5 from the camera the ray is 0.7 long. A solid, non-ignored,
        // non-grabbable collider on it means the hand is behind a wall, and all segment raycasts
        // are then disabled.
        Vector3 camForward = (aimer.position - MainCamera.transform.position).normalized;

        float camToAimerDistance = Vector3.Distance(MainCamera.transform.position, aimer.position);

        int hitAmount = Physics.RaycastNonAlloc(MainCamera.transform.position - backwardsOffset * camForward, camForward, wallFixHits, camToAimerDistance + backwardsOffset);

        bool hitsWall = false;
        for (int j = 0; j < hitAmount; j++)
        {
            RaycastHit hit = wallFixHits[j];

            GameObject hitGameObject = hit.collider.gameObject;

            if (hit.collider.isTrigger) continue; //Ignore Triggers

            if ((wallFixIgnoreLayers.value & (1 << hitGameObject.layer)) != 0) continue; //Ignore Layers in LayerMask
            
                
            //Check if the object has a "Grabbable" component
            if (hit.collider.attachedRigidbody && hit.collider.attachedRigidbody.gameObject.GetComponent<Grabbable>() != null)
                continue;
            
            // One qualifying collider is enough.
            hitsWall = true;
            break;
        }




        List<Vector3> lastCordination = new List<Vector3>();
        int i = 0;

        hitting = false;
        showCircle = false;
        showSecondary = false;
        showFullBody = false;
        secondaryBillboard = false;
        highlightedTeleportal = null;
        highlightedSitTrigger = null;
        highlightedTeletarget = null;


        // Straight beam mode. Sample i lies 6 * multiplier * i / 60 ahead, so with a multiplier of
        // 1, sample 24 (of 50 segments) is 2.4 ahead.
        if (tpAntigravDetector.value)
        {
            for (i = 0; i < lineSegments / 2; i++)
            {

                float segment = (i) / 60f;
                lineArr[i] = aimer.transform.position;
                lineArr[i] += 6 * antiGravDistanceMultiplier * segment * transform.forward;


                lastCordination.Add(lineArr[i]);


                

                // Sample 0 has no previous point. With the UI hand busy or a wall detected, the
                // loop runs out without a destination and the arc takes over.
                if (i != 0 && !isRaycastingSelectHand && !hitsWall)
                {
                    RaycastHit hit;

                    // Each segment is cast from the previous sample to this one, ignoring hand
                    // layers and canRaycastThrough. Solid hits cut the beam short, while trigger
                    // hits do not.
                    if (Physics.Raycast(lineArr[i - 1], lineArr[i] - lineArr[i - 1], out hit, Vector3.Distance(lineArr[i], lineArr[i - 1]), ~((Autohand.HandBase.GetHandsLayerMask()) + canRaycastThrough)))
                    {
                        if (!hit.collider.isTrigger) //Ignore Triggers
                        {
                            break;
                        }
                    }


                    // Only the final sample can be a destination, so the player lands mid-air at
                    // the beam's tip.
                    if (i == lineSegments /2 - 1)
                    {
                        showFullBody = true;

                        //Visualizer

                        float height = playerBody.bodyCollider.height / 2 - playerBody.bodyCollider.radius;

                        // The sample is treated as the body centre. For a height of 1.8 and radius
                        // of 0.3, the sphere centres sit at -0.595 and +0.8, so the top is
                        // extended 0.2 above the body.
                        Vector3 bottomCap = lineArr[i] + Vector3.up * (-height + 0.005f);
                        Vector3 topCap = lineArr[i] + Vector3.up * (height + 0.2f);



                        // Blocked space breaks out with hitting still false, which sends control
                        // to the arc below.
                        if (Physics.CheckCapsule(bottomCap, topCap, playerBody.bodyCollider.radius, ~layerCapsuleCheck, QueryTriggerInteraction.Ignore))
                        {
                            break;
                        }

                        indicator.line.colorGradient = canTeleportColor;

                        lastCordination.Add(lineArr[i]);

                        // The point is lowered by half the body height, plus 0.005, to the feet.
                        // This overload also marks the point as mid-air.
                        teleportPoint.SetValues(lineArr[i] + Vector3.up * (-playerBody.bodyCollider.height / 2 + 0.005f));

                        hitting = true;
                        break;
                    }


                }
            }
        }

        // Arc mode runs when there is no antigravity or the beam found nothing. It restarts i and
        // the sample list.
        if (!tpAntigravDetector.value || !hitting)
        {

            lastCordination = new List<Vector3>();
            showFullBody = false;

            for (i = 0; i < lineSegments; i++)
            {
                // With s = i / 60, the horizontal distance is 15 * multiplier * s and the height
                // change is curveStrength * (s - (4.9 s)^2). At i = 6 that gives 1.5 ahead and
                // -0.14; the arc peaks near i = 1, and at i = 49 it has dropped about 15.2.
                float segment = (i) / 60f;
                lineArr[i] = aimer.transform.position;
                lineArr[i] += 15 * distanceMultiplyer * segment * transform.forward;
                lineArr[i].y += curveStrength * (segment - Mathf.Pow(4.9f * segment, 2));

                lastCordination.Add(lineArr[i]);


                RaycastHit hit;


                

                if (i != 0 && !isRaycastingSelectHand && !hitsWall && Physics.Raycast(lineArr[i - 1], lineArr[i] - lineArr[i - 1], out hit, Vector3.Distance(lineArr[i], lineArr[i - 1]), ~((Autohand.HandBase.GetHandsLayerMask()) + canRaycastThrough)))
                {
                    // Stored for every hit, including untagged triggers that are passed over, so
                    // DrawIndicator can use their normal and collider.
                    teleportPoint.SetValues(hit);

                    if (hit.collider.isTrigger)
                    {

                        // Trigger hits are sorted by tag; any other trigger is skipped and the arc
                        // continues past it.
                        if (hit.collider.gameObject.IsTaggedAs("teleportal"))
                        {


                            // The start and end highlight events fire only when the portal differs
                            // from last frame's.
                            highlightedTeleportal = hit.collider.gameObject.GetComponentInParent<TelePortalBase>();
                            if (highlightedTeleportal != lastHighlightedTeleportal)
                            {

                                if (lastHighlightedTeleportal != null)
                                {
                                    lastHighlightedTeleportal.onHighlightEnd?.Invoke();
                                }
                                highlightedTeleportal.onHighlightStart?.Invoke();
                            }

                            // Nudges the circle 0.05 back along its own forward.
                            secondaryOffset = indicator.secondaryCircle.transform.forward * -0.05f;

                            showSecondary = !highlightedTeleportal.hideTeleportCircle;
                            secondaryBillboard = !highlightedTeleportal.hideTeleportCircle;

                            indicator.line.colorGradient = canTeleportColor;

                            highlightedTeleportalLastFrame = true;

                            hitting = true;
                            break;
                        }
                        else if (hit.collider.gameObject.IsTaggedAs("vxrl-sit-trigger"))
                        {
                            // The sit trigger is looked up among the children of the hit
                            // collider's parent.
                            var sitTrigger = hit.collider.gameObject.transform.parent.gameObject.GetComponentInChildren<VXRLSitTrigger>();

                            secondaryOffset = Vector3.zero;
                            showSecondary = true;
                            secondaryBillboard = false;


                            // A seat tilted past maxStepAngle, or one too small for 85% of the
                            // body radius, ends the arc without a destination.
                            if (Vector3.Angle(sitTrigger.transform.up, Vector3.up) > playerBody.maxStepAngle) break;
                            
                            if (!sitTrigger.DoesPlayerFit(playerBody.bodyCollider.radius * 0.85f)) break;


                            indicator.line.colorGradient = canTeleportColor;


                            hitting = true;
                            highlightedSitTrigger = sitTrigger;
                            break;
                        }
                        else if (hit.collider.gameObject.IsTaggedAs("teletarget"))
                        {

                            // The offset is relative to the hit collider, so DrawIndicator's
                            // collider position plus offset lands exactly on the target's
                            // position, 0.01 along its up.
                            var teletarget = hit.collider.gameObject.GetComponentInParent<VXRLTeleTarget>();

                            //Circle Logic
                            secondaryOffset = teletarget.transform.position - hit.collider.transform.position + teletarget.transform.up * 0.01f;
                            showSecondary = true;
                            secondaryBillboard = false;

                            float angle = Vector3.Angle(teletarget.transform.up, Vector3.up);

                            // A tilted target without the override does not break here; it falls
                            // through to the generic floor test below.
                            if (teletarget.teleportRegardlessOfStepAngle || angle <= playerBody.maxStepAngle)
                            {
                                //Capsule Logic

                                Vector3 bottomCap = teletarget.transform.position + Vector3.up * (playerBody.bodyCollider.radius + 0.005f);
                                // The capsule rises from the target's base. With a height of 1.8
                                // and radius of 0.3, the sphere centres are at 0.305 and 1.7 above
                                // it.
                                Vector3 topCap = teletarget.transform.position + Vector3.up * (playerBody.bodyCollider.height - playerBody.bodyCollider.radius + 0.2f);

                                // Teleportable layers are excluded so the floor under the target
                                // does not count as an obstruction.
                                if (Physics.CheckCapsule(bottomCap, topCap, playerBody.bodyCollider.radius, ~((int)teleportableLayer + layerCapsuleCheck), QueryTriggerInteraction.Ignore))
                                {
                                    break;
                                }

                                indicator.line.colorGradient = canTeleportColor;


                                hitting = true;
                                highlightedTeletarget = teletarget;
                                break;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }

                    // Floor test: the surface must be no steeper than maxStepAngle, and the hit
                    // layer's bit must already be in teleportableLayer (OR-ing it in leaves the
                    // mask unchanged). Any other solid hit ends the arc with no destination.
                    if (Vector3.Angle(hit.normal, Vector3.up) <= playerBody.maxStepAngle && (int)teleportableLayer == ((int)teleportableLayer | (1 << hit.collider.gameObject.layer)))
                    {

                        showCircle = true;

                        //Visualizer

                        Vector3 bottomCap = hit.point + Vector3.up * (playerBody.bodyCollider.radius + 0.005f);
                        Vector3 topCap = hit.point + Vector3.up * (playerBody.bodyCollider.height - playerBody.bodyCollider.radius + 0.2f);



                        if (Physics.CheckCapsule(bottomCap, topCap, playerBody.bodyCollider.radius, ~((int)teleportableLayer + layerCapsuleCheck), QueryTriggerInteraction.Ignore))
                        {
                            break;
                        }

                        indicator.line.colorGradient = canTeleportColor;

                        lastCordination.Add(hit.point);

                        hitting = true;
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }


        }

        // Fires the end event when a portal was highlighted before but none is now.
        if (highlightedTeleportal == null && highlightedTeleportalLastFrame && lastHighlightedTeleportal != null)
        {
            lastHighlightedTeleportal.onHighlightEnd?.Invoke();
            highlightedTeleportalLastFrame = false;
            lastHighlightedTeleportal = null;
        }


        // After a break at sample i, the line shows samples 0 to i-1 and stops short of the hit. A
        // loop that runs out shows every sample it computed.
        indicator.line.positionCount = i;
        indicator.line.SetPositions(lineArr);

        return;
    }


    /// <summary>
    /// Builds the visuals from the flags set by the last calculation. A zero normal, as on mid-air
    /// points, makes the indicator face up.
    /// </summary>
    void DrawIndicator()
    {
        if (indicator != null)
        {
            if (aiming)
            {
                indicator.indicator.SetActive(true);
                indicator.indicator.transform.position = teleportPoint.point;
                indicator.indicator.transform.forward = (teleportPoint.normal != Vector3.zero) ? teleportPoint.normal : Vector3.up;

                indicator.circle.gameObject.SetActive(showCircle);
                indicator.secondaryCircle.gameObject.SetActive(showSecondary);
                // The particle appears on any destination except a billboarded portal circle or
                // the full-body preview.
                indicator.particle.gameObject.SetActive(hitting && !secondaryBillboard && !showFullBody);
                indicator.fullBodyParent.gameObject.SetActive(showFullBody);



                if (showCircle)
                {
                    // Sampling the gradient at 0 picks up the current colour state, either can or
                    // can't teleport.
                    indicator.circle.color = indicator.line.colorGradient.Evaluate(0);
                }

                if (showFullBody)
                {

                    indicator.fullBodyParent.transform.position = teleportPoint.point;

                    indicator.fullBody1.transform.position = teleportPoint.point;
                    // Two sprites mark the feet and the top of the body, one full body height
                    // apart.
                    indicator.fullBody2.transform.position = teleportPoint.point + Vector3.up * playerBody.bodyCollider.height;

                    indicator.fullBody1.color = indicator.line.colorGradient.Evaluate(0);
                    indicator.fullBody2.color = indicator.line.colorGradient.Evaluate(0);

                    indicator.fullBody1.transform.forward = Vector3.up;
                    indicator.fullBody2.transform.forward = Vector3.down;
                }

                if (showSecondary)
                {
                    indicator.secondaryCircle.color = indicator.line.colorGradient.Evaluate(0);

                    // Mid-air points have no collider, so the circle keeps its last position.
                    if (!teleportPoint.midAir)
                    {
                        indicator.secondaryCircle.transform.position = teleportPoint.collider.gameObject.transform.position + secondaryOffset;
                    }

                    // Written only on change, to avoid toggling the component every frame.
                    if (indicator.secondaryBillboard.enabled != secondaryBillboard)
                    {
                        indicator.secondaryBillboard.enabled = secondaryBillboard;
                    }

                    if (!secondaryBillboard && !teleportPoint.midAir)
                    {
                        indicator.secondaryCircle.transform.forward = teleportPoint.collider.gameObject.transform.up;
                    }

                    // With a secondary circle the particle follows it; otherwise it snaps back to
                    // its local origin.
                    indicator.particle.gameObject.transform.SetPositionAndRotation(indicator.secondaryCircle.transform.position, indicator.secondaryCircle.transform.rotation);
                }
                else
                {

                    indicator.particle.gameObject.transform.localPosition = Vector3.zero;
                    indicator.particle.gameObject.transform.localEulerAngles = Vector3.zero;
                }
            }

            else
            {
                indicator.indicator.SetActive(false);
            }
        }
    }

    public void ToggleCanTeleport(bool toggle)
    {
        CanTeleport = toggle;
    }
    /// <summary>
    /// Returns false while a teleport is in progress or teleporting is disabled. The guard list is
    /// searched again when it is empty or its first entry has been destroyed.
    /// </summary>
    public bool StartTeleport()
    {

        if (autohandTeleporter.CurrentlyTeleporting || !CanTeleport)
            return false;

        if (teleportGuards == null || teleportGuards.Length == 0 || teleportGuards[0] == null)
        {
            teleportGuards = FindObjectsByType<HandTeleportGuard>(FindObjectsSortMode.None);
        }

        aiming = true;
        OnStartTeleport?.Invoke();

        return true;
    }

    /// <summary>
    /// Ends the aim and closes any open portal highlight before raising OnStopTeleport.
    /// </summary>
    public void CancelTeleport()
    {
        indicator.line.positionCount = 0;
        hitting = false;
        aiming = false;

        if (highlightedTeleportalLastFrame && lastHighlightedTeleportal != null)
        {
            lastHighlightedTeleportal.onHighlightEnd?.Invoke();
            highlightedTeleportalLastFrame = false;
            lastHighlightedTeleportal = null;
        }

        OnStopTeleport?.Invoke();

    }

    /// <summary>
    /// Waiting for end of frame lets this frame's pre-render calculation finish, so the branch
    /// below uses fresh results. Without a destination it just cancels.
    /// </summary>
    public IEnumerator Teleport()
    {
        if (autohandTeleporter.CurrentlyTeleporting)
        {
            yield break;
        }


        yield return new WaitForEndOfFrame();




        Queue<Vector3> points = new Queue<Vector3>();

        foreach (HandTeleportGuard guard in teleportGuards)
        {
            if (guard.gameObject.activeInHierarchy)
            {
                points.Enqueue(guard.transform.position);
            }
        }


        if (hitting)
        {
            aiming = false;

            if (highlightedTeleportal)
            {
                highlightedTeleportal.SkipTriggerTeleport();
            }
            else if (highlightedSitTrigger)
            {
                highlightedSitTrigger.StartSitting();
            }
            else
            {
                // A tele target gives its own position, rotation and rotate flag. A plain floor or
                // mid-air point uses teleportPoint with no rotation.
                var teleportPosition = highlightedTeletarget ? highlightedTeletarget.transform.position : teleportPoint.point;
                
                var teleportRotation = highlightedTeletarget ? highlightedTeletarget.transform.rotation : Quaternion.identity;
                var rotateTo = highlightedTeletarget ? highlightedTeletarget.rotatePlayerOnTeleport : false;

                autohandTeleporter.InternalTeleport(teleportPosition, rotateTo,teleportRotation, teleportObject, additionalTeleports);
            }

            // Aiming stays off for twice the fade time before cleanup.
            yield return new WaitForSeconds(autohandTeleporter.TeleportFadeTime * 2);

        }

        CancelTeleport();

        yield return null;

    }


    /// <summary>
    /// midAir separates beam-tip points, which have no normal or collider, from raycast hits. Each
    /// overload overwrites every field.
    /// </summary>
    public class TeleportPoint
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
}

/// <summary>
/// Marked serializable so the teleporter's inspector can hold these references.
/// </summary>
[System.Serializable]
public class VXRLTeleportIndicator
{
    public GameObject indicator;
    public SpriteRenderer circle;
    public SpriteRenderer secondaryCircle;
    public Billboard secondaryBillboard;
    public Transform fullBodyParent;
    public SpriteRenderer fullBody1;
    public SpriteRenderer fullBody2;

    public LineRenderer line;
    public ParticleSystem particle;
}

public class MovePositionWithPlayerHeight : VXRLCallbacks
{


    [SerializeField] Vector3 positionAtShortest;
    [SerializeField] Vector3 positionAtTallest;

    public override void OnUserSettingsUpdated()
    {

        var playerHeight = VXRSettingsManager.Instance.HeightSetting;

        // InverseLerp clamps to 0..1. A height of 1.78 gives (1.78 - 1.27) / 1.02 = 0.5, the
        // midpoint; heights outside the range pin to an end position.
        float i = Mathf.InverseLerp(1.27f, 2.29f, playerHeight);

        transform.localPosition = Vector3.Lerp(positionAtShortest, positionAtTallest, i);



        return;
    }

}

public class MuteSelf : Photon.Pun.MonoBehaviourPunCallbacks
{
    [SerializeField] private GameObject muteButton;
    [SerializeField] private GameObject unMuteButton;

    public void ToggleMuteOnWatch()
    {
        LocalPlayerManager.GetInstance.CallToggleMute();
    }


    public override void OnEnable()
    {
        base.OnEnable();

        // Uses the locally held value on enable, so the buttons are correct before any property
        // update arrives.
        UpdateMuteButton(PhotonPlayerDataHolder.GetLocalIsMuted());
    }

    /// <summary>
    /// Only the local player's IsMuted change counts. A missing or non-bool value returns early or
    /// counts as unmuted, and the value is stored back into the local holder.
    /// </summary>
    public override void OnPlayerPropertiesUpdate(Photon.Realtime.Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
    {
        if (targetPlayer == null || !targetPlayer.IsLocal || changedProps == null)
            return;

        object isMutedValue;
        if (!changedProps.TryGetValue("IsMuted", out isMutedValue))
            return;

        bool isMuted = isMutedValue is bool ? (bool)isMutedValue : false;
        PhotonPlayerDataHolder.InternalSetLocal("IsMuted", isMuted);
        UpdateMuteButton(isMuted);
    }

    private void UpdateMuteButton(bool muted)
    {
        // muteButton shows while unmuted and unMuteButton while muted. SetActive is called only
        // when the state differs.
        bool showUnmuteButton = !muted;
        bool showMuteButton = muted;

        if (muteButton && muteButton.activeSelf != showUnmuteButton)
        {
            muteButton.SetActive(showUnmuteButton);
        }

        if (unMuteButton && unMuteButton.activeSelf != showMuteButton)
        {
            unMuteButton.SetActive(showMuteButton);
        }
    }
}
