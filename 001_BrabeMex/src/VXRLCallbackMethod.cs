/// <summary>
/// Has one member for each IVXRLCallbacks method, in the same order, numbered 0 to 22 by position;
/// inserting or reordering members renumbers the later ones.
/// </summary>
public enum VXRLCallbackMethod
{
    OnModulesLoaded,
    OnSpawnablesLoaded,
    OnBeforeReload,
    OnReloadComplete,
    OnLanguageChanged,
    OnLoginSuccessful,
    OnDevCheats,
    OnForcedLogout,
    OnLogoutSuccessful,
    OnPauseOrLoseFocus,
    OnResumeOrGainFocus,
    OnLocalSettingsUpdated,
    OnUserSettingsUpdated,
    OnRemoteSettingsReceived,
    OnUserFilesFetched,
    OnAvatarUpdated,
    OnUpdatedRoomList,
    OnNickNameChanged,
    OnHandsInitialized,
    OnDevRoomLoaded,
    OnModuleJoinedAndEntered,
    OnModuleExited,
    OnSessionEndedByHost
}
