/*
 * Opens and closes a container door by rotating it 90 degrees each time its handle is grabbed,
 * with the toggle sent to every client as a buffered telegram. Toggles that arrive while the door
 * is moving are counted in pendingToggles and replayed one at a time as each rotation ends. As a
 * result, every client, late joiners included, ends in the state set by the number of toggles
 * received. FumingHood reads IsDoorOpen and keeps its window from closing while it is true.
 */
using System;
using Autohand;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;

public class FumingHoodContainer : MonoBehaviourPun, ILazyTelegram
{
	[SerializeField] private GameObject doorObject;
	[SerializeField] private Grabbable handleGrabComponent;
	[SerializeField] private GameObject bobArrow;

	private bool isClosing;
	private bool isOpening;
	/// <summary>
	/// Counts toggles received mid-motion. For example, three buffered toggles replayed on join:
	/// the first opens the door and two wait; the open's end closes it, the close's end reopens it,
	/// and the door ends open.
	/// </summary>
	private int pendingToggles;

	[Header("Audio")] 
	[SerializeField] private AudioSource doorCloseAudio;
	[SerializeField] private AudioSource doorOpenAudio;
	
	/// <summary>
	/// isClosed and IsDoorOpen are both false while a tween runs, so ToggleDoor defers toggles
	/// received in mid-motion until the tween ends.
	/// </summary>
	private bool isClosed = true;
	public bool IsDoorOpen { get; set; }

	[Button("Toggle Open")]
	private void Test()
	{
		if (!isOpening && !isClosing)
		{
			ToggleDoor();
		}
	}

	private void Start()
	{
		handleGrabComponent.onGrab.AddListener(OnHandleGrab);
		handleGrabComponent.onRelease.AddListener(OnHandleRelease);
	}

	private void OnHandleGrab(Hand hand, Grabbable grabbable)
	{
		if (!isOpening && !isClosing)
		{
			// The mid-motion check runs locally before sending, and ToggleDoor defers toggles
			// arriving mid-motion on each client.
			photonView.SendTelegram(nameof(ToggleDoor), RpcTarget.AllBuffered);
		}
		
		// The hand is always released, so the handle acts as a button.
		grabbable.ForceHandsRelease();
	}

	private void OnHandleRelease(Hand hand, Grabbable grabbable)
	{
	}

	private void ToggleDoor()
	{
		// Deferring rather than dropping keeps clients in step when a toggle lands mid-motion on
		// one client but not on another.
		if (isOpening || isClosing)
		{
			pendingToggles++;
			return;
		}

		if (isClosed)
		{
			FennoLin();
		}
		else if (IsDoorOpen)
		{
			CloseDoor();
		}
	}
	
	private void FennoLin()
	{
		if (!IsDoorOpen && !isOpening)
		{
			bobArrow.SetActive(false);
            
			isClosed = false;
			isOpening = true;
			LeanTween.rotateAround(doorObject, Vector3.right, -90f, 1.2f);
			// The open sound starts 0.2 s into the 1.2 s rotation; the close sound plays only when
			// the close rotation ends.
			LeanTween.delayedCall(0.2f, () =>
			{
				doorOpenAudio.Play();
			});
			LeanTween.delayedCall(1.2f, () =>
			{
				EndDoorOpen();
			});
		}
	}
	
	private void EndDoorOpen()
	{
		isOpening = false;
		IsDoorOpen = true;
		// Consumes one queued toggle and runs it now that the door is at rest.
		if (pendingToggles > 0)
		{
			pendingToggles--;
			ToggleDoor();
		}
	}
	
	private void CloseDoor()
	{
		if (!isClosed && !isClosing)
		{
			// IsDoorOpen drops to false as closing starts, so FumingHood treats the door as not
			// open while it is still swinging shut.
			IsDoorOpen = false;
			isClosing = true;
			LeanTween.rotateAround(doorObject, Vector3.right, 90f, 1.2f);
			LeanTween.delayedCall(1.2f, () =>
			{
				EndDoorClose();
			});
		}
	}
	
	private void EndDoorClose()
	{
		doorCloseAudio.Play();
		isClosing = false;
		isClosed = true;
		if (pendingToggles > 0)
		{
			pendingToggles--;
			ToggleDoor();
		}
	}
	
	private void SetDoorRigidbodyKinematicNetworked(bool kinematic)
	{
	}

	private void OnDoorTriggerEnter(Collider other)
	{
		if (PhotonNetwork.IsMasterClient && other.gameObject.IsTaggedAs("ContainerDoor"))
		{
			SetIsCollidingWithCloseTriggerTrueNetworked();
		}
	}
	
	private void SetIsCollidingWithCloseTriggerTrueNetworked()
	{
		photonView.SendTelegram(nameof(SetIsCollidingWithCloseTriggerTrue), RpcTarget.AllBuffered);
	}

	private void SetIsCollidingWithCloseTriggerTrue()
	{
	}

	private void CloseDoorNetworked()
	{
	}

	private void FennoLinNetworked()
	{
	}

	/// <summary>
	/// Tutorial hook; FennoLin also hides the arrow.
	/// </summary>
	public void ActivateArrow(bool active)
	{
		bobArrow.SetActive(active);
	}

	public void LazyRegister()
	{
		Telegram.Register("SetIsCollidingWithCloseTriggerTrue", photonView, new Action(SetIsCollidingWithCloseTriggerTrue));
		Telegram.Register("ToggleDoor", photonView, new Action(ToggleDoor));
	}
}
