using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using System.Linq;
using BrabeMex.Startup;
using UnityEngine;
using NaughtyAttributes;
using BrabeMex.VXR.Core.Scripts.Core.Defaults;

namespace BrabeMex.Startup
{
    // This class holds a list of the room infos from Photon network
    public class OfficialRoomListHolder : MonoBehaviourPunCallbacks
    {
        //singleton
        public static OfficialRoomListHolder Instance;
        /// <summary>
        /// Shown in the Inspector as "Name: IsOpen" entries, and rebuilt after every list update.
        /// </summary>
        [field: ReadOnly][field: Label("Room List")] public string[] stringVersionOfList;
        public DateTime lastRoomListUpdate;
        private void Awake()
        {
            if (!Instance)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        // -------------------------------------------------- Public List --------------------------------------------------

        private HashSet<RoomInfo> publicRoomList = new HashSet<RoomInfo>();
        /// <summary>
        /// Contains every public room as well as the private ones, so the private count is the
        /// difference between the two sets.
        /// </summary>
        private HashSet<RoomInfo> publicAndPrivateRoomList = new HashSet<RoomInfo>();

        public List<RoomInfo> GetPublicRoomList => publicRoomList.ToList();
        public List<RoomInfo> GetAllAvailableRoomList => publicAndPrivateRoomList.ToList();

        /// <summary>
        /// Photon sends only the rooms that changed, so these sets build up the full picture over
        /// successive updates.
        /// </summary>
        public override void OnRoomListUpdate(List<RoomInfo> photonRoomList)
        {
            foreach (RoomInfo photonRoom in photonRoomList)
            {
                //if room should be removed, remove it
                if (photonRoom.RemovedFromList)
                {
                    // Removal goes through RoomInfo equality, so a removal entry drops the stored
                    // room that matches it.
                    if (publicRoomList.Contains(photonRoom))
                    {
                        publicRoomList.Remove(photonRoom);
                    }
                    if (publicAndPrivateRoomList.Contains(photonRoom))
                    {
                        publicAndPrivateRoomList.Remove(photonRoom);
                    }
                    continue;
                }

                //private rooms only go to the public and private list
                if (photonRoom.CustomProperties.TryGetValue("IsPrivate", out object isPrivate) && (bool)isPrivate)
                {
                    //remove if it's already in there just to make sure, then add
                    if (publicAndPrivateRoomList.Contains(photonRoom))
                    {
                        // HashSet.Add keeps the existing element when an equal one is present, so
                        // removing first is what replaces it with the newer info.
                        publicAndPrivateRoomList.Remove(photonRoom);
                    }
                    publicAndPrivateRoomList.Add(photonRoom);
                    continue;
                }

                //otherwise, check if the room is currently in the list, remove it, then add it
                if (publicRoomList.Contains(photonRoom))
                {
                    publicRoomList.Remove(photonRoom);
                }
                publicRoomList.Add(photonRoom); //must remove even if false so that the info gets updated

                //room should be added to public and available list
                if (publicAndPrivateRoomList.Contains(photonRoom))
                {
                    publicAndPrivateRoomList.Remove(photonRoom);
                }
                publicAndPrivateRoomList.Add(photonRoom);
            }

            // This list is built from the combined set, so it includes private rooms.
            stringVersionOfList = GetAllAvailableRoomList.Select(roomInfo => string.Format("{0}: {1}", roomInfo.Name, roomInfo.IsOpen)).ToArray();
            // VXRL EVENT: OnUpdatedRoomList
            VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnUpdatedRoomList, (vxrlListener) =>
            {
                vxrlListener.OnUpdatedRoomList();
            });

            lastRoomListUpdate = DateTime.UtcNow;
            Debug.Log($"Public rooms: {publicRoomList.Count}; Private rooms: {publicAndPrivateRoomList.Count - publicRoomList.Count};");
        }

        // -------------------------------------------------- Clearing Room Lists On Disconnect or Joined Room --------------------------------------------------

        public void ClearRoomListsOnDisconnect()
        {
            // New sets are created instead of cleared, so lists already returned to callers keep
            // their old contents.
            publicRoomList = new HashSet<RoomInfo>();
            publicAndPrivateRoomList = new HashSet<RoomInfo>();
        }

        public override void OnDisconnected(DisconnectCause cause)
        {
            ClearRoomListsOnDisconnect();
        }

        /// <summary>
        /// Photon does not send room list updates while the client is inside a room, so the lists
        /// are emptied here before they can go stale.
        /// </summary>
        public override void OnJoinedRoom()
        {
            ClearRoomListsOnDisconnect();
        }
    }
}
