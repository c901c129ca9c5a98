/*
 * Turns hand tracking on or off to match the user setting. On the first enable it spawns the hand
 * tracking prefab under this object, and every call is forwarded to the HandTrackingLinker on that
 * instance. The instance and linker are cached and reused, and the linker is looked up again if
 * missing. If the prefab has no linker, an error is logged and the call does nothing. Disabling
 * before anything has been spawned also does nothing.
 */
using BrabeMex.Startup;
using UnityEngine;

public class HandTrackingInitializer : VXRLCallbacks {
    [SerializeField]
    private GameObject handTrackingPrefab;
    private GameObject instantiatedPrefab;
    private HandTrackingLinker handTrackingLinker;

    public void EnableHandTracking() {
        if (instantiatedPrefab == null) {
            // Parenting to this transform means the spawned object is destroyed along with this
            // one.
            instantiatedPrefab = Instantiate(handTrackingPrefab, this.transform);
            handTrackingLinker = instantiatedPrefab.GetComponent<HandTrackingLinker>();

            if (handTrackingLinker == null) {
                Debug.LogError(
                    "[HandTrackingInitializer] Spawned hand tracking prefab does not contain a HandTrackingLinker.");
                return;
            }
        }
        else if (handTrackingLinker == null) {
            handTrackingLinker = instantiatedPrefab.GetComponent<HandTrackingLinker>();

            if (handTrackingLinker == null) {
                Debug.LogError(
                    "[HandTrackingInitializer] Existing hand tracking prefab does not contain a HandTrackingLinker.");
                return;
            }
        }

        handTrackingLinker.EnableHandTracking();
    }

    public void DisableHandTracking() {
        if (instantiatedPrefab == null) {
            return;
        }
        
        if (handTrackingLinker == null) {
            handTrackingLinker = instantiatedPrefab.GetComponent<HandTrackingLinker>();

            if (handTrackingLinker == null) {
                Debug.LogError(
                    "[HandTrackingInitializer] Existing hand tracking prefab does not contain a HandTrackingLinker.");
                return;
            }
        }

        handTrackingLinker.DisableHandTracking();
    }

    /// <summary>
    /// Runs on every settings update and reapplies the current hand tracking flag, so repeated
    /// updates with the same value are harmless.
    /// </summary>
    public override void OnUserSettingsUpdated()
    {
        base.OnUserSettingsUpdated();

        if (VXRSettingsManager.Instance.HandTrackingEnabled)
        {
            EnableHandTracking();
        }
        else
        {
            DisableHandTracking();
        }
    }
}
