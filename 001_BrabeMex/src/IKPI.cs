/// <summary>
/// Single UpdateStats method that takes no arguments and returns nothing.
/// </summary>
public interface IKPI
{
    void UpdateStats();
}
