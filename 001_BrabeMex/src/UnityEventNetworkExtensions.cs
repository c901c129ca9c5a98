/*
 * Lets a named UnityEvent from NetworkEventList be raised on every client in the room by sending
 * only its name over a Photon RPC. InvokeNetworkEvent then finds the first list entry with that
 * name and invokes its event.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Photon.Pun;

[RequireComponent(typeof(PhotonView))]
public class UnityEventNetworkExtensions : MonoBehaviour
{
	[SerializeField] private PhotonView photonView;

	[Header("Custom Networked Unity Events")]
	[SerializeField] private List<NetworkUnityEvent> NetworkEventList = new List<NetworkUnityEvent>();

	private void Awake()
	{
		// A PhotonView assigned in the inspector is kept; otherwise the one required on this
		// GameObject is used.
		if (photonView != null)
			return;

		photonView = GetComponent<PhotonView>();
	}

	public void InvokeEventOnNetwork(string eventName)
	{
		photonView.RPC("InvokeNetworkEvent", RpcTarget.All, eventName);
	}

	public void InvokeEventOnNetworkAllBuffered(string eventName)
	{
		// AllBuffered also replays the event for clients who join the room later.
		photonView.RPC("InvokeNetworkEvent", RpcTarget.AllBuffered, eventName);
	}

	[PunRPC]
	private void InvokeNetworkEvent(string eventName)
	{
		NetworkEventList.Find(t => t.eventName == eventName).NetworkEvent.Invoke();
	}
}
