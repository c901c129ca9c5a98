// Stands in for NaughtyAttributes' field drawer attributes: ReadOnly, Label, AllowNesting, ResizableTextArea, Required,
// ReorderableList, Tag, Layer, MinMaxSlider, MinValue, ShowAssetPreview, Dropdown, EnumFlags, InfoBox, OnValueChanged.
using System;

namespace NaughtyAttributes
{
    public enum EInfoBoxType { Normal, Warning, Error }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class LabelAttribute : Attribute
    {
        public string Label { get; private set; }
        public LabelAttribute(string label) { Label = label; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class AllowNestingAttribute : Attribute { }

    /// <summary>
    /// These attributes derive from Attribute directly. In NaughtyAttributes, this one and the Tag,
    /// Layer, MinMaxSlider, ShowAssetPreview, Dropdown and EnumFlags attributes derive from Unity's
    /// PropertyAttribute. Unity matches custom property drawers only to PropertyAttribute, so its
    /// drawer lookup cannot pick these up.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class ResizableTextAreaAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class RequiredAttribute : Attribute
    {
        public string Message { get; private set; }
        public RequiredAttribute(string message = null) { Message = message; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class ReorderableListAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class TagAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class LayerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class MinMaxSliderAttribute : Attribute
    {
        public float MinValue { get; private set; }
        public float MaxValue { get; private set; }
        public MinMaxSliderAttribute(float minValue, float maxValue) { MinValue = minValue; MaxValue = maxValue; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class MinValueAttribute : Attribute
    {
        public float MinValue { get; private set; }
        public MinValueAttribute(float minValue) { MinValue = minValue; }
        public MinValueAttribute(int minValue) { MinValue = minValue; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class ShowAssetPreviewAttribute : Attribute
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public ShowAssetPreviewAttribute(int width = 64, int height = 64) { Width = width; Height = height; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class DropdownAttribute : Attribute
    {
        public string ValuesName { get; private set; }
        public DropdownAttribute(string valuesName) { ValuesName = valuesName; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class EnumFlagsAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class InfoBoxAttribute : Attribute
    {
        public string Text { get; private set; }
        public EInfoBoxType Type { get; private set; }
        public InfoBoxAttribute(string text, EInfoBoxType type = EInfoBoxType.Normal) { Text = text; Type = type; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class OnValueChangedAttribute : Attribute
    {
        public string CallbackName { get; private set; }
        public OnValueChangedAttribute(string callbackName) { CallbackName = callbackName; }
    }
}
