/// <summary>
/// Two trigger modes: SetTriggered is 0 and Toggle is 1.
/// </summary>
public enum ForegroundTriggerMode
{
    SetTriggered,
    Toggle
}
