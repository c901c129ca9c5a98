/*
 * Shows or hides six inspector-assigned object groups from three flags: whether the local player
 * is host or co-host, whether controls count as VR, and whether the current room holds more than
 * one player. Each pair of groups is driven by one flag and its negation. The flags are recomputed
 * at toolkit initialization and on enable. They are also recomputed from Photon callbacks for room
 * joins and leaves, player arrivals and departures, master client switches, and changes to the
 * local player's IsCoHost property.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace BrabeMex.CreatorToolkit
{
    [DisallowMultipleComponent]
    public class VXRL_CTK_ConditionalEnable : CreatorToolkitBehaviour, IInRoomCallbacks, IMatchmakingCallbacks
    {
        [SerializeField]
        private GameObject[] enabledIfHost = System.Array.Empty<GameObject>();
        [SerializeField]
        private GameObject[] enabledIfNonHost = System.Array.Empty<GameObject>();
        [SerializeField]
        private GameObject[] enabledIfVrControls = System.Array.Empty<GameObject>();
        [SerializeField]
        private GameObject[] enabledIfKeyboardControls = System.Array.Empty<GameObject>();
        [SerializeField]
        private GameObject[] enabledIfMultiplayer = System.Array.Empty<GameObject>();
        [SerializeField]
        private GameObject[] enabledIfSingleplayer = System.Array.Empty<GameObject>();

        /// <summary>
        /// Both initialization and OnEnable call EnsureCallbacks, so this flag keeps the component
        /// from registering with Photon twice; it is cleared only when the target is removed in
        /// OnDestroy.
        /// </summary>
        private bool callbacksAdded;

        public override int InitializationOrder => 0;

        protected override void OnInitializeToolkit()
        {
            EnsureCallbacks();
            Refresh();
        }

        private void OnEnable()
        {
            // Before the toolkit has initialized this component, skip; OnInitializeToolkit
            // performs the first registration and refresh.
            if (!ToolkitInitialized)
                return;

            EnsureCallbacks();
            Refresh();
        }

        /// <summary>
        /// Callbacks are removed only here and not in OnDisable, so Photon events keep refreshing
        /// the groups while this component is disabled.
        /// </summary>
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
            var isHost = PhotonPlayerDataHolder.IsLocalHostOrCoHost();
            // Anything other than a desktop non-VR setup counts as VR controls.
            var isVrControls = UniversalPlatformDetector.IsDesktopNonVR() == false;
            var isMultiplayer = IsMultiplayerSession();

            Apply(isHost, isVrControls, isMultiplayer);
        }

        /// <summary>
        /// Groups are applied in this order, so an object listed in two groups ends in the state of
        /// the later one: a host on VR with an object in both enabledIfHost and
        /// enabledIfKeyboardControls first activates it, then deactivates it.
        /// </summary>
        private void Apply(bool isHost, bool isVrControls, bool isMultiplayer)
        {
            SetActive(enabledIfHost, isHost);
            SetActive(enabledIfNonHost, !isHost);
            SetActive(enabledIfVrControls, isVrControls);
            SetActive(enabledIfKeyboardControls, !isVrControls);
            SetActive(enabledIfMultiplayer, isMultiplayer);
            SetActive(enabledIfSingleplayer, !isMultiplayer);
        }

        private static bool IsMultiplayerSession()
        {
            if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom == null)
                return false;

            // Being alone in a room counts as singleplayer: PlayerCount 1 returns false and 2
            // returns true.
            return PhotonNetwork.CurrentRoom.PlayerCount > 1;
        }

        private static void SetActive(GameObject[] objects, bool active)
        {
            // A null array and null entries, including destroyed objects that Unity compares equal
            // to null, are skipped rather than throwing.
            if (objects == null)
                return;

            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i] != null)
                    objects[i].SetActive(active);
            }
        }

        public void OnJoinedRoom()
        {
            Refresh();
        }
        public void OnLeftRoom()
        {
            Refresh();
        }
        public void OnPlayerEnteredRoom(Player newPlayer)
        {
            Refresh();
        }
        public void OnPlayerLeftRoom(Player otherPlayer)
        {
            Refresh();
        }
        public void OnMasterClientSwitched(Player newMasterClient)
        {
            Refresh();
        }

        public void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
        {
            // Only a change to the local player's IsCoHost key triggers a refresh; updates for
            // other players or other keys are ignored.
            if (targetPlayer == null || !targetPlayer.IsLocal || changedProps == null)
                return;

            if (!changedProps.ContainsKey("IsCoHost"))
                return;

            Refresh();
        }

        /// <summary>
        /// Required by the Photon callback interfaces but unused.
        /// </summary>
        public void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged) { }
        public void OnFriendListUpdate(List<FriendInfo> friendList) { }
        public void OnCreatedRoom() { }
        public void OnCreateRoomFailed(short returnCode, string message) { }
        public void OnJoinRoomFailed(short returnCode, string message) { }
        public void OnJoinRandomFailed(short returnCode, string message) { }
    }
}
