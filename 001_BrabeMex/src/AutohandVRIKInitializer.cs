/*
 * Connects a newly spawned pair of Auto Hand hands to the VRIK body, the player controller, the
 * local player manager and the avatar controller, and removes them again when the avatar is
 * replaced. SetupAutohandVRIK points each hand at a controller-follow transform and copies offsets
 * from each hand's HeadHandComponentOffset. It then passes finger colliders and joints to the
 * collider and network linkers and retargets VRIK. Finally it starts a coroutine that waits for
 * settings and UMA readiness before choosing the primary hand. DestroyOldAvatarParts moves shared
 * objects under trackerOffsets, snapshots the right hand's settings, and destroys the old hands
 * and the hidden IK copy. OnHandsInitialized applies that snapshot to the next pair of hands.
 */
using System.Collections;
using System.Collections.Generic;
using Autohand;
using Autohand.Demo;
using RootMotion.FinalIK;
using UnityEngine;
using uMa = UMA.CharacterSystem;
using BrabeMex.Startup;

public class AutohandVRIKInitializer : VXRLCallbacks
{
    /// <summary>
    /// When false, SetUseVR keeps the controller link disabled and moves the follow targets onto
    /// the hands; SetupAutohandVRIK also reads it when deciding whether to enable the link.
    /// </summary>
    public bool useVR = true;
    
    [Header("Autofilled Refs")]
    
    [SerializeField] private Hand rAutoHand;
    [SerializeField] private Hand lAutoHand;
    
    /// <summary>
    /// Snapshot of the right hand's settings taken in DestroyOldAvatarParts; the flag stays false
    /// until the first snapshot, so the first OnHandsInitialized leaves the new hands' own values
    /// untouched.
    /// </summary>
    private HandSettings handSettings;
    private bool handSettingsCached = false;
    
    public VRIK vrik;
    public AutoHandVRIK autoVrik;
    /// <summary>
    /// Located by exact child name in FindHiddenIKObject and destroyed together with the old hands.
    /// </summary>
    public GameObject hiddenIK;
    
    [Header("UMA Rig References")]
    
    public Transform headFollow;
    public Transform leftControllerFollow;
    public Transform rightControllerFollow;
    public XRHandPlayerControllerLink handPlayerControllerLink;
    public AutoHandPlayer handPlayer;
    public LocalPlayerManager localPlayerManager;
    public BaseAvatarController localAvatarController;
    public GameObject trackerOffsets;
    
    [Header("Fingers and Hands")]

    public HandColliderController handCollController;
    public AutoHandNetworkPlayerRigLinker aHandNetworkPlayerRigLinker;
    public GameObject lHandComponents;
    public GameObject rHandComponents;
    public XRHandPointGrabLinkModified ShortFormGrabPointer_L;
    public XRHandPointGrabLinkModified ShortFormGrabPointer_R;

    /// <summary>
    /// Made to stick to the VRIK pelvis object during setup.
    /// </summary>
    public StickTo inactiveHandContainer;

    private void Awake()
    {
        // Keeps the link off until SetupAutohandVRIK decides from useVR and the XR session whether
        // it should run.
        handPlayerControllerLink.enabled = false;
    }

    public void SetUseVR(bool val)
    {
        useVR = val;
        if (!useVR)
        {
            if(handPlayerControllerLink != null)
                handPlayerControllerLink.enabled = false;
            
            // Runs as a coroutine because the hands may not have been assigned yet when this is
            // called.
            StartCoroutine(DelayRecenterHands());
        }
    }

    /// <summary>
    /// Once both hands exist, makes each follow transform a child of its hand with zero local
    /// offset and identity rotation, so the follow target sits exactly on the hand instead of on a
    /// controller pose.
    /// </summary>
    private IEnumerator DelayRecenterHands()
    {
        yield return new WaitUntil(() => lAutoHand != null && rAutoHand != null);
        leftControllerFollow.transform.parent = lAutoHand.transform;
        rightControllerFollow.transform.parent = rAutoHand.transform;
        leftControllerFollow.transform.localPosition = Vector3.zero;
        rightControllerFollow.transform.localPosition = Vector3.zero;
        leftControllerFollow.transform.localRotation = Quaternion.identity;
        rightControllerFollow.transform.localRotation = Quaternion.identity;
    }
    
