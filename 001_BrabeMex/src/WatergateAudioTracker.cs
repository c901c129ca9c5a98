/*
 * Crosses an item off the notebook when its audio source has played to within two seconds of its
 * clip's end. Each CheckAudio method pairs one source with one item: 1 with Bird, 2 with Crystal,
 * 3 with Earth and 4 with Bust.
 */
using UnityEngine;

public class WatergateAudioTracker : MonoBehaviour
{
    [SerializeField] private AudioSource audio1Slider;
    [SerializeField] private AudioSource audio2Slider;
    [SerializeField] private AudioSource audio3Slider;
    [SerializeField] private AudioSource audio4Slider;
    [SerializeField] private NotebookTracker noteBookTracker;

    public void CheckAudio1()
    {
        // With a 30-second clip, any time from 28 seconds on counts; only the crossout is shown,
        // not the found flag, so the drawer and alarm checks are unaffected.
        if (audio1Slider.time >= audio1Slider.clip.length-2)
        {
            noteBookTracker.CrossOutBird();
        }
    }
    public void CheckAudio2()
    {
        if (audio2Slider.time >= audio2Slider.clip.length - 2)
        {
            noteBookTracker.CrossOutCrystal();
        }
    }
    public void CheckAudio3()
    {
        if (audio3Slider.time >= audio3Slider.clip.length - 2)
        {
            noteBookTracker.CrossOutEarth();
        }
    }
    public void CheckAudio4()
    {
        if (audio4Slider.time >= audio4Slider.clip.length - 2)
        {
            noteBookTracker.CrossOutBust();
        }
    }

}
