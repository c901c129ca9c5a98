/*
 * Networked trash bag that opens and closes by animating blend shape 0 between 0 and 100, and
 * hides briefcase objects dropped into it while it is open. Each discard arrives as a buffered
 * telegram that deactivates the object and records it. After a discard, the next open or close
 * request shows a confirmation prompt instead of closing. Confirming clears the list, leaving the
 * objects inactive, and closes the bag; returning reactivates the objects.
 */
using Autohand;
using Photon.Pun;
using System.Collections.Generic;
using System.Linq;
using TelegramSystem;
using TMPro;
using UnityEngine;

public class ForensicsTrashBag : MonoBehaviourPun, ILazyTelegram
{
	[SerializeField]
	private TriggerDelegateObject trigger;

	[Header("UI")]
	[SerializeField]
	private GameObject hint;

	[SerializeField]
	private GameObject areYouSurePrompt;

	[SerializeField]
	private TextMeshProUGUI areYouSureDescription;

	private bool isBagOpen;

	private bool isBlendingBag;

	private float bagBlendProgress;

	private float desiredBagEndBlendProgress;

	[SerializeField]
	private float bagBlendSpeed = 1f;

	[SerializeField]
	private SkinnedMeshRenderer bagSkinnedMeshRenderer;

	private List<GameObject> itemsInBag;

	private bool hasItemsButHasntDiscarded;

	[Header("Audio")]
	[SerializeField]
	private AudioSource bagBlendAudioSource;

	[SerializeField]
	private AudioSource bagGrabAudioSource;

	private TextMeshProUGUI hintText;

	private void Start()
	{
		trigger.OnTriggerEnterEvent += BagTriggerEnter;
		itemsInBag = new List<GameObject>();
		hintText = hint.GetComponent<TextMeshProUGUI>();
		// Desktop players without VR get spacebar hint text.
		if (UniversalPlatformDetector.IsDesktopNonVR())
		{
			SetDesktopHintControls();
		}
	}

	private void SetDesktopHintControls()
	{
		hintText.text = "Press Spacebar To Open";
	}

	private void Update()
	{
		if (isBlendingBag)
		{
			SetBagBlendShapeWeights();
		}
	}

	private void BagTriggerEnter(Collider other)
	{
		if ((bool)other.attachedRigidbody && (bool)other.attachedRigidbody.GetComponent<BriefcaseObject>())
		{
			BriefcaseObject briefcaseObject = other.attachedRigidbody.GetComponent<BriefcaseObject>();
			Grabbable grabbable = briefcaseObject.GetComponent<Grabbable>();
			if (grabbable.IsHeld())
			{
				grabbable.ForceHandsRelease();
			}
			// Containers holding evidence are released from the hand but never discarded.
			if ((bool)briefcaseObject.GetComponent<ForensicsCollectionContainer>() && briefcaseObject.GetComponent<ForensicsCollectionContainer>().hasEvidence)
			{
				return;
			}
			// This is equivalent to !isSpawnable || hasBeenSpawned, so the only object kept out is
			// a spawnable one that has not been spawned yet.
			if ((briefcaseObject.isSpawnable && briefcaseObject.hasBeenSpawned) || !briefcaseObject.isSpawnable)
			{
				int viewID = other.attachedRigidbody.gameObject.GetPhotonView().ViewID;
				DiscardObjectNetworked(viewID);
			}
		}
	}

	private void SetBagBlendShapeWeights()
	{
		// Steps bagBlendProgress by bagBlendSpeed each frame and snaps once it is within 10 of the
		// target: opening from 0 at speed 1 snaps from 90 to 100, and closing at -1 snaps from 10
		// to 0. The weight is written before the step, so the shown value trails by one step.
		if (Mathf.Abs(desiredBagEndBlendProgress - bagBlendProgress) > 10f)
		{
			bagSkinnedMeshRenderer.SetBlendShapeWeight(0, bagBlendProgress);
			bagBlendProgress += bagBlendSpeed;
			return;
		}
		bagBlendProgress = desiredBagEndBlendProgress;
		bagSkinnedMeshRenderer.SetBlendShapeWeight(0, desiredBagEndBlendProgress);
		isBlendingBag = false;
		// The exact comparison holds because the progress was just snapped to the target.
		if (desiredBagEndBlendProgress == 100f)
		{
			OnBagOpen();
		}
		else
		{
			OnBagClose();
		}
	}

