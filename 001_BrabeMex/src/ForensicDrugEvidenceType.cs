/// <summary>
/// Drug evidence kinds with NoDrug at 0 and four drugs after it.
/// </summary>
public enum ForensicDrugEvidenceType
{
    NoDrug,
    Heroin,
    Cocaine,
    Fentanyl,
    Meth
}
