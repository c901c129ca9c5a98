/*
 * Handles the first grab reported to this instance by starting audio through the audio player
 * manager. For the names Earth, Bust, Bird or Crystal, it also marks that item found and crossed
 * out in the notebook.
 */
using UnityEngine;

public class GrabbableAudioManager : MonoBehaviour
{
    [SerializeField] private AudioPlayerManager audioManager;
    [SerializeField] private NotebookTracker notebookTracker;
    private bool activated;

    /// <summary>
    /// The activated flag is set whatever the name, so an unmatched name still uses up this
    /// instance's one activation.
    /// </summary>
    public void ActivateAudio(string grabbable)
    {
        if(!activated)
        {
            audioManager.HandleOpenAudio();
            audioManager.PlayAudioInternal();

            if (grabbable == "Earth")
            {
                notebookTracker.FoundEarth();
                notebookTracker.CrossOutEarth();
            }
                
            if(grabbable == "Bust")
            {
                notebookTracker.FoundBust();
                notebookTracker.CrossOutBust();
            }

            if(grabbable == "Bird")
            {
                notebookTracker.FoundBird();
                notebookTracker.CrossOutBird();
            }

            if (grabbable == "Crystal")
            {
                notebookTracker.FoundCrystal();
                notebookTracker.CrossOutCrystal();
            }

            activated = true;
        }
    }
}
