/*
 * Logs to the lab report how many of the part-one tool flags are set; for example, 3 of 5 gives "
 * 5.1: 3/5 tools cleaned".
 */
using UnityEngine;

public class CarpentryLesson5Report : MonoBehaviour
{
    [SerializeField] private MonoFlag[] toolsCleanedPart1;

    public void OnWrenchCleanPart1()
    {
        int cleansLeft = 0;
        foreach (MonoFlag flag in toolsCleanedPart1)
        {
            if (flag.Get()) cleansLeft++;
        }
        LabReport.Instance.AddWithTimeStamp($" 5.1: {cleansLeft}/{toolsCleanedPart1.Length} tools cleaned");
    }
}
