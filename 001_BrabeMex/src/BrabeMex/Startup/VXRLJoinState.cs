using System.IO;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BrabeMex.Startup
{
    /// <summary>
    /// The room flow, as a state machine on the persistent object: from the starting scene or the lobby
    /// into a Photon room (made, joined from the list or by code, or offline), through the intermediary
    /// scene while the host gets ready and the room's module is fetched, into the module's scene; a host
    /// piloting the room to another module; and back to the lobby. A scene opened by itself (not through
    /// the start or the lobby) runs as a developer room.
    /// </summary>
    public class VXRLJoinState : PunStateMachine
    {
        public const string StartingSceneName = "StartingScene";
        public const string IntermediarySceneName = "IntermediaryScene";
        public const string LobbySceneName = "Lobby";

        public static class States
        {
            public const string InStartingScene = "InStartingScene";
            public const string InLobby = "InLobby";
            public const string Creating = "Creating";
            public const string Joining = "Joining";
            public const string IdleInIntermediary = "IdleInIntermediary";
            public const string WaitingForHost = "WaitingForHost";
            public const string WaitingForDownload = "WaitingForDownload";
            public const string InPhotonRoom = "InPhotonRoom";
            public const string ReturningToLobby = "ReturningToLobby";
            public const string PreInDevRoom = "PreInDevRoom";
            public const string InDevRoom = "InDevRoom";
        }

        // The states that callers compare with by these names.
        public const string InPhotonRoom = States.InPhotonRoom;
        public const string PreInDevRoom = States.PreInDevRoom;
        public const string InDevRoom = States.InDevRoom;

        public static VXRLJoinState Instance { get; private set; }

        /// <summary>Set for a room that stays on this machine (offline mode); the lobby clears it.</summary>
        public static bool LocalOffline;

        /// <summary>Null until the join state exists.</summary>
        public static string CurrentState => Instance ? Instance.GetCurrentState : null;

        public bool BeganInStartingScene { get; private set; }
        public bool BeganInLobbyOrStartingScene { get; private set; }

        public bool IsInStartingScene => SceneManager.GetActiveScene().name == StartingSceneName;
        public bool IsInIntermediaryScene => SceneManager.GetActiveScene().name == IntermediarySceneName;
        public bool IsInLobby => SceneManager.GetActiveScene().name == LobbySceneName;

        private RoomOptions createOptions;
        private string joinRoomName;
        private string moduleSceneName;
        private bool enteredModule;

        public override void Awake()
        {
            if (Instance && Instance != this)
            {
                Destroy(this);
                return;
            }
            Instance = this;
            base.Awake();

            string scene = SceneManager.GetActiveScene().name;
            BeganInStartingScene = scene == StartingSceneName;
            BeganInLobbyOrStartingScene = BeganInStartingScene || scene == LobbySceneName;

            RegisterState(States.InStartingScene, onSceneLoaded: FollowSceneOutsideRoom);
            RegisterState(States.InLobby, onEnter: EnteredLobby, onSceneLoaded: FollowSceneOutsideRoom);
            RegisterState(States.Creating, onEnter: CreateRoom, onJoinedRoom: JoinedRoom,
                onCreateRoomFailed: (code, message) => EnterI_Leaving("", $"Create room failed ({code}, {message})"));
            RegisterState(States.Joining, onEnter: JoinRoom, onJoinedRoom: JoinedRoom,
                onJoinRoomFailed: (code, message) => EnterI_Leaving("", $"Join room failed ({code}, {message})"));
            RegisterState(States.IdleInIntermediary, onSceneLoaded: (scene, mode) =>
            {
                if (scene.name == IntermediarySceneName) SetState(PhotonNetwork.IsMasterClient ? States.WaitingForDownload : States.WaitingForHost);
            });
            RegisterState(States.WaitingForHost);
            RegisterState(States.WaitingForDownload, onEnter: FetchRoomModule, onUpdate: FollowDownload);
            RegisterState(States.InPhotonRoom, onEnter: LoadModuleScene, onSceneLoaded: ModuleSceneLoaded);
            RegisterState(States.ReturningToLobby, onEnter: ReturnToLobby, onLeftRoom: LoadLobby,
                onSceneLoaded: (scene, mode) => { if (scene.name == LobbySceneName) SetState(States.InLobby); });
            RegisterState(States.PreInDevRoom, onJoinedRoom: () => SetState(States.InDevRoom));
            RegisterState(States.InDevRoom, onEnter: () => VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnDevRoomLoaded, l => l.OnDevRoomLoaded()));

            // A joiner waits in the intermediary scene until the host has entered the module and opened the room.
            RegisterTransition(States.WaitingForHost, States.WaitingForDownload, false,
                () => PhotonNetwork.InRoom && (PhotonNetwork.CurrentRoom.IsOpen || PhotonNetwork.IsMasterClient));

            string initial = BeganInStartingScene ? States.InStartingScene : scene == LobbySceneName ? States.InLobby : States.PreInDevRoom;
            StartMachine(initial, autoSync: false, onBeforeRender: false);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            if (Instance == this) Instance = null;
        }

        /// <summary>Makes a room with the given options and goes in (offline when offline mode is on).</summary>
        public void EnterI_Create(RoomOptions roomOptions)
        {
            createOptions = roomOptions;
            SetState(States.Creating);
        }

        /// <summary>Joins the listed room.</summary>
        public void EnterI_Joining(RoomInfo roomInfo)
        {
            joinRoomName = roomInfo.Name;
            SetState(States.Joining);
        }

        /// <summary>
        /// The host has set the room's module and scene: leave the module's scene for the intermediary
        /// scene and enter the new one once it is fetched.
        /// </summary>
        public void EnterI_Piloting()
        {
            ExitModule();
            SetState(States.IdleInIntermediary);
            SceneManager.LoadSceneAsync(IntermediarySceneName);
        }

        /// <summary>
        /// Leaves the room (if in one) and goes back to the lobby. The reason is a translation key, empty
        /// when the player chose to leave.
        /// </summary>
        public void EnterI_Leaving(string reasonKey, string logDetails)
        {
            VXRLDebugLogger.Logger?.NexusLog($"Leaving to lobby: {(string.IsNullOrEmpty(reasonKey) ? "no reason" : reasonKey)} ({logDetails})",
                VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
            if (GetCurrentState == States.ReturningToLobby) return;
            SetState(States.ReturningToLobby);
        }

        private void FollowSceneOutsideRoom(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == LobbySceneName) SetState(States.InLobby);
        }

        private void EnteredLobby()
        {
            LocalOffline = false;
            if (VXRLDownloadState.Instance) VXRLDownloadState.Instance.ReturnedToLobby();
        }

        private void CreateRoom()
        {
            string code = createOptions?.CustomRoomProperties?["RoomCode"] as string;
            PhotonNetwork.CreateRoom(code, createOptions);
        }

        private void JoinRoom()
        {
            PhotonNetwork.JoinRoom(joinRoomName);
        }

        private void JoinedRoom()
        {
            SetState(States.IdleInIntermediary);
            SceneManager.LoadSceneAsync(IntermediarySceneName);
        }

        private static string RoomModuleID => PhotonNetwork.CurrentRoom?.CustomProperties["ModuleID"] as string;

        private static int RoomSceneIndex => PhotonNetwork.CurrentRoom?.CustomProperties["SceneIndex"] is int index ? index : 0;

        private void FetchRoomModule()
        {
            VXRLDownloadState download = VXRLDownloadState.Instance;
            string moduleID = RoomModuleID;
            if (moduleID == null || !OfficialModuleListHolder.Modules.TryGetValue(moduleID, out VXRLModuleInfo module))
            {
                EnterI_Leaving("vxrl_download_lobby_reason_download_failed", $"Room module {moduleID} is not in the module list");
                return;
            }
            if (download.OnTheDocketToDownload != module || download.GetCurrentState == "NothingToDownload")
                module.Download();
        }

        private void FollowDownload()
        {
            VXRLDownloadState download = VXRLDownloadState.Instance;
            if (download.GetCurrentState == "DownloadsFailed")
            {
                EnterI_Leaving("vxrl_download_lobby_reason_download_failed", "Download failed");
                return;
            }
            if (download.GetCurrentState == "DownloadsComplete" && download.CurrentStoredModule != null
                && download.CurrentStoredModule.ModuleID == RoomModuleID)
                SetState(States.InPhotonRoom);
        }

        private void LoadModuleScene()
        {
            AssetBundle bundle = VXRLDownloadState.Instance.StoredBundle;
            string[] scenes = bundle ? bundle.GetAllScenePaths() : new string[0];
            int index = RoomSceneIndex;
            if (scenes.Length == 0 || index < 0 || index >= scenes.Length)
            {
                EnterI_Leaving("vxrl_download_lobby_reason_download_failed", $"The module's bundle has no scene {index}");
                return;
            }
            moduleSceneName = Path.GetFileNameWithoutExtension(scenes[index]);
            SceneManager.LoadSceneAsync(moduleSceneName);
        }

        private void ModuleSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name != moduleSceneName) return;
            // The host opens the room to others once inside; it was made closed.
            if (PhotonNetwork.IsMasterClient && PhotonNetwork.InRoom) PhotonNetwork.CurrentRoom.IsOpen = true;
            enteredModule = true;
            StartCoroutine(TriggerEnteredOnceListening(VXRLDownloadState.Instance.CurrentStoredModule));
        }

        // The dispatch scans the new scene's listeners after this load, so the module's own listeners hear of it once it has.
        private System.Collections.IEnumerator TriggerEnteredOnceListening(VXRLModuleInfo module)
        {
            yield return null;
            while (VXRLCallbackDispatch.Instance && !VXRLCallbackDispatch.Instance.ReadyForVXRLCallbacks) yield return null;
            if (enteredModule)
                VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnModuleJoinedAndEntered, l => l.OnModuleJoinedAndEntered(module));
        }

        private void ExitModule()
        {
            if (!enteredModule) return;
            enteredModule = false;
            VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnModuleExited, l => l.OnModuleExited());
        }

        private void ReturnToLobby()
        {
            ExitModule();
            if (PhotonNetwork.InRoom) PhotonNetwork.LeaveRoom();
            else LoadLobby();
        }

        private void LoadLobby()
        {
            // A room kept on this machine ends with offline mode; the lobby connects again.
            if (PhotonNetwork.OfflineMode) PhotonNetwork.OfflineMode = false;
            LocalOffline = false;
            SceneManager.LoadSceneAsync(LobbySceneName);
        }
    }
}
