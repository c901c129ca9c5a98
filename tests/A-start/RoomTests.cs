/*
 * Each test starts in the lobby with a RoomManager and a listener kept under the persistent
 * object. It then drives rooms through the join state. Offline rooms come from downloading a
 * module and asking for a singleplayer room. Online rooms connect through the menu's network
 * manager and create a room with a code and PIN. Progress is watched through the join and download
 * states and the active scene, which passes through the intermediary scene before the module's
 * scene. Other tests cover finding a private room by code and PIN, the exile list kept as a room
 * property, telegrams to a networked object, and a purchase unlocking a paid module.
 */
using BrabeMex.Network;
using ProgramServer;
using BrabeMex.Startup;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests.AStart
{
    // Rooms from the lobby: made offline or online (code, PIN), entered through the intermediary scene once the module's bundle
    // is in, left for the lobby; found by code; the host's moderation; named messages inside.
    public class RoomTests : StartRun
    {
        /// <summary>
        /// Keeps the last entered module and counts exits, so tests can check that the callbacks
        /// fired and how many times.
        /// </summary>
        class EnteredListener : VXRLCallbacks
        {
            public VXRLModuleInfo Entered;
            public int Exited;
            public override void OnModuleJoinedAndEntered(VXRLModuleInfo module) { Entered = module; }
            public override void OnModuleExited() { Exited++; }
        }

        /// <summary>
        /// A networked object that registers a "Ping" handler on its own PhotonView when
        /// LazyRegister is called; the handler stores the text it receives.
        /// </summary>
        class Board : MonoBehaviourPun, TelegramSystem.ILazyTelegram
        {
            public string Got;
            public void LazyRegister() => TelegramSystem.Telegram.Register("Ping", photonView, new System.Action<string>(text => Got = text));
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
            // The download is started first, and the tests then wait on the states for the room
            // and scene to follow.
            OfficialModuleListHolder.Modules[moduleID].Download();
            Rooms.SetupAndCreateOfflineRoom();
        }

        [Fact]
        public void AnOfflineRoomOfAFreeModuleIsEnteredThroughTheIntermediaryScene()
        {
            var scenes = new System.Collections.Generic.List<string>();
            EnteredListener inModule = null;
            // The module's scene holds its own listener, there before its load is announced.
            SceneManager.activeSceneChanged += (from, to) =>
            {
                scenes.Add(to.name);
                // The listener is added as soon as the tour scene becomes active, so it is already
                // present when the entry is announced.
                if (to.name == "Tour") inModule = new GameObject("Module listener").AddComponent<EnteredListener>();
            };

            EnterOfflineRoom("TOUR");
            // The module's listeners hear of the entry once the dispatch has found them in its scene.
            Assert.True(EngineLoop.RunUntil(() => inModule != null && inModule.Entered != null));
            // Exactly two scene changes happen, the intermediary scene and then the module's, with
            // no return to the lobby in between.
            Assert.Equal(new[] { "IntermediaryScene", "Tour" }, scenes);
            Assert.Equal("InPhotonRoom", VXRLJoinState.CurrentState);

            Assert.True(PhotonNetwork.OfflineMode);
            Assert.True(VXRLJoinState.LocalOffline);
            var room = PhotonNetwork.CurrentRoom;
            Assert.Equal("TOUR", room.CustomProperties["ModuleID"]);
            // An offline room gets a code starting with Singleplayer and holds one player at most.
            Assert.StartsWith("Singleplayer", (string)room.CustomProperties["RoomCode"]);
            Assert.Equal(1, room.MaxPlayers);
            Assert.Same(OfficialModuleListHolder.Modules["TOUR"], Listener.Entered);
            // The persistent listener and the download state hold the very same module object from
            // the official list.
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
            // Leaving switches offline mode off again, so the lobby is back online.
            Assert.False(PhotonNetwork.OfflineMode);
            Assert.False(VXRLJoinState.LocalOffline);
            // The exit is heard once, by the listener that survived both scene changes.
            Assert.Equal(1, Listener.Exited);
            Assert.Null(VXRLDownloadState.Instance.CurrentModule);
        }

        [Fact]
        public void ALockedModuleIsNotFetchedAndTheRoomIsLeft()
        {
            // No account is signed in, so this module is locked; its download fails and the join
            // state backs out to the lobby scene.
            EnterOfflineRoom("CHEMLAB");
            Assert.True(EngineLoop.RunUntil(() => VXRLDownloadState.CurrentState == "DownloadsFailed"));
            Assert.True(EngineLoop.RunUntil(() => VXRLJoinState.CurrentState == "InLobby" && SceneManager.GetActiveScene().name == "Lobby"));

            // The entry callback never fires and no module is stored.
            Assert.Null(Listener.Entered);
            Assert.Null(VXRLDownloadState.Instance.CurrentStoredModule);
        }

        // In the lobby, connected through the menu's network manager: the host sets up a room of the loaded module with a code and PIN and makes it.
        Photon.Realtime.Room MakeOnlineRoom(string code, string pin, TMPro.TextMeshProUGUI codeDisplay = null, bool makePrivate = false)
        {
            // RoomManager is given a name field and a code display, and a caller's own display
            // lets the test read the code shown.
            var nameField = new GameObject("Room name");
            nameField.SetActive(false);
            Set(Rooms, "customNameField", nameField.AddComponent<NewVXRLInputField>());
            Set(Rooms, "codeDisplay", codeDisplay ?? new GameObject("Code").AddComponent<TMPro.TextMeshProUGUI>());
            VXRLMenu.Main.NetworkManager.ConnectToPhotonNetwork();
            OfficialModuleListHolder.Modules["TOUR"].Download();
            // This waits until both the lobby connection and the stored module are in place before
            // the room is set up.
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InLobby && VXRLDownloadState.Instance.CurrentStoredModule != null));

            // The code and PIN are held by the room manager for the room it creates next.
            Rooms.SetupRoom(code, pin);
            // The privacy toggle's "public" off.
            if (makePrivate) Rooms.ToggleRoomPrivacy(false);
            Rooms.CreateNewRoom();
            // Online creation also passes through the intermediary scene, and the room is read
            // only once the module's scene is active and entered.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Tour" && Listener.Entered != null));
            return PhotonNetwork.CurrentRoom;
        }

        [Fact]
        public void ARoomMadeOnlineWithACodeAndPINIsEnteredAndOpenedByItsHost()
        {
            var codeDisplay = new GameObject("Code").AddComponent<TMPro.TextMeshProUGUI>();
            var room = MakeOnlineRoom("123456", "4321", codeDisplay);

            Assert.False(PhotonNetwork.OfflineMode);
            Assert.Equal("123456", room.Name);
            Assert.Equal("4321", room.CustomProperties["RoomPIN"]);
            // IsPrivate is stored as a boolean and stays false unless the privacy toggle is turned
            // off.
            Assert.Equal(false, room.CustomProperties["IsPrivate"]);
            // The room was made closed; its host opens it once inside the module.
            Assert.True(room.IsOpen);
            // The code display shows both the code and the PIN.
            Assert.Contains("123456", codeDisplay.text);
            Assert.Contains("4321", codeDisplay.text);
        }

        [Fact]
        public void APrivateRoomIsLeftOffThePublicListButItsCodeFindsItAndAsksForItsPIN()
        {
            // A private room keeps a code that starts with A, and its PIN.
            var room = MakeOnlineRoom("A12345", "4321", makePrivate: true);
            Assert.Equal(true, room.CustomProperties["IsPrivate"]);
            Assert.Equal("4321", room.CustomProperties["RoomPIN"]);
            // The lobby's list as Photon gives it to the other players.
            OfficialRoomListHolder.Instance.OnRoomListUpdate(new System.Collections.Generic.List<Photon.Realtime.RoomInfo> { room });
            // The private flag keeps the room off the public list even though it is in the room
            // list.
            Assert.Empty(OfficialRoomListHolder.Instance.GetPublicRoomList);
            var listing = new GameObject("Listing").AddComponent<RoomListingTwo>();
            // The listing is given its three badge objects and a join button before it shows a
            // room.
            foreach (string badge in new[] { "sameVersion", "diffVersion", "notPurchased" }) Set(listing, badge, new GameObject(badge));
            listing.joinButton = listing.gameObject.AddComponent<UnityEngine.UI.Button>();
            var screen = new GameObject("Code screen").AddComponent<RoomCodeConfirmationScreen>();
            // Each result is its own object, so the asserts can read which screen was activated.
            foreach (string part in new[] { "foundScreen", "notFoundScreen", "needPINScreen", "confirm" }) Set(screen, part, new GameObject(part));
            foreach (string header in new[] { "pinFoundHeader", "roomFoundHeader" }) Set(screen, header, new GameObject(header).AddComponent<TMPro.TextMeshProUGUI>());
            Set(screen, "roomUI", listing);

            screen.OpenConfirmation("A12345");
            // The code matches but no PIN has been given yet, so the PIN screen shows instead of
            // the found screen.
            Assert.True(screen.needPINScreen.activeSelf);
            Assert.False(screen.foundScreen.activeSelf);

            screen.SetLatestPIN("4321");
            // Once the latest PIN is the room's, the same code finds the room and loads it into
            // the listing.
            screen.OpenConfirmation("A12345");
            Assert.True(screen.foundScreen.activeSelf);
            Assert.Same(room, listing.GetRoomInfo);

            // A code that no listed room has brings up the not-found screen.
            screen.OpenConfirmation("654321");
            Assert.True(screen.notFoundScreen.activeSelf);
            // A new code is never one that a listed room has.
            Assert.False(RoomCodeManager.ValidateCode("A12345"));
            // ValidateCode rejects a code already in the room list and accepts an unused one.
            Assert.True(RoomCodeManager.ValidateCode("654321"));
        }

        [Fact]
        public void TheHostsExileListIsKeptInTheRoomAndEndsWithIt()
        {
            EnterOfflineRoom("TOUR");
            Assert.True(EngineLoop.RunUntil(() => VXRLJoinState.CurrentState == "InPhotonRoom"));

            // The host can't kick itself.
            RoomKickModeration.Kick(PhotonNetwork.LocalPlayer, RoomKickReason.HostMenu);
            Assert.Empty(RoomKickModeration.GetExiledActors());
            RoomKickModeration.AddExiledActor(7);
            Assert.True(RoomKickModeration.IsExiled(7));
            // The list is stored as an int array in the room's custom properties, so it lives and
            // ends with the room.
            Assert.Equal(new[] { 7 }, PhotonNetwork.CurrentRoom.CustomProperties["ExiledActors"]);

            VXRLJoinState.Instance.EnterI_Leaving("", "test");
            Assert.True(EngineLoop.RunUntil(() => VXRLJoinState.CurrentState == "InLobby"));
            // Once the room is left, actor 7 no longer counts as exiled.
            Assert.False(RoomKickModeration.IsExiled(7));
        }

        [Fact]
        public void ANamedTelegramReachesTheObjectWhoseNameItCarries()
        {
            EnterOfflineRoom("TOUR");
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Tour" && Listener.Entered != null));
            // The module's scene holds the telegram system and a networked object.
            var system = new GameObject("TelegramSystem");
            // View IDs 1 and 7 keep the system and the board apart as separate networked objects.
            system.AddComponent<PhotonView>().ViewID = 1;
            system.AddComponent<TelegramSystem.Telegram>();
            var board = new GameObject("Board");
            board.AddComponent<PhotonView>().ViewID = 7;
            var handler = board.AddComponent<Board>();
            // Two frames let the new components start before a telegram is sent.
            EngineLoop.Run(2);

            // RpcTarget.All in an offline room reaches the local player, so the board's handler
            // receives "hi".
            TelegramSystem.PhotonViewExtension.SendTelegram(handler.photonView, "Ping", RpcTarget.All, "hi");
            Assert.True(EngineLoop.RunUntil(() => handler.Got == "hi", 60));
        }

        [Fact]
        public void APurchaseUnlocksThePaidModule()
        {
            // The item is granted before sign-in, so the inventory fetched after sign-in includes
            // it.
            RoutesStart.Grant("ada@example.org", "vxrsub");
            Run(() => VXRAccount.Instance.Login("ada@example.org", "pw", "", false));
            Run(() => VXRAccount.Instance.GetInventory());
            // The catalogue is built again for the signed-in account, as the menu's reload does.
            Run(() => OfficialModuleListHolder.Instance.FillModuleList(
                Newtonsoft.Json.JsonConvert.DeserializeObject<SELSABEXParsedModuleInfo[]>(
                    System.IO.File.ReadAllText(System.IO.Path.Combine(ProgramServer.StandInServer.DefaultDataDir(), "brabemex", "BrabeMexModuleData.json")),
                    SELSABEXParsedInfo.GetJsonSettings()),
                new System.Collections.Generic.HashSet<string>(), null));

            // With the granted item in the inventory, the rebuilt list marks the paid module as
            // unlocked.
            Assert.True(OfficialModuleListHolder.Modules["CHEMLAB"].Unlocked);
        }
    }
}
