// Stands in for the DebugGUI Graph asset's field attributes: a field drawn as a line graph, or printed, on the debug overlay.
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DebugGUIGraphAttribute : Attribute
{
    public readonly float r, g, b, min, max;
    public readonly int group;
    public readonly bool autoScale;

    public DebugGUIGraphAttribute(float r = 1f, float g = 1f, float b = 1f, float min = 0f, float max = 1f, int group = 0, bool autoScale = true)
    {
        this.r = r; this.g = g; this.b = b; this.min = min; this.max = max; this.group = group; this.autoScale = autoScale;
    }
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DebugGUIPrintAttribute : Attribute
{
}
