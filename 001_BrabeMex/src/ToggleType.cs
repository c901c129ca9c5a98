/// <summary>
/// Two toggle roles, with DCInventoryInterval as the zero value.
/// </summary>
public enum ToggleType
{
    DCInventoryInterval,
    DCInventoryQuantity
}
