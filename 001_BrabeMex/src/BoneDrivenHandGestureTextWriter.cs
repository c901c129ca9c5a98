/*
 * Mirrors the state of one bone driven gesture event onto TextMeshPro labels and renderer colors
 * for debugging. Each frame, Update pulls the current runtime data from the event and writes
 * formatted numbers and state strings into whichever text fields are assigned. It also tints the
 * listed renderers by how close the current difference is to the allowed maximum. Separately, the
 * start and stop events recolor the main difference and state labels green or red, and those two
 * labels keep that color until the next event fires.
 */
using Autohand;
using TMPro;
using UnityEngine;

/// <summary>
/// Updates TextMeshPro debug views and renderer colors for bone driven hand gestures.
/// </summary>
public class BoneDrivenHandGestureTextWriter : MonoBehaviour
{
    /// <summary>
    /// The gesture event is the single data source; every field below may be left unassigned and is
    /// then skipped.
    /// </summary>
    [Header("References")]
    [SerializeField] BoneDrivenHandGestureEvent boneGestureEvent;

    [Header("Main Debug Text")]
    [SerializeField] TextMeshPro currentGestureDifferenceText;
    [SerializeField] TextMeshPro requiredGestureDifferenceText;
    [SerializeField] TextMeshPro currentGestureActivationText;
    [SerializeField] TextMeshPro handRotationDifferenceText;
    [SerializeField] TextMeshPro directionAngleDistanceText;
    [SerializeField] TextMeshPro activeHandText;
    [SerializeField] TextMeshPro gestureStateText;

    [Header("Per Finger Debug Text")]
    [SerializeField] TextMeshPro thumbDifferenceText;
    [SerializeField] TextMeshPro indexDifferenceText;
    [SerializeField] TextMeshPro middleDifferenceText;
    [SerializeField] TextMeshPro ringDifferenceText;
    [SerializeField] TextMeshPro pinkyDifferenceText;

    [Header("Visual Feedback")]
    [SerializeField] Renderer[] colorMaterials;
    [SerializeField] Gradient colorGradient;
    [SerializeField] string materialColorName = "_Color";

    #region Unity Functions

    /// <summary>
    /// Listeners are attached here and removed in OnDisable with the same method references, so
    /// toggling the component does not stack duplicate callbacks.
    /// </summary>
    void OnEnable()
    {
        if (boneGestureEvent == null)
        {
            return;
        }

        if (boneGestureEvent.OnGestureStartEvent != null)
        {
            boneGestureEvent.OnGestureStartEvent.AddListener(OnGestureStart);
        }

        if (boneGestureEvent.OnGestureStopEvent != null)
        {
            boneGestureEvent.OnGestureStopEvent.AddListener(OnGestureStop);
        }
    }

    void OnDisable()
    {
        if (boneGestureEvent == null)
        {
            return;
        }

        if (boneGestureEvent.OnGestureStartEvent != null)
        {
            boneGestureEvent.OnGestureStartEvent.RemoveListener(OnGestureStart);
        }

        if (boneGestureEvent.OnGestureStopEvent != null)
        {
            boneGestureEvent.OnGestureStopEvent.RemoveListener(OnGestureStop);
        }
    }

    void Update()
    {
        if (boneGestureEvent == null)
        {
            return;
        }

        // When the event has no runtime data yet, nothing is written, so labels and colors keep
        // whatever they last showed.
        BoneGestureRuntimeData gestureData = boneGestureEvent.GetCurrentGestureData();
        if (gestureData == null)
        {
            return;
        }

        Hand trackedHand = GetTrackedHand();

        float currentDifference = gestureData.currentGestureDifference;
        // The threshold is read from the event every frame, so the required label and the color
        // scale follow any runtime change to it.
        float requiredDifference = boneGestureEvent.maximumAllowedDifference;
        float currentActivation = boneGestureEvent.GetCurrentGestureActivationAmount();

        if (currentGestureDifferenceText != null)
        {
            currentGestureDifferenceText.text = currentDifference.ToString("F3");
        }

        if (requiredGestureDifferenceText != null)
        {
            requiredGestureDifferenceText.text = requiredDifference.ToString("F3");
        }

        if (currentGestureActivationText != null)
        {
            currentGestureActivationText.text = currentActivation.ToString("F3");
        }

        if (handRotationDifferenceText != null)
        {
            // Shows the overall orientation difference on the first line and the right, up and
            // forward axis differences on the second, each to three decimals.
            handRotationDifferenceText.text =
                $"O:{gestureData.currentHandOrientationDifference:F3}\n" +
                $"R:{gestureData.currentHandRightAxisDifference:F3} " +
                $"U:{gestureData.currentHandUpAxisDifference:F3} " +
                $"F:{gestureData.currentHandForwardAxisDifference:F3}";
        }

        if (directionAngleDistanceText != null)
        {
            directionAngleDistanceText.text = gestureData.validDirectionAngleDistance.ToString("F2");
        }

        if (activeHandText != null)
        {
            if (trackedHand == null)
            {
                activeHandText.text = "None";
            }
            else
            {
                activeHandText.text = trackedHand.left ? "Left" : "Right";
            }
        }

        if (gestureStateText != null)
        {
            gestureStateText.text = gestureData.currentActivatedPoseState ? "ACTIVE" : "INACTIVE";
        }

        // Each call is independent; a missing label or a short fingerDifference array only leaves
        // that finger's label untouched.
        SetFingerText(indexDifferenceText, gestureData, FingerEnum.index);
        SetFingerText(middleDifferenceText, gestureData, FingerEnum.middle);
        SetFingerText(ringDifferenceText, gestureData, FingerEnum.ring);
        SetFingerText(pinkyDifferenceText, gestureData, FingerEnum.pinky);
        SetFingerText(thumbDifferenceText, gestureData, FingerEnum.thumb);

        UpdateRendererColors(currentDifference, requiredDifference);
    }

