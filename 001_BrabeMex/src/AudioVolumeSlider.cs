/*
 * A VolumeSlider that drives an AudioSource. On start, the slider takes the source's current
 * volume, and each change writes the slider value to the source before the base handling runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioVolumeSlider : VolumeSlider
{
    public AudioSource audioSource;
    public Slider slider;


    protected override void Start()
    {
        base.Start();
        slider.value = audioSource.volume;
    }

    public override void HandleSetVolume() => SetVolume(slider.value);

    protected override void SetVolume(float sliderValue)
    {
        audioSource.volume = sliderValue;
        base.SetVolume(sliderValue);
    }
}
