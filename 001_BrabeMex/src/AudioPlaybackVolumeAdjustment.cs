/*
 * Caches the music source's starting volume and mutes it on request. It restores the cached volume
 * either directly or once a slider nears its end.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioPlaybackVolumeAdjustment : MonoBehaviour
{
    [SerializeField] private AudioSource musicAudio;

    private float musicVolume;

   private void Start()
    {
        musicVolume = musicAudio.volume;
    }

   public void AdjustMusicVolumeAtStart()
    {
        musicAudio.volume = 0;
    }

    public void AdjustMusicVolumeAtEnd(Slider slider)
    {
        // Restores when the slider is within 2 of its maximum; with maxValue 60, any value from 58
        // up counts.
        if(slider.value >= slider.maxValue-2)
        {
            musicAudio.volume = musicVolume;
        }
    }

    public void AdjustMusicVolumeEnd()
    {
            musicAudio.volume = musicVolume;
    }
}
