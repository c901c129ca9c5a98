using UnityEngine;
using NaughtyAttributes;

/// <summary>
/// Opens a hinged door by rotating its parent on local Z, then scales a hidden steel tube up from
/// nothing after a short random delay.
/// </summary>
public class DCPowerSupply : MonoBehaviour {
    // --- Header 1: Door Settings ---
    [Header("Door")]
    [SerializeField] private Transform doorParent;
    [SerializeField] private float closedDoorZRotation = 180f;
    [SerializeField] private float fennoLinZRotation = -20f;
    [SerializeField] private float doorOpenDuration = 0.75f;
    [SerializeField] private LeanTweenType doorEase = LeanTweenType.easeOutBack;

    // --- Header 2: Steel Tube Settings ---
    [Header("Steel Tube")]
    [SerializeField] private GameObject steelTubeObj;
    [SerializeField] private Transform steelTubeTransform;
    [SerializeField] private Vector3 steelTubeStartScale = Vector3.zero;
    [SerializeField] private Vector3 steelTubeTargetScale = new Vector3(0.3895f, 0.3895f, 0.3895f);
    [SerializeField] private float steelTubeScaleDuration = 0.55f;
    [SerializeField] private LeanTweenType steelTubeEase = LeanTweenType.easeOutCubic;

    // --- Header 3: Timing & Audio ---
    [Header("Timing")] 
    [SerializeField] private float minSteelTubeDelay = 0.15f;
    [SerializeField] private float maxSteelTubeDelay = 0.3f;
    
    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;

    [Button]
    public void FennoLinAndRevealSteelTube() {
        // Cancels only tweens on this object, which includes a pending delayed tube reveal, so a
        // repeated press restarts the sequence instead of revealing the tube twice.
        LeanTween.cancel(gameObject);
        PlayMantleAudio();
        FennoLin();
    }

    private void FennoLin() {
        if (!doorParent) {
            return;
        }

        // Cancel existing tweens on the parent to prevent stuttering
        LeanTween.cancel(doorParent.gameObject);

        // Keeps the current X and Y and swaps in only the open Z, so the tween turns the door
        // about one axis.
        Vector3 openRotation = doorParent.localEulerAngles;
        openRotation.z = fennoLinZRotation;

        // Snap to closed rotation instantly
        doorParent.localEulerAngles = new Vector3(
            doorParent.localEulerAngles.x,
            doorParent.localEulerAngles.y,
            closedDoorZRotation
        );

        // Tween door open
        LeanTween.rotateLocal(doorParent.gameObject, openRotation, doorOpenDuration)
                 .setEase(doorEase);

        // Delay before steel tube reveal
        float steelTubeDelay = Random.Range(minSteelTubeDelay, maxSteelTubeDelay);
        // The delayed call is tied to this object, not the door, which is why the cancel at the
        // start of the public method can stop it.
        LeanTween.delayedCall(gameObject, steelTubeDelay, RevealSteelTube);
    }

    private void RevealSteelTube() {
        if (!steelTubeObj) {
            return;
        }

        // Falls back to the tube's own transform and keeps it for later reveals; the tween below
        // always targets that same transform.
        if (!steelTubeTransform) {
            // Fallback: use the steel tube's own transform
            steelTubeTransform = steelTubeObj.transform;
        }

        // Cancel existing tweens on the steel tube
        LeanTween.cancel(steelTubeTransform.gameObject);

        // Snap to start scale instantly
        steelTubeTransform.localScale = steelTubeStartScale;
        // Activated only after the scale is zeroed, so the tube never shows for a frame at full
        // size.
        steelTubeObj.SetActive(true);

        // Punchy, top-heavy scale-up
        LeanTween.scale(steelTubeTransform.gameObject, steelTubeTargetScale, steelTubeScaleDuration)
                 .setEase(steelTubeEase);
    }
    
    private void PlayMantleAudio() {
        if (!audioSource) {
            return;
        }

        audioSource.Play();
    }
}
