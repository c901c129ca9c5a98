/*
 * Coordinates scenario steps for the local player: a fade-to-black teleport that locks movement,
 * tool resets, buzzer wiring, and snapping scenario objects back to poses cached in Awake.
 * Teleport steps go through PlayFadeTeleportSequence, which runs the given action at full black
 * and restores movement part way through the fade back. Lock and unlock share lockedPlayer,
 * cachedPlayerMoveSpeed and isMovementLocked, so the speed saved by the first lock is the one
 * restored. PoE tester page advancing is opt-in through the bind and unbind methods.
 */
using Autohand;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LVEGameStateManager : MonoBehaviour {
    [SerializeField] private LVEUI ui;
    [Header("Tools")]
    [SerializeField] private PoEInlineTester poEInlineTester;
    [SerializeField] private LVEMultimeter multimeter;
    [SerializeField] private GameObject cableCutters;
    [SerializeField] private GameObject cameraBuzzer;
    [SerializeField] private GameObject rj45CableTester;
    [SerializeField] private GameObject remoteCableTester;
    [SerializeField] private GameObject punchDownTool;

    [Header("Scenario One")]
    [SerializeField] private Transform cameraRJ45Transform;
    [SerializeField] private Transform cameraRJ45TargetTransform;
    [SerializeField] private GameObject ceilingTilesParent;
    [SerializeField] private GameObject observeCeilingParent;
    [SerializeField] private Transform playerCameraLadderPoint;
    [SerializeField] private Transform uiCameraLadderPoint;

    [Header("Scenario Two")]
    [SerializeField] private PlacePointNetworked buzzerWirePlacepointLeft;
    [SerializeField] private PlacePointNetworked buzzerWirePlacepointRight;
    [SerializeField] private PlacePointNetworked buzzerWallPlacepoint;

    [Header("Scenario Three")]
    [SerializeField] private Grabbable walljackFaceplate;
    [SerializeField] private Grabbable remoteTesterOutwardCable;
    [SerializeField] private AudioSource snapAudio;

    private Vector3 cachedWalljackFaceplatePos;
    private Quaternion cachedWalljackFaceplateRot;
    
    private Vector3 cachedremoteTesterOutwardCableLocalPos;
    private Quaternion cachedremoteTesterOutwardCableLocalRot;

    [Header("Fade")]
    [SerializeField] private SpriteRenderer colorFadePanelSpriteRenderer;
    [SerializeField] private float fadeToBlackDuration = 2f; 
    [SerializeField] private float fadeFromBlackDuration = 2f; 
    [SerializeField, Range(0f, 1f)]
    private float movementUnlockFadeOutPercent = 0.6f;

    private LTDescr currentFadeTween;

    private AutoHandPlayer lockedPlayer;
    private float cachedPlayerMoveSpeed;
    private bool isMovementLocked;

    /// <summary>
    /// Dereferences the buzzer place points, faceplate and cable, so all of them must be assigned.
    /// The faceplate pose is cached in world space, the cable pose relative to its parent.
    /// </summary>
    private void Awake() {
        buzzerWirePlacepointLeft.OnPlace.AddListener(WireBuzzer);
        buzzerWirePlacepointRight.OnPlace.AddListener(WireBuzzer);

        cachedWalljackFaceplatePos = walljackFaceplate.transform.position;
        cachedWalljackFaceplateRot = walljackFaceplate.transform.rotation;
        
        cachedremoteTesterOutwardCableLocalPos = remoteTesterOutwardCable.transform.localPosition;
        cachedremoteTesterOutwardCableLocalRot = remoteTesterOutwardCable.transform.localRotation;
    }
    
    public void TeleportPlayer(Transform targetTransform) {
        PlayFadeTeleportSequence(() => {
            LocalPlayerManager.GetInstance.ManualTeleportPlayer(targetTransform);
        });
    }

    /// <summary>
    /// Returns every tool to the belt first, then deactivates them.
    /// </summary>
    public void ResetAllTools() {
        ReturnAllToolsToBelt();
        
        poEInlineTester.gameObject.SetActive(false);
        multimeter.gameObject.SetActive(false);
        cableCutters.gameObject.SetActive(false);
        rj45CableTester.SetActive(false);
        remoteCableTester.SetActive(false);
        punchDownTool.SetActive(false);
    }

    /// <summary>
    /// Each of these tool objects must carry a NonInstantReturnToolbeltObject component, or the
    /// call throws.
    /// </summary>
    public void ReturnAllToolsToBelt() {
        rj45CableTester.GetComponent<NonInstantReturnToolbeltObject>().ReturnToToolbelt();
        poEInlineTester.GetComponent<NonInstantReturnToolbeltObject>().ReturnToToolbelt();
        multimeter.GetComponent<NonInstantReturnToolbeltObject>().ReturnToToolbelt();
        cableCutters.GetComponent<NonInstantReturnToolbeltObject>().ReturnToToolbelt();
        remoteCableTester.GetComponent<NonInstantReturnToolbeltObject>().ReturnToToolbelt();
        punchDownTool.GetComponent<NonInstantReturnToolbeltObject>().ReturnToToolbelt();
    }

    /// <summary>
    /// Copies world position and rotation, but takes the target's local scale as the UI's local
    /// scale.
    /// </summary>
    public void TeleportUI(Transform endTransform) {
        ui.transform.position = endTransform.position;
        ui.transform.rotation = endTransform.rotation;
        ui.transform.localScale = endTransform.localScale;
    }
    
    /// <summary>
    /// Fades the panel from alpha 0 to 1, runs midFadeAction at full black, then fades from 1 to 0
    /// and hides the panel. Both tweens are created on this gameObject so one cancel stops
    /// whichever is running. If there is no player, nothing runs, including the action.
    /// </summary>
    private void PlayFadeTeleportSequence(System.Action midFadeAction) {
        var ahPlayer = LocalPlayerManager.GetInstance.aHPlayer;

        if (ahPlayer == null) {
            return;
        }

        LockPlayerMovement(ahPlayer);

        // Without a panel the action still runs, immediately and without any fade, and movement is
        // released straight away.
        if (colorFadePanelSpriteRenderer == null) {
            Debug.LogWarning("LVEGameStateManager is missing a fade panel SpriteRenderer reference.");
            midFadeAction?.Invoke();
            UnlockPlayerMovement();
            return;
        }

        // A sequence started during another cancels the old tweens; the lock below is then a
        // no-op, so the original speed stays cached.
        CancelCurrentFadeTween();

        var fadeObject = colorFadePanelSpriteRenderer.gameObject;
        fadeObject.SetActive(true);

        SetFadeAlpha(0f);

        // Captured per call, so each sequence unlocks through the threshold at most once.
        bool movementUnlockedThisFade = false;

        currentFadeTween = LeanTween.value(
                gameObject,
                0f,
                1f,
                fadeToBlackDuration)
            .setOnUpdate((float alpha) => {
                SetFadeAlpha(alpha);
            })
            .setOnComplete(() => {
                midFadeAction?.Invoke();

                currentFadeTween = LeanTween.value(
                        gameObject,
                        1f,
                        0f,
                        fadeFromBlackDuration)
                    .setOnUpdate((float alpha) => {
                        SetFadeAlpha(alpha);

                        float fadeOutProgress = 1f - alpha;

                        // Example: with the default 0.6, movement returns when alpha falls to 0.4,
                        // before the screen is fully clear.
                        if (!movementUnlockedThisFade && fadeOutProgress >= movementUnlockFadeOutPercent) {
                            movementUnlockedThisFade = true;
                            UnlockPlayerMovement();
                        }
                    })
                    .setOnComplete(() => {
                        SetFadeAlpha(0f);
                        fadeObject.SetActive(false);

                        currentFadeTween = null;

                        // Safety unlock in case the threshold never got crossed.
                        UnlockPlayerMovement();
                    });
            });
    }

    /// <summary>
    /// Ignoring a second lock keeps the first cached speed; otherwise a nested lock would cache 0
    /// and the player would stay frozen after unlocking.
    /// </summary>
    private void LockPlayerMovement(AutoHandPlayer ahPlayer) {
        if (isMovementLocked) {
            return;
        }

        lockedPlayer = ahPlayer;
        cachedPlayerMoveSpeed = ahPlayer.maxMoveSpeed;

        ahPlayer.maxMoveSpeed = 0f;
        isMovementLocked = true;
    }

    /// <summary>
    /// Restores the cached speed only if the player object still exists, then clears the shared
    /// state so the next lock caches fresh.
    /// </summary>
    private void UnlockPlayerMovement() {
        if (!isMovementLocked) {
            return;
        }

        if (lockedPlayer != null) {
            lockedPlayer.maxMoveSpeed = cachedPlayerMoveSpeed;
        }

        lockedPlayer = null;
        cachedPlayerMoveSpeed = 0f;
        isMovementLocked = false;
    }

    private void SetFadeAlpha(float alpha) {
        Color fadeColor = colorFadePanelSpriteRenderer.color;
        fadeColor.a = alpha;
        colorFadePanelSpriteRenderer.color = fadeColor;
    }

    /// <summary>
    /// Cancels every LeanTween on this gameObject, not only the stored one, and does nothing when
    /// no fade is recorded.
    /// </summary>
    private void CancelCurrentFadeTween() {
        if (currentFadeTween == null) {
            return;
        }

        LeanTween.cancel(gameObject);
        currentFadeTween = null;
    }

    /// <summary>
    /// Removing before adding keeps repeated bind calls from subscribing the handler more than
    /// once.
    /// </summary>
    public void PoETesterConnectionAdvancePageBind() {
        poEInlineTester.OnValidConnectionAdded -= HandlePoETesterValidConnectionAdded;
        poEInlineTester.OnValidConnectionAdded += HandlePoETesterValidConnectionAdded;
    }

    public void PoETesterConnectionAdvancePageUnbind() {
        poEInlineTester.OnValidConnectionAdded -= HandlePoETesterValidConnectionAdded;
    }

    private void HandlePoETesterValidConnectionAdded() {
        ui.OpenNextScenarioOneSubEntry();
    }

    /// <summary>
    /// At full black, moves the player and the UI to the ladder points, swaps the ceiling objects
    /// and snaps the camera's RJ45 onto its target pose.
    /// </summary>
    public void AfterCutCableScenarioOne() {
        PlayFadeTeleportSequence(() => {
            LocalPlayerManager.GetInstance.ManualTeleportPlayer(playerCameraLadderPoint);
            TeleportUI(uiCameraLadderPoint);

            ceilingTilesParent.SetActive(true);
            observeCeilingParent.SetActive(false);

            cameraRJ45Transform.position = cameraRJ45TargetTransform.position;
            cameraRJ45Transform.rotation = cameraRJ45TargetTransform.rotation;
        });
    }

    /// <summary>
    /// Listens on both wire place points; the wall place point appears only once both hold an
    /// object, whichever is placed second.
    /// </summary>
    private void WireBuzzer(PlacePoint placePoint, Grabbable grabbable) {
        if (!IsBuzzerWirePlacepoint(placePoint)) {
            return;
        }

        if (AreBothBuzzerWiresPlaced()) {
            buzzerWallPlacepoint.gameObject.SetActive(true);
        }
    }

    private bool IsBuzzerWirePlacepoint(PlacePoint placePoint) {
        return placePoint == buzzerWirePlacepointLeft
               || placePoint == buzzerWirePlacepointRight;
    }

    private bool AreBothBuzzerWiresPlaced() {
        return buzzerWirePlacepointLeft.placedObject != null
               && buzzerWirePlacepointRight.placedObject != null;
    }

    /// <summary>
    /// Hands are released first, then the faceplate is put back at its cached world pose with a
    /// snap sound.
    /// </summary>
    public void ResetWalljackFaceplate() {
        walljackFaceplate.ForceHandsRelease();
        walljackFaceplate.transform.position = cachedWalljackFaceplatePos;
        walljackFaceplate.transform.rotation = cachedWalljackFaceplateRot;
        
        snapAudio.Play();
    }

    /// <summary>
    /// Uses local values, so the cable returns to its place relative to whatever parent it
    /// currently has.
    /// </summary>
    public void ResetRemoteTesterOutwardCable() {
        remoteTesterOutwardCable.transform.localPosition = cachedremoteTesterOutwardCableLocalPos;
        remoteTesterOutwardCable.transform.localRotation = cachedremoteTesterOutwardCableLocalRot;
    }

    /// <summary>
    /// Stops any fade and gives movement back so disabling mid-sequence leaves the player able to
    /// move; the panel is cleared but stays active.
    /// </summary>
    private void OnDisable() {
        CancelCurrentFadeTween();
        UnlockPlayerMovement();

        if (colorFadePanelSpriteRenderer != null) {
            SetFadeAlpha(0f);
        }
    }
}
