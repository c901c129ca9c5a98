using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// For reacting to an input if the player is the owner
/// </summary>
public class EventIfPhotonOwner : MonoBehaviourPun
{
    [SerializeField]
	private UnityEvent IfOwner;
	[SerializeField]
	private UnityEvent IfNotOwner;

	/// <summary>
	/// Exactly one of the two events fires, chosen by whether this client owns the photonView.
	/// </summary>
	public void Invoke()
	{
		if (photonView.IsMine)
			IfOwner?.Invoke();
		if (!photonView.IsMine)
			IfNotOwner?.Invoke();
	}
}
