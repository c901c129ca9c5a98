/*
 * Shows a hidden question once its audio has played, judging playback from the player's buttons:
 * the pause button appearing marks the start, and the play button returning while pause is hidden
 * marks the end.
 */
using UnityEngine;
using UnityEngine.UI;

public class JapaneseAudioTrigger : MonoBehaviour
{
    [SerializeField] private GameObject japaneseQuestion;
    [SerializeField] private AudioSource audioSource;

    [Header("Audio Player UI")]
    [SerializeField] private GameObject playButton;
    [SerializeField] private GameObject pauseButton;

    private bool hasStarted;
    private bool hasTriggered;

    void Start()
    {
        if (japaneseQuestion != null)
        {
            japaneseQuestion.SetActive(false);
        }
    }

    void Update()
    {
        // After triggering, nothing more is checked until ResetTrigger clears the flags.
        if (hasTriggered || audioSource == null || audioSource.clip == null)
        {
            return;
        }

        // Without this start flag, the initial state with only the play button showing would
        // trigger immediately.
        if (!hasStarted && pauseButton.activeSelf)
        {
            hasStarted = true;
        }

        if (hasStarted && playButton.activeSelf && !pauseButton.activeSelf)
        {
            hasTriggered = true;

            if (japaneseQuestion != null)
            {
                japaneseQuestion.SetActive(true);
            }

            Debug.Log("Japanese question activated after audio completed.");
        }
    }

    /// <summary>
    /// Rearms detection and hides the question again.
    /// </summary>
    public void ResetTrigger()
    {
        hasStarted = false;
        hasTriggered = false;

        if (japaneseQuestion != null)
        {
            japaneseQuestion.SetActive(false);
        }
    }
}
