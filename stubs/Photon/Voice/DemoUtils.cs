// Stands in for the Photon Voice demos' UI helpers: a slider's value-changed listeners replaced by the one given; a rect's height set.
using UnityEngine;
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

        public static void SetHeight(this RectTransform rect, float height)
        {
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }
    }
}
