/*
 * Watches XR device connections and, for a device whose name contains "logitech", turns one of the
 * player's hands into a pen holder. When such a device connects and the join state and account or
 * avatar are ready, it spawns a pen prefab under the seated offset. In a Photon or dev room the
 * pen is networked; in the lobby it is a local clone. ConnectPen then mutes that hand's ray
 * interactors and makes the Autohand hand follow the pen's pose offset. Disconnect reverses this
 * using state saved during connect: the follow targets, ray arrays, penComp and the spawned pens.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using BrabeMex.Startup;
using UnityEngine.SceneManagement;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using Autohand;
using UnityEngine.Events;
using System.Linq;

public class VXRL_Logitech_Events : MonoBehaviour
{
    /// <summary>
    /// Raised for matching devices only: on connect after the readiness wait, on disconnect
    /// immediately.
    /// </summary>
    public UnityEvent DeviceConnectedEvent, DeviceDisconnectedEvent;
    /// <summary>
    /// CreatedPen is the Photon-networked pen used in room states, and PenInstance is the local
    /// lobby clone; a non-null value blocks a second spawn.
    /// </summary>
    private GameObject CreatedPen, PenInstance;
    /// <summary>
    /// Set to the last spawned pen; supplies the hand pose offsets and the teleporter aim and
    /// rotation restored on disconnect.
    /// </summary>
    private ThreeD_Pen_Draw penComp;
    private GrabbablePose grabComp;
    private Hand grabbingHand;
    private GameObject handDriver_R, handDriver_L;
    private XRRayInteractor[] handRays_R, handRays_L;
    /// <summary>
    /// Follow targets saved by ConnectPen before redirecting the hand, put back by
    /// DeviceDisconnected.
    /// </summary>
    private Transform original_LeftFollow, original_RightFollow;
    /// <summary>
    /// RightHanded picks which hand's drivers, rays, follow target and distance grabbers are
    /// changed and later restored.
    /// </summary>
    public bool Connected, RightHanded;
    private Transform PlayerOffset;

    /// <summary>
    /// Unsubscribing mirrors OnEnable so a disabled component gets no device callbacks.
    /// </summary>
    private void OnDisable()
    {
        UnityEngine.XR.InputDevices.deviceConnected -= DeviceConnected;
        UnityEngine.XR.InputDevices.deviceDisconnected -= DeviceDisconnected;
    }

    private void OnEnable()
    {
        UnityEngine.XR.InputDevices.deviceConnected += DeviceConnected;
        UnityEngine.XR.InputDevices.deviceDisconnected += DeviceDisconnected;

        // Devices present before enabling are run through the same DeviceConnected path as new
        // ones; non-matching devices only log.
        List<UnityEngine.XR.InputDevice> inputDevices = new List<UnityEngine.XR.InputDevice>();
        UnityEngine.XR.InputDevices.GetDevices(inputDevices);

        foreach (var device in inputDevices)
        {
            DeviceConnected(device);
        }
    }

    private void DeviceDisconnected(UnityEngine.XR.InputDevice device)
    {
        Debug.Log("Device disconnected: " + device.name);

        // Name is lowercased first, so the match ignores case.
        if (device.name.ToLower().Contains("logitech")) {
            DeviceDisconnectedEvent.Invoke();
            
            // Uses the handedness recorded at connect time, not the disconnecting device's
            // characteristics.
            if(RightHanded) {
                if(handDriver_R != null)
                    handDriver_R.SetActive(true);

                foreach (var handRay in handRays_R) 
                {
                    if(handRay != null)
                        handRay.enabled = true;
                }
                // Returns the hand to the controller target it tracked before ConnectPen pointed
                // it at the pen.
                grabbingHand.follow = original_RightFollow;
            }
            else {
                if(handDriver_L != null)
                    handDriver_L.SetActive(true);

                foreach (var handRay in handRays_L) 
                {
                    if(handRay != null)
                        handRay.enabled = true;
                }
                grabbingHand.follow = original_LeftFollow;
            }

            // Restores the teleporter aim and rotation the pen component kept, and hands the watch
            // pose back.
            var teleportSource = LocalPlayerManager.GetInstance.TeleportSource;
            teleportSource.aimer = penComp.OriginalTeleporterAim;
            teleportSource.transform.localRotation = penComp.OriginalTeleporterRot;
            LocalPlayerManager.GetInstance.WatchParent.GetComponentInChildren<VXRLWatch>().poseOverride = false;

            Connected = false;
            // In the lobby only the local clone exists, so it is destroyed and the return skips
            // the creator-space and Photon cleanup.
            if(VXRLJoinState.Instance.GetCurrentState == "InLobby")
            {
                Debug.Log("DESTROY PEN LOCAL");
                if(PenInstance)
                    Destroy(PenInstance);

                return;
            }

            // Re-enables the distance grabbers on the pen hand, which DelayedSetup turned off
            // outside the lobby.
            if(VXRLDownloadState.Instance.CurrentModule.IsCreatorSpaceInternally)
            {
                CreatorSpace.DistanceGrab[] dGrabs = FindObjectsOfType<CreatorSpace.DistanceGrab>();
                foreach (var dGrab in dGrabs)
                {
                    if(RightHanded && dGrab.hand == CreatorSpace.DistanceGrab.Grabbers.RIGHT)
                        dGrab.enabled = true;
                    if(!RightHanded && dGrab.hand == CreatorSpace.DistanceGrab.Grabbers.LEFT)
                        dGrab.enabled = true;
                }
            }


            // The networked pen is removed through its PhotonView so it disappears for other
            // clients too.
            if(VXRLJoinState.Instance.GetCurrentState == "InPhotonRoom" || VXRLJoinState.Instance.GetCurrentState == "InDevRoom")
            {
                Debug.Log("DESTROY PEN");
                if(CreatedPen)
                    PhotonNetwork.Destroy(CreatedPen.GetPhotonView());
            }
        }
    }

    /// <summary>
    /// Each call starts its own coroutine, so repeated calls can overlap; the null checks on the
    /// pen fields stop duplicates.
    /// </summary>
    public void DeviceConnected(UnityEngine.XR.InputDevice device) {
        Debug.Log("Device connected INITIAL: " + device.name);
        StartCoroutine(DelayedSetup(device));
    }

    /// <summary>
    /// Returns false when there is neither a VXRAccount nor a ready avatar; otherwise true only in
    /// the three join states. Example: account present, avatar not ready, state "InLobby" gives
    /// true.
    /// </summary>
    bool WaitCondition()
    {
        if(!VXRAccount.Instance && !(LocalPlayerManager.GetInstance.avatarController.UmaReady)) {
            return(false);
        }

        if(VXRLJoinState.Instance.GetCurrentState == "InPhotonRoom" || VXRLJoinState.Instance.GetCurrentState == "InDevRoom" || VXRLJoinState.Instance.GetCurrentState == "InLobby") {
            return(true);
        }

        return(false);
    }

    IEnumerator DelayedSetup(UnityEngine.XR.InputDevice device)
    {
        Debug.Log("Device connected: " + device.name);
        if (device.name.ToLower().Contains("logitech"))
        {
            // WaitUntil polls each frame; the extra second and the isValid check drop a device
            // that vanished while waiting.
            yield return new WaitUntil(WaitCondition);
            yield return new WaitForSeconds(1);
            if (!device.isValid)
                yield break;
            Debug.Log("Passed Connection");
            DeviceConnectedEvent.Invoke();

            Connected = true;
            // Only the Right flag is tested, so any device without it, including one with no
            // handedness flag, counts as left-handed.
            RightHanded = (device.characteristics & UnityEngine.XR.InputDeviceCharacteristics.Right) != 0;
            // Pens are parented here so they travel with the seated player offset.
            PlayerOffset = LocalPlayerManager.GetInstance.avatarController.seatedOffset;
            
            if(VXRLJoinState.Instance.GetCurrentState == "InPhotonRoom" || VXRLJoinState.Instance.GetCurrentState == "InDevRoom")
            {
                // A pen that already exists ends the coroutine here, so ConnectPen is also
                // skipped.
                if(CreatedPen != null) {
                    Debug.Log("ONE ALREADY EXISTS. DON'T.");
                    yield break;
                }
                Debug.Log("LOAD MX NETWORK");
                // Photon loads the prefab by resource name, so the asset must be loadable from
                // Resources.
                CreatedPen = PhotonNetwork.Instantiate("New3DPen_LOGITECH Variant", Vector3.zero, Quaternion.identity);
                // Zeroing the local pose after parenting places the pen exactly at the offset's
                // origin.
                CreatedPen.transform.SetParent(PlayerOffset);
                CreatedPen.transform.localPosition = Vector3.zero;
                CreatedPen.transform.localRotation = Quaternion.identity;
                penComp = CreatedPen.GetComponent<ThreeD_Pen_Draw>();
                penComp.EnablePenObject(RightHanded);
                
            }
            // The join states are exclusive, so at most one of the two spawn branches runs.
            if(VXRLJoinState.Instance.GetCurrentState == "InLobby")
            {
                if(PenInstance != null) {
                    Debug.Log("ONE ALREADY EXISTS. DON'T.");
                    yield break;
                }
                Debug.Log("LOAD MX LOCAL");
                // In the lobby the prefab asset is loaded locally, and PenInstance holds the clone.
                var penPrefab = Resources.Load("New3DPen_LOGITECH Variant") as GameObject;
                PenInstance = Instantiate(penPrefab, Vector3.zero, Quaternion.identity);
                PenInstance.transform.SetParent(PlayerOffset);
                PenInstance.transform.localPosition = Vector3.zero;
                PenInstance.transform.localRotation = Quaternion.identity;
                Debug.Log("PENCOMP LOCAL");
                penComp = PenInstance.GetComponent<ThreeD_Pen_Draw>();
                // lobbyOverride is set before EnablePenObject so the pen is enabled in lobby mode.
                penComp.lobbyOverride = true;
                penComp.EnablePenObject(RightHanded);
            }
            Debug.Log("CREATE PEN");
            

            Debug.Log("1");
            // Watch pose override and distance-grab disabling apply only in rooms;
            // DeviceDisconnected reverses both.
            if(VXRLJoinState.Instance.GetCurrentState != "InLobby")
            {
                LocalPlayerManager.GetInstance.WatchParent.GetComponentInChildren<VXRLWatch>().poseOverride = true;
                Debug.Log("2: " + LocalPlayerManager.GetInstance.WatchParent.GetComponentInChildren<VXRLWatch>());

                if(VXRLDownloadState.Instance.CurrentModule.IsCreatorSpaceInternally)
                {
                    CreatorSpace.DistanceGrab[] dGrabs = FindObjectsOfType<CreatorSpace.DistanceGrab>();
                    foreach (var dGrab in dGrabs)
                    {
                        if(RightHanded && dGrab.hand == CreatorSpace.DistanceGrab.Grabbers.RIGHT)
                            dGrab.enabled = false;
                        if(!RightHanded && dGrab.hand == CreatorSpace.DistanceGrab.Grabbers.LEFT)
                            dGrab.enabled = false;
                    }
                }
            }

            Debug.Log("3");
            // Runs last because ConnectPen reads penComp's pose offsets, which the spawn branches
            // set.
            ConnectPen(RightHanded);
        }
        yield return null;
    }

    /// <summary>
    /// The parameter hides the field of the same name. Right side: mutes the hand's ray
    /// interactors, saves its follow target and sets it to the pen's right pose offset. Left side
    /// also deactivates the avatar's left controller object, kept in handDriver_L so disconnect can
    /// reactivate it.
    /// </summary>
    public void ConnectPen(bool RightHanded) {
        if(RightHanded) {
            grabbingHand = LocalPlayerManager.GetInstance.aHPlayer.handRight;
            Debug.Log("5: " + grabbingHand);

            //turn off ray interactors
            handRays_R = grabbingHand.GetComponentsInChildren<XRRayInteractor>();
            Debug.Log("6: " + handRays_R);
            foreach (var handRay in handRays_R) 
            {
                if(handRay != null)
                    handRay.enabled = false;
            }
            
            // Saved before overwriting, since disconnect restores from this field.
            original_RightFollow = grabbingHand.follow;
            Debug.Log("7: " + original_RightFollow);
            grabbingHand.follow = penComp.rightPen_PoseOffset;
            Debug.Log("8: " + grabbingHand.follow);
        }
        else {
            var leftHand = LocalPlayerManager.GetInstance.avatarController.leftController;

            handDriver_L = leftHand.gameObject;
            // grabbingHand is reassigned only below, so this log shows the previously held hand.
            Debug.Log("5L: " + grabbingHand);
            handDriver_L.SetActive(false);

            grabbingHand = LocalPlayerManager.GetInstance.aHPlayer.handLeft;
            //turn off ray interactors
            handRays_L = grabbingHand.GetComponentsInChildren<XRRayInteractor>();
            foreach (var handRay in handRays_L) 
            {
                if(handRay != null)
                    handRay.enabled = false;
            }
            original_LeftFollow = grabbingHand.follow;

            grabbingHand.follow = penComp.leftPen_PoseOffset;
        }
    }

    /// <summary>
    /// Inspector button that spawns and connects a pen with no device, readiness wait or duplicate
    /// check, using the current RightHanded and PlayerOffset; PlayerOffset is assigned only in
    /// DelayedSetup.
    /// </summary>
    [NaughtyAttributes.Button]
    public void FakeConnect()
    {
        if(VXRLJoinState.Instance.GetCurrentState == "InPhotonRoom" || VXRLJoinState.Instance.GetCurrentState == "InDevRoom")
        {
            Debug.Log("LOAD MX NETWORK");
            CreatedPen = PhotonNetwork.Instantiate("New3DPen_LOGITECH Variant", Vector3.zero, Quaternion.identity);
            CreatedPen.transform.SetParent(PlayerOffset);
            CreatedPen.transform.localPosition = Vector3.zero;
            CreatedPen.transform.localRotation = Quaternion.identity;
            penComp = CreatedPen.GetComponent<ThreeD_Pen_Draw>();
            penComp.EnablePenObject(RightHanded);
            
        }
        if(VXRLJoinState.Instance.GetCurrentState == "InLobby")
        {
            Debug.Log("LOAD MX LOCAL");
            var penPrefab = Resources.Load("New3DPen_LOGITECH Variant") as GameObject;
            PenInstance = Instantiate(penPrefab, Vector3.zero, Quaternion.identity);
            PenInstance.transform.SetParent(PlayerOffset);
            PenInstance.transform.localPosition = Vector3.zero;
            PenInstance.transform.localRotation = Quaternion.identity;
            Debug.Log("PENCOMP LOCAL");
            penComp = PenInstance.GetComponent<ThreeD_Pen_Draw>();
            penComp.lobbyOverride = true;
            penComp.EnablePenObject(RightHanded);
        }

        // Unlike DelayedSetup, this sets neither Connected nor the watch override, and leaves
        // distance grabbers unchanged.
        ConnectPen(RightHanded);
    }

    void Update() {
    }
}
