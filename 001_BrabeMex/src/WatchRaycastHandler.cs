/*
 * Switches watch input between the tracked-device UI raycaster and the colliders under this
 * object: the raycaster is on while the local primary hand is open or pinching, the colliders
 * otherwise. Nothing changes while the watch is hidden or before settings and the primary hand are
 * ready.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit.UI;
using BrabeMex.Startup;

public class WatchRaycastHandler : MonoBehaviour
{
    [SerializeField]
    private GameObject watch;
    [SerializeField] private TrackedDeviceGraphicRaycaster raycaster = null; // Ray Cast for watch interaction. its a toolkit raycaster
    [SerializeField] private PlayerPoseProvider playerPoseProvider;
    private Collider[] colliders;

    private void Start()
    {
            // Called without includeInactive, so colliders on objects inactive at Start are left
            // out and never toggled.
            colliders = GetComponentsInChildren<Collider>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!watch.activeSelf)
        {
            return;
        }
        if (!VXRSettingsManager.IsReady || LocalPlayerManager.GetInstance == null || LocalPlayerManager.GetInstance.PrimaryHand.Hand == null)
        {
            return;
        }
        Autohand.Hand primaryHand = LocalPlayerManager.GetInstance.PrimaryHand.Hand;
        if (primaryHand == null) return;
        // Acts only when the raycaster disagrees with the pose, then sets each collider opposite
        // to it so the two never run together.
        if (raycaster.enabled != (playerPoseProvider.IsHandInPose(primaryHand, HandPose.OPEN) || playerPoseProvider.IsHandInPose(primaryHand, HandPose.PINCH)))
        {
            raycaster.enabled = !raycaster.enabled;
            foreach (Collider col in colliders)
            {
                col.enabled = !raycaster.enabled;
            }
        }
    }
}