	public void PlayBagBlend()
	{
		// While discarded items await confirmation, a request to open or close only shows the
		// prompt.
		if (hasItemsButHasntDiscarded)
		{
			areYouSureDescription.text = $"Are you sure you would like to dispose of {itemsInBag.Count} items?";
			areYouSurePrompt.SetActive(value: true);
		}
		else
		{
			if (isBlendingBag)
			{
				return;
			}
			if (isBagOpen)
			{
				// Disabling the trigger first stops new objects from entering while the bag is
				// closing.
				trigger.gameObject.SetActive(value: false);
				// The sign of bagBlendSpeed sets the direction: negative closes the bag and
				// positive opens it.
				if (bagBlendSpeed > 0f)
				{
					bagBlendSpeed *= -1f;
				}
				desiredBagEndBlendProgress = 0f;
				bagBlendAudioSource.Play();
				hint.SetActive(value: true);
			}
			else
			{
				if (bagBlendSpeed < 0f)
				{
					bagBlendSpeed *= -1f;
				}
				desiredBagEndBlendProgress = 100f;
				bagBlendAudioSource.Play();
				hint.SetActive(value: false);
			}
			isBlendingBag = true;
		}
	}

	private void OnBagOpen()
	{
		isBagOpen = true;
		trigger.gameObject.SetActive(value: true);
	}

	private void OnBagClose()
	{
		isBagOpen = false;
	}

	private void DiscardObjectNetworked(int objViewID)
	{
		base.photonView.SendTelegram("DiscardObject", RpcTarget.AllBuffered, objViewID);
	}

	private void DiscardObject(int objViewID)
	{
		GameObject gameObject = PhotonView.Find(objViewID).gameObject;
		gameObject.SetActive(value: false);
		itemsInBag.Add(gameObject);
		areYouSureDescription.text = $"Are you sure you would like to dispose of {itemsInBag.Count} items?";
		PlayBagGrabSound();
		hasItemsButHasntDiscarded = true;
	}

	public void FinalizeDiscardNetworked()
	{
		// Buffered like DiscardObject, so a late joiner replays this clear after the discards.
		base.photonView.SendTelegram("FinalizeDiscard", RpcTarget.AllBuffered);
	}

	private void FinalizeDiscard()
	{
		hasItemsButHasntDiscarded = false;
		areYouSurePrompt.SetActive(value: false);
		itemsInBag.Clear();
		// With the flag now cleared and the bag still open, this call closes the bag.
		PlayBagBlend();
	}

	public void ReturnItemsNetworked()
	{
		base.photonView.SendTelegram("ReturnDiscardedItems", RpcTarget.AllBuffered);
	}

	private void ReturnItems()
	{
		foreach (GameObject item in itemsInBag)
		{
			if ((bool)item.GetComponent<Rigidbody>())
			{
				// Returned objects come back kinematic, and the bag stays open.
				item.GetComponent<Rigidbody>().isKinematic = true;
			}
			item.SetActive(value: true);
		}
		itemsInBag.Clear();
		hasItemsButHasntDiscarded = false;
		areYouSurePrompt.SetActive(value: false);
	}

	public void PlayBagGrabSound()
	{
		bagGrabAudioSource.Play();
	}

	public void LazyRegister()
	{
		Telegram.Register("DiscardObject", base.photonView, delegate(int objViewID)
		{
			DiscardObject(objViewID);
		});
		Telegram.Register("FinalizeDiscard", base.photonView, delegate()
		{
			FinalizeDiscard();
		});
		Telegram.Register("ReturnDiscardedItems", base.photonView, delegate()
		{
			ReturnItems();
		});
	}
}
