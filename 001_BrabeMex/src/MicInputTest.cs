/*
 * Drives a mic test slider from the Photon Voice Recorder's average amplitude, once ScreenEnabled
 * has found a recorder.
 */
using Photon.Voice.Unity;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BrabeMex;

public class MicInputTest : MonoBehaviour
{
    #region Private Variables
    [SerializeField]
    private Slider micTestSlider;
    [SerializeField]
    private TextMeshProUGUI micTestInfo;

    //Recorder reference
    private Recorder recorder;
    #endregion
    #region Private Methods
    public void ScreenEnabled()
    {
        recorder = null;
        recorder = FindFirstObjectByType<Recorder>();
        // The slider's interactable state doubles as the "recorder found" flag that Update checks.
        // When no recorder is found, the info text switches to the lobby message.
        micTestSlider.interactable = recorder != null;

        if (micTestSlider.interactable)
        {
            VXRLTranslationHandler.TranslateImmediate(micTestInfo, "vxrlmenu_settings_mic_test_info");
        }
        else
        {
            VXRLTranslationHandler.TranslateImmediate(micTestInfo, "vxrlmenu_settings_mic_test_info_lobby");
        }
    }

    void Update()
    {
        if (!micTestSlider.interactable)
            return;

        // Amplitude from 0.001 to 0.05 maps linearly onto 0 to 1, so 0.0255 gives 0.5 and louder
        // input clamps to 1. Disabled transmit or quieter input gives 0.
        if (recorder.TransmitEnabled && recorder.LevelMeter.CurrentAvgAmp > 0.001f)
            micTestSlider.value = Mathf.Lerp(0, 1, Mathf.InverseLerp(0.001f, 0.05f, recorder.LevelMeter.CurrentAvgAmp));
        else
            micTestSlider.value = 0.0f;
    }
    #endregion
}
