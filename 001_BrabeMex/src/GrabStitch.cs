/*
 * Marks stitches as collected and advances a lesson step once 17 of the listed stitches report
 * hasBeenCollected. The trigger remembers the stitch in reach, StitchGrab collects it and
 * recounts, and ActivateColliders enables every stitch's collider.
 */
using UnityEngine;
using static Autohand.Grabbable;

public class GrabStitch : MonoBehaviour
{
    [SerializeField] private LessonSystem lessonSystem;
    [SerializeField] private Stitch[] stitches;
    [SerializeField] private int StepTriggerId;
    private int grabCounter = 0;
    /// <summary>
    /// Only the most recent collider named Stitch is kept, and leaving the trigger does not clear
    /// it.
    /// </summary>
    private Collider stitch;

    private void OnTriggerEnter(Collider other)
    {
        if (other.name == "Stitch")
        {
            stitch = other;
        }
    }

    public void StitchGrab()
    {
        if (stitch != null)
        {
            stitch.GetComponent<Stitch>().CollectStitch();
            CheckStitches();
        }

    }

    private void IncrementStep()
    {
        lessonSystem.IncrementLessonStep(StepTriggerId);
    }


    /// <summary>
    /// Recounting from zero stops repeated grabs of one stitch from counting twice. The step is
    /// requested on each call that finds exactly 17 collected.
    /// </summary>
    private void CheckStitches()
    {
        grabCounter = 0;
        foreach (Stitch stitch in stitches)
        {
            if (stitch.hasBeenCollected)
            {
                grabCounter++;
            }
        }
        if (grabCounter == 17)
        {
            IncrementStep();
        }
    }

    public void ActivateColliders()
    {
        foreach (Stitch stitch in stitches)
        {
            stitch.EnableCollider();
        }
    }
}
