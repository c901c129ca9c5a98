/*
 * Keeps a static list of named text sections, each growing by timestamped lines that
 * AddAdditionalInfo appends. Separately, while enabled, the component registers with Photon and
 * turns connection, lobby, matchmaking, error and IVXRLCallbacks events into one-line messages for
 * SELSABEXDebugLogger at ADDITIONAL_DEBUG_INFO. Within this class, the static list is written only
 * by AddAdditionalInfo, and the callback handlers never touch it.
 */
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using UnityEngine;
using SELSABEXDebugLogger = VXRLDebugLogger;
using SELSABEXModuleInfo = VXRLModuleInfo;

public class DebugLogAdditionalInfo : MonoBehaviour, IConnectionCallbacks, ILobbyCallbacks, IMatchmakingCallbacks, IErrorInfoCallback, IVXRLCallbacks
{
    /// <summary>
    /// Returns the same list instance rather than a copy, so callers see later appends and can also
    /// change the list.
    /// </summary>
    public static List<AdditionalInfo> AdditionalInfos => additionalInfos;
    /// <summary>
    /// Static, so it is shared by every instance and outlives any one component. It holds one entry
    /// per distinct section title, in order of first use.
    /// </summary>
    private static readonly List<AdditionalInfo> additionalInfos = new List<AdditionalInfo>();

    /// <summary>
    /// Finds the section by exact, case-sensitive title or creates it with empty data, then appends
    /// a line break, a timestamp, " - " and the text. A new section's data therefore always begins
    /// with "\n". With newLine set, an extra "\n" goes before that, leaving a blank line.
    /// </summary>
    public static void AddAdditionalInfo(string incomingInfo, string additionalInfoSection, bool newLine = false)
    {
        string timestamp;
        try
        {
            // Example: Time.time = 125.5 gives TotalMinutes 2, Seconds 5 and Milliseconds 500,
            // which prints "[02m:05.500s]". D2 is only a minimum width, so 100 or more minutes
            // print three digits.
            System.TimeSpan t = System.TimeSpan.FromSeconds(Time.time);
            timestamp = string.Format("[{0:D2}m:{1:D2}.{2:D3}s]", (int)t.TotalMinutes, t.Seconds, t.Milliseconds);
        }
        catch
        {
            // Time.time may only be read on Unity's main thread, so a call from any other thread
            // gets this placeholder stamp instead of failing.
            timestamp = "[XXx:XX.XXXx]";
        }

        // Linear search by title; the first match wins.
        AdditionalInfo info = additionalInfos.Find(info => info.title == additionalInfoSection);

        if (info == null)
        {
            info = new AdditionalInfo(additionalInfoSection, "");
            additionalInfos.Add(info);
        }

        if (newLine)
        {
            info.data += "\n";
        }

        info.data += "\n" + timestamp + " - " + incomingInfo;
    }

    private void OnEnable()
    {
        // Registering in OnEnable and removing in OnDisable means Photon callbacks reach this
        // object only while it is enabled, and never after it is disabled or destroyed.
        PhotonNetwork.AddCallbackTarget(this);
    }

