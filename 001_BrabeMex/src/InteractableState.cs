/// <summary>
/// Four interaction states, with Standby as the zero value.
/// </summary>
public enum InteractableState
{
    Standby,
    Active,
    Hover,
    Off
}
