/*
 * Spawns the preview avatar at the shared spawn point and hands it to the customize controller
 * before registering that controller's update listener. It also tracks the camera zoom state,
 * moving the camera rig between target indices. Each zoom target can have an event that fires when
 * it is selected.
 */
using LucidSightTools;
using UMA;
using UMA.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;

public class AvatarPreviewHandler : MonoBehaviour
{


    [SerializeField] PreviewCameraRigControl customCam;

    [Header("Avatar")]
    public GameObject umaAvatarPrefab;

    private Animator previewAnimator;

    private GameObject customizerModel;
    private DynamicCharacterAvatar dummyAvatar;

    public int zoomTargetIndex;
    /// <summary>
    /// Never assigned, so ZoomOut always snaps to target 0.
    /// </summary>
    private int fullViewTargetIndex;

    public UnityEvent[] zoomIndexChangeEvents;

    private bool isZoomed;

    private AvatarCustomizeController customizeController { get => VXRLMenu.Other.ExternalReferences.avatarCustomizeController; }

    private void Start()
    {
        customizerModel = Instantiate(umaAvatarPrefab, VXRLMenu.Other.ExternalReferences.avatarDummySpawnpoint);
        dummyAvatar = customizerModel.GetComponent<DynamicCharacterAvatar>();
        customizeController.previewAvatar = dummyAvatar;
        customizeController.SetOnUpdatedListener();
        previewAnimator = dummyAvatar.GetComponent<Animator>();
    }

    private void Update()
    {
        // Checked every frame so the setting is applied again whenever UMA replaces the avatar's
        // first renderer.
        if (dummyAvatar && dummyAvatar.umaData && dummyAvatar.umaData.GetRenderer(0) && !dummyAvatar.umaData.GetRenderer(0).updateWhenOffscreen)
        {
            dummyAvatar.umaData.GetRenderer(0).updateWhenOffscreen = true;
        }

    }

    public void SetCurrentZoomTarget(int index)
    {
        // Choosing the current target again does nothing, so its event does not fire twice.
        if (index == zoomTargetIndex) { return; }

        zoomTargetIndex = index;
        customCam.SnapTo(index);
        // Choosing a target counts as zoomed, so a following ZoomIn does nothing and ZoomOut
        // returns to the full view.
        isZoomed = true;
        // index must be within the event array; a null entry is skipped.
        zoomIndexChangeEvents[index]?.Invoke();
    }

    public void ZoomIn()
    {
        if (isZoomed) { return; }

        isZoomed = true;
        customCam.SnapTo(zoomTargetIndex);
    }

    public void ZoomOut()
    {
        if (!isZoomed) { return; }

        isZoomed = false;
        customCam.SnapTo(fullViewTargetIndex);
    }

    public void SetPreviewAnimationTrigger(string trigger)
    {
        previewAnimator.SetTrigger(trigger);
    }
}
