/*
 * Switches between room layouts and keeps every client showing the same one. Each layout is a
 * button paired with the objects it shows. Only the master client wires the buttons. A click sends
 * "request_sync_room" with the room index to all clients and also applies it locally. Each
 * client's registered ToggleRoom then activates that room's objects and deactivates the rest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Autohand;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.Rendering;
using UnityEngine.Playables;
using UnityEngine.U2D;
using TelegramSystem;

public class PsycRoomLayoutManager : MonoBehaviour, ILazyTelegram
{
    private PhotonView photon_view;

    [System.Serializable]
    public class RoomObjects
    {
        public Button button;
        public List<GameObject> objects;
    }

    /// <summary>
    /// Each room button with its room objects; a button's index is its place in this list.
    /// </summary>
    [SerializeField] private List<RoomObjects> rooms;

    private void Start()
    {
        photon_view = GetComponent<PhotonView>();
        StartCoroutine(WaitForRoom());
    }

    public void LazyRegister()
    {
        Telegram.Register("request_sync_room", photon_view, new System.Action<int>(ToggleRoom));
    }

    public void ToggleRoom(int index)
    {
        // Example: with three rooms and index 1, room 1's objects are activated and those of rooms
        // 0 and 2 are deactivated. An index outside the list deactivates every object. An object
        // listed in more than one room ends with the state set by the last room that lists it.
        for (int i = 0; i < rooms.Count; i++)
        {
            foreach (var room_object in rooms[i].objects)
            {
                room_object.SetActive(i == index);
            }
        }
    }

    private void OnButtonClicked(int index)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            photon_view.SendTelegram("request_sync_room", RpcTarget.All, index);
        }
        ToggleRoom(index);
    }

    private IEnumerator WaitForRoom()
    {
        yield return new WaitUntil(() => PhotonNetwork.InRoom);
        if (PhotonNetwork.IsMasterClient)
        {
            int i = 0;
            foreach (var pair in rooms)
            {
                // A fresh copy is made on each pass, so each listener keeps its own index instead
                // of the counter's final value.
                int index = i;
                i += 1;
                var buttonKey = pair.button;
                buttonKey.onClick.AddListener(() => OnButtonClicked(index));
            }
        }
    }

}
