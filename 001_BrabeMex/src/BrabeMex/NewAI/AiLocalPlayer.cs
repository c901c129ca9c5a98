using Autohand;
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;

namespace BrabeMex.NewAI
{
    /// <summary>
    /// Local Photon identity and player lookups for the AI system.
    /// </summary>
    public static class AiLocalPlayer
    {
        static readonly List<NetworkPlayer> remotePlayers = new List<NetworkPlayer>();
        static float nextPlayerScan;

        /// <summary>Local player's Photon actor number, or 0 when not in a room.</summary>
        public static int ActorNumber => PhotonNetwork.InRoom ? PhotonNetwork.LocalPlayer.ActorNumber : 0;

        /// <summary>Speaker id: the local player's actor number, or -1 when not in a room.</summary>
        public static int SpeakerId => PhotonNetwork.InRoom ? PhotonNetwork.LocalPlayer.ActorNumber : -1;

        /// <summary>Whether the given actor is the local speaker.</summary>
        public static bool IsSpeaker(int actor) => actor == SpeakerId;

        /// <summary>The local player's Photon nickname, falling back to "You".</summary>
        public static string DisplayName => PhotonNetwork.InRoom && !string.IsNullOrWhiteSpace(PhotonNetwork.NickName)
            ? PhotonNetwork.NickName
            : "You";

        public static string NameFor(int actorNumber)
        {
            if (!PhotonNetwork.InRoom)
                return DisplayName;

            Player[] players = PhotonNetwork.PlayerList;
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].ActorNumber != actorNumber)
                    continue;

                return string.IsNullOrWhiteSpace(players[i].NickName) ? "Student" : players[i].NickName;
            }

            // Names an actor not listed in the room "Student", the same as a blank nickname.
            return "Student";
        }

        public static Transform HeadFor(int actor)
        {
            // A negative actor, the local actor, or no room at all resolves to the local head.
            if (actor < 0 || actor == ActorNumber || ActorNumber == 0)
                return LocalHead();

            List<NetworkPlayer> players = RemotePlayers();
            for (int i = 0; i < players.Count; i++)
            {
                NetworkPlayer player = players[i];
                if (player == null || player.photonView == null || player.photonView.OwnerActorNr != actor)
                    continue;

                // Prefer the head target; fall back to the head transform when it is unset.
                return player.headTarget != null ? player.headTarget : player.head;
            }

            // Null when no rig in the scene is owned by that actor.
            return null;
        }

        static Transform LocalHead()
        {
            // The manager's head is checked first, then its Auto Hand player, then the global Auto
            // Hand instance's camera.
            LocalPlayerManager manager = LocalPlayerManager.GetInstance;
            if (manager != null && manager.GetLocalHead != null)
                return manager.GetLocalHead;

            var player = manager != null ? manager.aHPlayer : null;
            if (player == null)
                player = AutoHandPlayer.Instance;

            return player != null && player.headCamera != null ? player.headCamera.transform : null;
        }

        /// <summary>Player rigs in the scene, rescanned at most once a second. FindObjectsByType allocates its array, so cache it.</summary>
        static List<NetworkPlayer> RemotePlayers()
        {
            // An empty cache always forces a rescan, so rigs that spawn later are found without
            // waiting a second.
            if (Time.unscaledTime < nextPlayerScan && remotePlayers.Count > 0)
                return remotePlayers;

            nextPlayerScan = Time.unscaledTime + 1f;
            remotePlayers.Clear();

            NetworkPlayer[] players = Object.FindObjectsByType<NetworkPlayer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            for (int i = 0; i < players.Length; i++)
                remotePlayers.Add(players[i]);

            return remotePlayers;
        }

        /// <summary>True when the body belongs to the player rig under <see cref="LocalPlayerManager"/>,
        /// or, without one, when it sits under an object tagged "Player".</summary>
        public static bool IsLocal(Rigidbody body)
        {
            if (body == null)
                return false;

            LocalPlayerManager manager = LocalPlayerManager.GetInstance;
            // With a manager present the tag check is never used, even if the body carries a
            // "Player" tag.
            if (manager != null)
                return body.transform == manager.transform || body.transform.IsChildOf(manager.transform);

            return HasPlayerTag(body.transform);
        }

        static bool HasPlayerTag(Transform transform)
        {
            while (transform != null)
            {
                if (transform.CompareTag("Player"))
                    return true;

                transform = transform.parent;
            }
            return false;
        }
    }
}
