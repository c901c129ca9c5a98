/*
 * Keeps a map from Photon actor number to the User component that represents each player, so
 * conversation code can look up a player's AI conversation participant. WaitForNetworkPlayer
 * coroutines fill the map: they wait for a connection (or offline mode) and a master client, then
 * use the Labs conversation user for the local player, or the User on the spawned network player
 * for a remote one. Entries are removed when a player leaves, and the whole map is cleared when
 * the local player leaves the room. Start and OnJoinedRoom both launch coroutines for the local
 * player and for the others present, and a player's nickname replaces the default "User" name.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using BRATAREL;
using UnityEngine;
using BrabeMex.Multiplayer;
using BrabeMex.Startup;

namespace BrabeMex.AI {
    /// <summary>
    /// Singleton manager for tracking player User instances by Photon ActorNumber
    /// </summary>
    public class PlayerUsersManager : MonoBehaviourPunCallbacks {
        /// <summary>
        /// Set either by Awake or lazily by the Instance getter.
        /// </summary>
        private static PlayerUsersManager instance;
        private NetworkPlayerSpawner networkPlayerSpawner;
        /// <summary>
        /// Keyed by Photon ActorNumber; a value is the User found or added by WaitForNetworkPlayer.
        /// </summary>
        private Dictionary<int, User> playerUsers = new Dictionary<int, User>();

        [Header("Debug Info")]
        [SerializeField] private bool showDebugInfo = true;
        [SerializeField] private string[] playerInfoStrings = new string[0];

        /// <summary>
        /// Reuses a scene instance if one exists, otherwise creates a persistent GameObject.
        /// AddComponent runs Awake immediately, which sets instance to the new component.
        /// </summary>
        public static PlayerUsersManager Instance {
            get {
                if (instance == null) {
                    instance = FindFirstObjectByType<PlayerUsersManager>();
                    if (instance == null) {
                        GameObject go = new GameObject("PlayerUsersManager");
                        instance = go.AddComponent<PlayerUsersManager>();
                        DontDestroyOnLoad(go);
                    }
                }
                return instance;
            }
        }

        [SerializeField] private int totalPlayerCount;

        /// <summary>
        /// Get all player users
        /// </summary>
        public IReadOnlyDictionary<int, User> PlayerUsers => playerUsers;


        /// <summary>
        /// A second manager destroys its whole GameObject, not just the component, so other
        /// components on that object go with it.
        /// </summary>
        private void Awake() {
            if (instance == null) {
                instance = this;
                DontDestroyOnLoad(gameObject);
            } else if (instance != this) {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Start and OnJoinedRoom can both launch coroutines for the same players. The second
        /// registration then overwrites the entry with the same User and logs a warning.
        /// </summary>
        private void Start() {
            networkPlayerSpawner = FindFirstObjectByType<NetworkPlayerSpawner>();
            StartCoroutine(WaitForNetworkPlayer(PhotonNetwork.LocalPlayer));
            StartCoroutine(WaitForPlayers());
        }

        [ContextMenu("Debug Log Player Users")]
        public void DebugLogPlayerUsers() {
            Debug.Log("=== PlayerUsersManager Debug ===");
            Debug.Log($"Total Players: {playerUsers.Count}");
            
            if (playerUsers.Count == 0) {
                Debug.Log("No players in dictionary");
            } else {
                foreach (var kvp in playerUsers) {
                    int actorNumber = kvp.Key;
                    User user = kvp.Value;
                    if (user != null) {
                        Debug.Log($"ActorNumber: {actorNumber} | Name: {user.Name} | GameObject: {user.gameObject.name} | Has ConversationParticipant: {user.ConversationParticipant != null}");
                    } else {
                        Debug.LogWarning($"ActorNumber: {actorNumber} | User is NULL");
                    }
                }
            }
            Debug.Log("=== End PlayerUsersManager Debug ===");
        }

        /// <summary>
        /// An existing key is overwritten with the newer User. The log prints the GameObject name
        /// (user.name), not User.Name.
        /// </summary>
        private void AddPlayerUser(int actorNumber, User user) {
            if (playerUsers.ContainsKey(actorNumber)) {
                Debug.LogWarning($"Player with ActorNumber {actorNumber} already exists in PlayerUsersManager. Overwriting.");
            }
            
            playerUsers[actorNumber] = user;
            Debug.Log($"PlayerUsersManager: Added player {actorNumber}: {user.name}. Total players: {playerUsers.Count}");
        }

        private void RemovePlayerUser(int actorNumber) {
            // Remove returns false when the actor was never added, for example if they left before
            // their coroutine finished.
            if (playerUsers.Remove(actorNumber)) {
                Debug.Log($"PlayerUsersManager: Removed player {actorNumber}. Total players: {playerUsers.Count}");
            } else {
                Debug.LogWarning($"PlayerUsersManager: Attempted to remove player {actorNumber} but they were not found.");
            }
        }

        /// <summary>
        /// Get the ConversationParticipant for a player by their ActorNumber
        /// </summary>
        /// <param name="playerActorNumber">The actor number of the player</param>
        /// <returns>AIConversationParticipant or null if not found</returns>
        public AIConversationParticipant GetPlayerParticipant(int playerActorNumber) {
            // The returned participant can itself be null if the User has none.
            if (playerUsers.TryGetValue(playerActorNumber, out User user)) {
                Debug.Log($"PlayerUsersManager.GetPlayerParticipant: Found user: {user}");
                return user.ConversationParticipant;
            }
            
            return null;
        }

        /// <summary>
        /// Get the ConversationParticipant for a player by their Photon Player
        /// </summary>
        /// <param name="player">The Photon player</param>
        /// <returns>AIConversationParticipant or null if not found</returns>
        public AIConversationParticipant GetPlayerParticipant(Player player) {
            // player must be non-null because its ActorNumber is read directly.
            return GetPlayerParticipant(player.ActorNumber);
        }

        /// <summary>
        /// Check if a player exists in the manager
        /// </summary>
        /// <param name="actorNumber">The actor number to check</param>
        /// <returns>True if player exists</returns>
        public bool ContainsPlayer(int actorNumber) {
            return playerUsers.ContainsKey(actorNumber);
        }

        /// <summary>
        /// Get the User for a specific actor number
        /// </summary>
        /// <param name="actorNumber">The actor number</param>
        /// <param name="user">Output user</param>
        /// <returns>True if user found</returns>
        public bool TryGetUser(int actorNumber, out User user) {
            return playerUsers.TryGetValue(actorNumber, out user);
        }

        /// <summary>
        /// Linear scan comparing by reference; it returns the first matching key, or 0 with false
        /// when nothing matches.
        /// </summary>
        public bool TryGetIDFromUser(User user, out int actorNumber) {
            foreach (var kvp in playerUsers) {
                if (kvp.Value == user) {
                    actorNumber = kvp.Key;
                    return true;
                }
            }
            
            actorNumber = 0;
            return false;
        }

        /// <summary>
        /// Clear all tracked players (useful for cleanup)
        /// </summary>
        public void ClearAllPlayers() {
            playerUsers.Clear();
            Debug.Log("PlayerUsersManager: Cleared all players");
        }

        /// <summary>
        /// Get debug information about all tracked players
        /// </summary>
        /// <returns>Debug string with all player information</returns>
        public string GetDebugString() {
            // Produces text such as "1: Alice, 2: Bob", using the GameObject names.
            return string.Join(", ", playerUsers.Select(x => $"{x.Key}: {x.Value.name}"));
        }

        // Handle Photon player events to keep the dictionary in sync
        public override void OnPlayerEnteredRoom(Player newPlayer) {
            base.OnPlayerEnteredRoom(newPlayer);
            Debug.Log($"PlayerUsersManager: Player {newPlayer.NickName} (ActorNumber: {newPlayer.ActorNumber}) entered room");
            // The joining player goes through the coroutine because their network object may not
            // exist yet.
            StartCoroutine(WaitForNetworkPlayer(newPlayer));
        }

        public override void OnPlayerLeftRoom(Player otherPlayer) {
            base.OnPlayerLeftRoom(otherPlayer);
            Debug.Log($"PlayerUsersManager: Player {otherPlayer.NickName} (ActorNumber: {otherPlayer.ActorNumber}) left room");
            RemovePlayerUser(otherPlayer.ActorNumber);
        }

        // Handle player property updates (like name changes) to update User names
        public override void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps) {
            base.OnPlayerPropertiesUpdate(targetPlayer, changedProps);
            
            // Check if nickname was changed
            if (changedProps.ContainsKey("NickName")) {
                string newNickname = (string)changedProps["NickName"];
                Debug.Log($"PlayerUsersManager: Player {targetPlayer.ActorNumber} nickname changed to: {newNickname}");
                
                // Update the User's name to match the new nickname
                if (playerUsers.TryGetValue(targetPlayer.ActorNumber, out User user)) {
                    // The name changes only while it is still "User", so after the first rename
                    // later nickname changes do not update it.
                    UpdateUserNameToPhotonNickname(user, targetPlayer);
                }
            }
        }

        public override void OnLeftRoom() {
            base.OnLeftRoom();
            Debug.Log("PlayerUsersManager: Local player left room, clearing all players");
            // Leaving the room drops every entry, including the local player's.
            ClearAllPlayers();
        }

        public override void OnJoinedRoom() {
            base.OnJoinedRoom();
            // Re-finds the spawner in case Start ran before one existed.
            if (networkPlayerSpawner == null) {
                networkPlayerSpawner = FindFirstObjectByType<NetworkPlayerSpawner>();
            }
            StartCoroutine(WaitForNetworkPlayer(PhotonNetwork.LocalPlayer));
            StartCoroutine(WaitForPlayers());
        }

        private System.Collections.IEnumerator WaitForNetworkPlayer(Player player) 
        {
            // Waits until the client is connected and ready, or until the offline setting says not
            // to connect.
            yield return new WaitUntil(() => PhotonNetwork.IsConnectedAndReady || !VXRLOfflineLabsSettings.ShouldConnectToPhoton);
            yield return new WaitUntil(() => PhotonNetwork.MasterClient != null); // Wait for master client to be available.

            User user = null;
            if (player.IsLocal) {
                if (user == null) {
                    // The local player is always represented by the Labs conversation user, aimed
                    // at the local head camera.
                    user = LabsAIConversationUser.Instance; // OVERRIDE FOR LABS
                    user.TargetTransform = LocalPlayerManager.GetInstance.aHPlayer.headCamera.transform;
                }

            } else { 
                // A remote player's User lives on their spawned NetworkPlayer, so this waits until
                // the spawner lists that Player.
                yield return new WaitUntil(() => networkPlayerSpawner.NetworkPlayerList.ContainsKey(player));

                NetworkPlayer networkPlayer = networkPlayerSpawner.NetworkPlayerList[player];
                user = networkPlayer.gameObject.GetComponent<User>();
                // A User is added only if none exists, and only then is its target set to the head
                // target; an existing User keeps its own target.
                if (user == null) {
                    user = networkPlayer.gameObject.AddComponent<User>();
                    user.TargetTransform = networkPlayer.headTarget.transform;
                }
            }


            // The nickname is applied before the entry is added, so lookups see the updated name.
            UpdateUserNameToPhotonNickname(user, player);
            AddPlayerUser(player.ActorNumber, user);
            
            yield return null;
        }

        private System.Collections.IEnumerator WaitForPlayers() {
            yield return new WaitUntil(() => PhotonNetwork.IsConnectedAndReady || !VXRLOfflineLabsSettings.ShouldConnectToPhoton);
            // Waits until at least one other player is present. A player found here may also be
            // handled by OnPlayerEnteredRoom, which gives the duplicate registration described
            // above.
            yield return new WaitUntil(() => PhotonNetwork.PlayerListOthers.Length > 0);

            foreach (Player player in PhotonNetwork.PlayerListOthers) {
                if (player != PhotonNetwork.LocalPlayer) {
                    StartCoroutine(WaitForNetworkPlayer(player));
                }
            }
        }

        /// <summary>
        /// Needs a non-null user and player and a non-empty nickname, and renames only when the
        /// name is exactly "User".
        /// </summary>
        private void UpdateUserNameToPhotonNickname(User user, Player player) {
            // Update the User's name to match the Photon nickname for Labs AI conversation
            if (user != null && player != null && !string.IsNullOrEmpty(player.NickName)) {
                // Update the name if the current name is still the default "User"
                if (user.Name == "User") {
                    user.Name = player.NickName;
                    Debug.Log($"Updated User name from 'User' to '{player.NickName}' for Labs AI conversation");
                }
            }
        }
    }
}
