/*
 * Counts cut stitches and advances a lesson step once 17 of the listed stitches report hasBeenCut.
 * The trigger records which stitch is in reach, and StitchCut cuts it and then recounts.
 */
using UnityEngine;

public class CutStitch : MonoBehaviour
{
    [SerializeField] private LessonSystem lessonSystem;
    [SerializeField] private Stitch[] stitches;
    [SerializeField] private int StepTriggerId;
    private int cutCounter = 0;
    /// <summary>
    /// Holds the most recent collider named Stitch. It is not cleared on exit, so StitchCut acts on
    /// it until another stitch replaces it.
    /// </summary>
    private Collider stitch;

    private void OnTriggerEnter(Collider other)
    {
        if (other.name == "Stitch")
        {
            stitch = other;
        }
    }

    public void StitchCut()
    {
        if (stitch != null)
        {
            stitch.GetComponent<Stitch>().CutStitch();
            CheckStitches();
        }

    }

    private void IncrementStep()
    {
        lessonSystem.IncrementLessonStep(StepTriggerId);
    }


    /// <summary>
    /// Recounting from zero means cutting the same stitch twice cannot inflate the total. The step
    /// is requested on each call that finds exactly 17 cut.
    /// </summary>
    private void CheckStitches()
    {
        cutCounter = 0;
        foreach (Stitch stitch in stitches)
        {
            if (stitch.hasBeenCut)
            {
                cutCounter++;
            }
        }
        if (cutCounter == 17)
        {
            IncrementStep();
        }
    }
}
