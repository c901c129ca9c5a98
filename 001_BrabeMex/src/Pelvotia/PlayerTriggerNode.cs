/*
 * Tracks which players are inside this node's trigger collider and reports them as flows, a count,
 * and host and owner flags. Each client counts only its own overlaps with Player-tagged colliders.
 * It sends player_enter or player_exit through Peer on the first enter and the last exit. The
 * message handlers keep a set of actor numbers, and OnTriggerChange turns that set into outputs
 * for the selected mode: any, host or owner. Photon room callbacks remove players who leave the
 * room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Events;

namespace Pelvotia
{
    public class PlayerTriggerNode : AbstractMultiOpNode, IInRoomCallbacks
    {
        public FlowOutputSocket onTriggerEnter;
        public FlowOutputSocket onTriggerExit;
        public NumberOutputSocket playerCount;
        public LogicOutputSocket hasHost;
        public LogicOutputSocket hasOwner;
        /// <summary>
        /// Counts this client's overlapping colliders tagged Player, since one player can have
        /// several. Only the changes from 0 to 1 and from 1 to 0 are sent.
        /// </summary>
        private int _localPlayerColliderCount = 0;
        

        private void OnEnable()
        {
            // Registers for IInRoomCallbacks so that OnPlayerLeftRoom is called.
            PhotonNetwork.AddCallbackTarget(this);
        }

        private void OnDisable()
        {
            PhotonNetwork.RemoveCallbackTarget(this);

            // When disabled while the local player is inside, an exit is sent so the player is
            // dropped from the set. Outside a room nothing is sent, and in both cases the count
            // resets.
            if (_localPlayerColliderCount > 0 && PhotonNetwork.InRoom)
            {
                _localPlayerColliderCount = 0;
                Peer.Send("player_exit", PhotonNetwork.LocalPlayer);
            }
            else
            {
                _localPlayerColliderCount = 0;
            }
        }
        
        protected override void RegisterOperations()
        {
            // These operations carry no delegate or inputs. They only choose the mode that
            // OnTriggerChange reads through ModeKey.
            AddOperation("pelvotia_op_player_trigger_any", "any", null, -1, (IReceiver)null,
                new ISender[] { onTriggerEnter, onTriggerExit, playerCount });
            AddOperation("pelvotia_op_player_trigger_host", "host", null, -1, (IReceiver)null,
                new ISender[] { onTriggerEnter, onTriggerExit, playerCount });
            AddOperation("pelvotia_op_player_trigger_owner", "owner", null, -1, (IReceiver)null,
                new ISender[] { onTriggerEnter, onTriggerExit, playerCount });
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if (!other.gameObject.CompareTag("Player")) return;
            
            _localPlayerColliderCount++;
            if (_localPlayerColliderCount == 1) 
                Peer.Send("player_enter", PhotonNetwork.LocalPlayer);
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.gameObject.CompareTag("Player")) return;
            
            // The count is clamped at 0, so an exit with no counted enter cannot make it negative.
            // This can happen after OnDisable resets the count.
            _localPlayerColliderCount = Math.Max(0, _localPlayerColliderCount - 1);
            if (_localPlayerColliderCount == 0) 
                Peer.Send("player_exit", PhotonNetwork.LocalPlayer);
        }

        protected override void OnBubbleOwnershipChange(CreatorSpace.SelectionBubble bubble)
        {
            base.OnBubbleOwnershipChange(bubble);
            
            // Ownership changes on other bubbles are ignored.
            if (bubble != Bubble) return;
            hasOwner.SetSocketValue(_currentPlayers.Contains(bubble.GetController().ActorNumber));
            // OnTriggerChange is called without a socket, so the outputs refresh but no flow
            // fires.
            OnTriggerChange();
        }
        
        protected override void OnOpChange()
        {
            OnTriggerChange();
        }

        public override void RegisterMessages()
        {
            base.RegisterMessages();
            Peer.RegisterMessage("player_enter", new Action<Player>(OnPlayerEnterRPC));
            Peer.RegisterMessage("player_exit", new Action<Player>(OnPlayerExitRPC));
        }

        /// <summary>
        /// Holds the actor numbers reported as inside. Because it is a HashSet, a repeated enter or
        /// exit message is a no-op, so each flow fires once per real change.
        /// </summary>
        private readonly HashSet<int> _currentPlayers = new();

        private void OnPlayerEnterRPC(Player player)
        {
            if (_currentPlayers.Add(player.ActorNumber)) OnTriggerChange(onTriggerEnter, player.ActorNumber);
        }

        private void OnPlayerExitRPC(Player player)
        {
            if (_currentPlayers.Remove(player.ActorNumber)) OnTriggerChange(onTriggerExit, player.ActorNumber);
        }

        // IInRoomCallbacks
        public void OnPlayerLeftRoom(Player otherPlayer)
        {
            // A player who leaves the room without sending an exit message is removed here.
            if (_currentPlayers.Remove(otherPlayer.ActorNumber))
                OnTriggerChange(onTriggerExit, otherPlayer.ActorNumber);
        }

        public void OnPlayerEnteredRoom(Player newPlayer)
        {
            // Enter/Exit is handled by the physical trigger colliders of the player.
        }

        public void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
        {
        }

        public void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
        {
        }

        public void OnMasterClientSwitched(Player newMasterClient)
        {
        }

        private void OnTriggerChange(FlowOutputSocket socket = null, int changedPlayer = -1)
        {
            // A mode key other than these three changes no output.
            switch (ModeKey)
            {
                case "any":
                {
                    playerCount.SetSocketValue(_currentPlayers.Count);
                    // In any mode, the count covers all players inside, and both flags come from
                    // the set.
                    hasOwner.SetSocketValue(_currentPlayers.Contains(Peer.GetOwnerId()));
                    hasHost.SetSocketValue(_currentPlayers.Contains(Peer.GetMasterClientId()));

                    if (socket) socket.Flow();
                    break;
                }
                case "host":
                {
                    var hostIn = _currentPlayers.Contains(Peer.GetMasterClientId());
                    // Example: the host is actor 1, and actors 1 and 2 are inside. When actor 2
                    // exits, hostChanged is false, so no exit flow fires, hasHost stays true and
                    // the count stays 1.
                    var hostChanged = changedPlayer == Peer.GetMasterClientId();
                    hasOwner.SetSocketValue(false);
                    hasHost.SetSocketValue(hostIn);
                    playerCount.SetSocketValue(hostIn ? 1 : 0);

                    // Enter and exit flow only when the tracked player is the one who entered or
                    // left.
                    if (socket && hostChanged) socket.Flow();
                    break;
                }
                case "owner":
                {
                    var ownerIn = _currentPlayers.Contains(Peer.GetOwnerId());
                    var ownerChanged = changedPlayer == Peer.GetOwnerId();
                    hasOwner.SetSocketValue(ownerIn);
                    hasHost.SetSocketValue(false);
                    playerCount.SetSocketValue(ownerIn ? 1 : 0);

                    if (socket && ownerChanged) socket.Flow();
                    break;
                }
            }
        }
    }
}
