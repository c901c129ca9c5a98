// Stands in for Unity Visual Scripting's attributes (Unity.VisualScripting): names, icons and port labels the graph editor shows.
using System;

namespace Unity.VisualScripting
{
    /// <summary>
    /// Each attribute only stores the value passed to its constructor, or marks a member with no
    /// data at all.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class UnitTitleAttribute : Attribute
    {
        public UnitTitleAttribute(string title) { this.title = title; }
        public string title { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class UnitShortTitleAttribute : Attribute
    {
        public UnitShortTitleAttribute(string title) { this.title = title; }
        public string title { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class UnitSubtitleAttribute : Attribute
    {
        public UnitSubtitleAttribute(string subtitle) { this.subtitle = subtitle; }
        public string subtitle { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class UnitCategoryAttribute : Attribute
    {
        public UnitCategoryAttribute(string fullName) { this.fullName = fullName; }
        public string fullName { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TypeIconAttribute : Attribute
    {
        public TypeIconAttribute(Type type) { this.type = type; }
        public Type type { get; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class PortLabelAttribute : Attribute
    {
        public PortLabelAttribute(string label) { this.label = label; }
        public string label { get; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class PortLabelHiddenAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class DoNotSerializeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InspectableAttribute : Attribute { }
}
