/// <summary>
/// Two case info notification kinds, with OfficersOnScene as the zero value.
/// </summary>
public enum CaseInfoNotificationType
{
    OfficersOnScene,
    Dispatch
}
