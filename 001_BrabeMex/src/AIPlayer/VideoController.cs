/*
 * Wraps a VideoPlayer with playback controls: a progress bar and an elapsed/total time label
 * updated every frame, a volume slider with three icons, 10-second skips, restart, jump to end,
 * and play and pause buttons that swap visibility. A continue button appears when the clip reaches
 * its end or is jumped to it. The total length is formatted once, when playback starts, so until
 * then the label shows only the elapsed time.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace AIPlayer
{
    public class VideoController : MonoBehaviour
    {
        public VideoPlayer video;

        [Header("UI References")]
        public Image progressBar;
        public TextMeshProUGUI timeText;
        public Slider volumeSlider;
        public Image volumeImage;
        public Sprite mutedVolume;
        public Sprite lowerVolume;
        public Sprite upperVolume;

        public GameObject continueButton;
        public GameObject playButton;
        public GameObject pauseButton;

        string videoLength = "";

        private void Awake()
        {
            // loopPointReached fires when the clip reaches its end.
            video.loopPointReached += OnVideoEnd;
        }

        private void OnEnable()
        {
            // The length is read on start, when it is known.
            video.started += OnVideoStart;
        }

        private void OnVideoStart(VideoPlayer videoPlayer)
        {
            videoLength = FormatTime((float)video.length);
        }

        private void OnVideoEnd(VideoPlayer videoPlayer)
        {
            if (continueButton != null)
            {
                continueButton.SetActive(true);
            }
        }

        void Update()
        {
            // The frameCount check avoids division by zero before a clip is loaded; frame 150 of
            // 600 fills 0.25.
            if (video.frameCount > 0)
            {
                progressBar.fillAmount = (float)video.frame / (float)video.frameCount;
            }
            timeText.text = FormatTime((float) video.time) + " / " + videoLength;
        }

        /// <summary>
        /// Sets audio track 0 directly. A value of 0 shows the muted icon, values up to 0.6 the
        /// lower icon and values above 0.6 the upper icon.
        /// </summary>
        public void ChangeVolume()
        {
            video.SetDirectAudioVolume(0, volumeSlider.value);

            if (volumeSlider.value == 0f)
            {
                volumeImage.sprite = mutedVolume;
            }
            else if (volumeSlider.value > 0f && volumeSlider.value <= 0.6)
            {
                volumeImage.sprite = lowerVolume;
            }
            else if (volumeSlider.value > 0.6)
            {
                volumeImage.sprite = upperVolume;
            }
        }

        public void SkipForward()
        {
            // Clamped to the length: at 95 s of a 100 s clip, skipping lands on 100 s.
            if ((video.time + 10) >= video.length)
            {
                video.time = video.length;
            }
            else
            {
                video.time += 10;
            }
        }

        public void SkipBack()
        {
            // Clamped at 0: at 4 s, skipping back lands on 0.
            if ((video.time - 10) <= 0)
            {
                video.time = 0;
            }
            else
            {
                video.time -= 10;
            }
        }

        public void RestartVideo()
        {
            video.frame = 0;
        }

        public void EndVideo()
        {
            int end = (int)video.frameCount;
            video.frame = end;
            continueButton.SetActive(true);
        }

        public void PauseVideo()
        {
            video.Pause();
            pauseButton.SetActive(false);
            playButton.SetActive(true);
        }

        public void PlayVideo()
        {
            video.Play();
            pauseButton.SetActive(true);
            playButton.SetActive(false);
        }

        /// <summary>
        /// Rounds to whole seconds and pads minutes and seconds below 10 with a zero, except the
        /// leading field. For example, 3725 s gives 1 hour and 62 minutes, so the result is
        /// "1:02:05"; without hours, 65 s gives "1:05" and 5 s gives "0:05".
        /// </summary>
        private string FormatTime(float time)
        {
            int intTime = Mathf.RoundToInt(time);
            int minutes = intTime / 60;
            int hours = minutes / 60;

            if (hours > 0)
            {
                if ((minutes % 60) < 10)
                {
                    if ((intTime % 60) < 10)
                    {
                        return string.Format("{0}:0{1}:0{2}", hours % 60, minutes % 60, intTime % 60);
                    }
                    return string.Format("{0}:0{1}:{2}", hours % 60, minutes % 60, intTime % 60);
                }
                else if ((intTime % 60) < 10)
                {
                    return string.Format("{0}:{1}:0{2}", hours % 60, minutes % 60, intTime % 60);
                }
                return string.Format("{0}:{1}:{2}", hours % 60, minutes % 60, intTime % 60);
            }
            else
            {
                if ((intTime % 60) < 10)
                {
                    return string.Format("{0}:0{1}", minutes % 60, intTime % 60);
                }   
                return string.Format("{0}:{1}", minutes % 60, intTime % 60);
            }
        }
    }

}
