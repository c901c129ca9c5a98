/*
 * Drives UI buttons that read and flip shared bool flags, either on the Photon room or on one
 * player, and keeps each button's labels in step with the stored value. RoomCommand buttons read
 * the room's custom properties. Toggle writes only the room key, while Tied writes the room key
 * and then copies the same value onto players, skipping hosts and co-hosts unless applyToMaster is
 * set. PlayerCommand buttons read and write a flag on the single player behind a PlayerListing.
 * InitButton must run first to compute visibility, set labels and wire the click handler;
 * RefreshFromProperties only relabels from current properties.
 */
using PhotonNetworkStandalone = Photon.Pun.PhotonNetwork;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BrabeMex.Startup;

public class RoomAndPlayerCommands
{
    /// <summary>
    /// None does nothing on click, and OneTime only fires oneTimeEvent; both always read as false.
    /// Toggle and Tied flip a stored bool property.
    /// </summary>
    public enum CommandType { None, OneTime, Toggle, Tied }

    /// <summary>
    /// Writes a bool room property through Photon custom properties.
    /// Photon syncs it and fires OnRoomPropertiesUpdate on all clients.
    /// </summary>
    static void SetRoomProperty(string roomProperty, bool value)
    {
        // Outside a room the call returns silently and nothing is written.
        if (!PhotonNetworkStandalone.InRoom || PhotonNetworkStandalone.CurrentRoom == null) return;
        // Keys that HostModerationPropertyGuard reports as host-authored may only be written by
        // the local host or co-host; offline mode skips this check.
        if (HostModerationPropertyGuard.IsHostAuthoredRoomKey(roomProperty) &&
            !PhotonPlayerDataHolder.IsLocalHostOrCoHost() &&
            !PhotonNetworkStandalone.OfflineMode)
        {
            Debug.LogWarning($"[RoomAndPlayerCommands] Blocked unauthorized room write of \"{roomProperty}\".");
            return;
        }

        Room room = PhotonNetworkStandalone.CurrentRoom;
        // Only this one key is sent, so other room properties keep their values, and the null
        // expected-properties argument makes the write unconditional.
        ExitGames.Client.Photon.Hashtable customRoomProps = new ExitGames.Client.Photon.Hashtable();
        customRoomProps.Add(roomProperty, value);
        room.SetCustomProperties(customRoomProps, null, null);
    }

    /// <summary>
    /// Writes a bool player property through PhotonPlayerDataHolder.
    /// </summary>
    static void SetPlayerProperty(string playerProperty, bool value, Player player)
    {
        PhotonPlayerDataHolder.SetPlayerData(player, playerProperty, value);
    }

    /// <summary>
    /// Writes the value onto every player in the current room that ShouldApplyTiedPropertyTo
    /// accepts, gated by the same host/co-host rule as host-authored room keys.
    /// </summary>
    static void SetAllPlayersProperty(string playerProperty, bool value, bool applyToHostStaff)
    {
        // Only the local host or co-host may apply a property to all players,
        // unless the session runs in offline mode.
        if (!PhotonPlayerDataHolder.IsLocalHostOrCoHost() &&
            !PhotonNetworkStandalone.OfflineMode)
        {
            Debug.LogWarning($"[RoomAndPlayerCommands] Blocked unauthorized SetAllPlayersProperty(\"{playerProperty}\").");
            return;
        }
        foreach (var playerItem in PhotonNetworkStandalone.CurrentRoom.Players)
        {
            if (!ShouldApplyTiedPropertyTo(playerItem.Value, applyToHostStaff))
                continue;

            SetPlayerProperty(playerProperty, value, playerItem.Value);
        }
    }

    /// <summary>
    /// Null players are never accepted. With applyToHostStaff true every player is accepted;
    /// otherwise only players who are neither host nor co-host.
    /// </summary>
    static bool ShouldApplyTiedPropertyTo(Player player, bool applyToHostStaff)
    {
        if (player == null)
            return false;

        if (applyToHostStaff)
            return true;

        return !PhotonPlayerDataHolder.IsPlayerHostOrCoHost(player);
    }

