/*
 * Wraps a Photon actor number in a serializable value and resolves it to a live Player only when
 * asked. FromActorNumber and Local build refs, IsValid and IsLocal test them, and PhotonPlayer
 * looks the number up. PlayerRefEvent lets inspector-wired handlers receive such a ref.
 */
using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace BrabeMex.CreatorToolkit
{
    /// <summary>
    /// Identifies a player by Photon actor number rather than by the avatar instance a Collider reports.
    /// </summary>
    [Serializable]
    public struct PlayerRef
    {
        public int ActorNumber;

        /// <summary>
        /// Any number above zero counts. The 0 that Local returns outside a room does not count,
        /// and neither does a negative number.
        /// </summary>
        public readonly bool IsValid => ActorNumber > 0;

        public readonly bool IsLocal => PhotonNetwork.LocalPlayer != null && PhotonNetwork.LocalPlayer.ActorNumber == ActorNumber;

        public readonly Player PhotonPlayer
        {
            get
            {
                if (!IsValid)
                {
                    return null;
                }

                // Inside a room, the room's roster is the source, so actor 3 resolves through
                // CurrentRoom.GetPlayer(3). Outside a room only the local player can match, and
                // any other number yields null.
                if (PhotonNetwork.CurrentRoom != null)
                {
                    return PhotonNetwork.CurrentRoom.GetPlayer(ActorNumber);
                }

                return PhotonNetwork.LocalPlayer != null && PhotonNetwork.LocalPlayer.ActorNumber == ActorNumber
                    ? PhotonNetwork.LocalPlayer
                    : null;
            }
        }

        public static PlayerRef FromActorNumber(int actorNumber)
        {
            return new PlayerRef { ActorNumber = actorNumber };
        }

        // 0 while unjoined: callers that need a real player (an RPC, a roster query) should check IsValid.
        public static PlayerRef Local()
        {
            if (PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
            {
                Player local = PhotonNetwork.LocalPlayer;

                if (local != null)
                {
                    return FromActorNumber(local.ActorNumber);
                }
            }

            return FromActorNumber(0);
        }
    }

    /// <summary>
    /// UnityEvent carrying the PlayerRef of the player concerned.
    /// </summary>
    [Serializable]
    public class PlayerRefEvent : UnityEngine.Events.UnityEvent<PlayerRef>
    {
    }
}
