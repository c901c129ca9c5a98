/*
 * Drives a wrist-worn watch menu for the local player: each frame it shows or hides the watch from
 * the wrist's tilt, switches button input between the UI raycaster and colliders from the primary
 * hand's pose, shows or hides the selection indicator and refreshes the nametag's colour and voice
 * icons. Update does nothing until VXRSettingsManager reports ready and LocalPlayerManager exposes
 * a primary Autohand hand. Photon callbacks from VXRLCallbacksPun refresh the nickname text and
 * the host or co-host icons. Start builds the button list, window list and collider array that the
 * layout, nametag check and input switching read later.
 */
using Autohand;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit.UI;
using NaughtyAttributes;
using BrabeMex.Startup;
using ExitGames.Client.Photon;
using Photon.Voice.PUN;

public class VXRLWatch : VXRLCallbacksPun
{
    [SerializeField] private AudioSource clickAudio;

    [Header("Watch Visibility")]
    [SerializeField] private Transform watchParent; // Watch's parent

    /// <summary>
    /// Shown only while the watch is up and the primary hand meets pressHandler's required pose;
    /// see UpdateSelectionIndicatorVisibilityCached.
    /// </summary>
    public GameObject selectionIndicator;
    /// <summary>
    /// Its activeSelf is the watch's visible state; UpdateWatchVisibilityCached toggles it, and the
    /// selection indicator and nametag colour both read it.
    /// </summary>
    public GameObject watchObject;
    /// <summary>
    /// Supplies the required hand pose and pose provider for the selection indicator, and receives
    /// the accepted hand from OnUserSettingsUpdated.
    /// </summary>
    [SerializeField] private PhysicalButtonPress pressHandler;

    [Header("Nametag Visibility")]
    [SerializeField] private GameObject usernameCanvas;                 // The watch's name
    [SerializeField] private TextMeshProUGUI nickname;              // Name of the player
    [SerializeField] private GameObject talkingImg;                 // Talking Image Indication
    [SerializeField] private GameObject mutedImg;                   // Muted Image Indication
    [SerializeField] private GameObject hostImg = null;             // Host holder
    [SerializeField] private GameObject noPermImg;
    // co-host indicator
    [SerializeField] private GameObject coHostImg = null;           // Co-Host holder

    [Header("Raycast Handler")]
    public TrackedDeviceGraphicRaycaster raycaster = null;
    public PlayerPoseProvider playerPoseProvider;
    /// <summary>
    /// When true the watch counts as always visible and the pose-driven raycast switching is
    /// skipped.
    /// </summary>
    public bool NonVR;
    /// <summary>
    /// When true the raycast switching is skipped, and raising the watch enables the raycaster
    /// whatever the last pose result was.
    /// </summary>
    public bool poseOverride;

    [Header("Dynamic Object Holders")]
    public Transform buttonHolder;
    public Transform windowHolder;
    public Transform toolsContainer;

    /// <summary>
    /// When true OnWatchDisabled leaves the windows as they are.
    /// </summary>
    [SerializeField] private bool ignoreWindowHolder;

    [Header("Watch Button Layout")]
    [SerializeField] private float radius;

    // List of Watch Buttons to place in layout
    private List<GameObject> windows;
    /// <summary>
    /// Active children of buttonHolder that carry a RectTransform, in sibling order; rebuilt by
    /// ReloadButtons.
    /// </summary>
    private List<RectTransform> buttons;
    /// <summary>
    /// Colliders found under this object by the last ReloadButtons or ReloadWindows;
    /// GetComponentsInChildren without arguments skips inactive objects, so colliders on objects
    /// hidden at that moment are never toggled.
    /// </summary>
    private Collider[] colliders;

    /// <summary>
    /// Hysteresis on the dot product of the watch parent's forward with world up: the watch appears
    /// at 0.85 or above and hides only below 0.65, so a value of 0.7 keeps whatever state it
    /// already has and small wrist wobble does not make it flicker.
    /// </summary>
    public float activateThreshold = 0.85f, deactivateThreshold = 0.65f;

