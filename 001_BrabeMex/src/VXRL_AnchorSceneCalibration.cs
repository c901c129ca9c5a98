/*
 * Moves a persisted AR anchor so it sits on the surface below the local player's head, facing the
 * head's yaw, and keeps the anchored content attached to it. A calibration input casts a ray
 * downward from the head and builds a target pose in a temporary transform. The old anchor is
 * removed and destroyed, a new one is created at that pose, and the contents are reparented onto
 * it. The new anchor is then saved, and its GUID is stored in PlayerPrefs under a per-anchor key.
 * Loading reads that GUID back, restores the anchor and reattaches the contents in the same way.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;

public class VXRL_AnchorSceneCalibration : MonoBehaviour {
    [UnityEngine.SerializeField]
    private LayerMask validSurfaces;
    [Header("Make this string unique to this Anchor!")]
    public string customAnchorKey = "VXRL-Anchor";
    [UnityEngine.SerializeField]
    VXRL_MixedRealitySetterUpper setterUpper;
    ARAnchorManager anchorManager;
    [UnityEngine.SerializeField]
    ARAnchor anchorToMove;
    [UnityEngine.SerializeField]
    Transform anchorContents;
    /// <summary>
    /// Carries the target pose from CalibrateAnchorToPlayer into
    /// MoveAndSaveAnchorWithContentsAsync, which refuses to run while it is null.
    /// </summary>
    Transform tempTransform;

    public InputAction Calibrate;
    private void OnEnable() {
        Calibrate.Enable();
        Calibrate.performed += Calibrate_performed;
    }
    private void OnDisable() {
        Calibrate.Disable();
        Calibrate.performed -= Calibrate_performed;
    }

    private void Calibrate_performed(InputAction.CallbackContext obj) {
        CalibrateAnchorToPlayer();
    }

    public void CalibrateAnchorToPlayer() {
        anchorManager = setterUpper.anchorManager;

        // The save is only started when the manager does not currently track the anchor, and its
        // result is not awaited.
        if (!anchorManager.trackables.TryGetTrackable(anchorToMove.trackableId, out _)) {
          anchorManager.TrySaveAnchorAsync(anchorToMove);

        }
        var head = LocalPlayerManager.GetInstance.GetLocalHead;
        // The ray reaches at most 10 units down and ignores trigger colliders; with no hit on
        // validSurfaces, calibration does nothing.
        if (Physics.Raycast(head.position, Vector3.down,
                out RaycastHit hit, 10.0f, validSurfaces,
                QueryTriggerInteraction.Ignore)) {

            // Example: a head at (1.2, 1.7, -0.5) over a floor hit at y = 0 gives a target of
            // (1.2, 0, -0.5).
            Vector3 targetPosition = new Vector3(head.position.x, hit.point.y, head.position.z);
            // Only the yaw is kept, so head pitch or roll never tilts the anchor.
            Quaternion targetRotation = Quaternion.Euler(0, head.eulerAngles.y, 0);
            tempTransform = new GameObject().transform; //MixedRealityParentTemp Local Setup
            tempTransform.position = targetPosition;
            tempTransform.rotation = targetRotation;
            Debug.Log("VXRL CALIBRATED OFFSET: " + head + " ");
            // This must come after tempTransform and anchorManager are set, because the move reads
            // both.
            MoveAndSaveAnchorWithContentsAsync();
        }
    }

    public async void MoveAndSaveAnchorWithContentsAsync() {
        if (anchorManager == null || tempTransform == null) {
            Debug.LogError("ARAnchorManager or TargetTransform not set.");
            return;
        }
        Debug.LogWarning("STEP 1");

        // Detaching first keeps the contents alive when the old anchor's GameObject is destroyed
        // below.
        anchorContents.parent = null; // Detach contents
        Debug.LogWarning("STEP 2");

        if (anchorToMove != null) {
            anchorManager.TryRemoveAnchor(anchorToMove);
            Debug.LogWarning("STEP 3");

            Destroy(anchorToMove.gameObject); // Destroy old ARAnchor

            anchorToMove = null;
            Debug.LogWarning("STEP 4");

        }

        // 3. Create new ARAnchor at the target transform
        var anchorPose = new Pose(tempTransform.position, tempTransform.rotation);
        // The contents stay detached until this returns, so they hold their world pose while the
        // new anchor is being created; if creation fails this is null and the move stops here.
        anchorToMove = await CreateAnchorAndWaitForIdAsync(anchorPose);
        if (anchorToMove == null) {
            return;
        }
        Debug.LogWarning("STEP 6");

        // 4. Reattach contents to new anchor and reset local transform
        anchorContents.parent = anchorToMove.transform;
        // Zeroing the local pose places the contents exactly on the new anchor, discarding any
        // offset they had before.
        anchorContents.localPosition = Vector3.zero;
        anchorContents.localRotation = Quaternion.identity;
        Debug.LogWarning("STEP 7");
        // 5. Save the new anchor
        var result = await anchorManager.TrySaveAnchorAsync(anchorToMove);
        Debug.LogWarning("STEP 8");
        // On failure the new anchor stays in the scene, but PlayerPrefs still holds the previous
        // GUID.
        if (result.status.IsError()) {
            Debug.LogError($"Failed to save anchor: {result.status}");
            return;
        }

        var guidString = result.value.ToString();

        // Save the GUID string to persistent storage (PlayerPrefs)
        PlayerPrefs.SetString(customAnchorKey, guidString);
        PlayerPrefs.Save();
        Debug.LogWarning("STEP 9");
        Debug.Log($"Anchor moved, contents preserved, and saved with GUID: {result.value}");
    }

    public async void LoadSavedAnchorAsync() {
        // A GUID exists only after an earlier move saved successfully under this key.
        if (!PlayerPrefs.HasKey(customAnchorKey)) {
            Debug.LogWarning("No saved anchor GUID found in PlayerPrefs.");
            return;
        }

        string guidString = PlayerPrefs.GetString(customAnchorKey);
        if (!System.Guid.TryParse(guidString, out var guid)) {
            Debug.LogError("Invalid GUID stored: " + guidString);
            return;
        }

        var savedGuid = new SerializableGuid(guid);
        anchorManager = setterUpper.anchorManager;
        var loadResult = await anchorManager.TryLoadAnchorAsync(savedGuid);

        if (loadResult.status.IsError()) {
            Debug.LogError($"Failed to load anchor: {loadResult.status}");
            return;
        }

        // The current anchor is replaced only when it differs from the loaded one, and the
        // contents are detached before it is destroyed.
        if (anchorToMove != null && anchorToMove != loadResult.value) {
            anchorContents.parent = null;
            anchorManager.TryRemoveAnchor(anchorToMove);
            Destroy(anchorToMove.gameObject);
        }
        anchorToMove = loadResult.value;
        anchorContents.parent = anchorToMove.transform;
        anchorContents.localPosition = Vector3.zero;
        anchorContents.localRotation = Quaternion.identity;
        Debug.Log($"Anchor loaded from persistent storage: {guid}");
    }

    /// <summary>
    /// Returns null when adding fails; otherwise it returns only after the anchor has a valid
    /// trackable ID.
    /// </summary>
    public async Task<ARAnchor> CreateAnchorAndWaitForIdAsync(Pose pose) {
        var anchorResult = await anchorManager.TryAddAnchorAsync(pose);
        if (!anchorResult.status.IsSuccess()) {
            Debug.LogError($"AddAnchor failed: {anchorResult.status}");
            return null;
        }

        var anchor = anchorResult.value;

        // The loop checks once per frame and exits only once the ID becomes valid.
        while (anchor.trackableId == TrackableId.invalidId) {
            await Awaitable.NextFrameAsync(); // Wait frame by frame until the native ID is assigned
        }

        Debug.LogWarning($"Anchor now has ID: {anchor.trackableId}");
        return anchor;
    }
}
