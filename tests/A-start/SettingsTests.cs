/*
 * Builds a DynamicSettings with a URP asset as the default render pipeline, moves the
 * ambient-volume slider and sets the render scale. It then loads the Lobby scene and checks that a
 * DynamicSettingsLink built there receives both values. The settings object must outlive the load,
 * and the URP asset must carry the new render scale.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.AStart
{
    // Load and save settings: the client's sliders are kept in PlayerPrefs and handed to the next scene's sliders.
    public class SettingsTests : EngineRun
    {
        [Fact]
        public void SavedSettingsComeBackOnTheNextScenesSliders()
        {
            var urp = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
            // The render scale is applied to this asset, which is read back at the end.
            GraphicsSettings.defaultRenderPipeline = urp;
            var host = new GameObject("Settings");
            // The object stays inactive until the slider and its save listener are attached, so
            // the component is enabled with them in place.
            host.SetActive(false);
            DynamicSettings settings = host.AddComponent<DynamicSettings>();
            settings.supportMultiScene = true;
            settings.ambientVolumeSlider = host.AddComponent<Slider>();
            settings.ambientVolumeSlider.onValueChanged.AddListener(settings.SaveAmbientVolume);
            host.SetActive(true);
            EngineLoop.Run(1);

            // Setting the value fires onValueChanged, which saves the volume through the listener
            // added above.
            settings.ambientVolumeSlider.value = 0.25f;
            settings.SetRenderScale(0.8f);
            DynamicSettingsLink link = null;
            // The next scene's own objects are there before its load is announced.
            SceneManager.activeSceneChanged += (from, to) =>
            {
                link = new GameObject("Link").AddComponent<DynamicSettingsLink>();
                link.ambientVolumeSlider = link.gameObject.AddComponent<Slider>();
                link.renderScaleSlider = link.gameObject.AddComponent<Slider>();
            };
            SceneManager.LoadScene("Lobby");
            EngineLoop.Run(2);

            // Unity's bool conversion is false for a destroyed object, so this checks that the
            // settings survived the scene load.
            Assert.True(settings);
            Assert.Equal(0.25f, link.ambientVolumeSlider.value);
            Assert.Equal(0.8f, link.renderScaleSlider.value);
            Assert.Equal(0.8f, urp.renderScale);
        }
    }
}
