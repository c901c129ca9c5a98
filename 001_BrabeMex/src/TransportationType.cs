/// <summary>
/// Two transportation kinds: air is 0 and ocean is 1.
/// </summary>
public enum TransportationType
{
    air,
    ocean
}
