/// <summary>
/// Seven tablet pages numbered 0 to 6, with HomePage first.
/// </summary>
public enum TabletPageType
{
    HomePage,
    CaseInfoPage,
    PhotosPage,
    VoiceMemosPage,
    WitnessesPage,
    NotificationsPage,
    MessagesPage
}
