/// <summary>
/// Left or right handedness, with LEFT as the zero value.
/// </summary>
public enum Chirality
{
    LEFT,
    RIGHT
}
