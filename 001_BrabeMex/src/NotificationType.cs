/// <summary>
/// Two notification kinds, with WitnessTestimony as the zero value.
/// </summary>
public enum NotificationType
{
    WitnessTestimony,
    CaseInfo
}
