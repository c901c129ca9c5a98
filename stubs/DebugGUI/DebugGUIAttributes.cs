// Stands in for DebugGUI Graph's inspector attributes (DebugGUIGraph, DebugGUIPrint): attribute classes only.
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DebugGUIGraphAttribute : Attribute
{
    public DebugGUIGraphAttribute(float r = 1f, float g = 1f, float b = 1f, float min = 0f, float max = 1f, int group = 0, bool autoScale = true) { }
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DebugGUIPrintAttribute : Attribute { }