    [Header("Nametag Colors")]
    [SerializeField] private UnityEngine.Color TalkingColor = new UnityEngine.Color(17f/255f, 114f/255f, 186f/255f);
    [SerializeField] private UnityEngine.Color SilentColor = UnityEngine.Color.white;
    [SerializeField] private UnityEngine.Color MutedColor = UnityEngine.Color.red;
    [SerializeField] private UnityEngine.Color PermissionInvalidColor = UnityEngine.Color.yellow;
    /// <summary>
    /// Fetched again at the start of every Update.
    /// </summary>
    private LocalPlayerManager lpm;
    private bool lpmSet = false;

    // Cache last states to avoid redundant SetActive / recalculation
    private bool _lastUsernameCanvasActive;
    /// <summary>
    /// Pose result from the last change made by HandleWatchRaycastCached; it is compared instead of
    /// raycaster.enabled so hiding the watch can switch the raycaster off without losing this
    /// value.
    /// </summary>
    private bool _lastRayEnabled;
    /// <summary>
    /// Value last written to selectionIndicator; it starts false, so the first SetActive call
    /// happens when the indicator should first be shown.
    /// </summary>
    private bool _lastSelectionIndicatorActive;

    #region Unity Lifecycle Methods
    /// <summary>
    /// Buttons and windows are gathered here so the layout, collider array and window list exist
    /// before Update reads them.
    /// </summary>
    private void Start()
    {
        ReloadButtons();
        ReloadWindows();
        SetNicknameText();
    }

    private void Update()
    {
        // Each early return here and below leaves the watch, raycaster and indicators exactly as
        // they were.
        if (!VXRSettingsManager.IsReady)
        {
            return;
        }

        lpm = LocalPlayerManager.GetInstance; //Note: WatchVisibility Update() needed to ensure physics has registered the button positions after the wrist has been rotated and not the hand, there could be a better way to do this.
        if (lpm == null)
        {
            return;
        }

        // Cache the primary hand reference once per frame to avoid repeated null-chains
        Autohand.Hand primaryHand = lpm.PrimaryHand?.Hand;
        if (primaryHand == null)
        {
            return;
        }

        // Only run these subsystems if they can actually change something this frame.
        // Watch visibility changes the watch state; gate other logic on it.
        if (UpdateWatchVisibilityCached(lpm))
        {
            // The raycast runs only while the watch is visible; raising the watch restores the
            // raycaster to the last pose result, which the colliders already mirror.
            HandleWatchRaycastCached(primaryHand);
        }

        // Always allow the selection indicator to recover its correct state.
        // It depends on:
        //  - watchObject.activeSelf
        //  - required hand pose
        // so it must not be gated by UpdateWatchVisibilityCached.
        UpdateSelectionIndicatorVisibilityCached(primaryHand);

        // Nametag upkeep runs only in mini-menu mode, and colour and icons are refreshed only
        // while the nametag canvas is showing.
        if (VXRLMenu.MiniMenu)
        {
            bool nametagVisible = UpdateNicknameVisibilityFast();
            if (nametagVisible)
            {
                UpdateNicknameColorAndIconFast();
            }
        }
    }



    /// <summary>
    /// Callable from the inspector through NaughtyAttributes; rerun after adding, removing, showing
    /// or hiding buttons so the arc and the collider array match them.
    /// </summary>
    [Button]
    public void ReloadButtons()
    {
        buttons = new List<RectTransform>();
        buttons.AddRange(
            Enumerable.Range(0, buttonHolder.childCount)
                .Select(i => buttonHolder.GetChild(i))
                .Where(child => child.gameObject.activeSelf)
                .Select(child => child.GetComponent<RectTransform>())
                .Where(rectTransform => rectTransform != null)
        );
        
        // Collected after the button list so colliders on newly shown buttons join the raycast
        // switching.
        colliders = GetComponentsInChildren<Collider>();

        UpdateWatchButtonLocations();
    }

    /// <summary>
    /// Every child of windowHolder counts, active or not, so the nametag check also sees windows
    /// that are opened later.
    /// </summary>
    [Button]
    public void ReloadWindows()
    {
        windows = new List<GameObject>();
        for (int i = 0; i < windowHolder.childCount; i++)
        {
             windows.Add(windowHolder.GetChild(i).gameObject);
        }

        // Refreshed here as well, so colliders under windows that are active at this moment join
        // the toggled set.
        colliders = GetComponentsInChildren<Collider>();
    }
    #endregion

