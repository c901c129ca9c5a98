using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

public class NetworkedVideoManager:MonoBehaviour
{

	public VideoManager currentlyPlayedVideoManager { get; set; }

	/// <summary>
	/// Safely calls the CloseVideo on currently played video in NetworkedManager
	/// </summary>
	public void StopCurrentlyPlayedVideo()
	{
		currentlyPlayedVideoManager?.HandleCloseVideo();
	}
}
