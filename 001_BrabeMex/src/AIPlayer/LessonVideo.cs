/*
 * Plays one lesson video on its canvas and hands control back to the lesson. SetVideo either
 * stores the URL or puts the card into its error state. StartVideo plays the video, or only shows
 * the continue button when errored. ResumeLesson resumes the lesson, hides the card and switches
 * the tablet carousel to index 0.
 */
using UnityEngine;
using UnityEngine.Video;
using TMPro;

namespace AIPlayer
{
    public class LessonVideo : MonoBehaviour
    {
        public GameObject videoCanvas;
        public VideoPlayer video;

        public GameObject continueButton;
        public GameObject errorGroup;
        bool errored;
        public TextMeshProUGUI errorText;

        public int nodeIndex;
        
        bool videoViewedReported;

        // Sets the video clip and variables for knowing if the asset was downloaded and parsed correctly
        public void SetVideo(string videoURL, bool _errored = false, int nodeIndex = 0)
        {
            this.nodeIndex = nodeIndex;
            errored = _errored;
            // On error the URL is never assigned, and the continue button is shown so the player
            // can still move on.
            if (errored)
            {
                Debug.LogError("Failed to set video.");
                errorGroup.SetActive(true);
                continueButton.SetActive(true);
            }
            else
            {
                video.url = videoURL;
            }
        }

        // Sets the error text, used to communicate error cases (like a mis-formatted video)
        public void SetErrorText(string text)
        {
            errorText.text = text;
        }

        void OnDisable()
        {
            // Stopping on disable keeps a hidden card from playing on.
            video.Stop();
        }
        public void StartVideo()
        {
            if (!errored)
            {
                videoCanvas.SetActive(true);
                video.Play();
                continueButton.SetActive(false);
            }
            else
            {
                continueButton.SetActive(true);
            }
        }

        public void ResumeLesson()
        {
            LessonManager.Instance.ResumeLesson(internalResume: true, pauseEventResume: true);
            videoCanvas.SetActive(false);
            gameObject.SetActive(false);
            
            LessonTabletManager.Instance.SwitchActiveCarousel(0);
        }
    }
}
