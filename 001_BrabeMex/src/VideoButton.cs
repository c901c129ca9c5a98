/*
 * A button whose configured type decides whether Interact pauses, plays or hides the video. Only
 * the master client acts, and it sends a buffered RPC, so every client, including ones who join
 * later, applies the same change.
 */
using UnityEngine;
using UnityEngine.Video;
using MyBox;
using Photon.Pun;

public class VideoButton : MonoBehaviour
{

    [SerializeField] VideoPlayer videoPlayer;
    [SerializeField] VideoButtonType videoButtonType;


    PhotonView photonView;

    private void Start()
    {
        photonView = GetComponent<PhotonView>();
    }
    public void Interact()
    {
        // Presses on other clients do nothing.
        if (PhotonNetwork.IsMasterClient)
        {
            if (videoButtonType == VideoButtonType.Pause)
            {
                CallPauseVideoRPC();
            }else if(videoButtonType == VideoButtonType.Play)
            {
                CallPlayVideoRPC();
            }
            else if(videoButtonType == VideoButtonType.Close)
            {
                CallCloseVideoRPC();
            }
        }
    }



    void CallPauseVideoRPC()
    {
        // The empty object array means the RPC carries no arguments.
        photonView.RPC("PauseVideo", RpcTarget.AllBuffered, new object[0]);
    }
    
    [PunRPC]
    void PauseVideo()
    {
        videoPlayer.Pause();
    }

    void CallPlayVideoRPC()
    {
        photonView.RPC("PlayVideo", RpcTarget.AllBuffered, new object[0]);
    }
    
    [PunRPC]
    void PlayVideo()
    {
        videoPlayer.Play();
    }

    void CallCloseVideoRPC()
    {
        photonView.RPC("CloseVideo", RpcTarget.AllBuffered, new object[0]);
    }
    
    [PunRPC]
    void CloseVideo()
    {
        // Close hides the player's GameObject; it does not call Stop.
        videoPlayer.gameObject.SetActive(false);
    }
}
