/*
 * Shows a wrist watch object when the palm faces upward and the secondary hand holds nothing, and
 * hides it along with every listed menu otherwise. A selection indicator appears only while the
 * watch is up and the primary hand meets the press handler's required pose. Update polls both
 * every frame, using separate on and off thresholds for the watch.
 */
using UnityEngine;
using BrabeMex;
using BrabeMex.Startup;
using Autohand;

public class WatchVisibilityController : VXRLCallbacks
{
    [SerializeField]
    private Transform palm;
    [SerializeField]
    private GameObject selectionIndicator;
    [SerializeField]
    private GameObject watch;
    [SerializeField]
    private GameObject[] otherMenus;
    [SerializeField]
    private PhysicalButtonPress pressHandler;
    /// <summary>
    /// The dot of palm forward with world up is the cosine of the tilt, so 0.85 is about 32 degrees
    /// from vertical. The gap down to the 0.65 off level (about 49 degrees) keeps the watch from
    /// flickering near one angle.
    /// </summary>
    [SerializeField]
    private float activateThreshold = .85f;
    [SerializeField]
    private float deactivateThreshold = .65f;

    private void Update()
    {
        // Skips the frame until settings and the local player's primary hand exist, because the
        // pose check below dereferences that hand.
        if (!VXRSettingsManager.IsReady || !LocalPlayerManager.GetInstance || !LocalPlayerManager.GetInstance.PrimaryHand.Hand)
            return;

        //If a hand is holding something, do not enable watch
        if (!watch.activeSelf)
        {
            if (!LocalPlayerManager.GetInstance.SecondaryHand.Hand.holdingObj && Vector3.Dot(palm.forward, Vector3.up) >= activateThreshold)
            {
                watch.SetActive(true);
            }
        }
        else
        {
            if (LocalPlayerManager.GetInstance.SecondaryHand.Hand.holdingObj || Vector3.Dot(palm.forward, Vector3.up) < deactivateThreshold)
            {
                // Hiding the watch also closes every other menu so none stays open without it.
                watch.SetActive(false);
                foreach (var m in otherMenus)
                {
                    m.SetActive(false);
                }
            }
        }

        if (!selectionIndicator.activeSelf)
        {
            // A required pose of NULL means any hand state counts.
            if (watch.activeSelf && (pressHandler.RequiredHandPose == HandPose.NULL || pressHandler.PoseProvider.IsHandInPose(LocalPlayerManager.GetInstance.PrimaryHand.Hand, pressHandler.RequiredHandPose)))
            {
                selectionIndicator.SetActive(true);
            }
        }
        else
        {
            if (!watch.activeSelf || (pressHandler.RequiredHandPose != HandPose.NULL && !pressHandler.PoseProvider.IsHandInPose(LocalPlayerManager.GetInstance.PrimaryHand.Hand, pressHandler.RequiredHandPose)))
            {
                selectionIndicator.SetActive(false);
            }
        }
    }

    public void SetWatchReferences(Transform palm)
    {
        this.palm = palm;
    }

    public override void OnUserSettingsUpdated()
    {
        // Keeps the press handler accepting only the hand currently configured as primary.
        pressHandler.ChangeAcceptedHand(LocalPlayerManager.GetInstance.PrimaryHand.AHHandType);
    }
}
