/*
 * Wires a replay button and a volume slider to narration playback. Clicking replay asks the
 * SubtitleController to replay the current subtitle, then tints and disables the button. A
 * coroutine restores the default color and interactivity after a set delay, so extra clicks in
 * that window are ignored. Moving the slider writes its value straight to the narration
 * AudioSource volume and refreshes a percentage label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/**
 * Controls the <c>FertilizationToolbar</c>.
 * 
 * Adds listeners for the <c>replayButton</c>'s onClick, the <c>volumeSlider</c>'s onValueChanged.
 * Calls <c>SubtitleController.ReplayCurrentSubtitle</c> and <c>ResetReplayButton</c> on button click.
 * 
 * @see UnityEngine.UI.Button
 * @see UnityEngine.UI.Slider
 */
public class FertilizationToolbar : MonoBehaviour
{
    [Header("Replay Button")]
    [SerializeField]
    private SubtitleController subtitleController;
    [SerializeField]
    private Button replayButton;
    [SerializeField]
    private Image replayButtonImage;
    [SerializeField]
    private Color replayActiveColor = Color.green;
    [SerializeField]
    private Color replayDefaultColor = Color.white;
    [SerializeField]
    private float replayButtonDisableDuration = 1.5f;

    [Header("Volume Slider")]
    [SerializeField]
    private Slider volumeSlider;
    [SerializeField]
    private TextMeshProUGUI volumeLabel;
    [SerializeField]
    private AudioSource narrationAudioSource;


    /**
     * Unity's lifecycle function
     */
    private void Start()
    {
        replayButton.onClick.AddListener(OnReplayButtonClicked);
        volumeSlider.onValueChanged.AddListener(OnVolumeSliderChanged);
        // Listeners fire only on later changes, so the label is filled once here from the slider's
        // starting value.
        UpdateVolumeLabel(volumeSlider.value);
    }


    /**
     * Handles automation of replay logic.
     */
    private void OnReplayButtonClicked()
    {
        subtitleController.ReplayCurrentSubtitle();
        replayButtonImage.color = replayActiveColor;
        replayButton.interactable = false;
        StartCoroutine(ResetReplayButton());
    }

    private System.Collections.IEnumerator ResetReplayButton()
    {
        yield return new WaitForSeconds(replayButtonDisableDuration);
        replayButtonImage.color = replayDefaultColor;
        replayButton.interactable = true;
    }

    /**
     * Handles automation of volume slider events.
     */
    private void OnVolumeSliderChanged(float value)
    {
        narrationAudioSource.volume = value;
        UpdateVolumeLabel(value);
    }

    private void UpdateVolumeLabel(float value)
    {
        // The slider value is treated as a 0 to 1 fraction: 0.456 becomes 45.6, rounds to 46 and
        // shows as "46%".
        int volume = Mathf.RoundToInt(value * 100f);
        volumeLabel.text = $"{volume}%";
    }
}
