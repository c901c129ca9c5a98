/// <summary>
/// Video control button kinds: pause, play and close.
/// </summary>
public enum VideoButtonType
{
    Pause,
    Play,
    Close
}
