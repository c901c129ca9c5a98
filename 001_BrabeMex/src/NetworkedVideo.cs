/*
 * Drives the VideoPlayer on the same object and swaps which play/pause and volume/mute button
 * objects are shown. Each Handle method works in one of two ways. On the master client it sends a
 * buffered PunRPC, so every client, including late joiners, runs the action. On any other client
 * it runs the action locally only. The RPC strings must match the method names exactly.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.Video;

public class NetworkedVideo : MonoBehaviour
{
	[SerializeField]
	private GameObject playButton;

	public GameObject pauseButton;

	[SerializeField]
	private GameObject volumeButton;

	[SerializeField]
	private GameObject muteButton;

	public bool isPaused { get; private set; }

	public VideoPlayer video { get; private set; }

	private PhotonView photonView;


	private void Start()
	{
		video = GetComponent<VideoPlayer>();
		photonView = GetComponent<PhotonView>();
	}


	/// <summary>
	/// OnEnable runs before Start on the first enable, so it touches only the button objects and
	/// never the cached VideoPlayer. It shows pause whatever the playback state.
	/// </summary>
	public void OnEnable()
	{
		pauseButton.SetActive(true);
		playButton.SetActive(false);
	}


	public void HandlePauseVideo()
	{
		if (PhotonNetwork.IsMasterClient)
		{
			CallPauseVideoRPC();
		}
		else
		{
			PauseVideo();
		}
	}


	public void CallPauseVideoRPC()
	{
		photonView.RPC("PauseVideo", RpcTarget.AllBuffered);
	}


	[PunRPC]
	public void PauseVideo()
	{
		video.Pause();
		isPaused = true;
		playButton.SetActive(true);
		pauseButton.SetActive(false);
	}


	public void HandlePlayVideo()
	{
		if (PhotonNetwork.IsMasterClient)
		{
			CallPlayVideoRPC();
		}
		else
		{
			PlayVideo();
		}
	}


	public void CallPlayVideoRPC()
	{
		photonView.RPC("PlayVideo", RpcTarget.AllBuffered);
	}


	[PunRPC]
	public void PlayVideo()
	{
		video.Play();
		isPaused = false;
		pauseButton.SetActive(true);
		playButton.SetActive(false);
	}

	// Mutes the video's audio track
	public void HandleMuteAudio()
	{
		if (PhotonNetwork.IsMasterClient)
		{
			CallMuteAudioRPC();
		}
		else
		{
			MuteAudio();
		}
	}


	private void CallMuteAudioRPC()
	{
		photonView.RPC("MuteAudio", RpcTarget.AllBuffered);
	}


	[PunRPC]
	private void MuteAudio()
	{
		// Mutes audio track 0 only.
		video.SetDirectAudioMute(0, true);
		volumeButton.SetActive(false);
		muteButton.SetActive(true);
	}

	// Unmutes the video's audio track, in case it was muted
	public void HandleUnmuteAudio()
	{
		if (PhotonNetwork.IsMasterClient)
		{
			CallUnmuteAudioRPC();
		}
		else
		{
			UnmuteAudio();
		}
	}


	private void CallUnmuteAudioRPC()
	{
		photonView.RPC("UnmuteAudio", RpcTarget.AllBuffered);
	}


	[PunRPC]
	private void UnmuteAudio()
	{
		video.SetDirectAudioMute(0, false);
		muteButton.SetActive(false);
		volumeButton.SetActive(true);
	}


	public void HandleFastForwardForSeconds(int seconds)
	{
		if (PhotonNetwork.IsMasterClient)
		{
			CallFastForwardRPC(seconds);
		}
		else
		{
			FastForward(seconds);
		}
	}


	private void CallFastForwardRPC(int seconds)
	{
		photonView.RPC("FastForward", RpcTarget.AllBuffered, seconds);
	}


	[PunRPC]
	private void FastForward(int seconds)
	{
		// Relative seek: a time of 30 plus 10 becomes 40. A late joiner replays every buffered
		// seek in turn.
		video.time += seconds;
	}


	public void HandleFastBackwardForSeconds(int seconds)
	{
		if (PhotonNetwork.IsMasterClient)
		{
			CallFastBackwardRPC(seconds);
		}
		else
		{
			FastBackward(seconds);
		}
	}


	private void CallFastBackwardRPC(int seconds)
	{
		photonView.RPC("FastBackward", RpcTarget.AllBuffered, seconds);
	}


	[PunRPC]
	private void FastBackward(int seconds)
	{
		video.time -= seconds;
	}
}
