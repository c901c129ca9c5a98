/// <summary>
/// Two world kinds: Global or Local.
/// </summary>
public enum WorldType
{
    Global,
    Local
}
