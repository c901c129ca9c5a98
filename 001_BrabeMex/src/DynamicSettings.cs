/*
 * Stores client settings as floats in PlayerPrefs and pushes stored values back into UI sliders.
 * Awake keeps the first instance as Instance. When supportMultiScene is set, the object survives
 * scene loads, and on each load it takes slider references from a DynamicSettingsLink found in the
 * new scene, then refreshes them. Each Save method writes one key. Only SetRenderScale also
 * applies its value, to the active URP asset's renderScale. SetSliders runs on Start only when
 * initOnStart is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

/// <summary>
/// Manages client side settings which are saved over player preferences. Current settings are: mouse sensitivity, sfx (dialogue/ambient) audio, render scale and render distance.
/// </summary>
public class DynamicSettings : MonoBehaviour
{
    public static DynamicSettings Instance { get; private set; }

    #region Declarations

    [Header("References")]
    public Slider mouseSensitivitySlider;
    public Slider ambientVolumeSlider;
    public Slider dialogueVolumeSlider;
    public Slider sfxVolumeSlider;
    public Slider renderScaleSlider;
    public Slider renderDistanceSlider;
    
    [Header("Settings")]
    public bool supportMultiScene;
    public bool initOnStart;

    // private and non-static variables
    private UniversalRenderPipelineAsset urp;
    
    #endregion

    void Awake()
    {
        // This is read once, before the singleton check. SetRenderScale writes into this pipeline
        // asset, so a render scale change affects every camera that uses it.
        urp = (UniversalRenderPipelineAsset)GraphicsSettings.currentRenderPipeline;

        // enforces singleton
        if (Instance != null && Instance != this)
        {
            // Destroy(this) removes only this component, so a duplicate's GameObject and any other
            // components on it stay in the scene.
            Destroy(this);
            return;
        }
        else
        {
            Instance = this;
        }

        if (supportMultiScene)
        {
            // DontDestroyOnLoad keeps this object alive, so OnSceneLoaded runs for every later
            // scene load and re-binds sliders there.
            SceneManager.sceneLoaded += OnSceneLoaded;
            DontDestroyOnLoad(gameObject);
        }
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // find link in new scene and delegate sliders to window settings
        var links = FindFirstObjectByType<DynamicSettingsLink>();

        // If the new scene has no link, the old references are kept. Sliders destroyed with the
        // old scene compare as false in SetSliders and are skipped.
        if (links != null)
        {
            mouseSensitivitySlider = links.mouseSensitivitySlider;
            ambientVolumeSlider = links.ambientVolumeSlider;
            dialogueVolumeSlider = links.dialogueVolumeSlider;
            sfxVolumeSlider = links.sfxVolumeSlider;
            renderScaleSlider = links.renderScaleSlider;
        }

        SetSliders();
    }

    void Start()
    {
        if (initOnStart)
        {
            SetSliders();
        }
    }

    #region Getters and Setters

    /// <summary>
    /// A slider is set only when its key exists and its reference is present, otherwise it keeps
    /// its current value. Assigning value raises the slider's onValueChanged whenever the value
    /// actually changes.
    /// </summary>
    public void SetSliders()
    {    
        if (PlayerPrefs.HasKey("MouseSensitivity") && mouseSensitivitySlider)
        {
            mouseSensitivitySlider.value = PlayerPrefs.GetFloat("MouseSensitivity");
        }

        if (PlayerPrefs.HasKey("AmbientVolume") && ambientVolumeSlider)
        {
            ambientVolumeSlider.value = PlayerPrefs.GetFloat("AmbientVolume");
        }
        
        if (PlayerPrefs.HasKey("DialogueVolume") && dialogueVolumeSlider)
        {
            dialogueVolumeSlider.value = PlayerPrefs.GetFloat("DialogueVolume");
        }

        if (PlayerPrefs.HasKey("SFXVolume") && sfxVolumeSlider)
        {
            sfxVolumeSlider.value = PlayerPrefs.GetFloat("SFXVolume");
        }

        if (PlayerPrefs.HasKey("RenderScale") && renderScaleSlider)
        {
            renderScaleSlider.value = PlayerPrefs.GetFloat("RenderScale");
        }

        if (PlayerPrefs.HasKey("RenderDistance") && renderDistanceSlider)
        {
            renderDistanceSlider.value = PlayerPrefs.GetFloat("RenderDistance");
        }
    }

    /// <summary>
    /// PlayerPrefs.SetFloat updates the in-memory store; Unity writes it to disk on a normal quit
    /// or on PlayerPrefs.Save.
    /// </summary>
    public void SaveMouseSensitivity(float value)
    {
        PlayerPrefs.SetFloat("MouseSensitivity", value);
    }

    public void SaveAmbientVolume(float value)
    {
        PlayerPrefs.SetFloat("AmbientVolume", value);
    }
    
    public void SaveDialogueVolume(float value)
    {
        PlayerPrefs.SetFloat("DialogueVolume", value);
    }

    public void SaveSFXVolume(float value)
    {
        PlayerPrefs.SetFloat("SFXVolume", value);
    }

    /// <summary>
    /// Unlike the other setters, this one takes effect immediately as well as being stored.
    /// </summary>
    public void SetRenderScale(float value)
    {
        urp.renderScale = value;
        PlayerPrefs.SetFloat("RenderScale", value);
    }

    public void SaveRenderDistance(float value)
    {
        PlayerPrefs.SetFloat("RenderDistance", value);
    }

    #endregion
}
