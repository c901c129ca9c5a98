/*
 * Exposes each VXRL callback as a public UnityEvent field, so handlers can be wired in the
 * Inspector without subclassing. Each override invokes only its matching event. The ?. call skips
 * a field that is null. None of the overrides calls the base method.
 */
using UnityEngine.Events;
using BrabeMex.Startup;

public class VXRLCallbacksUnityEvents : VXRLCallbacks
{
    /// <summary>
    /// Events without arguments, one per callback that takes no value.
    /// </summary>
    public UnityEvent onModulesLoaded;
    public UnityEvent onSpawnablesLoaded;

    public UnityEvent onBeforeReload;
    public UnityEvent onReloadComplete;
    
    /// <summary>
    /// Carries the language string from OnLanguageChanged unchanged.
    /// </summary>
    public UnityEvent<string> onLanguageChanged;

    public UnityEvent onLoginSuccessful;
    /// <summary>
    /// Raised when OnDevCheats is broadcast, as LocalDevCheatSettings does after changing cheat
    /// settings.
    /// </summary>
    public UnityEvent onDevCheats;
    public UnityEvent onForcedLogout;
    public UnityEvent onLogoutSuccessful;

    public UnityEvent onPauseOrLoseFocus;
    public UnityEvent onResumeOrGainFocus;

    /// <summary>
    /// Raised for both kinds of settings refresh that LocalSettings uses to redraw its controls.
    /// </summary>
    public UnityEvent onLocalSettingsUpdated;
    public UnityEvent onUserSettingsUpdated;
    public UnityEvent onRemoteSettingsReceived;

    public UnityEvent onUserFilesFetched;
    public UnityEvent onAvatarUpdated;

    public UnityEvent onUpdatedRoomList;
    public UnityEvent onNickNameChanged;

    public UnityEvent onHandsInitialized;
    
    public UnityEvent onDevRoomLoaded;

    /// <summary>
    /// Carries the VXRLModuleInfo given to OnModuleJoinedAndEntered.
    /// </summary>
    public UnityEvent<VXRLModuleInfo> onModuleJoinedAndEntered;
    public UnityEvent onModuleExited;

    public UnityEvent onSessionEndedByHost;

    /// <summary>
    /// Only the event runs, so any work in the base version of this method is left out.
    /// </summary>
    public override void OnModulesLoaded()
    {
        onModulesLoaded?.Invoke();
    }

    public override void OnSpawnablesLoaded()
    {
        onSpawnablesLoaded?.Invoke();
    }

    public override void OnBeforeReload()
    {
        onBeforeReload?.Invoke();
    }

    public override void OnReloadComplete()
    {
        onReloadComplete?.Invoke();
    }

    public override void OnLanguageChanged(string language)
    {
        // The language value is passed straight through to the Inspector listeners.
        onLanguageChanged?.Invoke(language);
    }
    
    public override void OnLoginSuccessful()
    {
        onLoginSuccessful?.Invoke();
    }

    public override void OnDevCheats()
    {
        onDevCheats?.Invoke();
    }

    public override void OnForcedLogout()
    {
        onForcedLogout?.Invoke();
    }

    public override void OnLogoutSuccessful()
    {
        onLogoutSuccessful?.Invoke();
    }

    public override void OnPauseOrLoseFocus()
    {
        onPauseOrLoseFocus?.Invoke();
    }

    public override void OnResumeOrGainFocus()
    {
        onResumeOrGainFocus?.Invoke();
    }

    public override void OnLocalSettingsUpdated()
    {
        onLocalSettingsUpdated?.Invoke();
    }

    public override void OnUserSettingsUpdated()
    {
        onUserSettingsUpdated?.Invoke();
    }

    public override void OnRemoteSettingsReceived()
    {
        onRemoteSettingsReceived?.Invoke();
    }
    
    public override void OnUserFilesFetched()
    {
        onUserFilesFetched?.Invoke();
    }

    public override void OnAvatarUpdated()
    {
        onAvatarUpdated?.Invoke();
    }

    public override void OnUpdatedRoomList()
    {
        onUpdatedRoomList?.Invoke();
    }

    public override void OnNickNameChanged()
    {
        onNickNameChanged?.Invoke();
    }

    public override void OnHandsInitialized()
    {
        onHandsInitialized?.Invoke();
    }

    public override void OnDevRoomLoaded()
    {
        onDevRoomLoaded?.Invoke();
    }
    
    public override void OnModuleJoinedAndEntered(VXRLModuleInfo moduleID)
    {
        // The module info is passed through as received, without checks.
        onModuleJoinedAndEntered?.Invoke(moduleID);
    }

    public override void OnModuleExited()
    {
        onModuleExited?.Invoke();
    }
    
    public override void OnSessionEndedByHost()
    {
        onSessionEndedByHost?.Invoke();
    }
}
