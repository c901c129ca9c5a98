/// <summary>
/// Machine kinds where Default is the only member, with value 0.
/// </summary>
public enum MachineType
{
    Default
}
