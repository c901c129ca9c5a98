/*
 * Keeps the user's VR preferences and the device-local preferences in memory, persists them, and
 * notifies listeners when they change. User settings go to the account's key-value store for a
 * logged-in, non-demo account and to PlayerPrefs otherwise; local settings always go to
 * PlayerPrefs. Both are stored as JSON, encoded as UTF-8, then as Base64. Property setters route
 * through UpdateSetting, which flags unsaved changes and calls Updated. SaveSettings writes only
 * when something is unsaved, LoadSettings saves pending changes instead of loading, and Updated
 * sets the ready flag and broadcasts both settings-updated callbacks.
 */
using System;
using System.Text;
using UnityEngine;

namespace BrabeMex.Startup
{
    public class VXRSettingsManager : VXRLCallbacks
    {
        public static VXRSettingsManager Instance;
        /// <summary>
        /// Awake does not set this; it stays false until the first Updated call, which comes from a
        /// load, a save, a setter or a reload or resume callback.
        /// </summary>
        public static bool IsReady => Instance && Instance.isReady;
        private bool isReady = false;

        /// <summary>
        /// Splits the ToString output on commas, giving elements such as "seated: True"; a selected
        /// language that contains a comma yields extra elements.
        /// </summary>
        public string[] GetUserSettings => UserSettings.ToString().Split(',');
        private VXRUserSettings UserSettings;
        
        public string[] GetLocalSettings => LocalSettings.ToString().Split(',');
        private VXRLocalSettings LocalSettings;

        private bool unsavedSettings = false;

        private void Awake()
        {
            // A duplicate destroys itself and returns before any settings are read.
            if (!Instance)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
                return;
            }
            
            // Awake reads only the local settings from PlayerPrefs; user settings keep their
            // defaults until LoadSettings runs. VXRLAudioManager.Instance must already exist,
            // because it is told about the local settings at the end.
            UserSettings = new VXRUserSettings();
            var localSettingsBase64 = PlayerPrefs.GetString("LocalSettings");
            if (string.IsNullOrEmpty(localSettingsBase64))
            {
                LocalSettings = new VXRLocalSettings();
            }
            else
            {
                var localSettingsBytes = Convert.FromBase64String(localSettingsBase64);
                string localSettingsJson = Encoding.UTF8.GetString(localSettingsBytes);
                LocalSettings = JsonUtility.FromJson<VXRLocalSettings>(localSettingsJson);
            }
            
            VXRLAudioManager.Instance.OnLocalSettingsUpdated();
        }