    #endregion

    #region Event Methods

    /// <summary>
    /// Both handlers ignore their hand and data arguments; only the transition itself sets the
    /// label color.
    /// </summary>
    private void OnGestureStart(Hand hand, BoneGestureRuntimeData data)
    {
        SetPrimaryTextColor(Color.green);
    }

    private void OnGestureStop(Hand hand, BoneGestureRuntimeData data)
    {
        SetPrimaryTextColor(Color.red);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Returns null when the event has no tracking manager, which Update displays as "None".
    /// </summary>
    private Hand GetTrackedHand()
    {
        HandGestureTrackingManager trackingManager = boneGestureEvent.trackingManager;
        if (trackingManager == null)
        {
            return null;
        }

        return trackingManager.Hand;
    }

    private void SetFingerText(TextMeshPro textField, BoneGestureRuntimeData gestureData, FingerEnum fingerType)
    {
        if (textField == null || gestureData == null || gestureData.fingerDifference == null)
        {
            return;
        }

        int index = GetFingerDifferenceIndex(fingerType);
        if (index < 0 || index >= gestureData.fingerDifference.Length)
        {
            return;
        }

        textField.text = gestureData.fingerDifference[index].ToString("F3");
    }

    /// <summary>
    /// Maps a finger to its slot in fingerDifference, ordered index, middle, ring, pinky, thumb;
    /// any other value gives -1 so SetFingerText skips it.
    /// </summary>
    private int GetFingerDifferenceIndex(FingerEnum fingerType)
    {
        switch (fingerType)
        {
            case FingerEnum.index: return 0;
            case FingerEnum.middle: return 1;
            case FingerEnum.ring: return 2;
            case FingerEnum.pinky: return 3;
            case FingerEnum.thumb: return 4;
            default: return -1;
        }
    }

    /// <summary>
    /// Turns the difference into a 0..1 gradient position where 1 means no difference and 0 means
    /// at or beyond the allowed maximum. Example: current 0.02 with required 0.08 gives 1 - 0.25 =
    /// 0.75; current 0.1 gives -0.25, clamped to 0.
    /// </summary>
    private void UpdateRendererColors(float currentDifference, float requiredDifference)
    {
        if (colorMaterials == null || colorGradient == null)
        {
            return;
        }

        float normalizedDifference;

        // A near-zero threshold would make the division explode, so the position snaps to 1 only
        // for a zero or negative difference and to 0 otherwise.
        if (requiredDifference <= 0.0001f)
        {
            normalizedDifference = currentDifference <= 0f ? 1f : 0f;
        }
        else
        {
            normalizedDifference = Mathf.Clamp01(1f - (currentDifference / requiredDifference));
        }

        Color color = colorGradient.Evaluate(normalizedDifference);

        for (int i = 0; i < colorMaterials.Length; i++)
        {
            Renderer rendererAtIndex = colorMaterials[i];
            if (rendererAtIndex == null)
            {
                continue;
            }

            // Renderer.material returns this renderer's own material instance, so the tint does
            // not change a shared material asset used by other renderers.
            Material material = rendererAtIndex.material;
            if (material == null)
            {
                continue;
            }

            if (material.HasProperty(materialColorName))
            {
                material.SetColor(materialColorName, color);
            }
        }
    }

    private void SetPrimaryTextColor(Color color)
    {
        if (currentGestureDifferenceText != null)
        {
            currentGestureDifferenceText.color = color;
        }

        if (gestureStateText != null)
        {
            gestureStateText.color = color;
        }
    }

    #endregion
}
