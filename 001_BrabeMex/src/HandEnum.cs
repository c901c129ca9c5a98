/// <summary>
/// Left or right hand, with LEFT as the zero value.
/// </summary>
public enum HandEnum
{
    LEFT, 
    RIGHT
}
