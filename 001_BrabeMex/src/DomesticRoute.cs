/// <summary>
/// Three domestic route legs numbered 0 to 2, with supplierToPort first.
/// </summary>
public enum DomesticRoute
{
    supplierToPort,
    portToPlant,
    supplierToPlant
}
