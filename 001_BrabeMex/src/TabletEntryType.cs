/// <summary>
/// Two tablet entry kinds, with CaseInfo as the zero value.
/// </summary>
public enum TabletEntryType
{
    CaseInfo,
    WitnessTestimony
}
