using UnityEngine;

/// <summary>
/// The player's colour filter and fade panel, as lessons and tools call them; the local rig's
/// <see cref="ColorFilter_Controller"/> shows them. Without a rig the calls do nothing.
/// </summary>
public static class VXRLPlayerColorFilter
{
    public static void ColorFilterChange(Color color, float time, bool fadeIn) => ColorFilter_Controller.ColorFilterChange(color, time, fadeIn);

    public static void FadePanelChange(Color color, float time, bool fadeIn) => ColorFilter_Controller.FadePanelChange(color, time, fadeIn);

    public static void ManualChange(float value) => ColorFilter_Controller.ManualChange(value);
}
