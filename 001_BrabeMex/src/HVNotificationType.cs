/// <summary>
/// Three notification kinds, with CaseUpdate as the zero value.
/// </summary>
public enum HVNotificationType
{
    CaseUpdate,
    CaseInfo,
    Report
}