    private void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    #region Connection Callbacks
    public void OnDisconnected(DisconnectCause cause)
    {
        // The null-conditional means messages are silently dropped while no logger exists. The
        // second argument is the logger's own LogType category, and the third is
        // UnityEngine.LogType.
        SELSABEXDebugLogger.Logger?.NexusLog(String.Format("Photon: OnDisconnected ({0})", cause), SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnConnected()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("Photon: OnConnected", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnConnectedToMaster()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("Photon: OnConnectedToMaster", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    /// <summary>
    /// The empty handlers exist only because the implemented interfaces require every member.
    /// </summary>
    public void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics)
    {
        // do nothing
    }

    public void OnJoinedLobby()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("Photon: OnJoinedLobby", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnLeftLobby()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("Photon: OnLeftLobby", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnFriendListUpdate(List<FriendInfo> friendList)
    {
        // do nothing
    }

    public void OnCreatedRoom()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("Photon: OnCreatedRoom", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnJoinedRoom()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("Photon: OnJoinedRoom", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnLeftRoom()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("Photon: OnLeftRoom", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnCreateRoomFailed(short returnCode, string message)
    {
        // Photon's return code and message are placed in the text so the failure reason is kept.
        SELSABEXDebugLogger.Logger?.NexusLog(String.Format("Photon: OnCreateRoomFailed ({0}, {1})", returnCode, message), SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnJoinRandomFailed(short returnCode, string message)
    {
        // do nothing
    }

    public void OnJoinRoomFailed(short returnCode, string message)
    {
        SELSABEXDebugLogger.Logger?.NexusLog(String.Format("Photon: OnJoinRoomFailed ({0}, {1})", returnCode, message), SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnCustomAuthenticationFailed(string debugMessage)
    {
        // do nothing
    }

    public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
    {
        // do nothing
    }

    public void OnRegionListReceived(RegionHandler regionHandler)
    {
        // do nothing
    }
    #endregion

    #region Lobby Callbacks
    public void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        // do nothing
    }
    #endregion

    #region Error Info Callbacks
    public void OnErrorInfo(ErrorInfo errorInfo)
    {
        // The ErrorInfo is formatted through its ToString.
        SELSABEXDebugLogger.Logger?.NexusLog(String.Format("Photon: OnErrorInfo ({0})", errorInfo), SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }
    #endregion

    #region SELSABEX Account Callbacks
    public void OnLoginSuccessful()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("SELSABEXAccount: OnLoginSuccessful", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnLogoutSuccessful()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("SELSABEXAccount: OnLogoutSuccessful", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnForcedLogout()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("SELSABEXAccount: OnForcedLogout", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnUserFilesFetched()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("SELSABEXAccount: OnUserFilesFetched", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }
    #endregion

    #region SELSABEX BrabeMex Callbacks
    public void OnPauseOrLoseFocus()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("BrabeMex: OnPauseOrLoseFocus", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnResumeOrGainFocus()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("BrabeMex: OnResumeOrGainFocus", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }
    #endregion

    #region SELSABEX SELSABEXSettings Callbacks
    public void OnAvatarUpdated()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("SELSABEXSettings: OnAvatarUpdated", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnNickNameChanged()
    {
        // PhotonNetwork.NickName is read when the callback fires, so the message shows the name in
        // effect at that moment.
        SELSABEXDebugLogger.Logger?.NexusLog("SELSABEXSettings: OnNickNameChanged (" + PhotonNetwork.NickName + ")", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnHandsInitialized()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("SELSABEXSettings: OnHandsInitialized", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }
    #endregion

    #region SELSABEX SELSABEXMultiplayer Callbacks
    public void OnDevRoomLoaded()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("SELSABEXMultiplayer: OnDevRoomLoaded", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnModuleJoinedAndEntered(SELSABEXModuleInfo module)
    {
        SELSABEXDebugLogger.Logger?.NexusLog("SELSABEXMultiplayer: OnModuleJoinedAndEntered (" + module.ModuleID + ")", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnModuleExited()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("SELSABEXMultiplayer: OnModuleExited", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnSessionEndedByHost()
    {
        SELSABEXDebugLogger.Logger?.NexusLog("SELSABEXMultiplayer: OnSessionEndedByHost", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    public void OnLanguageChanged(string lang)
    {
        // When lang is null, string concatenation treats it as empty, giving "()".
        SELSABEXDebugLogger.Logger?.NexusLog("SELSABEXMultiplayer: OnLanguageChanged (" + lang + ")", SELSABEXDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
    }

    /// <summary>
    /// Left as a no-op, so these events produce no log line.
    /// </summary>
    public void OnModulesLoaded()
    {
        // do nothing
    }

    public void OnSpawnablesLoaded()
    {
        // do nothing
    }
    #endregion

    #region SELSABEX SELSABEXDeveloperConsole Callbacks

    /// <summary>
    /// The developer-console events are all no-ops here.
    /// </summary>
    public void OnBeforeReload()
    {
        // do nothing
    }

    public void OnReloadComplete()
    {
        // do nothing
    }

    public void OnDevCheats()
    {
        // do nothing
    }

    public void OnLocalSettingsUpdated()
    {
        // do nothing
    }

    public void OnUserSettingsUpdated()
    {
        // do nothing
    }

    public void OnRemoteSettingsReceived()
    {
        // do nothing
    }

    public void OnUpdatedRoomList()
    {
        // do nothing
    }
    #endregion
}
