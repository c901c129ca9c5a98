/// <summary>
/// Four input content kinds, with Standard as the zero value.
/// </summary>
public enum InputFieldContentType 
{
    Standard,
    Email,
    Password,
    Integer,
}
