/*
 * A TimeSlider bound to an AudioSource. The slider range is the clip length in seconds. Pressing
 * the handle pauses the audio through its AudioPlayerManager, and releasing it resumes playback
 * and seeks to the slider value. The time text reads elapsed/total as mm:ss.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AudioTimeSlider : TimeSlider
{
    [SerializeField] protected AudioSource audioSource;

    protected override void Awake()
    {
        base.Awake();

        slider.direction = UnityEngine.UI.Slider.Direction.LeftToRight;
        slider.minValue = 0;
        // The slider value is therefore in seconds, and HandlePointerUp can assign it directly to
        // audioSource.time.
        slider.maxValue = audioSource.clip.length;
        var videoLength = System.TimeSpan.FromSeconds(audioSource.clip.length);
        // Only the Minutes and Seconds fields are formatted, so a length of 3725 s (1 h 2 min 5 s)
        // shows as 02:05.
        totalVideoTime = $"{videoLength.Minutes:00}:{videoLength.Seconds:00}";
    }


    [PunRPC]
    protected override void HandlePointerDown()
    {
        base.HandlePointerDown();
        audioSource.GetComponent<AudioPlayerManager>().PauseAudioInternal();
    }

    [PunRPC]
    protected override void HandlePointerUp()
    {
        // Playback is resumed before the seek.
        audioSource.GetComponent<AudioPlayerManager>().PlayAudioInternal();
        audioSource.time = slider.value;
        base.HandlePointerUp();
    }

    [PunRPC]
    protected override void ProgressSlider()
    {
        // The progress is taken from the audio's actual playback time before the base class
        // updates the slider from it.
        progress = audioSource.time;
        base.ProgressSlider();
    }

    protected override void UpdateTimeText()
    {
        var videoLength = System.TimeSpan.FromSeconds(audioSource.time);
        var rc = $"{videoLength.Minutes:00}:{videoLength.Seconds:00}";
        timeText.text = rc + "/" + totalVideoTime;
    }
}
