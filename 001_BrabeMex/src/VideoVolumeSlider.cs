using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Drives audio track 0 of the VideoPlayer from the slider.
/// </summary>
public class VideoVolumeSlider : VolumeSlider {
    public VideoPlayer videoPlayer;

    public override void HandleSetVolume(){
        // volumeSlider is assigned in the base Start, so this must not run before Start.
        SetVolume(volumeSlider.value);
    }

    protected override void SetVolume(float sliderValue){
        videoPlayer.SetDirectAudioVolume(0, sliderValue);
        base.SetVolume(sliderValue);
    }
}
