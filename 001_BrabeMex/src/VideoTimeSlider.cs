using Photon.Pun;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using VXR.Utilities;

/// <summary>
/// Specialises TimeSlider for a VideoPlayer: progress is the current frame over the frame count,
/// and the text shows current time over total time as mm:ss. Dragging pauses the video. Releasing
/// seeks to the slider fraction and resumes unless NetworkedVideo reports the video as paused.
/// </summary>
public class VideoTimeSlider : TimeSlider {

    [SerializeField] protected VideoManager videoManager;
    [SerializeField] protected VideoPlayer videoPlayer;

    protected override void Awake(){
        base.Awake();
    }

    void OnEnable() {
        // totalVideoTime stays unset until the player reports that preparation is complete.
        videoPlayer.prepareCompleted += OnVideoPrepared;
    }

    private void OnVideoPrepared(VideoPlayer vp) {
        TimeSpan tp = TimeSpan.FromSeconds(videoPlayer.length);
        // Uses the Minutes and Seconds components, so 125 s shows as "02:05"; whole hours are not
        // shown.
        totalVideoTime = string.Format("{0:00}:{1:00}", tp.Minutes, tp.Seconds);
    }

    [PunRPC]
    protected override void HandlePointerDown(){
        base.HandlePointerDown();
        videoPlayer.Pause();
    }

    [PunRPC]
    protected override void HandlePointerUp(){
        if(!videoPlayer.GetComponent<NetworkedVideo>().isPaused)
            videoPlayer.Play();
        // With frameCount 3000 and a slider value of 0.4, playback jumps to frame 1200.
        videoPlayer.frame = (long)(videoPlayer.frameCount * slider.value);
        base.HandlePointerUp();
    }

    [PunRPC]
    protected override void ProgressSlider()
    {
        progress = videoPlayer.frame / (float)videoPlayer.frameCount;
        base.ProgressSlider();
    }

    protected override void UpdateTimeText(){
        TimeSpan tp = TimeSpan.FromSeconds(videoPlayer.time);
        string currentPlayTime = string.Format("{0:00}:{1:00}", tp.Minutes, tp.Seconds);
        timeText.text = currentPlayTime + "/" + totalVideoTime;
    }
}
