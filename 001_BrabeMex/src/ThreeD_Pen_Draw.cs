/*
 * Drives a networked 3D pen. While drawing is on, the locally owned pen spawns a
 * SyncedLinesContainer through PhotonNetwork, adds points at its tip on a timer once the tip has
 * moved far enough, and finishes the stroke when drawing stops. Drawing is toggled by input
 * actions in Logitech mode, by a surface probe in drawOnCollider mode, or by outside calls to
 * ToggleDraw. A connected Tool3DPenMenu supplies colors, thickness, opacity and blend mode and
 * holds the current container, so ConnectMenu must run before drawing begins.
 */
using System.Linq;
using Autohand;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

public class ThreeD_Pen_Draw : MonoBehaviourPun
{
    public bool Drawing;
    /// <summary>
    /// True once the current press has started a stroke. ToggleDraw clears it, so the next Update
    /// starts a new stroke instead of extending the old one.
    /// </summary>
    bool _beganDraw = false;
    /// <summary>
    /// Recomputed each Update. It blocks starting a stroke while any ray interactor points at a
    /// canvas.
    /// </summary>
    bool usingRaycast;

    public GameObject linePrefab;

    [SerializeField] private Collider colliderToIgnore;

    /// <summary>
    /// Seconds accumulated since the last point attempt, compared against pointInterval.
    /// </summary>
    float _timeSinceLastPoint;

    [SerializeField]
    [Range(0.001f, 0.5f)]
    public float pointInterval = 0.1f;

    [Range(0.01f, 2f)]
    public float strokeMultiplier = 1f;

    [Range(0.001f, 0.1f)]
    public float raycastOffset = 0.005f;

    /// <summary>
    /// Measured in world units from the container's current point to the tip.
    /// </summary>
    [Header("The pen has to be this far from the current point to make a new line")]
    [Range(0.001f, 0.5f)]
    public float NewPointDistanceThreshold = 0.1f;

    /// <summary>
    /// Point where samples are taken. In Logitech mode, SetTip can replace it.
    /// </summary>
    public Transform PenTip;

    /// <summary>
    /// Turns on input actions, per-hand pen objects, teleport aim redirection and Visual following.
    /// It also stops ToggleDraw from hiding or showing the menu.
    /// </summary>
    public bool Logitech;

    [SerializeField][ConditionalHideAttribute("Logitech")]
    GameObject leftPen;
    [SerializeField][ConditionalHideAttribute("Logitech")]
    GameObject rightPen;
    [SerializeField][ConditionalHideAttribute("Logitech")]
    GameObject righthandMenu;
    [SerializeField][ConditionalHideAttribute("Logitech")]
    GameObject lefthandMenu;
    [SerializeField][ConditionalHideAttribute("Logitech")]
    Transform Visual;
    [ConditionalHideAttribute("Logitech")]
    public Transform leftPen_PoseOffset;
    [ConditionalHideAttribute("Logitech")]
    public Transform rightPen_PoseOffset;

    /// <summary>
    /// Enabled and subscribed only in Logitech mode, in OnEnable.
    /// </summary>
    public InputAction DrawEvent;
    public InputAction UnDrawEvent;

    /// <summary>
    /// Filled by EnablePenObject with the aimer and rotation that were in place before redirection.
    /// </summary>
    [ConditionalHideAttribute("Logitech")]
    public Transform OriginalTeleporterAim;
    [ConditionalHideAttribute("Logitech")]
    public Quaternion OriginalTeleporterRot;
    [ConditionalHideAttribute("Logitech")]
    public Transform TeleporterAim_R;
    [ConditionalHideAttribute("Logitech")]
    public Transform TeleporterAim_L;

    [ConditionalHideAttribute("Logitech")]
    [SerializeField] public XRRayInteractor[] rayInteractors;
    /// <summary>
    /// When set, Update probes around the tip each frame and starts or stops drawing as the tip
    /// touches or leaves validSurfaces.
    /// </summary>
    public bool drawOnCollider;

