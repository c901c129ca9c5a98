/// <summary>
/// Marks a struct whose values are a fixed set of strings (see <see cref="StringEnum{T}"/>). The set
/// is read through the struct's public static GetOptions() returning string[], found by reflection.
/// </summary>
public interface IStringEnum
{
}