    /// <summary>
    /// Expects both hands of handVRIK to carry HeadHandComponentOffset and FingerComponents, and
    /// handPlayerControllerLink to be assigned; none of these GetComponent results are
    /// null-checked, so a missing component throws NullReferenceException partway through setup.
    /// </summary>
    public void SetupAutohandVRIK(VRIK _vrik, AutoHandVRIK handVRIK)
    {
        autoVrik = handVRIK;
        autoVrik.rightTrackedController = rightControllerFollow;
        autoVrik.leftTrackedController = leftControllerFollow;
        autoVrik.enabled = true;
        
        // The left hand's controller link drives movement and the right hand's link drives
        // turning.
        handPlayerControllerLink.moveController = handVRIK.leftHand.gameObject.GetComponent<XRHandControllerLink>();
        handPlayerControllerLink.turnController = handVRIK.rightHand.gameObject.GetComponent<XRHandControllerLink>();
        
        // Both conditions must hold: with useVR true but no active XR session the link stays
        // disabled.
        handPlayerControllerLink.enabled = useVR && XR_Detector.IsVRSessionActive();
        inactiveHandContainer.SticksToThisObject = _vrik.references.pelvis.gameObject;

        rAutoHand = handVRIK.rightHand;
        lAutoHand = handVRIK.leftHand;
        
        rAutoHand.follow = rightControllerFollow;
        lAutoHand.follow = leftControllerFollow;
        
        // The head offset is read from the right hand's offset component only.
        headFollow.transform.localPosition = rAutoHand.gameObject.GetComponent<HeadHandComponentOffset>().headOffset.localPosition;
        headFollow.transform.localRotation = rAutoHand.gameObject.GetComponent<HeadHandComponentOffset>().headOffset.localRotation;
        
        leftControllerFollow.transform.localPosition = lAutoHand.gameObject.GetComponent<HeadHandComponentOffset>().thisHandOffset.localPosition;
        leftControllerFollow.transform.localRotation = lAutoHand.gameObject.GetComponent<HeadHandComponentOffset>().thisHandOffset.localRotation;
        
        rightControllerFollow.transform.localPosition = rAutoHand.gameObject.GetComponent<HeadHandComponentOffset>().thisHandOffset.localPosition;
        rightControllerFollow.transform.localRotation = rAutoHand.gameObject.GetComponent<HeadHandComponentOffset>().thisHandOffset.localRotation;
        
        // Hand components become children of the new hand; DestroyOldAvatarParts moves them back
        // under trackerOffsets before destroying the hand, otherwise they would be destroyed with
        // it.
        rHandComponents.transform.parent = rAutoHand.transform;
        rHandComponents.transform.localPosition = rAutoHand.gameObject.GetComponent<HeadHandComponentOffset>().handComponentOffset.localPosition;
        rHandComponents.transform.localRotation = rAutoHand.gameObject.GetComponent<HeadHandComponentOffset>().handComponentOffset.localRotation;

        lHandComponents.transform.parent = lAutoHand.transform;
        lHandComponents.transform.localPosition = lAutoHand.gameObject.GetComponent<HeadHandComponentOffset>().handComponentOffset.localPosition;
        lHandComponents.transform.localRotation = lAutoHand.gameObject.GetComponent<HeadHandComponentOffset>().handComponentOffset.localRotation;
        
        handPlayer.handRight = rAutoHand;
        handPlayer.handLeft = lAutoHand;
        handPlayer.enabled = true;
        
        //update AHPLayerManager with hands
        localPlayerManager.LeftHand = new VXRLHand(handPlayer.handLeft);
        localPlayerManager.RightHand = new VXRLHand(handPlayer.handRight);
        
        localAvatarController = localPlayerManager.avatarController;
        
        localAvatarController.leftHand = lAutoHand.gameObject.transform;
        localAvatarController.rightHand = rAutoHand.gameObject.transform;
        // The neck and jaw bones also come from the right hand's offset component only.
        localAvatarController.neckBone = rAutoHand.gameObject.GetComponent<HeadHandComponentOffset>().neckBone;
        localAvatarController.jawBone = rAutoHand.gameObject.GetComponent<HeadHandComponentOffset>().jawBone;

        
        // FingerComponents fills these lists in its Start, so they only hold entries once Start
        // has run on the new hands.
        var lFingers = lAutoHand.gameObject.GetComponent<FingerComponents>();
        var rFingers = rAutoHand.gameObject.GetComponent<FingerComponents>();
        
        if (handCollController != null)
        {
            handCollController.hands[0] = lAutoHand;
            handCollController.hands[1] = rAutoHand;
            // The collider array is cleared, then filled with left colliders from index 0 and
            // right colliders directly after them; for example, 5 and 5 colliders land at 0–4 and
            // 5–9. The array must hold at least both counts, otherwise Array.Copy throws.
            System.Array.Clear(handCollController.colliders, 0, handCollController.colliders.Length);
            var lcoll = lFingers.fingerColliders.ToArray();
            System.Array.Copy(lcoll, 0, handCollController.colliders, 0, lcoll.Length);
            var rcoll = rFingers.fingerColliders.ToArray();
            System.Array.Copy(rcoll, 0, handCollController.colliders, lcoll.Length, rcoll.Length);
        }
        
        if (ShortFormGrabPointer_L != null)
        {
            // Each pointer takes its own side as primary and the opposite hand as secondary.
            ShortFormGrabPointer_L.pointGrab.primaryHand = lAutoHand;
            ShortFormGrabPointer_L.pointGrab.secondaryHand = rAutoHand;
        }
        
        if (ShortFormGrabPointer_R != null)
        {
            ShortFormGrabPointer_R.pointGrab.primaryHand = rAutoHand;
            ShortFormGrabPointer_R.pointGrab.secondaryHand = lAutoHand;
        }

        if (aHandNetworkPlayerRigLinker != null)
        {
            // Clearing before AddRange makes the joint lists hold only the new hands' finger
            // transforms instead of appending to the previous ones.
            aHandNetworkPlayerRigLinker.leftHandJoints.Clear();
            aHandNetworkPlayerRigLinker.leftHandJoints.AddRange(lFingers.fingerTransforms);
            aHandNetworkPlayerRigLinker.rightHandJoints.Clear();
            aHandNetworkPlayerRigLinker.rightHandJoints.AddRange(rFingers.fingerTransforms);
        }

        vrik = _vrik;
        // With a null VRIK the IK targets are not retargeted, but the rest of setup still runs.
        if (vrik != null)
        {
            vrik.solver.spine.headTarget = headFollow;
            vrik.solver.leftArm.target = leftControllerFollow;
            vrik.solver.rightArm.target = rightControllerFollow;
        }
        
        FindHiddenIKObject();
        
        // Desktop path: enables highlighting and the distance grab on the right hand and starts
        // the hand mover; the cast throws InvalidCastException if the avatar controller is not a
        // LocalAvatarController.
        if (!XR_Detector.IsVRSessionActive())
        {
            rAutoHand.usingHighlight = true;
            localPlayerManager.RightHand.ShortFormDistanceGrabLink.gameObject.SetActive(true);
            ((LocalAvatarController)localAvatarController).handMover.CallStartupRoutine();
        }
        
        //Delay Until VXR Local Settings are created and checked for validity on the local player
        StartCoroutine(AfterSettingsManagerInitted());

        // Listeners are notified immediately, while AfterSettingsManagerInitted may still be
        // waiting, so they cannot rely on the primary hand already being chosen.
        VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnHandsInitialized, (vxrlListener) =>
        {
            vxrlListener.OnHandsInitialized();
        });
    }

    /// <summary>
    /// Transform.Find with a name and no slash searches only direct children; when nothing matches,
    /// hiddenIK keeps its previous value.
    /// </summary>
    private void FindHiddenIKObject()
    {
        var potentialHiddenIK = this.transform.Find("Hidden IK Copy (Auto Hand + VRIK requirement)");
        if (potentialHiddenIK != null)
        {
            hiddenIK = potentialHiddenIK.gameObject;
        }
    }
    
    /// <summary>
    /// Each pass yields one frame, then waits for the settings manager, the UMA avatar and both the
    /// primary and secondary hands. The whole sequence repeats until SetPrimaryHand returns true,
    /// so a failed attempt is retried no sooner than the next frame.
    /// </summary>
    IEnumerator AfterSettingsManagerInitted()
    {
        do
        {
            yield return null;
            yield return new WaitUntil(() => VXRSettingsManager.IsReady);
            yield return new WaitUntil(() => localAvatarController.UmaReady);
            yield return new WaitUntil(() => localPlayerManager.PrimaryHand.Hand != null);
            yield return new WaitUntil(() => localPlayerManager.SecondaryHand.Hand != null);
        }while (!localPlayerManager.SetPrimaryHand());
    }

    /// <summary>
    /// Each object is moved only if it exists (Unity object truthiness), so missing or already
    /// destroyed references are skipped.
    /// </summary>
    public void UnparentHandComponents()
    {
        // Reparent stuff to destroy everything except the tracker offset
        if (localPlayerManager.WatchParent)
        {
            localPlayerManager.WatchParent.parent = trackerOffsets.transform;
        }

        if (localPlayerManager.WatchSelectionIndicator)
        {
            localPlayerManager.WatchSelectionIndicator.parent = trackerOffsets.transform;
        }

        if (localPlayerManager.TeleportSource)
        {
            localPlayerManager.TeleportSource.transform.parent = trackerOffsets.transform;
        }

        if (localPlayerManager.RightHandReparenter)
        {
            localPlayerManager.RightHandReparenter.transform.parent = trackerOffsets.transform;
        }

        if (localPlayerManager.LeftHandReparenter)
        {
            localPlayerManager.LeftHandReparenter.transform.parent = trackerOffsets.transform;
        }
    }

    public void DestroyOldAvatarParts()
    {
        // This must run before the hands are destroyed so that the watch, teleport source and
        // reparenters are kept rather than destroyed with them.
        UnparentHandComponents();

        // In desktop mode after XR setup has finished, the follow offsets are moved out as well so
        // they survive the destruction.
        if (!XR_Detector.IsVRSessionActive() && XR_Detector.IsSetupComplete)
        {
            LocalAvatarController llac = (LocalAvatarController)localAvatarController;
            llac.lFollowOffset.parent = trackerOffsets.transform;
            llac.rFollowOffset.parent = trackerOffsets.transform;
        }

        //destroy hand stabilizers associated with camera
        var handStabilizers = localPlayerManager.aHPlayer.headCamera.GetComponents<HandStabilizer>();
        foreach (var hs in handStabilizers)
            GameObject.Destroy(hs);
        
        // The snapshot is taken before destroying the hands because it reads the live values on
        // the current right hand.
        if (localPlayerManager.RightHand.Hand != null)
        {
            CacheHandSettings();
        }
        
        // Hand components are moved to trackerOffsets first because Destroy on the hand object
        // also removes its children.
        if (rAutoHand != null)
        {
            rHandComponents.transform.parent = trackerOffsets.transform;
            GameObject.Destroy(rAutoHand.gameObject);
        }

        if (lAutoHand != null)
        {
            lHandComponents.transform.parent = trackerOffsets.transform;
            GameObject.Destroy(lAutoHand.gameObject);
        }

        // Falls back to a fresh child search if the hidden IK copy was not found during setup.
        if (hiddenIK == null)
        {
            FindHiddenIKObject();
        }
        
        if (hiddenIK != null)
        {
            GameObject.Destroy(hiddenIK.gameObject);
        }
    }

    /// <summary>
    /// Values read from the right hand only and later written to both hands.
    /// </summary>
    [System.Serializable]
    public struct HandSettings
    {
        public float reachDistance;
        public float throwPower;
        public GrabType grabType;
        public float grabbingVolumeMultiplier;
        public bool enableHighlight;
        public LayerMask customHighlightLayers;
        public Material customHighlightMaterial;
        public bool enableDistGrab;
        public float distanceGrabRange;
    }

    /// <summary>
    /// The grab audio source volume is stored as grabbingVolumeMultiplier; SetHandSettings later
    /// applies it to both the grab and release sources of both hands.
    /// </summary>
    void CacheHandSettings()
    {
        handSettingsCached = true;
        handSettings.reachDistance = localPlayerManager.RightHand.Hand.reachDistance;
        handSettings.throwPower = localPlayerManager.RightHand.Hand.throwPower;
        handSettings.grabType = localPlayerManager.RightHand.Hand.grabType;
        handSettings.enableHighlight = localPlayerManager.RightHand.Hand.usingHighlight;
        handSettings.customHighlightLayers = localPlayerManager.RightHand.Hand.highlightLayers;
        handSettings.customHighlightMaterial = localPlayerManager.RightHand.Hand.defaultHighlight;
        handSettings.grabbingVolumeMultiplier = localPlayerManager.RightHand.AudioSources.GrabAudioSource.volume;
        handSettings.enableDistGrab = localPlayerManager.RightHand.ShortFormDistanceGrabLink.gameObject.activeSelf;
        handSettings.distanceGrabRange = localPlayerManager.RightHand.ShortFormDistanceGrabLink.pointGrab.maxRange;
    }

    /// <summary>
    /// Applies the snapshot if one exists, then parents each hand reparenter under its new hand
    /// with zero position, identity rotation and unit scale, reversing what UnparentHandComponents
    /// did.
    /// </summary>
    public override void OnHandsInitialized()
    {
        if (handSettingsCached)
            SetHandSettings();
        
        //Parent Hand Ambience to Hands
        localPlayerManager.RightHandReparenter.parent = localPlayerManager.RightHand.Hand.transform;
        localPlayerManager.RightHandReparenter.SetLocalPositionAndRotation(Vector3.zero,Quaternion.identity);
        localPlayerManager.RightHandReparenter.localScale = Vector3.one;
        
        localPlayerManager.LeftHandReparenter.parent = localPlayerManager.LeftHand.Hand.transform;
        localPlayerManager.LeftHandReparenter.SetLocalPositionAndRotation(Vector3.zero,Quaternion.identity);
        localPlayerManager.LeftHandReparenter.localScale = Vector3.one;
    }

    /// <summary>
    /// Both hands receive identical values taken from the former right hand, and release volume is
    /// set equal to grab volume.
    /// </summary>
    void SetHandSettings()
    {
        //Hand reach distance setting
        localPlayerManager.LeftHand.Hand.reachDistance = handSettings.reachDistance;
        localPlayerManager.RightHand.Hand.reachDistance = handSettings.reachDistance;
        
        //Hand throw power setting
        localPlayerManager.LeftHand.Hand.throwPower = handSettings.throwPower;
        localPlayerManager.RightHand.Hand.throwPower = handSettings.throwPower;
        
        //Hand Grabbing Method (Velocity or Fixed)
        localPlayerManager.LeftHand.Hand.grabType = handSettings.grabType;
        localPlayerManager.RightHand.Hand.grabType = handSettings.grabType;
        
        //Hand Grabbable Highlighting Enabled
        localPlayerManager.LeftHand.Hand.usingHighlight = handSettings.enableHighlight;
        localPlayerManager.RightHand.Hand.usingHighlight = handSettings.enableHighlight;
        
        
        localPlayerManager.LeftHand.Hand.highlightLayers = handSettings.customHighlightLayers;
        localPlayerManager.RightHand.Hand.highlightLayers = handSettings.customHighlightLayers;
        localPlayerManager.LeftHand.Hand.defaultHighlight = handSettings.customHighlightMaterial;
        localPlayerManager.RightHand.Hand.defaultHighlight = handSettings.customHighlightMaterial;
        
        //Hand Audio Setting
        localPlayerManager.LeftHand.AudioSources.GrabAudioSource.volume = handSettings.grabbingVolumeMultiplier;
        localPlayerManager.RightHand.AudioSources.GrabAudioSource.volume = handSettings.grabbingVolumeMultiplier;
        localPlayerManager.LeftHand.AudioSources.ReleaseAudioSource.volume = handSettings.grabbingVolumeMultiplier;
        localPlayerManager.RightHand.AudioSources.ReleaseAudioSource.volume = handSettings.grabbingVolumeMultiplier;
        
        //Distance Grab is enabled in settings
        localPlayerManager.LeftHand.ShortFormDistanceGrabLink.gameObject.SetActive(handSettings.enableDistGrab);
        localPlayerManager.RightHand.ShortFormDistanceGrabLink.gameObject.SetActive(handSettings.enableDistGrab);
        
        //Distance Grab Reach
        localPlayerManager.LeftHand.ShortFormDistanceGrabLink.pointGrab.maxRange = handSettings.distanceGrabRange;
        localPlayerManager.RightHand.ShortFormDistanceGrabLink.pointGrab.maxRange = handSettings.distanceGrabRange;
    }
}
