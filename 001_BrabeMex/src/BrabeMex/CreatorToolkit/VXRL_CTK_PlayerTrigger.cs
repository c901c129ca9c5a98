/*
 * Keeps, on every client, the set of actor numbers standing inside this collider and raises four
 * PlayerRefEvents from changes to that set. The CreatorToolkitVolumeTrigger watches objects tagged
 * Player and reports the local edge through OnLocalPresenceChanged, which broadcasts Enter or Exit
 * with the local actor number. OnReceiveNetworked applies those messages. A joiner asks for a
 * snapshot in Start, and the master also pushes one from OnPlayerEnteredRoom, sending one Enter
 * per actor. Every change goes through ApplyPresence, which queues events for Drain to invoke.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using BrabeMex.CreatorToolkit;

namespace BrabeMex.CreatorToolkit
{
    /// <summary>
    /// Trigger volume that reports which players are inside it, in a Photon room.
    ///
    /// Each client detects its own player entering and leaving and sends that to the room. Every client keeps the
    /// set of actor numbers inside and raises the events with a PlayerRef for the player concerned. A joining client
    /// receives the current set from the master, and a player that leaves the room is removed on every client.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class VXRL_CTK_PlayerTrigger : CreatorToolkitNetworkedBehaviour, IInRoomCallbacks
    {
        /// <summary>
        /// Opcodes sent through SendNetworked. For RequestSnapshot, the actor number is the asker,
        /// not a player who is entering or leaving.
        /// </summary>
        private const int Enter = 0;
        private const int Exit = 1;
        private const int RequestSnapshot = 2;

        /// <summary>
        /// Compared by CompareTag against the collider's own object only; no parent is consulted.
        /// </summary>
        private const string PlayerTag = "Player";

        [SerializeField]
        private PlayerRefEvent anyEntered = new PlayerRefEvent();

        [SerializeField]
        private PlayerRefEvent anyExited = new PlayerRefEvent();

        [SerializeField]
        private PlayerRefEvent firstEntered = new PlayerRefEvent();

        [SerializeField]
        private PlayerRefEvent lastExited = new PlayerRefEvent();

        // Plain actor numbers rather than PlayerRef, so a player that has left can still be removed.
        private readonly HashSet<int> playersInside = new HashSet<int>();

        // Invoked by Drain, after the set has been updated.
        private readonly Queue<(PlayerRefEvent, PlayerRef)> pending = new Queue<(PlayerRefEvent, PlayerRef)>();

        private CreatorToolkitVolumeTrigger volume;
        private bool callbacksAdded;
        private bool draining;

        public override int InitializationOrder => 400;

        protected override void OnInitializeNetworked()
        {
            // No events are handed to the volume. This class raises its own events from the synced
            // set, and the volume's local edge comes back through OnLocalPresenceChanged.
            volume = new CreatorToolkitVolumeTrigger(
                this, null, null, null, null,
                ResolvePlayer, IsPlayer,
                watchTagChanges: false,
                OnLocalPresenceChanged);
            volume.Initialize();

            // The flag stops a repeated initialization from registering twice, and it tells
            // OnDestroy whether to unregister.
            if (!callbacksAdded)
            {
                PhotonNetwork.AddCallbackTarget(this);
                callbacksAdded = true;
            }
        }

        protected override void OnReceiveNetworked(int opcode)
        {
        }

        protected override void OnReceiveNetworked(int opcode, int actorNumber)
        {
            // Snapshot requests are answered even while this component is disabled. SendSnapshot
            // itself ignores a request unless this client is master and the set is not empty.
            if (opcode == RequestSnapshot)
            {
                SendSnapshot(actorNumber);
                return;
            }

            if (!isActiveAndEnabled)
            {
                return;
            }

            // Exit, and any opcode other than Enter and RequestSnapshot, removes the actor.
            ApplyPresence(actorNumber, opcode == Enter);
        }

        private void Start()
        {
            // A joiner has no record yet, so it asks the master for the current set.
            if (PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient)
            {
                // The master answers requests, so it never asks. Outside a room, nothing is
                // requested.
                SendNetworked(RequestSnapshot, LocalActorNumber(), null);
            }
        }

        private void OnLocalPresenceChanged(bool inside)
        {
            // Outside a room the local actor number is 0, so a presence change made before joining
            // is sent as actor 0.
            SendNetworked(inside ? Enter : Exit, LocalActorNumber(), null);
        }

        private void OnEnable()
        {
            volume?.OnHostEnabled();
        }

        private void OnDisable()
        {
            // The host may be disabled because the scene is unloading. Tell the difference, because the two
            // demand opposite treatment.
            bool sceneAlive = gameObject.scene.isLoaded;

            volume?.OnHostDisabled();

            if (!sceneAlive)
            {
                // The receivers are being destroyed as well, so nothing is invoked.
                playersInside.Clear();
                pending.Clear();
            }
            else
            {
                // With the scene still loaded, each remaining actor is removed through
                // ApplyPresence. Handlers therefore see anyExited once per actor and lastExited
                // once.
                EvictRemaining();
            }
        }

        private void OnDestroy()
        {
            if (!callbacksAdded)
            {
                return;
            }

            PhotonNetwork.RemoveCallbackTarget(this);
            callbacksAdded = false;
        }

        private void LateUpdate()
        {
            volume?.Poll();
        }

        public void OnPlayerEnteredRoom(Player newPlayer)
        {
            if (newPlayer == null)
            {
                return;
            }

            // Every client gets this callback, but SendSnapshot returns unless this client is
            // master, so only one snapshot goes to the newcomer. It may overlap the newcomer's own
            // request, and the duplicate Enters add nothing to the set.
            SendSnapshot(newPlayer.ActorNumber);
        }

        public void OnPlayerLeftRoom(Player otherPlayer)
        {
            // A player who was never in the set is ignored, so their departure causes no events
            // and no message.
            if (otherPlayer == null || !playersInside.Contains(otherPlayer.ActorNumber))
            {
                return;
            }

            // Every client removes immediately, so no one disagrees about who is inside even if the broadcast does not
            // arrive on every client.
            ApplyPresence(otherPlayer.ActorNumber, false);

            // The master announces the departure; without a master, the client with the lowest actor number does.
            if (ShouldAnnounceDeparture())
            {
                // The broadcast Exit reaches clients that have already removed the actor locally,
                // and ApplyPresence returns early for them.
                SendNetworked(Exit, otherPlayer.ActorNumber, null);
            }
        }

        public void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
        {
        }

        public void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
        {
        }

        public void OnMasterClientSwitched(Player newMasterClient)
        {
        }

        private void SendSnapshot(int actorNumber)
        {
            // Answers only on the master and only when the set is not empty. A joiner's set starts
            // empty, so an empty snapshot would change nothing.
            if (!PhotonNetwork.IsMasterClient || playersInside.Count == 0)
            {
                return;
            }

            Player target = PhotonNetwork.CurrentRoom?.GetPlayer(actorNumber);

            if (target == null || target == PhotonNetwork.LocalPlayer)
            {
                return;
            }

            // The set is copied to an array, and each actor is sent as its own Enter to the target
            // alone. Three players inside means three messages.
            int[] snapshot = new int[playersInside.Count];
            playersInside.CopyTo(snapshot);

            for (int i = 0; i < snapshot.Length; i++)
            {
                SendNetworked(Enter, snapshot[i], target);
            }
        }

        private void EvictRemaining()
        {
            if (playersInside.Count == 0)
            {
                return;
            }

            // A copy, because ApplyPresence removes from the set.
            int[] snapshot = new int[playersInside.Count];
            playersInside.CopyTo(snapshot);

            for (int i = 0; i < snapshot.Length; i++)
            {
                ApplyPresence(snapshot[i], false);
            }
        }

        // First and last are only raised on the edge: a repeated Enter raises nothing, because the actor is already there.
        private void ApplyPresence(int actorNumber, bool inside)
        {
            // Example: with an empty set, Enter for 5 queues anyEntered and firstEntered, and
            // Enter for 7 then queues only anyEntered. Exit for 5 queues anyExited, and Exit for 7
            // queues anyExited and lastExited.
            PlayerRef player = PlayerRef.FromActorNumber(actorNumber);

            if (inside)
            {
                if (!playersInside.Add(actorNumber))
                {
                    return;
                }

                Enqueue(anyEntered, player);

                if (playersInside.Count == 1)
                {
                    Enqueue(firstEntered, player);
                }
            }
            else
            {
                if (!playersInside.Remove(actorNumber))
                {
                    return;
                }

                Enqueue(anyExited, player);

                if (playersInside.Count == 0)
                {
                    Enqueue(lastExited, player);
                }
            }

            // Events run after the set has changed. If a handler causes another ApplyPresence,
            // that call finds the set already updated, and its events are queued behind the
            // current ones.
            Drain();
        }

        // The one claimant when the master has left. Everyone agrees who it is because the ordering is derived from the
        // one number every client already holds; there is no election. Deliberately computed rather than cached, so a
        // client that becomes master mid-session stops yielding without being told.
        private bool ShouldAnnounceDeparture()
        {
            if (!PhotonNetwork.InRoom)
            {
                return false;
            }
            if (PhotonNetwork.IsMasterClient)
            {
                return true;
            }
            if (PhotonNetwork.MasterClient != null)
            {
                return false;
            }

            // Uses the lowest number in the current PlayerList: with actors 2, 4 and 9 left,
            // client 2 announces.
            return PhotonNetwork.LocalPlayer != null && PhotonNetwork.LocalPlayer.ActorNumber == LowestActorNumber();
        }

        private static int LowestActorNumber()
        {
            int lowest = int.MaxValue;
            Player[] players = PhotonNetwork.PlayerList;

            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].ActorNumber < lowest)
                {
                    lowest = players[i].ActorNumber;
                }
            }

            return lowest;
        }

        // 0 while unjoined.
        private static int LocalActorNumber()
        {
            if (PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
            {
                Player local = PhotonNetwork.LocalPlayer;

                if (local != null)
                {
                    return local.ActorNumber;
                }
            }

            return 0;
        }

        private static GameObject ResolvePlayer(Collider other)
        {
            return other.gameObject;
        }

        private static bool IsPlayer(GameObject target)
        {
            return target.CompareTag(PlayerTag);
        }

        /// <summary>
        /// Null event fields are skipped here, so Drain never invokes null.
        /// </summary>
        private void Enqueue(PlayerRefEvent evt, PlayerRef player)
        {
            if (evt != null)
            {
                pending.Enqueue((evt, player));
            }
        }

        /// <summary>
        /// The draining flag makes a re-entrant call from inside a handler return at once, and the
        /// outer loop then invokes whatever that call queued, in order. Each handler's exception is
        /// logged so later events still run. The finally clears the flag even if something else
        /// throws.
        /// </summary>
        private void Drain()
        {
            if (draining)
            {
                return;
            }

            draining = true;

            try
            {
                while (pending.Count > 0)
                {
                    (PlayerRefEvent evt, PlayerRef player) = pending.Dequeue();

                    try
                    {
                        evt.Invoke(player);
                    }
                    catch (System.Exception exception)
                    {
                        Debug.LogException(exception, this);
                    }
                }
            }
            finally
            {
                draining = false;
            }
        }
    }
}