    /// <summary>
    /// Copies the room's current value of each staff-exempt Tied command onto one non-staff player,
    /// so that player ends up with the same flags as everyone else.
    /// </summary>
    public static void SyncPlayerToRoomTiedStaffExemptProperties(Player player, RoomCommand[] commands)
    {
        if (player == null || commands == null ||
            !PhotonNetworkStandalone.InRoom || PhotonNetworkStandalone.CurrentRoom == null)
            return;

        // Hosts and co-hosts are exempt from these properties, so their own values are left
        // untouched.
        if (PhotonPlayerDataHolder.IsPlayerHostOrCoHost(player))
            return;

        var roomProps = PhotonNetworkStandalone.CurrentRoom.CustomProperties;
        if (roomProps == null)
            return;

        foreach (var roomCommand in commands)
        {
            // Only Tied commands with applyToMaster false and a non-empty key are synced; entries
            // that are null are skipped.
            if (roomCommand == null ||
                roomCommand.commandType != CommandType.Tied ||
                roomCommand.applyToMaster ||
                string.IsNullOrEmpty(roomCommand.propertyString))
                continue;

            // If the room has no bool under the key, the player's value is left alone.
            if (roomProps.TryGetValue(roomCommand.propertyString, out object roomValueObj) &&
                roomValueObj is bool roomValue)
            {
                // When the player already holds the same bool, the write is skipped, so no
                // property update is sent that would change nothing.
                if (player.CustomProperties != null &&
                    player.CustomProperties.TryGetValue(roomCommand.propertyString, out object playerValueObj) &&
                    playerValueObj is bool playerValue &&
                    playerValue == roomValue)
                {
                    continue;
                }

                SetPlayerProperty(roomCommand.propertyString, roomValue, player);
            }
        }
    }

    #region Classes

    /// <summary>
    /// A room-wide command whose value lives in a room custom property.
    /// </summary>
    [Serializable]
    public class RoomCommand
    {
        [Flags]
        public enum VisibilityLogic
        {
            None = 0,
            /// <summary>
            /// Only these two flags are checked, and they start at bit 1.
            /// </summary>
            InCreatorSpace = 1 << 1,
            NotInCreatorSpace = 1 << 2,
        }

        public Button button;
        public CommandType commandType;
        public VisibilityLogic visibilityLogic;
        public ChangingText[] changingTexts;
        public string propertyString;
        /// <summary>
        /// When false, Tied writes skip hosts and co-hosts, and only these commands are handled by
        /// SyncPlayerToRoomTiedStaffExemptProperties.
        /// </summary>
        public bool applyToMaster;
        public UnityEngine.Events.UnityEvent oneTimeEvent;
        /// <summary>
        /// Computed once in InitButton and reused by SetText to show or hide every label.
        /// </summary>
        bool isVisible;
        public void InitButton()
        {
            isVisible = CalculateVisibility();

            // For Tied commands, the local player's property is set to the room's current value at
            // init, so a player who joins late takes on the room state.
            bool startVal = GetValue();
            if (commandType == CommandType.Tied &&
                ShouldApplyTiedPropertyTo(PhotonNetworkStandalone.LocalPlayer, applyToMaster))
            {
                SetPlayerProperty(propertyString, startVal, PhotonNetworkStandalone.LocalPlayer);
            }
            SetText(startVal);

            // Labels are still set when no button is assigned.
            if (!button) return;
            // Clearing the listeners first means repeated InitButton calls leave one handler
            // instead of adding another on each call.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                // The value is read again at click time. For example, if the room holds true, the
                // click writes false.
                bool newValue = !GetValue();

                switch (commandType)
                {
                    case CommandType.None:
                        break;
                    case CommandType.OneTime:
                        oneTimeEvent?.Invoke();
                        break;
                    case CommandType.Toggle:
                        SetRoomProperty(propertyString, newValue);
                        break;
                    case CommandType.Tied:
                        // The room write comes first, then the per-player writes; each is gated
                        // separately by its own permission check.
                        SetRoomProperty(propertyString, newValue);
                        SetAllPlayersProperty(propertyString, newValue, applyToMaster);
                        break;
                }
            });

