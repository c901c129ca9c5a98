/*
 * One serializable context-menu entry whose mode selects which group of fields applies: text,
 * image, button, log, slider, scroll, or one of two dropdown kinds. NaughtyAttributes ShowIf hides
 * the other groups in the inspector, and AllowNesting lets that work inside this nested struct.
 * Each group pairs its content with a receiver or provider component and an integer slot number.
 * SCROLL has no fields of its own.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

[Serializable]
public struct BrabeMexContextMenuElement
{
    /// <summary>
    /// Modes are implicit ordinals starting with TEXT at 0, and Unity stores enums as integers, so
    /// reordering them changes what saved elements load as.
    /// </summary>
    public enum Mode
    {
        TEXT,
        IMAGE,
        BUTTON,
        LOG,
        SLIDER,
        SCROLL,
        TMP_DROPDOWN,
        VXRL_DROPDOWN
    }

    [Serializable]
    public struct MenuButtonEvent
    {
        public UnityEvent onClick;
    }

    [Serializable]
    public struct MenuIntEvent
    {
        public UnityEvent<int> onChange;
    }

    [Serializable]
    public struct MenuSliderEvent
    {
        public UnityEvent<float> onValueChanged;
    }

    /// <summary>
    /// Drives every ShowIf below; fields of other modes stay serialized with their values even
    /// while hidden.
    /// </summary>
    public Mode mode;

    [AllowNesting, ShowIf("mode", Mode.TEXT), TextArea]
    public string text;
    [AllowNesting, ShowIf("mode", Mode.TEXT)]
    public string textTranslationKey;
    [AllowNesting, ShowIf("mode", Mode.TEXT)]
    public Component textMeshReceiver;
    [AllowNesting, ShowIf("mode", Mode.TEXT)]
    public int textMeshNum;

    [AllowNesting, ShowIf("mode", Mode.IMAGE)]
    public Texture2D image;
    /// <summary>
    /// FormerlySerializedAs keeps data saved under the old name imageWidth, now loaded into
    /// imageHeight.
    /// </summary>
    [FormerlySerializedAs("imageWidth")]
    [AllowNesting, ShowIf("mode", Mode.IMAGE)]
    public float imageHeight;
    [AllowNesting, ShowIf("mode", Mode.IMAGE)]
    public Component textureProvider;
    [AllowNesting, ShowIf("mode", Mode.IMAGE)]
    public int imageNum;

    /// <summary>
    /// Button entries carry both a plain label and a translation key, like text entries.
    /// </summary>
    [AllowNesting, ShowIf("mode", Mode.BUTTON)]
    public string label;
    [AllowNesting, ShowIf("mode", Mode.BUTTON)]
    public string labelTranslationKey;
    [AllowNesting, ShowIf("mode", Mode.BUTTON)]
    public Texture2D icon;
    [AllowNesting, ShowIf("mode", Mode.BUTTON)]
    public MenuButtonEvent buttonEvent;
    [AllowNesting, ShowIf("mode", Mode.BUTTON)]
    public Component buttonTextMeshReceiver;
    [AllowNesting, ShowIf("mode", Mode.BUTTON)]
    public int buttonNum;

    [AllowNesting, ShowIf("mode", Mode.LOG)]
    public Component logProvider;

    [AllowNesting, ShowIf("mode", Mode.SLIDER)]
    public float min;
    [AllowNesting, ShowIf("mode", Mode.SLIDER)]
    public float max;
    [AllowNesting, ShowIf("mode", Mode.SLIDER)]
    public float defaultValue;
    [AllowNesting, ShowIf("mode", Mode.SLIDER)]
    public bool wholeNumbers;
    [AllowNesting, ShowIf("mode", Mode.SLIDER)]
    public MenuSliderEvent sliderEvent;
    [AllowNesting, ShowIf("mode", Mode.SLIDER)]
    public int sliderNum;
    [AllowNesting, ShowIf("mode", Mode.SLIDER)]
    public Component defaultSliderValueProvider;

    [AllowNesting, ShowIf("mode", Mode.TMP_DROPDOWN)]
    public List<TMP_Dropdown.OptionData> dropdownOptions;
    [AllowNesting, ShowIf("mode", Mode.TMP_DROPDOWN)]
    [Tooltip("Optional. Same order as Dropdown Options. Empty entries keep the option's serialized text as fallback.")]
    public List<string> dropdownOptionTranslationKeys;
    [AllowNesting, ShowIf("mode", Mode.TMP_DROPDOWN)]
    public MenuIntEvent onDropdownChanged;
    [AllowNesting, ShowIf("mode", Mode.TMP_DROPDOWN)]
    public int dropdownNum;
    [AllowNesting, ShowIf("mode", Mode.TMP_DROPDOWN)]
    public Component dropdownReceiver;

    /// <summary>
    /// Unlike the TMP dropdown, options here are plain strings with no translation-key list.
    /// </summary>
    [AllowNesting, ShowIf("mode", Mode.VXRL_DROPDOWN)]
    public List<string> vxrlDropdownOptions;
    [AllowNesting, ShowIf("mode", Mode.VXRL_DROPDOWN)]
    public MenuIntEvent onVxrlDropdownChanged;
    [AllowNesting, ShowIf("mode", Mode.VXRL_DROPDOWN)]
    public int vxrlDropdownNum;
    [AllowNesting, ShowIf("mode", Mode.VXRL_DROPDOWN)]
    public Component vxrlDropdownReceiver;
}
