/// <summary>
/// Five display choices numbered 0 to 4 in declaration order.
/// </summary>
public enum DisplaysEnum 
{
    John,
    Frederick,
    Harriet,
    Levi,
    William,
}
