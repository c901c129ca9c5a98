using UnityEngine;
using UnityEngine.UI;
namespace AIPlayer
{
    /// <summary>
    /// Pause bubble. Its Continue button resumes the lesson and hides the bubble.
    /// </summary>
    public class LessonPauseNode : MonoBehaviour
    {
        public Button resumeButton;

        // Add the button callback listener
        void Awake()
        {
            resumeButton.onClick.AddListener(OnResumeButtonClicked);
        }

        // On "Continue" for a pause node, we resume the lesson and deactivate the bubble
        void OnResumeButtonClicked()
        {
            LessonManager.Instance.ResumeLesson(internalResume: true, pauseEventResume: true);
            gameObject.SetActive(false);
        }
    }
}
