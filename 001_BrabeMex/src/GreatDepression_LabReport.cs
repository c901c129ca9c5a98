/*
 * Writes timestamped entries for the Great Depression module to the shared LabReport instance, so
 * scene events and answer buttons can each call one small method. Question methods log the prompt
 * first and then, for answers 1 to 4, the matching lettered choice.
 */
using UnityEngine;

public class GreatDepression_LabReport : MonoBehaviour
{
    public void ModuleStarted()
    {
        LabReport.Instance.AddWithTimeStamp("The Great Depression module has started.");
    }

    public void Video1Started()
    {
        LabReport.Instance.AddWithTimeStamp("Video 1 has started.");
    }

    public void Video1Ended()
    {
        LabReport.Instance.AddWithTimeStamp("Video 1 has ended.");
    }

    /// <summary>
    /// The year is appended as given; Teleport("1929") logs "Student has teleported to year 1929".
    /// </summary>
    public void Teleport(string year)
    {
        LabReport.Instance.AddWithTimeStamp("Student has teleported to year " + year);
    }

    public void Video2Started()
    {
        LabReport.Instance.AddWithTimeStamp("Video 2 has started.");
    }

    public void Video2Ended()
    {
        LabReport.Instance.AddWithTimeStamp("Video 2 has ended.");
    }

    /// <summary>
    /// Only the prompt is logged here; this method takes no answer argument, so no answer line
    /// follows it.
    /// </summary>
    public void SubmitQuestion1()
    {
        LabReport.Instance.AddWithTimeStamp("Question: Why did the stock market crash in 1929?");
    }

    public void SubmitQuestion2(int answer)
    {
        LabReport.Instance.AddWithTimeStamp("Question: Which New Deal program provided electricity to southern states and still exists today?");
        // Answers 1 to 4 map to choices A to D; any other value matches no case, leaving the
        // prompt logged with no answer line after it.
        switch (answer)
        {
            case 1:
                LabReport.Instance.AddWithTimeStamp("Student Answered: A. Tennessee Valley Athority");
                break;
            case 2:
                LabReport.Instance.AddWithTimeStamp("Student Answered: B. Works Progress Administration");
                break;
            case 3:
                LabReport.Instance.AddWithTimeStamp("Student Answered: C. Civilian Conservation Corps");
                break;
            case 4:
                LabReport.Instance.AddWithTimeStamp("Student Answered: D. Homeowners Loan Corporation");
                break;
        }
    }

    /// <summary>
    /// Same pattern as SubmitQuestion2: the prompt is logged first, then answer 2, for example,
    /// logs choice B; out-of-range answers add nothing.
    /// </summary>
    public void SubmitQuestion3(int answer)
    {
        LabReport.Instance.AddWithTimeStamp("Question: Why did Roosevelt win over Hoover in the 1932 presidential election?");
        switch (answer)
        {

            case 1:
                LabReport.Instance.AddWithTimeStamp("Student Answered: A. People felt Hoover wasn't doing enough.");
                break;
            case 2:
                LabReport.Instance.AddWithTimeStamp("Student Answered: B. People felt bad for Roosevelt since he had polio.");
                break;
            case 3:
                LabReport.Instance.AddWithTimeStamp("Student Answered: C. The economy was starting to recover.");
                break;
            case 4:
                LabReport.Instance.AddWithTimeStamp("Student Answered: D. People were worried about the U.S. entering WW2.");
                break;
        }
    }

    /// <summary>
    /// Records a preference rather than a graded answer, so none of the four choices is marked
    /// right or wrong in the log.
    /// </summary>
    public void SubmitQuestion4(int answer)
    {
        LabReport.Instance.AddWithTimeStamp("Question: Inside this experience, do you prefer learning about history from:");

        switch (answer)
        {
            case 1:
                LabReport.Instance.AddWithTimeStamp("Student Answered: A. Video content");
                break;
            case 2:
                LabReport.Instance.AddWithTimeStamp("Student Answered: B. Audio Explanation");
                break;
            case 3:
                LabReport.Instance.AddWithTimeStamp("Student Answered: C. Text on the screen");
                break;
            case 4:
                LabReport.Instance.AddWithTimeStamp("Student Answered: D. Interaction with object");
                break;
        }
    }

    /// <summary>
    /// Call this last so the report closes with the module's end after all question and teleport
    /// entries.
    /// </summary>
    public void ModuleEnded()
    {
        LabReport.Instance.AddWithTimeStamp("The Great Depression module has ended.");
    }
}
