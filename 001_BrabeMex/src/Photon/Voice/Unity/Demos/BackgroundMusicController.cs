/*
 * Keeps an AudioSource's volume in step with a 0 to 1 UI slider. Awake sets the slider's range,
 * hooks the change handler, and then applies a starting volume to both the slider and the audio
 * source.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Photon.Voice.Unity.Demos
{
    public class BackgroundMusicController : MonoBehaviour
    {
        [SerializeField] private Text volumeText;
        [SerializeField] private Slider volumeSlider;
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private float initialVolume = 0.125f;

        private void Awake()
        {
            volumeSlider.minValue = 0;
            volumeSlider.maxValue = 1;
            volumeSlider.SetSingleOnValueChangedCallback(OnVolumeChanged);
            // Unity's Slider notifies listeners only when the value actually changes, so the next
            // line applies the volume directly.
            volumeSlider.value = initialVolume;
            OnVolumeChanged(initialVolume);
        }

        private void OnVolumeChanged(float newValue)
        {
            audioSource.volume = newValue;
        }
    }
}
