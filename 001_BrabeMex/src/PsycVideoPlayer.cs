/*
 * Once the client is in a room, turns on the video controls for the master client only; on other
 * clients, controls keep whatever state the scene gave them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using Photon.Pun;
using TelegramSystem;

public class PsycVideoPlayer : MonoBehaviour
{
    [SerializeField] private GameObject controls;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(WaitForRoom());
    }

    private IEnumerator WaitForRoom()
    {
        yield return new WaitUntil(() => Photon.Pun.PhotonNetwork.InRoom);

        if (PhotonNetwork.IsMasterClient)
        {
            controls.SetActive(true);
        }
    }
}