        /// <summary>
        /// Both callbacks fire on every call, even when only one of the two settings objects
        /// changed.
        /// </summary>
        private void Updated()
        {
            if (!isReady)
            {
                isReady = true;
            }
            
            VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnUserSettingsUpdated, vxrlListener => vxrlListener.OnUserSettingsUpdated());
            VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnLocalSettingsUpdated, vxrlListener => vxrlListener.OnLocalSettingsUpdated());
        }
        
        public void SaveSettings()
        {
            // With nothing unsaved this returns early, so no write happens and Updated is not
            // fired.
            if (!unsavedSettings) return;

            var UserSettingsJson = JsonUtility.ToJson(UserSettings);
            var UserSettingsBytes = Encoding.UTF8.GetBytes(UserSettingsJson);
            var UserSettingsBase64 = Convert.ToBase64String(UserSettingsBytes);
            
            var LocalSettingsJson = JsonUtility.ToJson(LocalSettings);
            var LocalSettingsBytes = Encoding.UTF8.GetBytes(LocalSettingsJson);
            var LocalSettingsBase64 = Convert.ToBase64String(LocalSettingsBytes);
            
            // Demo or logged-out sessions store user settings under the PlayerPrefs key
            // "UserSettings" instead of in the account store.
            if (VXRAccount.Instance.IsLoggedIn && !VXRAccount.Instance.IsLoggedInDemoAccount)
            {
                VXRAccount.Instance.SetKeyValueInNexus("UserSettings", UserSettingsBase64);
            }
            else
            {
                PlayerPrefs.SetString("UserSettings", UserSettingsBase64);
            }

            PlayerPrefs.SetString("LocalSettings", LocalSettingsBase64);
            // The flag is cleared before Updated runs, so listeners see the settings as saved.
            unsavedSettings = false;
            
            PlayerPrefs.Save();
            Updated();
        }

        public void LoadSettings()
        {
            // Pending edits win: they are saved and the method returns without reading, so stored
            // values never overwrite unsaved changes.
            if (unsavedSettings)
            {
                SaveSettings();
                return;
            }
            
            var LocalSettingsBase64 = PlayerPrefs.GetString("LocalSettings");
            
            string UserSettingsBase64;
            if (VXRAccount.Instance.IsLoggedIn && !VXRAccount.Instance.IsLoggedInDemoAccount)
            {
                // The fetched string is only checked for null or empty below; either case falls
                // back to defaults.
                VXRAccount.Instance.FetchKeyValueInNexus("UserSettings", out UserSettingsBase64);
            }
            else
            {
                UserSettingsBase64 = PlayerPrefs.GetString("UserSettings");
            }
            
            
            if (string.IsNullOrEmpty(UserSettingsBase64))
            {
                UserSettings = new VXRUserSettings();
            }
            else
            {
                var UserSettingsBytes = Convert.FromBase64String(UserSettingsBase64);
                string UserSettingsJson = Encoding.UTF8.GetString(UserSettingsBytes);
                UserSettings = JsonUtility.FromJson<VXRUserSettings>(UserSettingsJson);
                // JSON without this field can leave it null, and SelectedLanguage's setter relies
                // on it being non-null.
                if (UserSettings.selectedLanguage == null) UserSettings.selectedLanguage = string.Empty;
            }
            
            if (string.IsNullOrEmpty(LocalSettingsBase64))
            {
                LocalSettings = new VXRLocalSettings();
            }
            else
            {
                var LocalSettingsBytes = Convert.FromBase64String(LocalSettingsBase64);
                string LocalSettingsJson = Encoding.UTF8.GetString(LocalSettingsBytes);
                LocalSettings = JsonUtility.FromJson<VXRLocalSettings>(LocalSettingsJson);
            }

            Updated();
        }

        /// <summary>
        /// Calls Equals on the current value, so that value must not be null. A change is flagged
        /// only when the value differs, but Updated fires on every call: setting MasterVolume to
        /// 100 when it is already 100 leaves unsavedSettings as it was yet still broadcasts.
        /// </summary>
        private void UpdateSetting<T>(ref T setting, T value)
        {
            if (!unsavedSettings && !setting.Equals(value))
            {
                unsavedSettings = true;
            }
            setting = value;
            Updated();
        }
        
        [Serializable]
        public class VXRUserSettings
        {
            public bool hasChangedHeight;
            public bool heightCM;
            public float height;
            public bool seated;
            public bool primaryHandRight;
            public bool teleportButtonRight;
            public bool isSnapTurn;
            public bool oneHandedMode;
            public bool handTrackingEnabled;
            public int walkSpeed;
            public string selectedLanguage;

            public VXRUserSettings()
            {
                hasChangedHeight = false;
                heightCM = false;
                height = 1.7f; // meters
                seated = true;
                primaryHandRight = true;
                teleportButtonRight = true;
                isSnapTurn = true;
                oneHandedMode = false;
                handTrackingEnabled = true;
                walkSpeed = 0;
                selectedLanguage = string.Empty;
            }

            /// <summary>
            /// Field order and the comma separators define what GetUserSettings returns.
            /// </summary>
            public override string ToString()
            {
                return $"hasChangedHeight: {hasChangedHeight}," +
                $"heightCM: {heightCM}," +
                    $"height: {height}," +
                    $"seated: {seated}," +
                    $"primaryHandRight: {primaryHandRight}," +
                    $"teleportButtonRight: {teleportButtonRight}," +
                    $"isSnapTurn: {isSnapTurn}," +
                    $"oneHandedMode: {oneHandedMode}," +
                    $"handTrackingEnabled: {handTrackingEnabled}," +
                    $"walkSpeed: {walkSpeed}," +
                    "selectedLanguage: " + selectedLanguage;
            }
        }

        [Serializable]
        public class VXRLocalSettings
        {
            // audio
            public float masterVol;
            public float musicVol;
            public float userVol;
            public float aiVol;
            public float mediaVol;
            public float miscVol;

            // diagnostics
            public bool devBundles;
            public string devPrivateOrg;
            
            // cheats
            public bool unlockAll;
            public int lastDevCheatCheck;
            
            // catalog
            public int catalogSelectedCategory;
            public string catalogSelectedView;
            public bool alreadySeenTutorial;

            public VXRLocalSettings()
            {
                masterVol = 100;
                musicVol = 100;
                userVol = 100;
                aiVol = 100;
                mediaVol = 100;
                miscVol = 100;
                devBundles = false;
                devPrivateOrg = string.Empty;
                unlockAll = false;
                lastDevCheatCheck = 202001;
                catalogSelectedCategory = 0;
                catalogSelectedView = "grid";
                alreadySeenTutorial = false;
            }

            public override string ToString()
            {
                return $"masterVol: {masterVol}," +
                    $"musicVol: {musicVol}," +
                    $"userVol: {userVol}," +
                    $"aiVol: {aiVol}," +
                    $"mediaVol: {mediaVol}," +
                    $"miscVol: {miscVol}," +
                    $"devBundles: {devBundles}," +
                    $"devPrivateOrg: {devPrivateOrg}," +
                    $"unlockAll: {unlockAll}," +
                    $"lastDevCheatCheck: {lastDevCheatCheck}," +
                    $"catalogSelectedCategory: {catalogSelectedCategory}," +
                    $"catalogSelectedView: {catalogSelectedView}," +
                    $"alreadySeenTutorial: {alreadySeenTutorial}";
            }
        }

        #region wrappers for getters/setters
        public float HeightSetting
        {
            get => UserSettings.height;
            set
            {
                // Rounds to five decimals and flags a changed height once the result differs from
                // the 1.7 default: 1.700000001 rounds to 1.7 and is not flagged, 1.8 is. The flag
                // is never cleared here.
                var rounded = (float)Math.Round(value, 5);
                if (!HasChangedHeight && Mathf.Abs(rounded - 1.7f) > float.Epsilon)
                {
                    HasChangedHeight = true;
                }
                UpdateSetting(ref UserSettings.height, rounded);
            }
        }
        public bool HeightCMSetting
        {
            get => UserSettings.heightCM;
            set => UpdateSetting(ref UserSettings.heightCM, value);
        }

        public bool HasChangedHeight
        {
            get => UserSettings.hasChangedHeight;
            // Writes the field directly, so this change alone neither marks settings unsaved nor
            // broadcasts.
            private set => UserSettings.hasChangedHeight = value;
        }

        
        public bool SeatedSetting
        {
            get => UserSettings.seated;
            set => UpdateSetting(ref UserSettings.seated, value);
        }
        

        /// <summary>
        /// Represents the volume of master audio
        /// </summary>
        public float MasterVolume {
            get => LocalSettings.masterVol;
            set => UpdateSetting(ref LocalSettings.masterVol, value);
        }

        /// <summary>
        /// Represents the volume of music (aka internal settings) audio
        /// </summary>
        public float MusicVolume {
            get => LocalSettings.musicVol;
            set => UpdateSetting(ref LocalSettings.musicVol, value);
        }

        /// <summary>
        /// Represents the volume of user created laser pointer sounds
        /// </summary>
        public float UserVolume {
            get => LocalSettings.userVol;
            set => UpdateSetting(ref LocalSettings.userVol, value);
        }

        /// <summary>
        /// Represents the volume of the AI's voice
        /// </summary>
        public float AIVolume {
            get => LocalSettings.aiVol;
            set => UpdateSetting(ref LocalSettings.aiVol, value);
        }

        /// <summary>
        /// Represents the volume of media (ex. video players) audio, which is separate from Photon Servers
        /// </summary>
        public float MediaVolume {
            get => LocalSettings.mediaVol;
            set => UpdateSetting(ref LocalSettings.mediaVol, value);
        }

        /// <summary>
        /// DEPRECATED Represents the volume of miscellaneous audio
        /// </summary>
        public float MiscVolume {
            get => LocalSettings.miscVol;
            set => UpdateSetting(ref LocalSettings.miscVol, value);
        }

        /// <summary>
        /// Represents the Catalog's window's selected view (list, grid, hover)
        /// </summary>
        public string CatalogSelectedView {
            get => LocalSettings.catalogSelectedView;
            set => UpdateSetting(ref LocalSettings.catalogSelectedView, value);
        }
        
        public bool AlreadySeenTutorial
        {
            get => LocalSettings.alreadySeenTutorial;
            set => UpdateSetting(ref LocalSettings.alreadySeenTutorial, value);
        }
        
        public bool DevBundles
        {
            get => LocalSettings.devBundles;
            set => UpdateSetting(ref LocalSettings.devBundles, value);
        }
        
        public string DevPrivateOrg
        {
            get => LocalSettings.devPrivateOrg;
            set => UpdateSetting(ref LocalSettings.devPrivateOrg, value);
        }
        
        public bool UnlockAll
        {
            get => LocalSettings.unlockAll;
            set => UpdateSetting(ref LocalSettings.unlockAll, value);
        }
        
        public int LastDevCheatsCheck
        {
            get => LocalSettings.lastDevCheatCheck;
            set => UpdateSetting(ref LocalSettings.lastDevCheatCheck, value);
        }
        
        public bool PrimaryHandRight
        {
            get => UserSettings.primaryHandRight;
            set => UpdateSetting(ref UserSettings.primaryHandRight, value);
        }
        
        public bool TeleportButtonRight
        {
            get => UserSettings.teleportButtonRight;
            set => UpdateSetting(ref UserSettings.teleportButtonRight, value);
        }
        
        public bool IsSnapTurn
        {
            get => UserSettings.isSnapTurn;
            set => UpdateSetting(ref UserSettings.isSnapTurn, value);
        }
        
        public int WalkSpeed
        {
            get => UserSettings.walkSpeed;
            set => UpdateSetting(ref UserSettings.walkSpeed, value);
        }
        
        public bool OneHandedMode
        {
            get => UserSettings.oneHandedMode;
            set => UpdateSetting(ref UserSettings.oneHandedMode, value);
        }
        
        public bool HandTrackingEnabled
        {
            get => UserSettings.handTrackingEnabled;
            set => UpdateSetting(ref UserSettings.handTrackingEnabled, value);
        }
        
        public string SelectedLanguage
        {
            get => UserSettings.selectedLanguage ?? string.Empty;
            set
            {
                // Replaces a null field with an empty string first, because UpdateSetting calls
                // Equals on the current value; a null argument is stored as an empty string.
                if (UserSettings.selectedLanguage == null)
                {
                    UserSettings.selectedLanguage = string.Empty;
                }
                
                UpdateSetting(ref UserSettings.selectedLanguage, value ?? string.Empty);
            }
        }

        public CatalogCategory CatalogSelectedCategory
        {
            // Stored as an int: 1 reads back as ModuleType, and a stored value outside 0 to 3
            // casts to an unnamed enum value.
            get => (CatalogCategory)LocalSettings.catalogSelectedCategory;
            set => UpdateSetting(ref LocalSettings.catalogSelectedCategory, (int)value);
        }
        
        #endregion
        
        public enum CatalogCategory
        {
            /// <summary>
            /// Saved settings hold these members by position, so reordering them changes what
            /// existing saves mean.
            /// </summary>
            CategoricalSubjects,
            ModuleType,
            Availability,
            DetailedSubjects,
        }
        
        /// <summary>
        /// Reload and resume rebroadcast the in-memory settings without reading storage again.
        /// </summary>
        public override void OnReloadComplete()
        {
            Updated();
        }
        
        public override void OnResumeOrGainFocus()
        {
            Updated();
        }
    }
}
