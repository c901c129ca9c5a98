/*
 * Records whether the tutorial has been seen in the settings singleton and saves immediately, so
 * the choice persists.
 */
using UnityEngine;
using BrabeMex.Startup;

public class TutorialPlayerPrefToggle : MonoBehaviour
{
    public void ToggleTutorialCompletion(bool done)
    {
        VXRSettingsManager.Instance.AlreadySeenTutorial = done;
        VXRSettingsManager.Instance.SaveSettings();
    }
}
