/// <summary>
/// Page navigation kinds from Singular to HasNextAndPrevious, numbered 0 to 3.
/// </summary>
public enum PageType
{
    Singular,
    HasNext,
    HasPrevious,
    HasNextAndPrevious
}
