/*
 * Steps through eight intro videos, one per button press, as buttonStep goes from 0 to 8. After
 * each press the button stays disabled until EnableButton is called. ArtifactRepo_Tracker calls it
 * when a figure's second artifact is found.
 */
using UnityEngine;
using ExitGames.Client.Photon;

public class HistoricalFigures_ButtonTracker : MonoBehaviour
{
    [SerializeField] private Stride_SocialMovements_VideoManager videoManager; 
    int buttonStep;
    private bool buttonEnabled = true;

    /// <summary>
    /// DisableButton runs inside each branch before the next if is tested, so one press advances
    /// only one step. Without it, a single press would play every remaining intro. At buttonStep 8
    /// no branch matches, and presses do nothing.
    /// </summary>
    public void ButtonPressed()
    {
        if(buttonStep == 0 && buttonEnabled)
        {
            videoManager.PlayMaryTinkerVideo(0);
            buttonStep = 1;
            DisableButton();
        }

        if(buttonStep == 1 && buttonEnabled)
        {
            videoManager.PlayThurgoodMarshallVideo(0);
            buttonStep = 2;
            DisableButton();
        }

        if(buttonStep == 2 && buttonEnabled)
        {
            videoManager.PlayMalcolmVideo(0);
            buttonStep = 3;
            DisableButton();
        }

        if(buttonStep == 3 && buttonEnabled)
        {
            videoManager.PlayMLKVideo(0);
            buttonStep = 4;
            DisableButton();
        }

        if(buttonStep == 4 && buttonEnabled)
        {
            videoManager.PlayParksVideo(0);
            buttonStep = 5;
            DisableButton();
        }

        if(buttonStep == 5 && buttonEnabled)
        {
            videoManager.PlayChavezVideo(0);
            buttonStep = 6;
            DisableButton();
        }

        if(buttonStep == 6 && buttonEnabled)
        {
            videoManager.PlayGriffithsVideo(0);
            buttonStep = 7;
            DisableButton();
        }

        if(buttonStep == 7 && buttonEnabled)
        {
            videoManager.PlayBanksVideo(0);
            buttonStep = 8;
            DisableButton();
        }
    }

    public void DisableButton()
    {
        buttonEnabled = false;
    }

    public void EnableButton()
    {
        buttonEnabled = true;
    }
}
