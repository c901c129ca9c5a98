/// <summary>
/// Units are numbered from 1, so the zero default matches no member.
/// </summary>
public enum DistanceType
{
    Meter = 1,
    Feet = 2,
    Inch = 3,
    Centimeter = 4,
    Yard = 5
}
