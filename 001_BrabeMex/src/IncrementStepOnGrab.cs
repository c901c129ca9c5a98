/*
 * When grabbed, this requests a lesson step. If the request succeeds, it shows the stitch UI and
 * hides its own object.
 */
using UnityEngine;

public class IncrementStepOnGrab : MonoBehaviour
{
    [SerializeField]
    LessonSystem lessonSystem;
    [SerializeField]
    int stepTriggerID;
    [SerializeField]
    GameObject stitchUI;
    public void OnGrab()
    {
        // The UI swap happens only when IncrementLessonStep returns true.
        if (lessonSystem.IncrementLessonStep(stepTriggerID))
        {
            stitchUI.SetActive(true);
            gameObject.SetActive(false);
        }
    }
}