    #region Nametag
    /// <summary>
    /// Reads the name from Photon on every call instead of caching it, and refreshes the role icons
    /// with it.
    /// </summary>
    private void SetNicknameText()
    {
        nickname.text = PhotonNetwork.NickName;
        RefreshRoleIcons();
    }

    /// <summary>
    /// Co-host is only checked when the local player is not master client, so the host and co-host
    /// icons are never shown together; an unassigned icon is skipped.
    /// </summary>
    private void RefreshRoleIcons()
    {
        bool localIsMaster = PhotonNetwork.IsMasterClient;
        bool localIsCoHost = !localIsMaster && PhotonPlayerDataHolder.GetLocalIsCoHost();

        if (hostImg != null)
        {
            hostImg.SetActive(localIsMaster);
        }

        if (coHostImg != null)
        {
            coHostImg.SetActive(localIsCoHost);
        }
    }

    public override void OnNickNameChanged()
    {
        this.SetNicknameText();
    }

    public override void OnConnectedToMaster()
    {
        this.SetNicknameText();
    }

    public override void OnDevRoomLoaded()
    {
        this.SetNicknameText();
    }

    /// <summary>
    /// Leaving or joining a room, a master switch and leaving a module can all change the local
    /// role, so these handlers refresh the icons without touching the name text.
    /// </summary>
    public override void OnLeftRoom()
    {
        RefreshRoleIcons();
    }

