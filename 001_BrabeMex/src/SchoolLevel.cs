/// <summary>
/// Two school levels: Middle_School is 0 and High_School is 1.
/// </summary>
public enum SchoolLevel
{
    Middle_School,
    High_School
}
