/*
 * Writes a timestamped lesson 4 pegboard result to the shared lab report. Each flag's place point
 * is checked for a placed object: filled spots are graded with the flag's value and empty ones are
 * listed as empty. A score line and a pass or fail line follow.
 */
using Autohand;
using UnityEngine;

public class CarpentryLabReport : MonoBehaviour
{
    [SerializeField] private MonoFlag[] lesson4Flags;
    /// <summary>
    /// Counts submissions over this component's lifetime; the pre-increment numbers the first
    /// attempt 1.
    /// </summary>
    private int attempts = 0;

    public void ReportLesson4Submission()
    {
        LabReport.Instance.AddWithTimeStamp($"Lesson 4 Submission Attempt #{++attempts}:");
        int noOfCorrectlyPlaced = 0;
        int noOfPlinkAndRust = 0;
        foreach (MonoFlag flag in lesson4Flags)
        {
            string lineMessage = "";
            Grabbable plinkAndRust = flag.GetComponent<PlacePoint>().GetPlacedObject();
            // Drops the last six characters of the flag's object name, so each name needs at least
            // six characters.
            lineMessage += "\t " + flag.name.Substring(0, flag.name.Length - 6) + " pegboard spot";
            Debug.Log(plinkAndRust);
            if (plinkAndRust == null)
            {
                lineMessage += " is empty\n";
            }
            else
            {
                lineMessage += " contains " + plinkAndRust.name + ", ";
                noOfPlinkAndRust++;
                bool isCorrectlyPlaced = flag.Get();
                if (isCorrectlyPlaced) noOfCorrectlyPlaced++;
                lineMessage += isCorrectlyPlaced ? "correct!" : "incorrect!";
            }
            LabReport.Instance.AddWithTimeStamp(lineMessage);
        }
        
        LabReport.Instance.AddWithTimeStamp($"{noOfCorrectlyPlaced}/{noOfPlinkAndRust}, {lesson4Flags.Length - noOfPlinkAndRust} spots left empty");
        
        // Passing needs every spot filled and correct: with 5 spots, 4 filled and all 4 correct,
        // the score reads 4/4 with 1 left empty, and the result is still a fail.
        if (noOfCorrectlyPlaced == lesson4Flags.Length)
        {
            LabReport.Instance.AddWithTimeStamp("Result: passed!");
        }
        else
        {
            LabReport.Instance.AddWithTimeStamp("Result: failed.");
        }
    }
    
}
