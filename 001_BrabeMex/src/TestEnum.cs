/// <summary>
/// Four members, with regular as the zero value.
/// </summary>
public enum TestEnum
{
    regular,
    x,
    y,
    z
}
