/*
 * Sets its Slider to startingVolume in Start without raising change events, and shows the value as
 * a number from 0 to 100. Subclasses apply the volume in SetVolume and call the base to refresh
 * the text.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VXR.Event;

public class VolumeSlider : MonoBehaviour {
    [SerializeField] protected float startingVolume = 1f;
    [SerializeField] protected Text currentVolumeText;

    protected Slider volumeSlider;

    protected virtual void Start() {
        volumeSlider = GetComponent<Slider>();
        volumeSlider.SetValueWithoutNotify(startingVolume);
        // A value of 0.75 is shown as "75".
        currentVolumeText.text = Mathf.Round(volumeSlider.value * 100).ToString();
    }

    public virtual void HandleSetVolume() {
    }

    protected virtual void SetVolume(float sliderValue){
        currentVolumeText.text = Mathf.Round(sliderValue * 100).ToString();
    }
}
