/// <summary>
/// Three travel kinds: Land is 0, Sea is 1 and Air is 2.
/// </summary>
public enum SLTravelType
{
    Land,
    Sea,
    Air
}
