/// <summary>
/// Seven evidence container kinds numbered 0 to 6, with EvidenceBag first.
/// </summary>
public enum ForensicsCollectionContainerType
{
    EvidenceBag,
    Kapak,
    Faraday,
    HandgunBox,
    SyringeTube,
    BloodTube,
    CardboardBox
}