    [ConditionalHideAttribute("drawOnCollider")]
    [SerializeField] [Range(0.001f, 0.1f)] private float raycastDistance;
    [ConditionalHideAttribute("drawOnCollider")]
    [SerializeField] LayerMask validSurfaces;
    [Header("Events")]
    public UnityEvent onRaycastHit;
    public UnityEvent onRaycastLeave;

    /// <summary>
    /// Result of the last probe. It is used to detect touch and leave edges and to offset points
    /// along the surface normal.
    /// </summary>
    private bool isHitting;
    /// <summary>
    /// Preallocated buffers for the NonAlloc queries, so overlaps beyond 16 or ray hits beyond 8 go
    /// unreported.
    /// </summary>
    private readonly Collider[] _overlapBuffer = new Collider[16];
    private readonly RaycastHit[] _raycastBuffer = new RaycastHit[8];
    /// <summary>
    /// Nearest ray hit from the latest probe, or default when the ray found nothing.
    /// </summary>
    RaycastHit tipHit;

    [Range(0f, 1f)]
    [SerializeField] private float hapticPower = 0.1f;

    /// <summary>
    /// The container lives on the connected menu. The getter returns null without a menu, while the
    /// setter requires one.
    /// </summary>
    private SyncedLinesContainer CurrentContainer
    {
        get
        {
            if (!_connectedMenu) return null;
            return _connectedMenu.storedLinesContainer;
        }
        set
        {
            _connectedMenu.storedLinesContainer = value;
        }
    }

    Autohand.Hand Hand;
    Tool3DPenMenu _connectedMenu;


