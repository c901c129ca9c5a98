using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Delegate sliders to the client settings window. Lets new scenes use sliders externally from the client settings window.
/// </summary>
public class DynamicSettingsLink : MonoBehaviour
{
    #region Declarations

    [Header("References")]
    public Slider mouseSensitivitySlider;
    public Slider ambientVolumeSlider;
    public Slider dialogueVolumeSlider;
    public Slider sfxVolumeSlider;
    public Slider renderScaleSlider;

    #endregion

    #region Getters and Setters

    /// <summary>
    /// Throws if no DynamicSettings has run Awake yet, because Instance is then null.
    /// </summary>
    public void SetRenderScale(float value)
    {
        DynamicSettings.Instance.SetRenderScale(value);
    }

    #endregion
}
