/*
 * Opens and closes a video panel, swapping its visibility with the play button. On the master
 * client, both actions go out as buffered RPCs to all clients and also set or clear
 * IsVideoNetworked. Other clients always open locally, and close locally only while the host is
 * not showing a video. When a NetworkedVideoManager is assigned, opening first closes the manager
 * it currently points to and then registers this one.
 */
using Photon.Pun;
using UnityEngine;

public class VideoManager : MonoBehaviour
{
    PhotonView photonView;

    [SerializeField] GameObject videoPlayButton;
    [SerializeField] NetworkedVideoManager networkedVideoManager;

    public GameObject videoParentObject;
    public bool IsVideoNetworked { get; private set; }


    private void Start()
    {
        photonView = GetComponent<PhotonView>();
    }

    public void HandleOpenVideo()
    {
        // Closes the previously opened video before this one opens.
        if(networkedVideoManager != null && networkedVideoManager.currentlyPlayedVideoManager != null)
        {
            networkedVideoManager.currentlyPlayedVideoManager.HandleCloseVideo();
        }

        if (PhotonNetwork.IsMasterClient)
        {
            photonView.RPC("OpenVideo", RpcTarget.AllBuffered, new object[0]);
            photonView.RPC("DeclareHostIsPlayingVideo", RpcTarget.AllBuffered, new object[0]);
        }else
        {
            OpenVideo();
        }
    }

    [PunRPC]
    public void OpenVideo()
    {
        videoParentObject.SetActive(true);
        videoPlayButton.SetActive(false);
        if(networkedVideoManager != null)
        {
            networkedVideoManager.currentlyPlayedVideoManager = this;

        }
    }

    [PunRPC]
    public void DeclareHostIsPlayingVideo()
    {
        IsVideoNetworked = true;
    }

    public void HandleCloseVideo()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            photonView.RPC("CloseVideo", RpcTarget.AllBuffered, new object[0]);
            photonView.RPC("DeclareHostStoppedPlayingVideo", RpcTarget.AllBuffered, new object[0]);
        }else
        {
            // Keeps a client from closing, on its own, a video that the host is showing to
            // everyone.
            if (!IsVideoNetworked)
                CloseVideo();
        }

    }

    [PunRPC]
    public void CloseVideo()
    {
        videoParentObject.SetActive(false);
        videoPlayButton.SetActive(true);
    }

    [PunRPC]
    public void DeclareHostStoppedPlayingVideo()
    {
        IsVideoNetworked = false;
    }
}
