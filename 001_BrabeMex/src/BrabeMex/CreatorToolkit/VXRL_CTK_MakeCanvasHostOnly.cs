/*
 * Keeps a canvas interactive only for the local host or co-host. For them it adds a standard and
 * an XR tracked-device graphic raycaster if either is missing; for everyone else it destroys both,
 * so the canvas stops receiving pointer and XR ray input. The check runs at toolkit initialization
 * and on enable. It runs again when Photon reports joining or leaving a room, a master client
 * switch, or a change to the local player's IsCoHost property.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit.UI;

namespace BrabeMex.CreatorToolkit
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Canvas))]
    public class VXRL_CTK_MakeCanvasHostOnly : CreatorToolkitBehaviour, IInRoomCallbacks, IMatchmakingCallbacks
    {
        /// <summary>
        /// Set once this is registered with Photon, so initialization followed by OnEnable does not
        /// register twice; cleared only in OnDestroy.
        /// </summary>
        private bool callbacksAdded;

        public override int InitializationOrder => 100;

        protected override void OnInitializeToolkit()
        {
            EnsureCallbacks();
            Refresh();
        }

        private void OnEnable()
        {
            // Before toolkit initialization, skip; OnInitializeToolkit performs the first
            // registration and refresh.
            if (!ToolkitInitialized)
                return;

            EnsureCallbacks();
            Refresh();
        }

        private void OnDestroy()
        {
            if (!callbacksAdded)
                return;

            PhotonNetwork.RemoveCallbackTarget(this);
            callbacksAdded = false;
        }

        private void EnsureCallbacks()
        {
            if (callbacksAdded)
                return;

            PhotonNetwork.AddCallbackTarget(this);
            callbacksAdded = true;
        }

        private void Refresh()
        {
            Apply(PhotonPlayerDataHolder.IsLocalHostOrCoHost());
        }

        private void Apply(bool isHost)
        {
            if (isHost)
            {
                // The TryGetComponent checks keep repeated refreshes from stacking duplicate
                // raycasters on the canvas.
                if (!TryGetComponent<GraphicRaycaster>(out _))
                    gameObject.AddComponent<GraphicRaycaster>();
                if (!TryGetComponent<TrackedDeviceGraphicRaycaster>(out _))
                    gameObject.AddComponent<TrackedDeviceGraphicRaycaster>();
                return;
            }

            // Unity defers Destroy to the end of the frame, so both raycasters still exist for the
            // rest of this frame.
            if (TryGetComponent<TrackedDeviceGraphicRaycaster>(out var trackedDeviceGraphicRaycaster))
                Destroy(trackedDeviceGraphicRaycaster);

            if (TryGetComponent<GraphicRaycaster>(out var graphicRaycaster))
                Destroy(graphicRaycaster);
        }

        public void OnJoinedRoom()
        {
            Refresh();
        }
        public void OnLeftRoom()
        {
            Refresh();
        }
        public void OnMasterClientSwitched(Player newMasterClient)
        {
            Refresh();
        }
        public void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
        {
            if (targetPlayer == null || !targetPlayer.IsLocal || changedProps == null)
                return;

            if (!changedProps.ContainsKey("IsCoHost"))
                return;

            Refresh();
        }
        /// <summary>
        /// Joining and leaving players do not trigger a refresh here; these and the remaining
        /// callbacks are required by the interfaces and unused.
        /// </summary>
        public void OnPlayerEnteredRoom(Player newPlayer) { }
        public void OnPlayerLeftRoom(Player otherPlayer) { }

        public void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged) { }
        public void OnFriendListUpdate(System.Collections.Generic.List<FriendInfo> friendList) { }
        public void OnCreatedRoom() { }
        public void OnCreateRoomFailed(short returnCode, string message) { }
        public void OnJoinRoomFailed(short returnCode, string message) { }
        public void OnJoinRandomFailed(short returnCode, string message) { }
    }
}
