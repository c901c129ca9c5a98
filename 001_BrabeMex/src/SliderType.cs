/// <summary>
/// Four slider roles numbered 0 to 3, with RMSQuantity first.
/// </summary>
public enum SliderType
{
    RMSQuantity,
    ProductionOrderInterval,
    DCOrderInterval,
    DCOrderQuantity
}
