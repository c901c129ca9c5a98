/// <summary>
/// Two flavors: Chocolate is 0 and Vanilla is 1.
/// </summary>
public enum Flavor
{
    Chocolate,
    Vanilla
}
