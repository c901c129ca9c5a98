/*
 * Checks the timeline placement activity: counting place points whose correct flag is set and,
 * when exactly eight are correct, hiding the initial UI, showing both completion UIs and recording
 * completion for IsActivityCompleted.
 */
using UnityEngine;

public class WatergateTimelineTracker : MonoBehaviour
{
    [SerializeField] GrabbableTracker[] placePoints;

    [SerializeField] GameObject CompleteUI;
    [SerializeField] GameObject ExperienceCompleteUI;

    [SerializeField] GameObject InitialUI;

    [SerializeField] WatergateTapesTrigger watergateTrigger;

    private bool activityCompleted = false;

    public void CheckAllPlacepoints()
    {
        int correctCount = 0;
        foreach(GrabbableTracker placePoint in placePoints)
        {
            if(placePoint.correct){
                correctCount += 1;
            }
        }
        // The test is for exactly eight, so the array needs at least eight points.
        if(correctCount == 8){
            InitialUI.SetActive(false);
            CompleteUI.SetActive(true);
            activityCompleted = true;
            ExperienceCompleteUI.SetActive(true);
        }

    }

    public bool IsActivityCompleted(){
        return activityCompleted;
    }

}