    public void ConnectMenu(Tool3DPenMenu menu)
    {
        _connectedMenu = menu;
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps handlers from stacking when the
    /// component is toggled.
    /// </summary>
    void OnEnable()
    {
        if(Logitech)
        {
            DrawEvent.Enable();
            DrawEvent.performed += DrawEvent_performed;
            UnDrawEvent.Enable();
            UnDrawEvent.performed += UnDrawEvent_performed;
        }
    }

    /// <summary>
    /// Stores the holding hand, which is used only for haptics.
    /// </summary>
    public void SetHand(Hand incomingHand, Grabbable grabbable)
    {
        Hand = incomingHand;
    }

    public void UnsetHand()
    {
        Hand = null;
    }

    void OnDisable()
    {
        if(Logitech)
        {
            DrawEvent.Disable();
            DrawEvent.performed -= DrawEvent_performed;
            UnDrawEvent.Disable();
            UnDrawEvent.performed -= UnDrawEvent_performed;
        }
    }

    /// <summary>
    /// When true, ToggleDraw ignores every call and Update runs even on pens this client does not
    /// own.
    /// </summary>
    internal bool lobbyOverride;

    private void DrawEvent_performed(InputAction.CallbackContext obj)
    {
        ToggleDraw(true);
    }

    private void UnDrawEvent_performed(InputAction.CallbackContext obj)
    {
        ToggleDraw(false);
    }


    public void ToggleDraw(bool toggle)
    {
        // A repeated true while already drawing is ignored so _beganDraw is not reset mid-stroke.
        // A false always passes unless lobbyOverride is set.
        if ((toggle && Drawing) || lobbyOverride) return;

        //Trigger Visual Changes via interface when we press the draw button
        if (_connectedMenu && !Logitech)
        {
            // The menu is hidden while the draw button is held and shown again on release.
            if (toggle)
            {
                _connectedMenu.ForceHideMenu();
            }
            else
            {
                _connectedMenu.ForceShowMenu();
            }
        }
        
        Drawing = toggle;
        _beganDraw = false;
    }
    /// <summary>
    /// Does nothing when no container exists.
    /// </summary>
    public void UndoStroke()
    {
        if (CurrentContainer) CurrentContainer.UndoPreviousStroke();
    }

    public static ThreeD_Pen_Draw instance;

    /// <summary>
    /// Copies the start picker's color onto the end picker. Needs a connected menu.
    /// </summary>
    public void SetEndColorToStart()
    {
        _connectedMenu.endColor.ManuallySetColor(_connectedMenu.startColor.CurrentColor);
    }

    /// <summary>
    /// Ignored while drawing. The container is finalized only if it holds at least one line, then
    /// detached, so the next press spawns a new container.
    /// </summary>
    public void FinalizeDrawing()
    {
        if (Drawing) return;
        if (CurrentContainer && CurrentContainer.PenLines.LineList.Count > 0)
        {
            CurrentContainer.FinializeDrawing();
        }
        CurrentContainer = null;
    }
    void Update()
    {
        // Only the owning client samples this pen, unless lobbyOverride is set.
        if (!photonView.IsMine && !lobbyOverride) return;

        //If we hit a UI while drawing
        usingRaycast = false;

        // This check only blocks starting a stroke. A stroke already in progress keeps collecting
        // points while over UI.
        if(rayInteractors.Length > 0)
        {
            foreach (XRRayInteractor interactor in rayInteractors)
            {
                if(IsHoveringOverUI(interactor))
                {
                    usingRaycast = true;
                    break;
                }
            }
        }

        // The probe may call ToggleDraw, so it runs before the drawing checks below in the same
        // frame.
        if(drawOnCollider)
        {
            RaycastTipDraw();
        }

        //We need to check this masterclient thing because Photon Player Data array gets set up once the local player has joined, if we're the only on the server we need it
        bool servercheck = PhotonNetwork.IsMasterClient || PhotonPlayerDataHolder.GetLocalPlayerData<bool>("Can3DPen", true);

        //This starts the container
        if (Drawing && servercheck && !_beganDraw && !usingRaycast)
        {
            // Example: a hit normal of (0,1,0) with raycastOffset 0.005 lifts the point 0.005
            // units off the surface.
            Vector3 offset = Vector3.zero;
            if (isHitting)
            {
                offset = tipHit.normal * raycastOffset;
            }
            Vector3 penTipPos = PenTip.position + offset;
            
            // The first press creates the container. Later presses add a stroke to the existing
            // one, passing the end color before the start color as CreateLineContainer does.
            if(CurrentContainer == null)
            {
                //Create the first stroke container and make a first stroke in it
                CreateLineContainer();
            }
            else
            {
                //Start a brand new line piece and link the currentstroke object to it for manipulation and settings.
                CurrentContainer.CreateStroke(penTipPos, _connectedMenu.endColor.CurrentColor, _connectedMenu.startColor.CurrentColor, _connectedMenu.storedThickness * strokeMultiplier, _connectedMenu.storedOpacity, _connectedMenu.storedBlendMode);
            }
            // Returning skips point sampling for this frame, so the stroke's first point comes
            // only from the creation call.
            _beganDraw = true;
            return;
        }
        //Update the line container positional array
        else if (Drawing && CurrentContainer && _beganDraw)
        {
        // Example: with pointInterval 0.1 at 60 fps, a point is tried roughly every sixth frame.
        // The timer resets to zero even when the tip had not moved far enough, and leftover time
        // is dropped.
        _timeSinceLastPoint += Time.deltaTime;
        if (_timeSinceLastPoint >= pointInterval)
        {
            UpdateLineContainer();
            _timeSinceLastPoint = 0f;
        }
        }

        //When we lift the pen finalize the last stroke of the current line piece and stop receiving position updates.
        if (CurrentContainer && !Drawing && CurrentContainer.CurrentStroke.StrokePoints.Count > 0)
        {
            // This repeats on every non-drawing frame for as long as the current stroke reports
            // points.
            CurrentContainer.FinishStroke();
        }

        if(Logitech)
        {
                // If both pen objects were active, the left pen would win because it is applied
                // last.
                if (rightPen.activeSelf && Visual.gameObject.activeInHierarchy)
                {
                    Visual.SetPositionAndRotation(rightPen.transform.position, rightPen.transform.rotation);
                }
                if (leftPen.activeSelf && Visual.gameObject.activeInHierarchy)
                {
                    Visual.SetPositionAndRotation(leftPen.transform.position, leftPen.transform.rotation);
                }
        }
    }

    bool IsHoveringOverUI(XRRayInteractor interactor)
    {
        // Returns true only when the interactor's current UI raycast lands on an object that has a
        // Canvas among its parents.
        if (interactor == null) return false;
        //If we're hitting any kind of canvas
        if (interactor.TryGetCurrentUIRaycastResult(out var raycastResult))
        {
            GameObject uiElement = raycastResult.gameObject;
            if (uiElement == null) return false;
            if (uiElement.GetComponentInParent<Canvas>() != null)
            {
                return true;
            }
        }
        return false;
    }

    private void CreateLineContainer()
    {
        // Create a stroke container
        GameObject networkedmanager = PhotonNetwork.Instantiate("SELSABEXTool-Instantiatable-" + linePrefab.name, Vector3.zero, Quaternion.identity);
        // The name is a fixed prefix plus linePrefab.name, which Photon's prefab pool must be able
        // to resolve. The spawned object also needs a SyncedLinesContainer.
        CurrentContainer = networkedmanager.GetComponent<SyncedLinesContainer>();
        _timeSinceLastPoint = 0f;
        Vector3 penTipPos = PenTip.position;
        // Start the current stroke
        CurrentContainer.CreateStroke(penTipPos, _connectedMenu.endColor.CurrentColor, _connectedMenu.startColor.CurrentColor, _connectedMenu.storedThickness * strokeMultiplier, _connectedMenu.storedOpacity, _connectedMenu.storedBlendMode);
    }

    private void UpdateLineContainer()
    {
        // Same surface offset as in Update, so points sit just above the touched surface.
        Vector3 offset = Vector3.zero;
        if (isHitting)
        {
            offset = tipHit.normal * raycastOffset;
        }

        Vector3 penTipPos = PenTip.position + offset;
        Vector3 lastPoint = CurrentContainer.CurrentPoint();

        // Example: with a threshold of 0.1, a tip 0.04 from the current point is skipped. Movement
        // keeps being measured from that same point until it reaches 0.1.
        if (Vector3.Distance(penTipPos, lastPoint) >= NewPointDistanceThreshold)
        {
            CurrentContainer.AddPoint(penTipPos);
            // Haptics play only when Hand has been set through SetHand or EnablePenObject.
            if (Hand) Hand.PlayHapticVibration(hapticPower, 0.15f);
        }
    }

    /// <summary>
    /// Logitech only. Among pens owned by this client, the first one found is kept and each later
    /// one is network-destroyed when this pen is owned. If this pen is one of the later ones, the
    /// method stops there.
    /// </summary>
    public void EnablePenObject(bool rightHanded)
    {
        if(Logitech)
        {
            ThreeD_Pen_Draw[] allDrawers = FindObjectsByType<ThreeD_Pen_Draw>(FindObjectsSortMode.None).Where(c => c.photonView.IsMine).ToArray();

            for (int i = 1; i < allDrawers.Length; i++)
            {
                Debug.Log("WE'VE ALREADY GOT ONE THAT'S OURS.");
                StopAllCoroutines();
                if(photonView.IsMine) PhotonNetwork.Destroy(allDrawers[i].photonView);
                if(allDrawers[i] == this) return;
                if(lobbyOverride) Destroy(this.gameObject);
            }
            
            // Shows the pen and menu for the chosen hand and hides the other pair. In lobby mode,
            // both menus are hidden.
            leftPen.SetActive(!rightHanded);
            rightPen.SetActive(rightHanded);

            righthandMenu.SetActive(rightHanded);
            lefthandMenu.SetActive(!rightHanded);

            if(lobbyOverride) { righthandMenu.SetActive(false); lefthandMenu.SetActive(false);}

            Transform TeleportAimer = LocalPlayerManager.GetInstance.TeleportSource.aimer;
            Debug.Log("TELEPORT 1: " + TeleportAimer);
            Transform teleportSourceTransform = LocalPlayerManager.GetInstance.TeleportSource.transform;
            Debug.Log("TELEPORT 2: " + teleportSourceTransform);

            // The old aimer and the teleport source's local rotation are saved before they are
            // redirected.
            OriginalTeleporterAim = TeleportAimer;
            Debug.Log("TELEPORT 3: " + OriginalTeleporterAim);

            OriginalTeleporterRot = teleportSourceTransform.localRotation;
            Debug.Log("TELEPORT 4: " + OriginalTeleporterRot);

            if (rightHanded)
            {
                Debug.Log("TELEPORT 5: " + LocalPlayerManager.GetInstance.TeleportHand.Hand);
                Debug.Log("TELEPORT 6: " + LocalPlayerManager.GetInstance.RightHand.Hand);
                // Aim is redirected only when the teleport hand is the same hand that holds the
                // pen.
                if(LocalPlayerManager.GetInstance.TeleportHand.Hand == LocalPlayerManager.GetInstance.RightHand.Hand)
                {
                LocalPlayerManager.GetInstance.TeleportSource.aimer = TeleporterAim_R;
                Debug.Log("TELEPORT 7: " + LocalPlayerManager.GetInstance.TeleportSource);
                teleportSourceTransform.localRotation = TeleporterAim_R.localRotation;
                }
            }
            else
            {
                if(LocalPlayerManager.GetInstance.TeleportHand.Hand == LocalPlayerManager.GetInstance.LeftHand.Hand)
                {
                LocalPlayerManager.GetInstance.TeleportSource.aimer = TeleporterAim_L;
                teleportSourceTransform.localRotation = TeleporterAim_L.localRotation;
                }
            }

        // Sets the haptics hand to the player's matching hand, replacing anything set through
        // SetHand.
        if(rightHanded) this.Hand = LocalPlayerManager.GetInstance.aHPlayer.handRight;
        else this.Hand = LocalPlayerManager.GetInstance.aHPlayer.handLeft;

        Debug.Log("TELEPORT 8: " + this.Hand);
        }        
    }

    public void SetTip(Transform Tip)
    {
        // Ignored outside Logitech mode.
        if (Logitech) PenTip = Tip;

    }

    // --- RaycastBased second pen drawing ---

    private void RaycastTipDraw()
    {
         // Overlap sphere (scene safe)
        int hitCount = Physics.OverlapSphereNonAlloc(
            PenTip.position,
            raycastDistance,
            _overlapBuffer,
            validSurfaces,
            QueryTriggerInteraction.Ignore
        );

        // Contact is decided by the overlap sphere. Any collider on validSurfaces other than
        // colliderToIgnore counts.
        bool hasValidHit = false;

        for (int i = 0; i < hitCount; i++)
        {
            var col = _overlapBuffer[i];
            if (col == null) continue;
            if (col == colliderToIgnore) continue;

            hasValidHit = true;
            break;
        }

        // Lazy raycast only when needed
        if (hasValidHit && !TryGetTipHit(out tipHit))
        {
            // Contact without a ray hit along PenTip.forward leaves a default hit with a zero
            // normal, so points get no offset.
            tipHit = default;
        }
        // ---- EDGE: Started hitting ----
        if (hasValidHit && !isHitting)
        {
            // Only the transition into contact starts drawing and plays one haptic pulse. Staying
            // in contact triggers nothing more.
            isHitting = true;
            onRaycastHit?.Invoke();
            ToggleDraw(true);
            if (Hand) Hand.PlayHapticVibration(hapticPower);
        }
        // ---- EDGE: Stopped hitting ----
        else if (!hasValidHit && isHitting)
        {
            // Leaving contact stops drawing, which lets Update finish the current stroke.
            isHitting = false;
            onRaycastLeave?.Invoke();
            ToggleDraw(false);
        }
    }
    // Prefer nearest collider candidate
    bool TryGetTipHit(out RaycastHit hit)
    {
        hit = default;

        int hitCount = Physics.RaycastNonAlloc(
            PenTip.position,
            PenTip.forward,
            _raycastBuffer,
            raycastDistance,
            validSurfaces,
            QueryTriggerInteraction.Ignore
        );

        // RaycastNonAlloc returns hits in no guaranteed order, so the loop keeps the nearest one
        // that passes the filters.
        float closest = float.MaxValue;

        for (int i = 0; i < hitCount; i++)
        {
            var col = _raycastBuffer[i].collider;
            if (col == null) continue;
            if (col == colliderToIgnore) continue;

            if (_raycastBuffer[i].distance < closest)
            {
                closest = _raycastBuffer[i].distance;
                hit = _raycastBuffer[i];
            }
        }

        // False when there was no hit or every hit was filtered out.
        return closest < float.MaxValue;
    }

}
