/// <summary>
/// Enums for connector gender and pin role, where Male and VCC are zero.
/// </summary>
public enum ConnectionGender
{
    Male,
    Female
}

public enum ConnectionType
{
    VCC,
    GND,
    IO
}
