/*
 * Moves the Photon client from whatever state it is in to a joined lobby. A coroutine first tears
 * down any room, lobby or server connection until the client is idle, then connects and joins the
 * lobby, giving up after four tries of either step. Each step is logged into
 * NetworkConnectionString, where repeated messages are merged into one line with a count. Update
 * switches the "disconnected" and "connecting" UI objects from the client state and from whether
 * the coroutine is running. A remote setting can turn on a killswitch that stops the connect loop
 * and forces a disconnect.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using BrabeMex.Startup;

namespace BrabeMex.Network
{
    public class NetworkManagerNew : VXRLCallbacks
    {
        /// <summary>
        /// Newline-separated progress log built only through AddToString; it is cleared when a
        /// connect starts and again five seconds after the coroutine finishes.
        /// </summary>
        [HideInInspector] public string NetworkConnectionString;
        /// <summary>
        /// True when the remote setting disables Photon; it ends the connect loop and makes Update
        /// disconnect any lobby or room.
        /// </summary>
        bool photonKillswitch;

        /// <summary>
        /// Update checks only element 0 to decide whether to switch the whole array, so both arrays
        /// must be non-empty and their objects kept in the same active state.
        /// </summary>
        [SerializeField] GameObject[] DisconnectedGOs;
        [SerializeField] GameObject[] ConnectingGOs;

        /// <summary>
        /// Null whenever no connect coroutine is running; Update relies on this to show the
        /// disconnected objects.
        /// </summary>
        Coroutine ConnectingCoroutine;

        [NaughtyAttributes.Button()]
        public void ConnectToPhotonNetwork()
        {
            if (!VXRLMenu.Initialized || VXRLMenu.MiniMenu) return;

            NetworkConnectionString = "";

            // Stopping the previous run keeps two loops from issuing competing Leave, Disconnect
            // and Connect calls.
            if (ConnectingCoroutine != null)
            {
                StopCoroutine(ConnectingCoroutine);
            }
            ConnectingCoroutine = StartCoroutine(PhotonConnectionCoroutine());
        }

        [NaughtyAttributes.Button()]
        void DisconnectFromPhotonNetwork()
        {
            PhotonNetwork.Disconnect();
        }

        IEnumerator PhotonConnectionCoroutine()
        {
            AddToString("Starting Photon Connect Coroutine");
            AddToString("Beginning Disconnect Portion");
            OfficialRoomListHolder.Instance.ClearRoomListsOnDisconnect();

            // Runs once per frame until the client is idle; transitional states fall to the
            // default case and simply wait for Photon to finish.
            while (PhotonNetwork.NetworkClientState != ClientState.PeerCreated && PhotonNetwork.NetworkClientState != ClientState.Disconnected)
            {
                ClientState current = PhotonNetwork.NetworkClientState;

                switch (current)
                {
                    case ClientState.Joined:
                        AddToString("Joined => Disconnecting from Room");
                        PhotonNetwork.LeaveRoom();
                        break;
                    case ClientState.JoinedLobby:
                        AddToString("JoinedLobby => Disconnecting from Lobby");
                        PhotonNetwork.LeaveLobby();
                        break;
                    case ClientState.ConnectedToMasterServer:
                    // A game-server connection is dropped entirely rather than left to return to
                    // the master server.
                    case ClientState.ConnectedToGameServer:
                        AddToString("ConnectedToMasterServer => Disconnecting");
                        PhotonNetwork.Disconnect();
                        break;
                    default:
                        break;
                }

                yield return new WaitForEndOfFrame();
            }

            AddToString("Beginning Connect Portion");

            // attemptsConnect counts ConnectUsingSettings calls since the master server was last
            // reached, and attemptsJoin counts JoinLobby calls and is never reset; frames spent in
            // transitional states add to neither.
            int attemptsConnect = 0;
            int attemptsJoin = 0;
            while (!photonKillswitch && (VXRLOfflineLabsSettings.ShouldConnectToPhoton && PhotonNetwork.NetworkClientState != ClientState.JoinedLobby))
            {
                // For example, four connect calls that each fall back to Disconnected bring
                // attemptsConnect to 4, and the next pass stops the coroutine.
                if (attemptsConnect >= 4 || attemptsJoin >= 4)
                {
                    AddToString("Failed connect coroutine");
                    ConnectingCoroutine = null;
                    yield break;
                }

                // The version is reduced to major.minor before every attempt, so builds that share
                // those two parts are matched together.
                if (PhotonNetwork.GameVersion != GetGameVersionFromVersion())
                {
                    PhotonNetwork.GameVersion = GetGameVersionFromVersion();
                }

                ClientState current = PhotonNetwork.NetworkClientState;
                switch (current)
                {
                    case ClientState.PeerCreated:
                    case ClientState.Disconnected:
                        attemptsConnect++;
                        AddToString("Disconnected => Connecting using Settings");
                        PhotonNetwork.ConnectUsingSettings();
                        break;
                    case ClientState.ConnectedToMasterServer:
                        // Reaching the master server means the connect step worked, so only join
                        // attempts count toward the limit from here on.
                        attemptsConnect = 0;
                        attemptsJoin++;
                        AddToString("ConnectedToMasterServer => Connecting to Lobby");
                        PhotonNetwork.JoinLobby();
                        break;
                    default:
                        break;
                }

                yield return new WaitForEndOfFrame();
            }

            AddToString("DONE leaving Coroutine");
            ConnectingCoroutine = null;
            yield return new WaitForSeconds(5);
            NetworkConnectionString = "";
        }

        void Update()
        {
            // Placed before the menu check, so the killswitch disconnect applies even while the
            // menu is uninitialized or minimized.
            if (photonKillswitch)
            {
                if (PhotonNetwork.NetworkClientState == ClientState.JoinedLobby || PhotonNetwork.NetworkClientState == ClientState.Joined)
                {
                    PhotonNetwork.Disconnect();
                }
            }

            if (!VXRLMenu.Initialized || VXRLMenu.MiniMenu)
            {
                return;
            }

            if (PhotonNetwork.NetworkClientState == ClientState.JoinedLobby ||
                PhotonNetwork.NetworkClientState == ClientState.Joining ||
                !VXRLOfflineLabsSettings.ShouldConnectToPhoton ||
                photonKillswitch)
            {
                return;
            }

            // The disconnected objects show only when the client is idle and no coroutine is
            // trying to connect; the connecting objects show whenever the client is not ready and
            // the disconnected ones are hidden.
            bool showDisconnectedGOs = (ConnectingCoroutine == null && (PhotonNetwork.NetworkClientState == ClientState.PeerCreated || PhotonNetwork.NetworkClientState == ClientState.Disconnected));
            bool showConnectingGOs = (!PhotonNetwork.IsConnectedAndReady && !showDisconnectedGOs);
            // Objects are switched only when the state changes, rather than calling SetActive on
            // every frame.
            if (DisconnectedGOs[0].activeSelf != showDisconnectedGOs)
            {
                foreach (var go in DisconnectedGOs)
                {
                    go.SetActive(showDisconnectedGOs);
                }
            }

            if (ConnectingGOs[0].activeSelf != showConnectingGOs)
            {
                foreach (var go in ConnectingGOs)
                {
                    go.SetActive(showConnectingGOs);
                }
            }
        }

        /// <summary>
        /// A line that starts with the message is replaced by the message and an incremented count;
        /// otherwise the message is added on a new line. For example, the first "Beginning Connect
        /// Portion" is appended as is; the second finds that line with no "(n)", so num goes from 1
        /// to 2 and the line becomes "Beginning Connect Portion (2)"; the third parses 2 and writes
        /// "(3)".
        /// </summary>
        private void AddToString(string toAdd)
        {
            int num = 1;

            string[] lines = NetworkConnectionString.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (line.StartsWith(toAdd))
                {
                    var match = Regex.Match(line, @"\((\d+)\)");
                    if (match.Success)
                    {
                        num = int.Parse(match.Groups[1].Value);
                    }

                    num++;
                    lines[i] = toAdd + string.Format(" ({0})", num);
                    break;
                }
            }

            NetworkConnectionString = string.Join("\n", lines);
            // num stays 1 only when no line matched, so the message is appended; because the log
            // starts empty, it always begins with a newline.
            if (num == 1)
            {
                NetworkConnectionString += "\n" + toAdd;
            }
        }

        /// <summary>
        /// Keeps the first two dot-separated parts of the version before any '-', for example
        /// "1.4.2-beta" gives "1.4" and "3" stays "3".
        /// </summary>
        public static string GetGameVersionFromVersion()
        {
            string[] split = Application.version.Split('-')[0].Split('.');
            return string.Join(".", split.Take(2));
        }

        public override void OnRemoteSettingsReceived()
        {
            // We wait for the signal to be safe, since the code execution order is not guaranteed
            photonKillswitch = !NexusRemoteSettings.GetSetting<bool>("vxrl.photon.enabled");
        }
    }
}
