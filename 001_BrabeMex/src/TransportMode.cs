/// <summary>
/// Transport modes with Undefined as the zero default.
/// </summary>
public enum TransportMode
{
    Undefined,
    Integrated,
    Freight,
    Individual
}
