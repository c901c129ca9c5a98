/*
 * Applies per-scene rig settings from a VXRLPlayerSpawnPoint to the local player rig once both
 * hands exist. InitializationInfo stores the settings. Start decides whether creator-space setup
 * applies: it uses the spawn point when the session did not begin in the lobby or starting scene,
 * and otherwise the current or stored module. Start then launches a coroutine that waits each
 * frame for both hands before calling Initialize. Initialize starts the raycast handler and
 * teleport sources, copies each flagged movement, hand, raycast, teleporter and camera option onto
 * its component, reparents the listed objects onto rig anchors, and adds custom watch buttons and
 * windows. After that, OnHandsInitialized repeats the reparenting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autohand;
using CreatorSpace;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using BrabeMex;
using BrabeMex.Startup;
using static BrabeMex.VXRLPlayerSpawnPoint;
using Random = UnityEngine.Random;

/// <summary>
/// The base class supplies OnHandsInitialized, which is overridden at the end to reapply
/// reparenting.
/// </summary>
public class DecoupledRigLinker : VXRLCallbacks
{
    public LocalPlayerManager localPlayerManager;
    [SerializeField] private PlayerRaycastHandler raycastHandler;
    [SerializeField] private VXRLWatch vxrlWatch;
    [SerializeField] private Transform seatedOffset;
    [SerializeField] private Transform miniMenuParent;
    /// <summary>
    /// Stays null until InitializationInfo runs; while null, Initialize stops after starting the
    /// raycast handler and teleport sources, so no overrides, reparenting or watch additions
    /// happen.
    /// </summary>
    private VXRLPlayerSpawnPoint localRigSettings;
    /// <summary>
    /// Set only as the last step of Initialize, so OnHandsInitialized ignores hand callbacks that
    /// arrive before the first full pass has finished.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Decided in Start and read later in Initialize to switch on the parent objects of both hands'
    /// creator-space distance-grab links.
    /// </summary>
    private bool isCreatorSpace;
    /// <summary>
    /// Only stores the reference. Start reads it for the spawn-point creator-space check, so it
    /// must be set before Start for that check to see it; all other use waits for Initialize.
    /// </summary>
    public void InitializationInfo(VXRLPlayerSpawnPoint localRigSettings)
    {
        this.localRigSettings = localRigSettings;
    }

    void Start()
    {
        // Shared by both creator-space paths. Unless the menu is opted out, it marks the mini menu
        // to use the creator menu. It loads and spawns the player-interactions prefab from
        // Resources at this rig's pose only when no CreatorRoomObjectSpawner is found in the
        // scene.
        void CreatorSpaceSetup(bool dontUseMenu)
        {
            if (!dontUseMenu)
            {
                miniMenuParent.GetComponent<MiniMenuLinker>().useCreatorMenu = true;
            }

            if (FindFirstObjectByType<CreatorRoomObjectSpawner>() == null)
            {
                Instantiate(Resources.Load<GameObject>("CreatorSpacePlayerInteractions"), transform.position, transform.rotation);
            }
        }
        // Spawn-point path: taken when there is no join state or the session did not begin in the
        // lobby or starting scene. The scene's own spawn-point settings decide creator-space mode,
        // and null settings leave it off.
        if (!VXRLJoinState.Instance || !VXRLJoinState.Instance.BeganInLobbyOrStartingScene)
        {
            if (localRigSettings != null && localRigSettings.EnableCreatorSpaceFunctionality)
            {
                CreatorSpaceSetup(localRigSettings.creatorSpaceOptions.dontUseCreatorMenu);
                isCreatorSpace = true;
            }
        }
        else if (VXRLJoinState.Instance && VXRLDownloadState.Instance)
        {
            if (VXRLJoinState.Instance.IsInLobby is false)
            {
                if (VXRLDownloadState.Instance.CurrentModule is not null || VXRLDownloadState.Instance.CurrentStoredModule is not null)
                {
                    // Prefers the live module and falls back to the stored one; the check above
                    // ensures at least one is non-null.
                    VXRLModuleInfo moduleInfo = VXRLDownloadState.Instance.CurrentModule ?? VXRLDownloadState.Instance.CurrentStoredModule;

                    if (moduleInfo.IsCreatorSpaceInternally)
                    {
                        // The module's "noCreatorMenu" additional data becomes the creator-menu
                        // opt-out flag.
                        CreatorSpaceSetup(moduleInfo.AdditionalData("noCreatorMenu"));
                        isCreatorSpace = true;
                    }
                }
            }
        }
        // Initialization is deferred to a coroutine because the hands may not exist yet when Start
        // runs.
        StartCoroutine(DelayedStart());
    }
    
    private IEnumerator DelayedStart()
    {
        // Polls once per frame with no timeout, so Initialize never runs if either hand stays
        // null.
        while (localPlayerManager.LeftHand == null || localPlayerManager.RightHand == null) //Wait for the hands to exist
        {
            yield return null;
        }
        Initialize();
    }

    /// <summary>
    /// Runs once, from DelayedStart. The first three calls happen whether or not settings were
    /// supplied; every later step reads localRigSettings.
    /// </summary>
    private void Initialize()
    {
        raycastHandler.Init();
        localPlayerManager.TeleportSource.Start();
        localPlayerManager.TeleportSourceWindows.Start();
        
        if (localRigSettings == null) 
            return;

        localPlayerManager.spawnPointCache = localRigSettings.transform; //Complete all value replacements
        if (isCreatorSpace)
        {
            localPlayerManager.LeftHand.CreatorSpaceDistanceGrabLink.transform.parent.gameObject.SetActive(true);
            localPlayerManager.RightHand.CreatorSpaceDistanceGrabLink.transform.parent.gameObject.SetActive(true);
        }
        // Each Flaggable option is applied only when its flag is set; otherwise the rig keeps its
        // prefab default. These ref overloads write straight into the Autohand player's fields.
        TryOverrideDefault(localRigSettings.movementOptions.maxMoveSpeed, ref localPlayerManager.aHPlayer.maxMoveSpeed);
        TryOverrideDefault(localRigSettings.movementOptions.moveAcceleration, ref localPlayerManager.aHPlayer.moveAcceleration);
        TryOverrideDefault(localRigSettings.movementOptions.snapTurnAngle, ref localPlayerManager.aHPlayer.snapTurnAngle);
        TryOverrideDefault(localRigSettings.movementOptions.smoothTurnSpeed, ref localPlayerManager.aHPlayer.smoothTurnSpeed);
        TryOverrideDefault(localRigSettings.movementOptions.maxStepHeight, ref localPlayerManager.aHPlayer.maxStepHeight);
        TryOverrideDefault(localRigSettings.movementOptions.maxStepAngle, ref localPlayerManager.aHPlayer.maxStepAngle);
        
        // Jump power goes to the first JumpController found in the scene and is skipped without a
        // message when none exists.
        TryOverrideDefault(localRigSettings.movementOptions.jumpPower,
            (value) =>
            {
                JumpController jumpController = FindFirstObjectByType<JumpController>();
                if (jumpController)
                {
                    jumpController.JumpPower = value;
                }
            });
        
        // Gravity always points straight down using the absolute value, so configured values of
        // -9.81 and 9.81 both give (0, -9.81, 0). This changes the global physics setting for the
        // whole scene, not just the player.
        TryOverrideDefault(localRigSettings.movementOptions.sceneGravity,
            (value) =>
            {
                Physics.gravity = Vector3.down * Mathf.Abs(value);
            });

        // Hand options pass one setter per hand, so the left and right hands receive the same
        // value.
        TryOverrideDefault(localRigSettings.handOptions.reachDistance,
            (value) => localPlayerManager.LeftHand.Hand.reachDistance = value,
            (value) => localPlayerManager.RightHand.Hand.reachDistance = value);
        
        TryOverrideDefault(localRigSettings.handOptions.throwPower,
            (value) => localPlayerManager.LeftHand.Hand.throwPower = value,
            (value) => localPlayerManager.RightHand.Hand.throwPower = value);
        
        TryOverrideDefault(localRigSettings.handOptions.grabType,
            (value) => localPlayerManager.LeftHand.Hand.grabType = value,
            (value) => localPlayerManager.RightHand.Hand.grabType = value);
        
        TryOverrideDefault(localRigSettings.handOptions.enableHighlight,
            (value) => localPlayerManager.LeftHand.Hand.usingHighlight = value,
            (value) => localPlayerManager.RightHand.Hand.usingHighlight = value);
        
        TryOverrideDefault(localRigSettings.handOptions.customHighlightLayers,
            (value) => localPlayerManager.LeftHand.Hand.highlightLayers = value,
            (value) => localPlayerManager.RightHand.Hand.highlightLayers = value);
        
        TryOverrideDefault(localRigSettings.handOptions.customHighlightMaterial,
            (value) => localPlayerManager.LeftHand.Hand.defaultHighlight = value,
            (value) => localPlayerManager.RightHand.Hand.defaultHighlight = value);

        // Multiplies rather than sets the grab and release audio volumes, so the result depends on
        // each source's starting volume: a multiplier of 0.5 on a volume of 0.8 gives 0.4.
        TryOverrideDefault(localRigSettings.handOptions.grabbingVolumeMultiplier,
            (value) => localPlayerManager.LeftHand.AudioSources.GrabAudioSource.volume *= value,
            (value) => localPlayerManager.RightHand.AudioSources.GrabAudioSource.volume *= value,
            (value) => localPlayerManager.LeftHand.AudioSources.ReleaseAudioSource.volume *= value,
            (value) => localPlayerManager.RightHand.AudioSources.ReleaseAudioSource.volume *= value);

        // Turns the short-form distance-grab objects on both hands on or off; the range override
        // below sets those objects' pointGrab maxRange.
        TryOverrideDefault(localRigSettings.handOptions.enableDistGrab,
            (value) => localPlayerManager.LeftHand.ShortFormDistanceGrabLink.gameObject.SetActive(value),
            (value) => localPlayerManager.RightHand.ShortFormDistanceGrabLink.gameObject.SetActive(value));
        
        TryOverrideDefault(localRigSettings.handOptions.distanceGrabRange,
            (value) => localPlayerManager.LeftHand.ShortFormDistanceGrabLink.pointGrab.maxRange = value,
            (value) => localPlayerManager.RightHand.ShortFormDistanceGrabLink.pointGrab.maxRange = value);
        
        // For each ray, the interactor's hit distance and the drawn line length get the same
        // value, so the visible line ends where the ray stops detecting.
        TryOverrideDefault(localRigSettings.raycastOptions.maxRaycastDistance,
            (value) => raycastHandler.LeftRay.RayInteractor.maxRaycastDistance = value,
            (value) => raycastHandler.LeftRay.LineVisual.lineLength = value,
            
            (value) => raycastHandler.RightRay.RayInteractor.maxRaycastDistance = value,
            (value) => raycastHandler.RightRay.LineVisual.lineLength = value);
        
        TryOverrideDefault(localRigSettings.raycastOptions.maxSmallRaycastDistance,
            (value) => raycastHandler.LeftRayShort.RayInteractor.maxRaycastDistance = value,
            (value) => raycastHandler.LeftRayShort.LineVisual.lineLength = value,
            
            (value) => raycastHandler.RightRayShort.RayInteractor.maxRaycastDistance = value,
            (value) => raycastHandler.RightRayShort.LineVisual.lineLength = value);
        
        // Teleporter distance and curve are written directly into the movement teleporter's
        // fields.
        TryOverrideDefault(localRigSettings.teleporterOptions.distanceMultiplier,
            ref localPlayerManager.MovementTeleporter.distanceMultiplier);
        
        TryOverrideDefault(localRigSettings.teleporterOptions.curveStrength,
            ref localPlayerManager.MovementTeleporter.curveStrength);
        
        // The anti-grav multiplier is stored on the movement teleporter and also passed to
        // SetPosition on the detector of each teleport source, both the regular and the Windows
        // one.
        TryOverrideDefault(localRigSettings.teleporterOptions.antiGravMultiplier,
            (value) => localPlayerManager.MovementTeleporter.antiGravDistanceMultiplier = value,
            (value) => localPlayerManager.TeleportSource.tpAntigravDetector.SetPosition(value),
            (value) => localPlayerManager.TeleportSourceWindows.tpAntigravDetector.SetPosition(value));
        
        // Camera overrides act on the Autohand player's head camera only.
        TryOverrideDefault(localRigSettings.cameraOptions.clippingPlaneNear,
            (value) => localPlayerManager.aHPlayer.headCamera.nearClipPlane = value);
        
        TryOverrideDefault(localRigSettings.cameraOptions.clippingPlaneFar,
            (value) => localPlayerManager.aHPlayer.headCamera.farClipPlane = value);
        
        TryOverrideDefault(localRigSettings.cameraOptions.cullingMask,
            (value) => localPlayerManager.aHPlayer.headCamera.cullingMask = value);

        // Runs after all value overrides; OnHandsInitialized runs it again later.
        ReparentAll();

        // Both lists may be null or empty, in which case the helpers return without reloading the
        // watch.
        AddCustomWatchButtons(localRigSettings.customWatchButtons.newButtons); //Add Extra Buttons to the Watch
        AddCustomWatchWindows(localRigSettings.customWatchButtons.newWindows); //Add Extra Windows to the Watch

        initialized = true;

    }

    /// <summary>
    /// Wraps a plain bool as a Flaggable whose flag is always set, so the value is always applied.
    /// </summary>
    private void TryOverrideDefault(bool boolSetting, ref bool reference)
    {
        TryOverrideDefault(new Flaggable<bool>
        {
            flag = true,
            value = boolSetting
        }, ref reference);
    }

    /// <summary>
    /// Core ref overload: when the flag is clear, the referenced field is left untouched.
    /// </summary>
    private void TryOverrideDefault<T>(Flaggable<T> setting, ref T reference)
    {
        if(setting.flag is false)
            return;
        
        reference = setting.value;
    }
    
    /// <summary>
    /// Same wrapping as the ref bool overload, but for setter callbacks.
    /// </summary>
    private void TryOverrideDefault(bool boolSetting, params Action<bool>[] setValues)
    {
        TryOverrideDefault(new Flaggable<bool>
        {
            flag = true,
            value = boolSetting
        }, setValues);
    }

    /// <summary>
    /// Calls each setter in order with the same value. A null entry is logged and skipped, and the
    /// remaining setters still run.
    /// </summary>
    private void TryOverrideDefault<T>(Flaggable<T> setting, params Action<T>[] setValues)
    {
        if(setting.flag is false)
            return;

        foreach (var action in setValues)
        {
            if (action != null)
            {
                action.Invoke(setting.value);
            }
            else
            {
                Debug.LogError("Null action encountered in TryOverrideDefault.");
            }
        }
    }

    /// <summary>
    /// Returns false with both outputs at 0 when the player manager, Autohand player or head camera
    /// is missing. Callers should check the result before using the values.
    /// </summary>
    public bool TryGetHeadClipPlanes(out float nearClip, out float farClip)
    {
        // Default out values in case something is missing
        nearClip = 0f;
        farClip = 0f;

        if (!localPlayerManager || !localPlayerManager.aHPlayer)
            return false;

        var cam = localPlayerManager.aHPlayer.headCamera;
        if (!cam)
            return false;

        nearClip = cam.nearClipPlane;
        farClip  = cam.farClipPlane;

        return true;
    }

    /// <summary>
    /// Reads localRigSettings without a null check. This holds because both callers run only after
    /// Initialize has passed its own null check.
    /// </summary>
    private void ReparentAll()
    {
        foreach (var toReparent in localRigSettings.reparentingToRig) //Send the reparent requests out
        {
            Reparent(toReparent);
        }
    }

    /// <summary>
    /// An entry with no object is logged and skipped without stopping the loop in ReparentAll.
    /// </summary>
    private void Reparent(ReparentingToRig toReparent)
    {
        if (toReparent.objectToReparent == null)
        {
            Debug.LogError("Object to Reparent is NULL");
            return;
        }

        Transform transformToSet = toReparent.objectToReparent;
        // Maps the enum target to a rig anchor; any value not listed falls back to the player
        // manager's own transform.
        Transform transformToParent = toReparent.reParentingLocation switch
        {
            ReParentTransform.HeadCamera => localPlayerManager.aHPlayer.headCamera.transform,
            ReParentTransform.SeatedOffset => seatedOffset,
            ReParentTransform.MiniMenuParent => miniMenuParent,
            ReParentTransform.LeftHand => localPlayerManager.LeftHandReparenter,
            ReParentTransform.RightHand => localPlayerManager.RightHandReparenter,
            ReParentTransform.TrackerOffsets => localPlayerManager.trackerOffsets,
            _ => localPlayerManager.transform
        };
        
        // Assigning parent keeps the world pose, so the local pose is reset below: each override's
        // value is used when its flag is set, and otherwise position and rotation go to zero and
        // scale to one.
        transformToSet.parent = transformToParent;

        if (toReparent.overridePosition.flag)
        {
            toReparent.objectToReparent.localPosition = toReparent.overridePosition.value;
        }
        else
        {
            toReparent.objectToReparent.localPosition = Vector3.zero;
        }

        if (toReparent.overrideRotation.flag)
        {
            toReparent.objectToReparent.localEulerAngles = toReparent.overrideRotation.value;
        }
        else
        {
            toReparent.objectToReparent.localEulerAngles = Vector3.zero;
        }

        if (toReparent.overrideScale.flag)
        {
            toReparent.objectToReparent.localScale = toReparent.overrideScale.value;
        }
        else
        {
            toReparent.objectToReparent.localScale = Vector3.one;
        }
        
        // If the object is a UI element
        if (toReparent.objectToReparent.TryGetComponent(out RectTransform rectTransform)) // RectTransform needs special care :)
        {
            if (toReparent.overridePosition.flag)
            {
                rectTransform.anchoredPosition = toReparent.overridePosition.value;
            }
            else
            {
                rectTransform.anchoredPosition = Vector2.zero;
            }
        }
    }

    /// <summary>
    /// Each button is moved under the watch's button holder with its position and rotation reset,
    /// then given a listener so clicking or toggling plays the watch sound. An object with neither
    /// a Button nor a Toggle is still moved but plays no sound.
    /// </summary>
    private void AddCustomWatchButtons(RectTransform[] buttonList)
    {
        if (buttonList == null || buttonList.Length == 0)
            return;
        
        foreach (var button in buttonList)
        {
            button.parent = vxrlWatch.buttonHolder;
            button.localPosition = Vector3.zero; //Reset position to default
            // Vector3.zero converts to a Vector2 here; the anchored position is reset along with
            // localPosition.
            button.anchoredPosition = Vector3.zero;
            button.localRotation = Quaternion.identity; //Reset rotation to default

            if (button.TryGetComponent(out Button clickButton))
            {
                clickButton.onClick.AddListener(vxrlWatch.PlaySound);
            }
            else if (button.TryGetComponent(out Toggle toggleButton))
            {
                toggleButton.onValueChanged.AddListener((b) =>
                {
                    vxrlWatch.PlaySound();
                });
            }
        }
        
        // Called once, after every button has been moved.
        vxrlWatch.ReloadButtons();
    }
    
    /// <summary>
    /// Windows get the same move and reset as buttons, under the window holder, with no sound
    /// listeners, followed by a single ReloadWindows call.
    /// </summary>
    private void AddCustomWatchWindows(RectTransform[] windowList)
    {
        if (windowList == null || windowList.Length == 0)
            return;
        
        foreach (var window in windowList)
        {
            window.parent = vxrlWatch.windowHolder;
            window.localPosition = Vector3.zero; //Reset position to default
            window.anchoredPosition = Vector3.zero; 
            window.localRotation = Quaternion.identity; //Reset rotation to default
        }
        
        vxrlWatch.ReloadWindows();
    }
    
    /// <summary>
    /// Hand callbacks that arrive before Initialize finishes are ignored. After that, every
    /// callback reparents the full list again, putting each object back at its configured local
    /// pose.
    /// </summary>
    public override void OnHandsInitialized()
    {
        if(initialized)
            ReparentAll();
    }
    
}
