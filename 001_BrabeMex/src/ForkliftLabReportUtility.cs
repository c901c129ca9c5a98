/*
 * Writes a timestamped lab-report entry when the Discover practice quiz hint turns on.
 */
using UnityEngine;

public class ForkliftLabReportUtility : MonoBehaviour
{
    public void PlayerShowedHint(bool hintActive)
    {
        if (!hintActive)
            return;

        LabReport.Instance.AddWithTimeStamp(
            "Player used a hint while taking the Discover practice quiz."
        );
    }
}
