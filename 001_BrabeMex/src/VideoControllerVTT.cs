/*
 * Drives playback of one AVPro MediaPlayer with on-screen controls: play and pause, ten-second
 * skips, restart, volume, a time readout, a progress fill bar and captions. Player events set the
 * duration text, show a buffering spinner while playback is stalled, and raise onVideoEndEvent
 * when playback finishes. Every frame, Update refreshes the time text and the progress bar. When
 * captions are on, it also finds the caption for the current time by a binary search over the list
 * given to SetSubtitlesOn. The static playButtonPressed and pauseButtonPressed events let other
 * code react to the play/pause button.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RTLTMPro;
using RenderHeads.Media.AVProVideo;

public class VideoControllerVTT : MonoBehaviour
{
    public MediaPlayer video;
    [Header("References")]
    public GameObject controlsGroup;
    public Button pausePlayButton;
    public TextMeshProUGUI timeText;
    public Slider volumeSlider;
    public Transform subtitleObject;
    public RTLTextMeshPro subText;
    public Toggle ccToggle;
    public GameObject noSubMsg;
    public Animator playAnim, pauseAnim;
    public Sprite playIcon, pauseIcon;
    public Image videoSlider;
    public GameObject bufferingCircle;

    [Header("Volume References")]
    public Image volumeImage;
    public Sprite mutedVolume, lowerVolume, upperVolume;

    #region UnityActions
    //Events
    public static event Action playButtonPressed;
    public static event Action pauseButtonPressed;

    [Header("General Events")]
    public UnityEvent onVideoEndEvent;
    #endregion

    /// <summary>
    /// This stays empty until the player raises Started, so until then the readout ends with " / ".
    /// </summary>
    private string videoLength = "";
    private bool controlsOn = true;
    private bool subtitlesOn = false;
    /// <summary>
    /// Starting at -1 makes the first caption check in Update run straight away.
    /// </summary>
    private double lastCheckedTime = -1;

    List<Subtitle> subtitles;
    private bool videoPaused = false;

    private void Awake()
    {
        video.Events.AddListener(OnVideoEvent);
    }

    private void Start()
    {
        
    }

    public void OnVideoEvent(MediaPlayer video, MediaPlayerEvent.EventType eventType, ErrorCode code)
    {
        if(eventType == MediaPlayerEvent.EventType.Started)
        {
            // The duration is formatted once here and then reused by Update every frame.
            videoLength = FormatTime((float)video.Info.GetDuration());
        }
        if(eventType == MediaPlayerEvent.EventType.FinishedPlaying)
        {
            onVideoEndEvent.Invoke();

            // Unlock cursor position
            Cursor.visible = true;
        }

        if (eventType == MediaPlayerEvent.EventType.Stalled)
        {
            bufferingCircle.SetActive(true);
        }

        if ( eventType == MediaPlayerEvent.EventType.Unstalled)
        {
            bufferingCircle.SetActive(false);
        }

    }

    /// <summary>
    /// videoPaused holds the current state, and the button sprite shows what the next press will
    /// do: the pause icon while playing, the play icon while paused.
    /// </summary>
    public void PlayPauseToggle()
    {
        if (videoPaused)
        {
            playButtonPressed();
            video.Play();
            videoPaused = false;
            pausePlayButton.gameObject.GetComponent<Image>().sprite = pauseIcon;
        }
        else
        {
            pauseButtonPressed();
            video.Pause();
            videoPaused = true;
            pausePlayButton.gameObject.GetComponent<Image>().sprite = playIcon;
        }
    }

    /// <summary>
    /// Puts the toggle back into the playing state and icon without calling the player.
    /// </summary>
    public void ResetPlayPauseToggle()
    {
        videoPaused = false;
        pausePlayButton.gameObject.GetComponent<Image>().sprite = pauseIcon;
    }

    public void SkipForward()
    {
        double current = video.Control.GetCurrentTime();
        // Jumps 10 seconds ahead of the current time; SkipBack does the same going back.
        video.Control.SeekFast(current + 10);
    }

    public void SkipBack()
    {
        double current = video.Control.GetCurrentTime();
        video.Control.SeekFast(current - 10);
    }

    public void RestartVideo()
    {
        video.Control.SeekFast(0);
    }

    public void ChangeVolume()
    {
        video.Control.SetVolume(volumeSlider.value);
        // Icon bands: 0 is muted, anything above 0 up to and including 0.6 is low, and anything
        // above 0.6 is high.
        if (volumeSlider.value == 0)
        {
            volumeImage.sprite = mutedVolume;
        }
        else if (volumeSlider.value > 0 && volumeSlider.value <= 0.6)
        {
            volumeImage.sprite = lowerVolume;
        }
        else if (volumeSlider.value > 0.6)
        {
            volumeImage.sprite = upperVolume;
        }

    }

    void Update()
    {
        if (subtitlesOn)
        {
            double currentTime = video.Control.GetCurrentTime();
            // The caption is looked up again only when at least one second has passed since the
            // last lookup, or when the time has not moved forward, as while paused or after
            // seeking back.
            if (currentTime - lastCheckedTime >= 1 || currentTime - lastCheckedTime <= 0)
            {
                int index = GetSubtitleIndex(currentTime);
                // -1 means no caption covers this time, so the caption box is hidden.
                if (index == -1)
                {
                    subtitleObject.gameObject.SetActive(false);
                }
                else
                {
                    subtitleObject.gameObject.SetActive(true);
                    subText.text = subtitles[index].Text;
                }
                lastCheckedTime = currentTime;
            }
        }

        timeText.text = FormatTime((float)video.Control.GetCurrentTime()) + " / " + videoLength;

        // The fill is the current time over the duration; for example, 30 of 120 seconds gives
        // 0.25. It is not updated while the time is 0.
        if (video.Control.GetCurrentTime() > 0)
        {
            videoSlider.fillAmount = (float)video.Control.GetCurrentTime() / (float)video.Info.GetDuration();
        }
    }

    /// <summary>
    /// The binary search needs captions sorted by StartTime with no overlaps, and both ends of each
    /// range are included. For captions at 0–2, 3–5 and 6–8, a time of 4 checks index 1 first and
    /// returns 1. A time of 2.5 moves right to 0, then left to 1, and returns -1.
    /// </summary>
    public int GetSubtitleIndex(double time)
    {
        int left = 0;
        int right = subtitles.Count - 1;

        while (left <= right)
        {
            int mid = (left + right) / 2;
            if (subtitles[mid].StartTime <= time && time <= subtitles[mid].EndTime)
            {
                return mid;
            }
            else if (subtitles[mid].StartTime > time)
            {
                right = mid - 1;
            }
            else
            {
                left = mid + 1;
            }
        }

        return -1;  // No matching subtitle found
    }

    /// <summary>
    /// Rounds to whole seconds, then writes m:ss under an hour and h:mm:ss from an hour on; 65.4
    /// gives "1:05", and 3725 gives 62 minutes and 1 hour, so "1:02:05".
    /// </summary>
    private string FormatTime(float time)
    {
        int intTime = Mathf.RoundToInt(time);
        int minutes = intTime / 60;
        int hours = minutes / 60;
        if (hours <= 0)
        {
            if (intTime % 60 < 10)
                return string.Format("{0}:{1}", minutes % 60, "0" + intTime % 60);
            else
                return string.Format("{0}:{1}", minutes % 60, intTime % 60);
        }
        else
        {
            if (minutes % 60 < 10)
            {
                if (intTime % 60 < 10)
                    return string.Format("{0}:{1}:{2}", hours % 60, "0" + (minutes % 60).ToString(), "0" + intTime % 60);
                else
                    return string.Format("{0}:{1}:{2}", hours % 60, "0" + (minutes % 60).ToString(), intTime % 60);
            }
            if (intTime % 60 < 10)
                return string.Format("{0}:{1}:{2}", hours % 60, minutes % 60, "0" + intTime % 60);
            else
                return string.Format("{0}:{1}:{2}", hours % 60, minutes % 60, intTime % 60);
        }
    }

    /// <summary>
    /// Stores the caption list and makes the CC toggle usable. Captions start off when the menu
    /// language is English and on for any other language.
    /// </summary>
    public void SetSubtitlesOn(List<Subtitle> subs)
    {
        subtitles = subs;
        if (MenuManager_FieldTripsVTT.Instance.Language == "English")
        {
            ccToggle.isOn = false;
            subtitlesOn = false;
            subtitleObject.gameObject.SetActive(false);
        }
        else
        {
            ccToggle.isOn = true;
            subtitlesOn = true;
        }
        ccToggle.interactable = true;
        noSubMsg.SetActive(false);
    }

    public void SetSubtitlesOff()
    {
        subtitlesOn = false;
        subtitleObject.gameObject.SetActive(false);
    }

    /// <summary>
    /// Flips captions and the caption box together; whenever captions are on, Update reads the list
    /// set by SetSubtitlesOn.
    /// </summary>
    public void ToggleSubtitles()
    {
        subtitlesOn = !subtitlesOn;
        subtitleObject.gameObject.SetActive(subtitlesOn);
    }

    void ShowVideoControls()
    {
        controlsGroup.SetActive(true);
    }

    void HideVideoControls()
    {
        controlsGroup.SetActive(false);
    }

    /// <summary>
    /// controlsOn mirrors whether controlsGroup is shown, and it starts as true.
    /// </summary>
    public void ToggleVideoControls()
    {
        if (controlsOn)
        {
            HideVideoControls();
            controlsOn = false;
        }
        else
        {
            ShowVideoControls();
            controlsOn = true;
        }
    }
}
