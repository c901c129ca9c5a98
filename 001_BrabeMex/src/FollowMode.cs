/// <summary>
/// Three follow targets, with HEAD as the zero value.
/// </summary>
public enum FollowMode
{
    HEAD,
    HAND,
    HOVER
}
