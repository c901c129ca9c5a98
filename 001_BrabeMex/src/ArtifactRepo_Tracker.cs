/*
 * Maps the name of a found artifact to the next step of the video sequence. Each of eight figures
 * has two artifacts. Finding the first plays that figure's clip 1 on the video manager and shows
 * its question panel. Finding the second plays clip 2 and re-enables the
 * HistoricalFigures_ButtonTracker button, so the next figure's intro can be started. The last
 * artifact plays the final clip and leaves the button off.
 */
using UnityEngine;

public class ArtifactRepo_Tracker : MonoBehaviour
{
    [SerializeField] private Stride_SocialMovements_VideoManager videoManager; 
    [SerializeField] private HistoricalFigures_ButtonTracker buttonTracker;
    [SerializeField] private GameObject[] Questions;

    /// <summary>
    /// Names are compared exactly and case-sensitively, and a name that matches no branch does
    /// nothing. Questions needs at least eight entries, indexed 0 to 7 in figure order.
    /// </summary>
    public void ArtifactFound(string artifact)
    {
        if(artifact == "Arm Band")
        {
            videoManager.PlayMaryTinkerVideo(1);
            Questions[0].SetActive(true);
        }

        // The second artifact of each figure re-enables the intro button, which stays disabled
        // after each press until this call.
        if(artifact == "Newscover")
        {
            videoManager.PlayMaryTinkerVideo(2);
            buttonTracker.EnableButton();
        }

        if(artifact == "Gavel")
        {
            videoManager.PlayThurgoodMarshallVideo(1);
            Questions[1].SetActive(true);
        }

        if(artifact == "Elizabeth Eckford Artifact")
        {
            videoManager.PlayThurgoodMarshallVideo(2);
            buttonTracker.EnableButton();
        }

        if(artifact == "Speech")
        {
            videoManager.PlayMalcolmVideo(1);
            Questions[2].SetActive(true);
        }

        if(artifact == "Black Panther")
        {
            videoManager.PlayMalcolmVideo(2);
            buttonTracker.EnableButton();
        }

        if(artifact == "Microphone")
        {
            videoManager.PlayMLKVideo(1);
            Questions[3].SetActive(true);
        }

        if(artifact == "SNCC Button")
        {
            videoManager.PlayMLKVideo(2);
            buttonTracker.EnableButton();
        }

        if(artifact == "Bus")
        {
            videoManager.PlayParksVideo(1);
            Questions[4].SetActive(true);
        }

         if(artifact == "Civil Rights Act")
        {
            videoManager.PlayParksVideo(2);
            buttonTracker.EnableButton();
        }

        if(artifact == "United Farm Workers Flag")
        {
            videoManager.PlayChavezVideo(1);
            Questions[5].SetActive(true);
        }

        if(artifact == "Latino Population")
        {
            videoManager.PlayChavezVideo(2);
            buttonTracker.EnableButton();
        }

        if(artifact == "Womens Rights Poster")
        {
            videoManager.PlayGriffithsVideo(1);
            Questions[6].SetActive(true);
        }

        if(artifact == "Equal Pay Act")
        {
            videoManager.PlayGriffithsVideo(2);
            buttonTracker.EnableButton();
        }

        if(artifact == "Arrowhead")
        {
            videoManager.PlayBanksVideo(1);
            Questions[7].SetActive(true);
        }

        // This branch only plays the last figure's clip 2, whose handler turns on the teleporter
        // and the completion UI.
        if(artifact == "Sioux Pot")
        {
            videoManager.PlayBanksVideo(2);
        }
    }
}
