/*
 * Watches a UI slider and runs a one-shot completion the first time its normalized value reaches
 * the threshold. Completion turns on the teleporter and tells the lab report which video ended.
 * The hasTriggered flag keeps completion from repeating until ResetCompletion clears it.
 * ActivateTeleporter forces completion through the same path.
 */
using UnityEngine;

public class ActivateTeleportUponComplete : MonoBehaviour
{
    // Reference to game object that needs to be activated when complete.
    [SerializeField] private UnityEngine.UI.Slider slider;
    [SerializeField] private GameObject teleporter;
    [SerializeField] private GreatDepression_LabReport labReport;

    [Header("Video ID")]
    [SerializeField] private string videoName = "1";

    [Header("Completion Settings")]
    [SerializeField, Range(0.5f, 1f)] private float completionThreshold = 0.9f;

    bool hasTriggered = false;

    void LateUpdate()
    {
        if (hasTriggered || slider == null) return;

        // normalizedValue maps the slider's range onto 0 to 1, so with the default 0.9 a slider
        // running from 0 to 200 completes at 180.
        if (slider.normalizedValue >= completionThreshold)
        {
            CompleteVideo();
        }
    }

    void CompleteVideo()
    {
        hasTriggered = true;

        if (teleporter != null)
        {
            teleporter.SetActive(true);
        }

        if (labReport != null)
        {
            // Only "1" and "2" notify the lab report; any other videoName still activates the
            // teleporter and logs.
            if (videoName == "1") {
                labReport.Video1Ended();
            } else if (videoName == "2") {
                labReport.Video2Ended();
            }
        }

        Debug.Log("Video " + videoName + " complete. Teleporter activated.");
    }

    public void ResetCompletion()
    {
        hasTriggered = false;
        if (teleporter != null)
        {
            teleporter.SetActive(false);
        }
    }

    public void ActivateTeleporter()
    {
        if (!hasTriggered)
        {
            CompleteVideo();
        }
    }
}
