/*
 * Drives a ceiling camera that switches on once its place point is filled with enough voltage.
 * Turning it on records the step in the lab report, completes objective 0, and starts two
 * coroutines: one sweeps the pivot's yaw back and forth between the limits with random pauses and
 * a looping servo sound, the other pulses the recording dot's alpha. Both loops run while
 * isCameraOn is set, and ResetCameraRuntimeState stops them, silences the audio, parks the yaw at
 * minYaw and hides the dot.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;

public class LVECamera : MonoBehaviour {
    [Header("References")]
    [SerializeField] private LVEUI ui;
    [SerializeField] private SpriteRenderer redDotSprite;
    [SerializeField] private Transform pivot;
    [SerializeField] private AudioSource cameraServoMoveLoopSound;
    [SerializeField] private AudioSource startupBeep;
    
    [Header("Voltage")]
    [SerializeField] private float requiredVoltage = 48;

    [SerializeField] private VoltageCarrier voltageCarrier;
    [SerializeField] private PlacePointNetworked placePoint;

    [Header("Camera Movement")]
    [SerializeField] private float minYaw = -86;
    [SerializeField] private float maxYaw = 86;
    [SerializeField] private float rotateSpeedDegreesPerSecond = 18;
    [SerializeField] private float minPauseTime = 0.75f;
    [SerializeField] private float maxPauseTime = 2.25f;

    [Header("Recording Dot")]
    [SerializeField] private float redDotFadeDuration = 0.5f;
    [SerializeField] private float redDotMinAlpha = 0.25f;
    [SerializeField] private float redDotMaxAlpha = 1f;
    [SerializeField] private float redDotHoldTime = 0.35f;

    private Coroutine movementRoutine;
    private Coroutine redDotRoutine;

    private bool isCameraOn;

    private void Awake() {
        SetRedDotAlpha(0);

        if (redDotSprite != null) {
            redDotSprite.gameObject.SetActive(false);
        }

        if (cameraServoMoveLoopSound != null) {
            cameraServoMoveLoopSound.loop = true;
        }
    }

    public void HandlePlacePointPlaced() {
        if (voltageCarrier == null) {
            Debug.LogWarning("LVECamera has no VoltageCarrier assigned.", this);
            return;
        }

        // The camera only starts when the carrier reaches the threshold, 48 by default; lower
        // voltages leave it off with no message.
        if (voltageCarrier.CurrentVoltage >= requiredVoltage) {
            TurnCameraOn();
        }
    }

    [Button]
    public void TurnCameraOn() {
        LabReport.Instance.AddWithTimeStamp("Student fixed the POE camera.");
        VXRLModuleCompletion.CompleteObjective(0);

        // Resetting first stops any coroutines from an earlier start, so a second call does not
        // leave two sweeps fighting over the pivot.
        ResetCameraRuntimeState();

        if (placePoint.placedObject) {
            placePoint.placedObject.handType = Autohand.HandType.none;
        }

        // Must be set before the coroutines start, because both loop on this flag and would end at
        // once if it were false.
        isCameraOn = true;

        if (startupBeep != null) {
            startupBeep.Stop();
            startupBeep.time = 0;
            startupBeep.Play();
        }

        if (redDotSprite != null) {
            redDotSprite.gameObject.SetActive(true);
        }

        movementRoutine = StartCoroutine(RotateCameraRoutine());
        redDotRoutine = StartCoroutine(RedDotPulseRoutine());

        ui.OpenFinalScenarioOneSubEntry();
    }

    [Button]
    public void TurnCameraOff() {
        ResetCameraRuntimeState();
    }

    private void ResetCameraRuntimeState() {
        isCameraOn = false;

        if (movementRoutine != null) {
            StopCoroutine(movementRoutine);
            movementRoutine = null;
        }

        if (redDotRoutine != null) {
            StopCoroutine(redDotRoutine);
            redDotRoutine = null;
        }

        if (cameraServoMoveLoopSound != null) {
            cameraServoMoveLoopSound.Stop();
            cameraServoMoveLoopSound.time = 0;
        }

        if (startupBeep != null) {
            startupBeep.Stop();
            startupBeep.time = 0;
        }

        // Parks the camera at minYaw, which is why the sweep's first target is maxYaw.
        SetLocalYaw(minYaw);

        if (redDotSprite != null) {
            SetRedDotAlpha(0);
            redDotSprite.gameObject.SetActive(false);
        }
    }

    private IEnumerator RotateCameraRoutine() {
        float targetYaw = maxYaw;

        while (isCameraOn) {
            yield return new WaitForSeconds(Random.Range(minPauseTime, maxPauseTime));

            StartServoSound();

            // DeltaAngle gives the shortest signed difference, so the 0.25 degree stop test works
            // across the 180 degree wrap. At the default 18 degrees per second a full sweep from
            // -86 to 86 takes about 9.6 seconds.
            while (isCameraOn && Mathf.Abs(Mathf.DeltaAngle(GetCurrentYaw(), targetYaw)) > 0.25f) {
                float newYaw = Mathf.MoveTowardsAngle(
                    GetCurrentYaw(),
                    targetYaw,
                    rotateSpeedDegreesPerSecond * Time.deltaTime
                );

                SetLocalYaw(newYaw);

                yield return null;
            }

            StopServoSound();

            // Flips the target after each completed sweep so the camera alternates between the two
            // limits.
            targetYaw = Mathf.Approximately(targetYaw, maxYaw)
                ? minYaw
                : maxYaw;
        }

        StopServoSound();
    }

    private void StartServoSound() {
        if (cameraServoMoveLoopSound == null) {
            return;
        }

        cameraServoMoveLoopSound.loop = true;

        // Only restarts playback when silent, so repeated calls do not restart the loop from the
        // beginning.
        if (!cameraServoMoveLoopSound.isPlaying) {
            cameraServoMoveLoopSound.time = 0;
            cameraServoMoveLoopSound.Play();
        }
    }


    private void StopServoSound() {
        if (cameraServoMoveLoopSound == null) {
            return;
        }

        cameraServoMoveLoopSound.Stop();
        cameraServoMoveLoopSound.time = 0;
    }

    /// <summary>
    /// One cycle is fade up, hold, fade down, hold; with the defaults it lasts 0.5 + 0.35 + 0.5 +
    /// 0.35 = 1.7 seconds.
    /// </summary>
    private IEnumerator RedDotPulseRoutine() {
        while (isCameraOn) {
            yield return FadeRedDot(redDotMinAlpha, redDotMaxAlpha);
            yield return new WaitForSeconds(redDotHoldTime);

            yield return FadeRedDot(redDotMaxAlpha, redDotMinAlpha);
            yield return new WaitForSeconds(redDotHoldTime);
        }
    }

    /// <summary>
    /// Lerp clamps the blend, so overshooting on the last frame is harmless, and the final set
    /// lands exactly on toAlpha. A duration of zero skips the loop and applies toAlpha at once.
    /// </summary>
    private IEnumerator FadeRedDot(float fromAlpha, float toAlpha) {
        float elapsed = 0;

        while (elapsed < redDotFadeDuration) {
            elapsed += Time.deltaTime;

            float blend = elapsed / redDotFadeDuration;
            SetRedDotAlpha(Mathf.Lerp(fromAlpha, toAlpha, blend));

            yield return null;
        }

        SetRedDotAlpha(toAlpha);
    }

    private float GetCurrentYaw() {
        if (pivot == null) {
            return 0;
        }

        // Euler angles come back in the 0 to 360 range, so this maps them to signed values such as
        // 274 becoming -86, matching how minYaw and maxYaw are given.
        return NormalizeAngle(pivot.localEulerAngles.y);
    }

    private void SetLocalYaw(float yaw) {
        if (pivot == null) {
            return;
        }

        Vector3 euler = pivot.localEulerAngles;
        euler.y = yaw;
        pivot.localEulerAngles = euler;
    }

    private void SetRedDotAlpha(float alpha) {
        if (redDotSprite == null) {
            return;
        }

        Color color = redDotSprite.color;
        color.a = alpha;
        redDotSprite.color = color;
    }

    /// <summary>
    /// For inputs from 0 up to 360, results fall between -180 and 180; angles above 180 wrap to
    /// their negative equivalent.
    /// </summary>
    private float NormalizeAngle(float angle) {
        angle %= 360f;

        if (angle > 180f) {
            angle -= 360f;
        }

        return angle;
    }
}
