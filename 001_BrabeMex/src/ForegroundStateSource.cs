/// <summary>
/// Two sources of foreground state, with GestureActivation as the zero value.
/// </summary>
public enum ForegroundStateSource
{
    GestureActivation,
    LocalPlayerMuteState
}
