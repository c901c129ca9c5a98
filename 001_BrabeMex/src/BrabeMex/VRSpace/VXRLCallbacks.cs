/*
 * Base class of no-op handlers for VXRL notifications: module and spawnable loading, reloads,
 * language changes, login and logout, pause and focus, settings, user files, avatar, room list,
 * nickname, hands, and module sessions. As a MonoBehaviour that implements IVXRLCallbacks, an
 * instance of a subclass passes the MonoBehaviour check in VXRLCallbackLifetime.EnsureHook, which
 * can then attach a hook that unregisters it when its object is destroyed.
 */
using UnityEngine;

    /// <summary>
    /// Attach to a MonoBehaviour to receive VXRL lifecycle and event notifications.
    /// Override only the members you need.
    /// </summary>
    public class VXRLCallbacks : MonoBehaviour, IVXRLCallbacks
    {
        /// <summary>
        /// Every body is empty, so an override does not need to call base.
        /// </summary>
        public virtual void OnModulesLoaded() { }
        public virtual void OnSpawnablesLoaded() { }

        public virtual void OnBeforeReload() { }
        public virtual void OnReloadComplete() { }

        public virtual void OnLanguageChanged(string language) { }

        // Account events
        public virtual void OnLoginSuccessful() { }
        public virtual void OnDevCheats() { }
        public virtual void OnForcedLogout() { }
        public virtual void OnLogoutSuccessful() { }

        public virtual void OnPauseOrLoseFocus() { }
        public virtual void OnResumeOrGainFocus() { }

        // Settings events
        public virtual void OnLocalSettingsUpdated() { }

        public virtual void OnUserSettingsUpdated() { }
        public virtual void OnRemoteSettingsReceived() { }

        public virtual void OnUserFilesFetched() { }

        public virtual void OnAvatarUpdated() { }

        public virtual void OnUpdatedRoomList() { }

        public virtual void OnNickNameChanged() { }

        public virtual void OnHandsInitialized() { }

        public virtual void OnDevRoomLoaded() { }

        public virtual void OnModuleJoinedAndEntered(VXRLModuleInfo moduleID) { }
        public virtual void OnModuleExited() { }
        public virtual void OnSessionEndedByHost() { }
    }
