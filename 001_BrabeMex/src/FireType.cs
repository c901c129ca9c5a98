/// <summary>
/// Two fire classes: ClassA is 0 and ClassB is 1.
/// </summary>
public enum FireType
{
    ClassA,
    ClassB
}