    public override void OnJoinedRoom()
    {
        RefreshRoleIcons();
    }

    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        RefreshRoleIcons();
    }

    public override void OnModuleExited()
    {
        RefreshRoleIcons();
    }

    /// <summary>
    /// Only changes to the local player's own properties matter, and only when the changed set
    /// holds the IsCoHost key; other keys or other players leave the icons alone.
    /// </summary>
    public override void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
    {
        if (targetPlayer != PhotonNetwork.LocalPlayer || changedProps == null)
        {
            return;
        }

        if (changedProps.ContainsKey("IsCoHost"))
        {
            RefreshRoleIcons();
        }
    }

    /// <summary>
    /// Replaces the transform whose forward direction UpdateWatchVisibilityCached compares against
    /// world up.
    /// </summary>
    public void SetWatchReference(Transform incoming)
    {
        watchParent = incoming;
    }

    // Cached version: call this once per frame with the already-fetched lpm
    private bool UpdateWatchVisibilityCached(LocalPlayerManager lpm)
    {
        // Returns whether the watch is visible after this call; Update uses the result to decide
        // whether to run the raycast switching.
        if (NonVR)
        {
            return true;
        }

        // Holding anything in the secondary hand keeps the watch off.
        bool isSecondaryHandHoldingSomething = lpm.SecondaryHand?.Hand != null && lpm.SecondaryHand.Hand.IsHolding();
        // 1 when the watch parent's forward points straight up, 0 when level, -1 when straight
        // down.
        float watchForwardY = Vector3.Dot(watchParent.forward, Vector3.up);

        bool currentlyActive = watchObject.activeSelf;

        // Turn on when user raises wrist and is not holding anything
        if (!currentlyActive && !isSecondaryHandHoldingSomething && watchForwardY >= activateThreshold)
        {
            watchObject.SetActive(true);
            // Restores the last pose result instead of reading the pose again;
            // HandleWatchRaycastCached corrects it in the same frame if the pose has changed
            // since.
            raycaster.enabled = poseOverride || _lastRayEnabled;
            return true;
        }

        // Turn off when lowered or holding
        if (currentlyActive && (isSecondaryHandHoldingSomething || watchForwardY < deactivateThreshold))
        {
            watchObject.SetActive(false);
            // Colliders are left as they were, so whichever input mode was last in use comes back
            // on the next raise.
            raycaster.enabled = false;
            return false;
        }

        // Between the thresholds, or when neither branch applies, the state stays unchanged.
        return currentlyActive;
    }

    /// <summary>
    /// Closes every window in the list built by ReloadWindows, so that list has to exist before
    /// this is called.
    /// </summary>
    public void OnWatchDisabled()
    {
        if (ignoreWindowHolder) return;
        foreach (GameObject window in windows)
        {
            window.SetActive(false);
        }
    }

    /// <summary>
    /// Reads the primary hand from LocalPlayerManager directly and writes only when the indicator's
    /// current state differs from the wanted one.
    /// </summary>
    private void UpdateSelectionIndicatorVisibility()
    {
        // Activate Selection Indicator if pose requirement is met
        if (!selectionIndicator.activeSelf)
        {
            if (watchObject.activeSelf)
            {
                if (pressHandler.RequiredHandPose == HandPose.NULL ||
                    pressHandler.PoseProvider.IsHandInPose(LocalPlayerManager.GetInstance.PrimaryHand.Hand, pressHandler.RequiredHandPose))
                {
                    selectionIndicator.SetActive(true);
                }
            }
        }
        else
        {
            if (!watchObject.activeSelf ||
                (pressHandler.RequiredHandPose != HandPose.NULL &&
                !pressHandler.PoseProvider.IsHandInPose(LocalPlayerManager.GetInstance.PrimaryHand.Hand, pressHandler.RequiredHandPose)))
            {
                selectionIndicator.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Wanted state: hidden while the watch is hidden, shown when no pose is required, otherwise
    /// shown only while the primary hand holds the required pose; SetActive runs only when this
    /// differs from the cached value.
    /// </summary>
    private void UpdateSelectionIndicatorVisibilityCached(Autohand.Hand primaryHand)
    {
        bool shouldBeActive;

        if (!watchObject.activeSelf)
        {
            shouldBeActive = false;
        }
        else if (pressHandler.RequiredHandPose == HandPose.NULL)
        {
            shouldBeActive = true;
        }
        else
        {
            shouldBeActive = pressHandler.PoseProvider.IsHandInPose(primaryHand, pressHandler.RequiredHandPose);
        }

        if (shouldBeActive != _lastSelectionIndicatorActive)
        {
            _lastSelectionIndicatorActive = shouldBeActive;
            selectionIndicator.SetActive(shouldBeActive);
        }
    }

    /// <summary>
    /// Keeps the press handler accepting presses from whichever hand the settings now name as
    /// primary.
    /// </summary>
    public override void OnUserSettingsUpdated()
    {
        this.pressHandler.ChangeAcceptedHand(LocalPlayerManager.GetInstance.PrimaryHand.AHHandType);
    }

    // Original version (not used by Update loop anymore)
    private bool UpdateNicknameVisibility()
    {
        // Toggles only when "any window open" matches the canvas state, so the canvas ends up
        // shown exactly when no window is open; the inner check restates the same condition.
        if (windows.Any(window => window.activeSelf) == usernameCanvas.activeSelf)
        {
            if (windows.All(window => !window.activeSelf) == !usernameCanvas.activeSelf)
            {
                usernameCanvas.SetActive(!usernameCanvas.activeSelf);
            }
        }

        return usernameCanvas.activeSelf;
    }

    // Fast allocation-free version: early exit once an active window is found
    private bool UpdateNicknameVisibilityFast()
    {
        bool anyActive = false;

        // A null list or null entries count as no open window, so the nametag shows.
        if (windows != null)
        {
            for (int i = 0; i < windows.Count; i++)
            {
                GameObject w = windows[i];
                if (w != null && w.activeSelf)
                {
                    anyActive = true;
                    break; // key CPU saver
                }
            }
        }

        // Show canvas when no windows are active, hide when a window is active.
        bool shouldBeActive = !anyActive;

        if (usernameCanvas.activeSelf != shouldBeActive)
        {
            usernameCanvas.SetActive(shouldBeActive);
        }

        // Returned so Update can skip colour and icon work while the canvas is hidden.
        return usernameCanvas.activeSelf;
    }

    /// <summary>
    /// Follows the same colour and icon rules as UpdateNicknameColorAndIconFast, without the watch
    /// check or a null check on LevelMeter.
    /// </summary>
    private void UpdateNicknameColorAndIcon()
    {
        bool hasMicPermission = VXRAccount.Instance && VXRAccount.Instance.HasMicPermission;
        bool isMuted =
            !hasMicPermission ||
            PunVoiceClient.Instance == null ||
            PunVoiceClient.Instance.PrimaryRecorder == null ||
            !PunVoiceClient.Instance.PrimaryRecorder.TransmitEnabled;

        bool isTalking =
            hasMicPermission && !isMuted &&
            PunVoiceClient.Instance != null &&
            PunVoiceClient.Instance.PrimaryRecorder != null &&
            PunVoiceClient.Instance.PrimaryRecorder.TransmitEnabled &&
            PunVoiceClient.Instance.PrimaryRecorder.LevelMeter.CurrentAvgAmp > 0.001f;

        if (nickname)
        {
            nickname.color =
                !hasMicPermission ? PermissionInvalidColor :
                isMuted ? MutedColor :
                isTalking ? TalkingColor :
                SilentColor;
        }

        if (noPermImg)
        {
            // show "no permission" when permission is missing
            noPermImg.SetActive(!hasMicPermission);
        }

        if (mutedImg)
        {
            mutedImg.SetActive(hasMicPermission && isMuted);
        }

        if (talkingImg)
        {
            talkingImg.SetActive(!isMuted && isTalking);
        }
    }
    #endregion

    #region Other Methods
    /// <summary>
    /// Skipped while the watch is hidden. Example: with permission, transmit enabled and an average
    /// amplitude of 0.002, the name turns TalkingColor and only the talking icon shows.
    /// </summary>
    private void UpdateNicknameColorAndIconFast()
    {
        if (!watchObject.activeSelf)
        {
            return;
        }

        VXRAccount vxrAccount = VXRAccount.Instance;
        bool hasMicPermission = vxrAccount && vxrAccount.HasMicPermission;

        PunVoiceClient voiceClient = PunVoiceClient.Instance;
        var recorder = voiceClient ? voiceClient.PrimaryRecorder : null;

        // A missing voice client or recorder leaves transmitEnabled false, which counts as muted.
        bool transmitEnabled = recorder && recorder.TransmitEnabled;

        // muted if no mic permission OR recorder missing OR transmit disabled
        bool isMuted = !hasMicPermission || !transmitEnabled;

        // Use a cheaper threshold check and avoid extra null chains
        bool isTalking =
            hasMicPermission &&
            !isMuted &&
            recorder != null &&
            recorder.LevelMeter != null &&
            recorder.LevelMeter.CurrentAvgAmp > 0.001f;

        if (nickname)
        {
            nickname.color = !hasMicPermission ? PermissionInvalidColor :
                             isMuted ? MutedColor :
                             isTalking ? TalkingColor :
                                         SilentColor;
        }

        if (noPermImg)
        {
            // With permission missing this icon shows alone, because mutedImg needs permission and
            // talkingImg needs the player not to be muted.
            noPermImg.SetActive(!hasMicPermission);
        }

        if (mutedImg)
        {
            mutedImg.SetActive(hasMicPermission && isMuted);
        }

        if (talkingImg)
        {
            talkingImg.SetActive(!isMuted && isTalking);
        }
    }

    /// <summary>
    /// Flips the raycaster whenever its state differs from "open or pinch", then sets every
    /// collider to the opposite of the raycaster.
    /// </summary>
    private void HandleWatchRaycast()
    {
        if (NonVR) return;
        if (poseOverride) return;
        Autohand.Hand primaryHand = LocalPlayerManager.GetInstance.PrimaryHand.Hand;
        if (raycaster.enabled != (playerPoseProvider.IsHandInPose(primaryHand, HandPose.OPEN) || playerPoseProvider.IsHandInPose(primaryHand, HandPose.PINCH)))
        {
            raycaster.enabled = !raycaster.enabled;
            foreach (Collider col in colliders)
            {
                col.enabled = !raycaster.enabled;
            }
        }
    }

    private void HandleWatchRaycastCached(Autohand.Hand primaryHand)
    {
        if (NonVR) return;
        if (poseOverride) return;

        bool isOpen = playerPoseProvider.IsHandInPose(primaryHand, HandPose.OPEN);
        // PINCH is only queried when the hand is not OPEN, since either pose enables the ray.
        bool isPinch = !isOpen && playerPoseProvider.IsHandInPose(primaryHand, HandPose.PINCH);

        // Equivalent to original: raycaster.enabled should equal (isOpen || isPinch) at the moment you call this
        bool shouldRayEnabled = isOpen || isPinch;

        // Compared with the cached pose result rather than raycaster.enabled, so a raycaster
        // switched off by hiding the watch does not count as a change.
        if (shouldRayEnabled == _lastRayEnabled)
        {
            return; // no per-frame SetActive calls unless state changes
        }

        _lastRayEnabled = shouldRayEnabled;

        raycaster.enabled = shouldRayEnabled;

        // Colliders and raycaster are never enabled together, so input goes through either the ray
        // or the colliders.
        bool colliderEnabled = !shouldRayEnabled;
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = colliderEnabled;
        }
    }
    #endregion

    #region Watch Button Layout
    /// <summary>
    /// Update the buttons on the watch to form an arch
    /// </summary>
    private void UpdateWatchButtonLocations()
    {
        // With no buttons there is nothing to place; a single button sits straight below the
        // centre at (0, -radius), since the angle step would otherwise divide by zero.
        switch (buttons.Count)
        {
            case 0:
                return;
            case 1:
                buttons[0].anchoredPosition = new Vector3(0, -radius, 0);
                return;

            default:
                // Start and end angles in degrees come from quadratics through three (button
                // count, angle) pairs, so the arc widens as buttons are added; three buttons give
                // exactly 200 and 340.
                var (a, b, c) = CalculateQuadraticCoefficients(1, 270, 3, 200, 6, 165);
                var (d, e, f) = CalculateQuadraticCoefficients(1, 270, 3, 340, 6, 375);

                float startAngle = a * buttons.Count * buttons.Count + b * buttons.Count + c;
                // Spreads the buttons evenly from the start angle to the end angle; for three
                // buttons the step is (340 - 200) / 2 = 70, which gives 200, 270 and 340 degrees.
                float angleStep = (d * buttons.Count * buttons.Count + e * buttons.Count + f - startAngle) / (buttons.Count - 1);

                for (int i = 0; i < buttons.Count; i++)
                {
                    // Angles run counter-clockwise from the positive x axis, so 270 points
                    // straight down and the arc hangs below the centre.
                    float pa = startAngle + angleStep * i;
                    float x = Mathf.Cos(pa * Mathf.Deg2Rad) * radius;
                    float y = Mathf.Sin(pa * Mathf.Deg2Rad) * radius;
                    buttons[i].anchoredPosition = new Vector2(x, y);
                }
                return;
        }
    }

    /// <summary>
    /// Closed-form solution for the a, b and c of y = a*x^2 + b*x + c through three points; the x
    /// values have to be distinct, or the denominator is zero.
    /// </summary>
    private (float a, float b, float c) CalculateQuadraticCoefficients(float x1, float y1, float x2, float y2, float x3, float y3)
    {
        float denominator = (x1 - x2) * (x1 - x3) * (x2 - x3);
        float a = (x3 * (y2 - y1) + x2 * (y1 - y3) + x1 * (y3 - y2)) / denominator;
        float b = (x3 * x3 * (y1 - y2) + x2 * x2 * (y3 - y1) + x1 * x1 * (y2 - y3)) / denominator;
        float c = (x2 * x3 * (x2 - x3) * y1 + x3 * x1 * (x3 - x1) * y2 + x1 * x2 * (x1 - x2) * y3) / denominator;
        return (a, b, c);
    }
    #endregion

    #region Watch Click Events
    /// <summary>
    /// Public so watch button click events can call these.
    /// </summary>
    public void PlaySound()
    {
        clickAudio.Play();
    }

    /// <summary>
    /// Application.Quit has no effect when running inside the Unity editor.
    /// </summary>
    public void CloseApp()
    {
        Application.Quit();
    }
    #endregion
}
