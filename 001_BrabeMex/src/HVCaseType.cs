/// <summary>
/// Three case kinds with Neither at 0, followed by Adult and Child.
/// </summary>
public enum HVCaseType
{
    Neither,
    Adult,
    Child
}
