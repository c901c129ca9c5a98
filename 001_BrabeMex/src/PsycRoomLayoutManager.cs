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

/// <summary>
/// Maps each room button to its room objects and syncs the chosen index to all clients.
/// </summary>
public class PsycRoomLayoutManager : MonoBehaviour, ILazyTelegram
{
    private PhotonView photon_view;

    /// <summary>
    /// Unity does not serialize Dictionary fields, so this stays null unless it is filled in code.
    /// </summary>
    [SerializeField] private Dictionary<Button, List<GameObject>> rooms;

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
                i += 1;
                var buttonKey = pair.Key;
                // The lambda captures i itself, not a copy, so each listener reads i's final
                // value, which equals the number of rooms.
                buttonKey.onClick.AddListener(() => OnButtonClicked(i));
            }
        }
    }

}
