using BrabeMex.Network;
using ProgramServer;
using BrabeMex.Startup;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests.AStart
{
    // Rooms from the lobby: an offline room of a module, entered through the intermediary scene once its bundle is in.
    public class RoomTests : StartRun
    {
        class EnteredListener : VXRLCallbacks
        {
            public VXRLModuleInfo Entered;
            public int Exited;
            public override void OnModuleJoinedAndEntered(VXRLModuleInfo module) { Entered = module; }
            public override void OnModuleExited() { Exited++; }
        }

        RoomManager Rooms;
        EnteredListener Listener;

        public RoomTests()
        {
            StartToLobby();
            Rooms = new GameObject("Rooms").AddComponent<RoomManager>();
            // A listener that lasts from scene to scene sits under the persistent object, where the dispatch finds it.
            Listener = new GameObject("Listener").AddComponent<EnteredListener>();
            Listener.transform.SetParent(LabsDontDestroyOnLoad.Instance.transform);
        }

        void EnterOfflineRoom(string moduleID)
        {
            OfficialModuleListHolder.Modules[moduleID].Download();
            Rooms.SetupAndCreateOfflineRoom();
        }

        [Fact]
        public void AnOfflineRoomOfAFreeModuleIsEnteredThroughTheIntermediaryScene()
        {
            EnterOfflineRoom("TOUR");
            // The module's listeners hear of the entry once the dispatch has found them in its scene.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Tour" && Listener.Entered != null));
            Assert.Equal("InPhotonRoom", VXRLJoinState.CurrentState);

            Assert.True(PhotonNetwork.OfflineMode);
            Assert.True(VXRLJoinState.LocalOffline);
            var room = PhotonNetwork.CurrentRoom;
            Assert.Equal("TOUR", room.CustomProperties["ModuleID"]);
            Assert.StartsWith("Singleplayer", (string)room.CustomProperties["RoomCode"]);
            Assert.Equal(1, room.MaxPlayers);
            Assert.Same(OfficialModuleListHolder.Modules["TOUR"], Listener.Entered);
            Assert.Same(OfficialModuleListHolder.Modules["TOUR"], VXRLDownloadState.Instance.CurrentModule);
        }

        [Fact]
        public void LeavingGoesBackToTheLobbyOnline()
        {
            EnterOfflineRoom("TOUR");
            Assert.True(EngineLoop.RunUntil(() => VXRLJoinState.CurrentState == "InPhotonRoom"));

            VXRLJoinState.Instance.EnterI_Leaving("", "test");
            Assert.True(EngineLoop.RunUntil(() => VXRLJoinState.CurrentState == "InLobby"));

            Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
            Assert.False(PhotonNetwork.OfflineMode);
            Assert.False(VXRLJoinState.LocalOffline);
            Assert.Equal(1, Listener.Exited);
            Assert.Null(VXRLDownloadState.Instance.CurrentModule);
        }

        [Fact]
        public void ALockedModuleIsNotFetchedAndTheRoomIsLeft()
        {
            EnterOfflineRoom("CHEMLAB");
            Assert.True(EngineLoop.RunUntil(() => VXRLDownloadState.CurrentState == "DownloadsFailed"));
            Assert.True(EngineLoop.RunUntil(() => VXRLJoinState.CurrentState == "InLobby" && SceneManager.GetActiveScene().name == "Lobby"));

            Assert.Null(Listener.Entered);
            Assert.Null(VXRLDownloadState.Instance.CurrentStoredModule);
        }

        [Fact]
        public void APurchaseUnlocksThePaidModule()
        {
            RoutesStart.Grant("ada@example.org", "vxrsub");
            Run(() => VXRAccount.Instance.Login("ada@example.org", "pw", "", false));
            Run(() => VXRAccount.Instance.GetInventory());
            // The catalogue is built again for the signed-in account, as the menu's reload does.
            Run(() => OfficialModuleListHolder.Instance.FillModuleList(
                Newtonsoft.Json.JsonConvert.DeserializeObject<SELSABEXParsedModuleInfo[]>(
                    System.IO.File.ReadAllText(System.IO.Path.Combine(ProgramServer.StandInServer.DefaultDataDir(), "brabemex", "BrabeMexModuleData.json")),
                    SELSABEXParsedInfo.GetJsonSettings()),
                new System.Collections.Generic.HashSet<string>(), null));

            Assert.True(OfficialModuleListHolder.Modules["CHEMLAB"].Unlocked);
        }
    }
}
