/*
 * Builds the Photon RoomOptions for the room this user hosts and passes them to VXRLJoinState to
 * create the room. SetupRoom chooses the room code, PIN and name, fills the standard custom
 * property set and shows the code and PIN in codeDisplay. CreateNewRoom then uses those stored
 * options, so SetupRoom must run first. Offline rooms go through a coroutine that disconnects,
 * switches Photon to offline mode, waits for the master server and creates a private single-player
 * room. Remote settings supply the default player limit and the tutorial module ID.
 */
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BrabeMex.Startup;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace BrabeMex.Network
{
    public class RoomManager : VXRLCallbacksPun
    {
        [SerializeField] int maxPlayerFallback = 35;
        /// <summary>
        /// Returns maxPlayerFallback while internalMaxPlayers is still 0, which is the case before
        /// remote settings arrive.
        /// </summary>
        public int DefaultMaxPlayers { get => internalMaxPlayers == 0 ? maxPlayerFallback : internalMaxPlayers; private set => internalMaxPlayers = value; }

        int internalMaxPlayers;

        /// <summary>
        /// Null until SetupRoom or the offline setup runs; ChangedCustomName and ToggleRoomPrivacy
        /// do nothing while it is null.
        /// </summary>
        Photon.Realtime.RoomOptions roomOptions = null;
        /// <summary>
        /// Written into the IsPrivate property, and also decides whether a previous code starting
        /// with 'A' is kept on a rebuild.
        /// </summary>
        bool currentlyPrivate;

        private Coroutine offlineRoomCo;

        private string tutorialModule;

        public override void OnRemoteSettingsReceived()
        {
            var maxPlayers = NexusRemoteSettings.GetSetting<int>("vxrl.photon.maxplayers");
            // A remote value of 0 is treated as unset and falls back to the serialized default.
            internalMaxPlayers = maxPlayers == 0 ? maxPlayerFallback : maxPlayers;
            tutorialModule = NexusRemoteSettings.GetSetting<string>("vxrl.modules.tutorial");
        }

        #region Room Lists
        public void ClearRoomListsOnDisconnect()
        {
            OfficialRoomListHolder.Instance.ClearRoomListsOnDisconnect();
        }
        #endregion
        #region Setup Room
        [SerializeField] TMPro.TextMeshProUGUI codeDisplay;
        [SerializeField] NewVXRLInputField customNameField;
        [SerializeField] TMPro.TextMeshProUGUI customNameHint;

        /// <summary>
        /// Prefills the name field with a translated default that includes the nickname; this
        /// happens only when a module is selected.
        /// </summary>
        public void InitallySetName()
        {
            if (VXRLMenu.Initialized && VXRLDownloadState.Instance.CurrentStoredModule != null)
            {
                VXRLTranslationHandler.TranslateImmediate(customNameHint, "vxrlmenu_roomlist_initial_name", PhotonNetwork.NickName);
                customNameField.SetTextWithoutNotify(customNameHint.text);
            }
        }

        /// <summary>
        /// Edits the already-built options while the field is visible, so a name typed after
        /// SetupRoom still reaches CreateNewRoom.
        /// </summary>
        public void ChangedCustomName()
        {
            if (customNameField.gameObject.activeInHierarchy && roomOptions != null)
            {
                if (roomOptions.CustomRoomProperties.ContainsKey("CustomName"))
                {
                    roomOptions.CustomRoomProperties["CustomName"] = LatestCustomName();
                }
                else
                {
                    roomOptions.CustomRoomProperties.Add("CustomName", LatestCustomName());
                }
            }
        }

        /// <summary>
        /// Returns the literal "null" when the field is empty and no module is selected; with a
        /// module, it returns the translated module name, falling back to ModuleName.
        /// </summary>
        private string LatestCustomName()
        {
            string room_name = "null";
            if (string.IsNullOrEmpty(customNameField.InputFieldText))
            {
                if (VXRLMenu.Initialized && VXRLDownloadState.Instance.CurrentStoredModule != null)
                {
                    room_name = VXRLTranslationHandler.Translate(new VXRLTranslation(VXRLDownloadState.Instance.CurrentStoredModule.TranslationKey).WithFallbackText(VXRLDownloadState.Instance.CurrentStoredModule.ModuleName));
                }
            }
            else
            {
                room_name = customNameField.InputFieldText;
            }
            return room_name;
        }

        public void SetupRoom()
        {
            SetupRoom(true, "", "");
        }
        public void SetupRoom(string customCode, string customPIN)
        {
            SetupRoom(true, customCode, customPIN);
        }

        /// <summary>
        /// newCode is false only when called from ToggleRoomPrivacy; then the previous code is
        /// reused, except that a code starting with 'A' is dropped when the room is no longer
        /// private.
        /// </summary>
        private void SetupRoom(bool newCode, string customCode, string customPIN)
        {
            if (VXRLDownloadState.Instance.CurrentStoredModule == null)
            {
                Debug.LogError("No Lab is currently selected! Unable to set up room!");
                return;
            }

            string roomCode = "";
            string roomPIN = "";

            if (!newCode && roomOptions != null)
            {
                roomCode = roomOptions.CustomRoomProperties["RoomCode"].ToString();
                if (!string.IsNullOrEmpty(roomCode))
                {
                    if (roomCode[0] == 'A')
                    {
                        if (!currentlyPrivate)
                        {
                            roomCode = "";
                        }
                    }
                }
            }

            // A PIN is carried over only together with a kept 'A' code. For example, a previous
            // numeric code such as "482913" is kept, but its PIN is cleared.
            if (!newCode && roomOptions != null && !string.IsNullOrEmpty(roomCode) && roomCode[0] == 'A')
            {
                roomPIN = roomOptions.CustomRoomProperties["RoomPIN"].ToString();
            }

            string x;
            // An empty kept code falls through to customCode, and then to a freshly generated
            // unique code.
            if (!newCode && !string.IsNullOrEmpty(roomCode))
            {
                x = roomCode;
            }
            else
            {
                if (!string.IsNullOrEmpty(customCode))
                {
                    x = customCode;
                }
                else
                {
                    int random_value = RoomCodeManager.GenerateCode();
                    x = random_value.ToString();
                }
            }
            roomCode = x;

            // The PIN is chosen in this order: the kept PIN, then customPIN, then empty.
            string roomPinNew = string.IsNullOrEmpty(roomPIN) ? !string.IsNullOrEmpty(customPIN) ? customPIN : "" : roomPIN;
            VXRLModuleInfo module = VXRLDownloadState.Instance.CurrentStoredModule;

            // The room is created closed but visible. Only the listed keys are shown in the lobby
            // room list. The module's own player limit overrides DefaultMaxPlayers when its flag
            // is set.
            roomOptions = new Photon.Realtime.RoomOptions
            {
                CustomRoomProperties = new Hashtable {
                    { "CustomName", LatestCustomName() }, //this used to use module info ModuleName, but that does not allow for easy translations
                    { "HostName", PhotonNetwork.LocalPlayer.NickName },
                    { "RoomCode", roomCode },
                    { "RoomPIN", roomPinNew },
                    { "IsPrivate", currentlyPrivate },
                    { "Version", Application.version },
                    { "ModuleID", module.ModuleID },
                    { "SceneIndex",  0},
                    { "Can3DPen", true },
                    { "CanSpawnableSpawn", true },
                    { "CanSpawnableUse", true },
                    { "CanUnmute", true },
                    { "MuteNewUsers", false },
                    { "Is3DVoice", false },
                    { "IsMovementFrozen", false }
                },
                CustomRoomPropertiesForLobby = new[]
                {
                    "CustomName", "HostName", "RoomCode", "RoomPIN", "IsPrivate", "Version", "ModuleID", "MuteNewUsers"
                },
                IsOpen = false,
                IsVisible = true,
                MaxPlayers = module.MaxPlayers.flag ? module.MaxPlayers.value : DefaultMaxPlayers
            };

            // Shows the code alone, or the code and PIN on two lines when a PIN exists.
            if (string.IsNullOrEmpty(roomPinNew))
            {
                VXRLTranslationHandler.TranslateImmediate(codeDisplay, "vxrlmenu_roomlist_roomcode", roomCode);
            }
            else
            {
                VXRLTranslationHandler.TranslateFormattedImmediate(codeDisplay, "{0}\n{1}",
                    new VXRLTranslation("vxrlmenu_roomlist_roomcode").WithParameters(roomCode),
                    new VXRLTranslation("vxrlmenu_roomlist_pin").WithParameters(roomPinNew));
            }
        }

        public void CreateNewRoom()
        {
            VXRLJoinState.Instance.EnterI_Create(roomOptions);
        }

        /// <summary>
        /// Does nothing if the remote tutorial module ID is not in the module list; otherwise it
        /// starts that module's download and then the offline room setup.
        /// </summary>
        public void EnterTutorialRoom()
        {
            if (!OfficialModuleListHolder.Modules.TryGetValue(tutorialModule, out var info))
                return;
            info?.Download();
            SetupAndCreateOfflineRoom();
        }

        public void SkipTutorial()
        {
            VXRSettingsManager.Instance.AlreadySeenTutorial = true;
            VXRSettingsManager.Instance.SaveSettings();
        }
        #endregion
        #region Offline Room

        public void SetupAndCreateOfflineRoom()
        {
            // Only one offline setup coroutine can run at a time; a new request is ignored until
            // offlineRoomCo is cleared.
            if (offlineRoomCo == null) offlineRoomCo = StartCoroutine(InternalSetupAndCreateOfflineRoom());
        }

        private IEnumerator InternalSetupAndCreateOfflineRoom()
        {
            // Offline rooms are built from OnTheDocketToDownload, not from CurrentStoredModule, so
            // that module must be set.
            if (VXRLDownloadState.Instance.OnTheDocketToDownload == null)
            {
                Debug.LogError("No Lab is currently selected! Unable to set up room!");
                offlineRoomCo = null;
                yield break;
            }

            VXRLJoinState.LocalOffline = true;

            // The order matters: offline mode is switched on only once the client is idle, and the
            // room is created only after offline mode reports a master-server connection.
            PhotonNetwork.Disconnect();

            yield return new WaitUntil(() => PhotonNetwork.NetworkClientState == ClientState.PeerCreated || PhotonNetwork.NetworkClientState == ClientState.Disconnected);
            PhotonNetwork.OfflineMode = true;
            yield return new WaitUntil(() => PhotonNetwork.NetworkClientState == ClientState.ConnectedToMasterServer);

            roomOptions = GenerateOfflineRoomProps();
            VXRLJoinState.Instance.EnterI_Create(roomOptions);
            offlineRoomCo = null;
        }

        /// <summary>
        /// A static method: the room is private, closed, hidden from lobby lists and limited to one
        /// player, with a unique "Singleplayer" code and no PIN.
        /// </summary>
        public static Photon.Realtime.RoomOptions GenerateOfflineRoomProps()
        {
            VXRLModuleInfo module = VXRLDownloadState.Instance.OnTheDocketToDownload;

            return new Photon.Realtime.RoomOptions
            {
                CustomRoomProperties = new Hashtable {
                    { "CustomName", VXRLTranslationHandler.Translate("vxrlmenu_curr_private_name", PhotonNetwork.NickName) },
                    { "HostName", PhotonNetwork.LocalPlayer.NickName },
                    { "RoomCode", RoomCodeManager.GenerateOfflineCode().ToString() },
                    { "RoomPIN", "" },
                    { "IsPrivate", true },
                    { "Version", Application.version },
                    { "ModuleID", module.ModuleID },
                    { "SceneIndex",  0},
                    { "Can3DPen", true },
                    { "CanSpawnableSpawn", true },
                    { "CanSpawnableUse", true },
                    { "CanUnmute", true },
                    { "MuteNewUsers", false },
                    { "Is3DVoice", false },
                    { "IsMovementFrozen", false }
                },
                CustomRoomPropertiesForLobby = new[]
                {
                    "CustomName", "HostName", "RoomCode", "RoomPIN", "IsPrivate", "Version", "ModuleID", "MuteNewUsers"
                },
                IsOpen = false,
                IsVisible = false,
                MaxPlayers = 1
            };
        }
        #endregion
        #region Join Room
        /// <summary>
        /// Passes the string to Photon unchanged, as the room name to join.
        /// </summary>
        public void JoinRoom(string roomCode)
        {
            PhotonNetwork.JoinRoom(roomCode);
        }
        #endregion
        #region Room Privacy
        /// <summary>
        /// value true means public, so it is inverted into currentlyPrivate before the options are
        /// rebuilt with newCode false.
        /// </summary>
        public void ToggleRoomPrivacy(bool value)
        {
            if (roomOptions == null) return;

            currentlyPrivate = !value;
            SetupRoom(false, "", "");
        }
        #endregion
    }
}
