/// <summary>
/// Three briefcase kit kinds, with EvidenceCollection as the default zero value.
/// </summary>
public enum BriefcaseKitTypes
{
    EvidenceCollection,
    Fingerprinting,
    Presumptive 
}
