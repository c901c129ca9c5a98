/*
 * Reports whether the application has focus in each heartbeat as "true" or "false", updated by
 * Unity focus events and by pause/resume callbacks, and starting as focused.
 */
using UnityEngine;
using static SantaSystem;

public class SantaFocusListener : AbstractSource
{
    bool _isFocused = true;

    void OnApplicationFocus(bool hasFocus)
    {
        _isFocused = hasFocus;
    }

    public override void OnPauseOrLoseFocus()
    {
        _isFocused = false;
    }

    public override void OnResumeOrGainFocus()
    {
        _isFocused = true;
    }

    protected override void Heartbeat(SantaData data, SantaServerState serverState)
    {
        data.Add("focused", _isFocused ? "true" : "false");
    }
}