            // A hidden button still keeps its handler; only its GameObject is deactivated.
            button.gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Relabels only. None and OneTime have no stored value, and an empty key has nothing to
        /// look up.
        /// </summary>
        public void RefreshFromProperties()
        {
            if (commandType != CommandType.Toggle && commandType != CommandType.Tied)
                return;

            if (string.IsNullOrEmpty(propertyString))
                return;

            SetText(GetValue());
        }

        bool GetValue()
        {
            if (commandType == CommandType.None || commandType == CommandType.OneTime)
                return false;

            // Returns false when there is no room, no properties, no such key, or a non-bool
            // value.
            return PhotonNetworkStandalone.CurrentRoom != null &&
                   PhotonNetworkStandalone.CurrentRoom.CustomProperties != null &&
                   PhotonNetworkStandalone.CurrentRoom.CustomProperties.TryGetValue(propertyString, out object roomValueObj) &&
                   roomValueObj is bool roomValue &&
                   roomValue;
        }

        /// <summary>
        /// Each entry with a text object is shown or hidden by isVisible, then given trueText or
        /// falseText through the translation handler. An empty string leaves the current text as it
        /// is.
        /// </summary>
        void SetText(bool value)
        {
            foreach (var item in changingTexts)
            {
                if (item.text)
                {
                    item.text.gameObject.SetActive(isVisible);
                    if (value)
                    {
                        if (!string.IsNullOrEmpty(item.trueText))
                            VXRLTranslationHandler.TranslateImmediate(item.text, item.trueText);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(item.falseText))
                            VXRLTranslationHandler.TranslateImmediate(item.text, item.falseText);
                    }
                }
            }
        }

        /// <summary>
        /// Every set flag must pass. If both InCreatorSpace and NotInCreatorSpace are set, one of
        /// them always fails, so the button is hidden. With neither flag set, it is always visible.
        /// </summary>
        bool CalculateVisibility()
        {
            if (visibilityLogic.HasFlag(VisibilityLogic.InCreatorSpace) && !VXRLDownloadState.Instance.CurrentModule.IsCreatorSpaceExternally)
                return false;
            if (visibilityLogic.HasFlag(VisibilityLogic.NotInCreatorSpace) && VXRLDownloadState.Instance.CurrentModule.IsCreatorSpaceExternally)
                return false;

            return true;
        }
    }

    /// <summary>
    /// A per-player command shown on a PlayerListing; its value is a custom property of that
    /// listing's player.
    /// </summary>
    [Serializable]
    public class PlayerCommand
    {
        [Flags]
        public enum VisibilityLogic
        {
            None = 0,
            /// <summary>
            /// Flags use bits 0 to 7, and any combination can be set.
            /// </summary>
            VisibleToHostOrCoHost = 1 << 0,
            IsMyListing = 1 << 1,
            IsNotMyListing = 1 << 2,
            IsHostsListing = 1 << 3,
            InCreatorSpace = 1 << 4,
            NotInCreatorSpace = 1 << 5,
            IsNotHostsListing = 1 << 6,
            VisibleToHostOnly = 1 << 7
        }
        public Button button;
        public CommandType commandType;
        public VisibilityLogic visibilityLogic;
        public ChangingText[] changingTexts;
        public string propertyString;
        public UnityEngine.Events.UnityEvent oneTimeEvent;
        public bool isVisible;

        /// <summary>
        /// The listing is captured by the click handler, so each click acts on the player it was
        /// initialised with.
        /// </summary>
        public void InitButton(PlayerListing playerListing)
        {
            isVisible = CalculateVisibility(playerListing);

            SetText(GetValue(playerListing));

            if (!button) return;
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                bool newValue = !GetValue(playerListing);

                switch (commandType)
                {
                    case CommandType.None:
                        break;
                    case CommandType.OneTime:
                        oneTimeEvent?.Invoke();
                        break;
                    case CommandType.Toggle:
                    case CommandType.Tied:
                        // Only the master client may change IsCoHost; clicks from anyone else are
                        // ignored.
                        if (propertyString == "IsCoHost" &&
                            !PhotonNetworkStandalone.IsMasterClient)
                            break;

                        // Toggle and Tied behave the same here: only the listed player is written,
                        // with no room property involved.
                        SetPlayerProperty(propertyString, newValue, playerListing.GetPlayer);
                        break;
                }
            });

            button.gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Relabels from the listed player's current properties; it does nothing without a listing
        /// or player.
        /// </summary>
        public void RefreshFromProperties(PlayerListing playerListing)
        {
            if (playerListing == null || playerListing.GetPlayer == null)
                return;

            if (commandType != CommandType.Toggle && commandType != CommandType.Tied)
                return;

            if (string.IsNullOrEmpty(propertyString))
                return;

            SetText(GetValue(playerListing));
        }
        bool GetValue(PlayerListing playerListing)
        {
            if (commandType == CommandType.None || commandType == CommandType.OneTime)
                return false;

            // Returns false for a missing listing, player or properties, a missing key, or a
            // non-bool value.
            if (playerListing?.GetPlayer?.CustomProperties == null)
                return false;

            if (!playerListing.GetPlayer.CustomProperties.TryGetValue(propertyString, out object valueObj) ||
                valueObj is not bool value)
                return false;

            return value;
        }

        public void SetText(bool value)
        {
            foreach (var item in changingTexts)
            {
                if (item.text)
                {
                    item.text.gameObject.SetActive(isVisible);
                    if (value)
                    {
                        if (!string.IsNullOrEmpty(item.trueText))
                            VXRLTranslationHandler.TranslateImmediate(item.text, item.trueText);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(item.falseText))
                            VXRLTranslationHandler.TranslateImmediate(item.text, item.falseText);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false as soon as any set flag fails. For example, IsNotMyListing together with
        /// VisibleToHostOrCoHost shows the button only to a host or co-host, on other players'
        /// rows. An IsCoHost button is hidden from everyone but the master client, whatever its
        /// flags.
        /// </summary>
        bool CalculateVisibility(PlayerListing playerListing)
        {
            if (propertyString == "IsCoHost" &&
                !PhotonNetworkStandalone.IsMasterClient)
                return false;
            if (visibilityLogic.HasFlag(VisibilityLogic.VisibleToHostOnly) && !PhotonNetworkStandalone.IsMasterClient)
                return false;
            if (visibilityLogic.HasFlag(VisibilityLogic.VisibleToHostOrCoHost) && !PhotonPlayerDataHolder.IsLocalHostOrCoHost())
                return false;
            if (visibilityLogic.HasFlag(VisibilityLogic.IsMyListing) && playerListing.GetPlayer != PhotonNetworkStandalone.LocalPlayer)
                return false;
            if (visibilityLogic.HasFlag(VisibilityLogic.IsNotMyListing) && playerListing.GetPlayer == PhotonNetworkStandalone.LocalPlayer)
                return false;
            if (visibilityLogic.HasFlag(VisibilityLogic.IsHostsListing) && playerListing.GetPlayer != PhotonNetworkStandalone.MasterClient)
                return false;
            if (visibilityLogic.HasFlag(VisibilityLogic.InCreatorSpace) && !VXRLDownloadState.Instance.CurrentModule.IsCreatorSpaceExternally)
                return false;
            if (visibilityLogic.HasFlag(VisibilityLogic.NotInCreatorSpace) && VXRLDownloadState.Instance.CurrentModule.IsCreatorSpaceExternally)
                return false;
            if (visibilityLogic.HasFlag(VisibilityLogic.IsNotHostsListing) && playerListing.GetPlayer == PhotonNetworkStandalone.MasterClient)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Pairs a label with the text to show for a true value and for a false value.
    /// </summary>
    [Serializable]
    public struct ChangingText
    {
        public TextMeshProUGUI text;
        public string falseText;
        public string trueText;
    }

    #endregion Classes
}
