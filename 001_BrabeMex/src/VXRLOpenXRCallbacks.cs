/*
 * OpenXR feature that forwards session lifecycle callbacks to static delegates. Other code can
 * react to session begin, end, exit, and state changes without referencing the feature instance;
 * each override calls into the base class before invoking its delegate.
 */
using UnityEngine.XR.OpenXR.Features;

public class VXRLOpenXRCallbacks : OpenXRFeature
{
    public const string featureId = "com.PelteVo.Labs.feature.openxrcallbacks";
    public static System.Action onSessionBegin;
    public static System.Action onSessionEnd;
    public static System.Action onSessionExiting;
    /// <summary>
    /// Receives the old and new OpenXR session state values exactly as passed to the override.
    /// </summary>
    public static System.Action<int, int> onSessionStateChange;

    protected override void OnSessionBegin(ulong xrSession)
    {
        base.OnSessionBegin(xrSession);
        onSessionBegin?.Invoke();
    }

    protected override void OnSessionStateChange(int oldState, int newState)
    {
        base.OnSessionStateChange(oldState, newState);
        onSessionStateChange?.Invoke(oldState, newState);
    }

    protected override void OnSessionEnd(ulong xrSession)
    {
        base.OnSessionCreate(xrSession);
        onSessionEnd?.Invoke();
    }

    protected override void OnSessionExiting(ulong xrSession)
    {
        base.OnSessionCreate(xrSession);
        onSessionExiting?.Invoke();
    }
}
