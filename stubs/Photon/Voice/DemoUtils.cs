// Stands in for the Photon Voice demos' UI helper: a slider's value-changed listeners replaced by the one given.
using UnityEngine.Events;
using UnityEngine.UI;

namespace Photon.Voice.Unity.Demos
{
    public static class DemoUtils
    {
        public static void SetSingleOnValueChangedCallback(this Slider slider, UnityAction<float> callback)
        {
            slider.onValueChanged.RemoveAllListeners();
            slider.onValueChanged.AddListener(callback);
        }
    }
}
