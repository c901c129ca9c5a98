/*
 * Decides from Nexus remote settings whether this build is out of date, and shows the remote
 * message and update notices in the menu. OnRemoteSettingsReceived first refreshes the shared
 * static LabsIsOutOfDate flag. Then, only with a full menu, it writes the message and chooses
 * between a release update notice, pre-release expiry and a dev sideload notice.
 */
using System;
using TMPro;
using UnityEngine ;
using BrabeMex;
using BrabeMex.Startup;
using VXRLRuntimeSettings = SELSABEXRuntimeSettings;

public class MessageFromNexus : VXRLCallbacks {
    #region Private Variables
    [SerializeField]
    private TextMeshProUGUI nexusMessage;
    [SerializeField]
    private TextMeshProUGUI versionMessage;
    #endregion

    public static bool LabsIsOutOfDate = false;

    /// <summary>
    /// Avoid using LabsIsOutOfDate
    /// </summary>
    public static bool ShouldPreferUserSavedCacheWhenOutOfDate
    {
        get
        {
            return VXRLOfflineLabsSettings.ShouldConnectToInternet && LabsIsOutOfDate;
        }
    }

    public static void RefreshLabsOutOfDateStatus()
    {
        // The flag is cleared first so each refresh starts from scratch. Dev builds, a missing
        // version setting, "-pre" versions and ForceCorrectVersion all leave it false; only a
        // VersionCheck result of -1 sets it.
        LabsIsOutOfDate = false;
        if (VXRLDevBuild.IsDevBuild)
            return;

        string nexusLatestVersionString = NexusRemoteSettings.GetSetting<string>("vxrl.main.version", null);
        if (string.IsNullOrEmpty(nexusLatestVersionString)) return;
        //If im on a pre build skip out of date calculation
        if (!(Application.version.Contains("-pre")) && VXRLReload.VersionCheck(nexusLatestVersionString) == -1)
        {
            if (VXRLRuntimeSettings.Instance == null || !VXRLRuntimeSettings.Instance.ForceCorrectVersion)
            {
                LabsIsOutOfDate = true;
            }
        }
    }

    public override void OnRemoteSettingsReceived()
    {
        // Refreshed before the early return, so the flag stays current even with no menu or a mini
        // menu.
        RefreshLabsOutOfDateStatus();
        if (!VXRLMenu.Initialized || VXRLMenu.MiniMenu)
            return;

        string messageString = NexusRemoteSettings.GetSetting<string>("vxrl.main.message", null);
        string nexusLatestVersionString = NexusRemoteSettings.GetSetting<string>("vxrl.main.version", null);
        string nexusDevVersionString = NexusRemoteSettings.GetSetting<string>("vxrl.dev.version", null);

        nexusMessage.text = messageString;

        if (!VXRLDevBuild.IsDevBuild)
        {
            //Not a dev build
            if (!string.IsNullOrEmpty(nexusLatestVersionString))
            {
                if (LabsIsOutOfDate)
                {
                    versionMessage.text = "A new version of BrabeMex is available!\nPlease exit the app and update to v" + nexusLatestVersionString + "!";
                }
                // Pre-release builds are handled separately: when VersionCheck against the latest
                // version is 0 or below, the reloader marks the pre-release expired and handling
                // stops.
                if (Application.version.Contains("-pre") && VXRLReload.VersionCheck(nexusLatestVersionString) <= 0 && VXRLMenu.Initialized)
                {
                    VXRLMenu.Main.Reloader.SetPreReleaseExpired();

                    return;
                }
            }
        }
        else if (!string.IsNullOrEmpty(nexusDevVersionString) && Application.version != nexusDevVersionString)
        {
            //Is Dev Build AND nexus says there's a newer version
            versionMessage.text = "<color=#FFBF80>A new dev version is available!\nPlease sideload v" + nexusDevVersionString + "!</color>";
        }
        
    }
}
