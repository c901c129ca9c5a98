/*
 * Enables grabbing of a camera and shows its render-texture object, but only on the master client.
 * It first waits until the client is in a Photon room, and the master check is made once.
 */
using System.Collections;
using Autohand;
using Photon.Pun;
using UnityEngine;

public class PsycHostCamera : MonoBehaviour
{
    [SerializeField] private Grabbable camera_grab;

    [SerializeField] private GameObject camera_render_texture;
    void Start()
    {
        StartCoroutine(WaitForRoom());
    }

    private IEnumerator WaitForRoom()
    {
        yield return new WaitUntil(() => PhotonNetwork.InRoom);
        if (PhotonNetwork.IsMasterClient)
        {
            camera_grab.enabled = true;
            camera_render_texture.SetActive(true);
        }
    }
}
