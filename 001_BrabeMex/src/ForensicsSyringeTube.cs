/*
 * Networked tube that accepts one held piece of physical evidence carrying its container's desired
 * tag. Grabbing a closed, empty tube sends an OpenTube telegram, which hides the lid and enables
 * the intake trigger on every client. A valid evidence entry is scored locally and then broadcast
 * as a buffered PlaceEvidenceInTube telegram. Its handler closes the lid, marks the evidence
 * collected and makes the tube heavier. The stashed evidence lives on the sibling
 * ForensicsCollectionContainer and is read and written through privateStachedEvidenceRef.
 */
using Autohand;
using Photon.Pun;
using System.Linq;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;

public class ForensicsSyringeTube : MonoBehaviourPun, ILazyTelegram
{
	private bool isEvidencePlaced;

	[SerializeField]
	private TriggerDelegateObject triggerDelegateObject;

	[SerializeField]
	private GameObject lidObject;

	[SerializeField]
	private GameObject syringePlaceholder;

	[Header("Audio")]
	[SerializeField]
	private AudioSource lidOpenAudioSource;

	[SerializeField]
	private AudioSource lidCloseAudioSource;

	private bool isTubeOpen;

	private Grabbable grabComponent;

	private Rigidbody rb;

	private ForensicsCollectionContainer collectionContainerComponent;

	private ForensicsEvidenceBox associatedEvidenceBox;

	private ForensicsPhysicalEvidence privateStachedEvidenceRef
	{
		get
		{
			return collectionContainerComponent.stachedEvidence;
		}
		set
		{
			collectionContainerComponent.SetStachedEvidence(value);
		}
	}

	private void Start()
	{
		grabComponent = GetComponent<Grabbable>();
		grabComponent.OnGrabEvent += OnGrab;
		grabComponent.OnReleaseEvent += OnRelease;
		triggerDelegateObject.OnTriggerEnterEvent += OnTriggerEnterEvent;
		collectionContainerComponent = GetComponent<ForensicsCollectionContainer>();
		rb = GetComponent<Rigidbody>();
		// The intake stays off until OpenTube runs, so nothing can be placed in a closed tube.
		triggerDelegateObject.gameObject.SetActive(false);
	}

	private void OnGrab(Hand hand, Grabbable grabbable)
	{
		if (!isEvidencePlaced && !isTubeOpen)
		{
			OpenTubeNetworked();
		}
		if (associatedEvidenceBox != null)
		{
			associatedEvidenceBox.SetHighlightActive(status: true);
		}
	}

	private void OnRelease(Hand hand, Grabbable grabbable)
	{
		// Checking for a HeldCount of 0 keeps the evidence box highlighted while another hand
		// still holds the tube.
		if (associatedEvidenceBox != null && grabbable.HeldCount() == 0)
		{
			associatedEvidenceBox.SetHighlightActive(status: false);
		}
	}

	private void OnTriggerEnterEvent(Collider other)
	{
		if (!(isTubeOpen && !isEvidencePlaced && (bool)other.attachedRigidbody && (bool)other.attachedRigidbody.GetComponent<ForensicsPhysicalEvidence>()))
		{
			return;
		}
		privateStachedEvidenceRef = other.attachedRigidbody.GetComponent<ForensicsPhysicalEvidence>();
		// Passes only for evidence that is not yet collected, carries the container's desired tag
		// and has a Grabbable; wrongly tagged evidence is ignored here rather than scored lower.
		if (!(privateStachedEvidenceRef.isAlreadyCollected || !privateStachedEvidenceRef.gameObject.IsTaggedAs(collectionContainerComponent.desiredEvidenceTag)) && (bool)privateStachedEvidenceRef.GetComponent<Grabbable>())
		{
			Grabbable component = privateStachedEvidenceRef.GetComponent<Grabbable>();
			if (component.IsHeld() || privateStachedEvidenceRef.grabbable.IsHeld())
			{
				LabReport.Instance.AddWithTimeStamp("Collected evidence: |" + privateStachedEvidenceRef.GetEvidenceDisplayName + "| in proper evidence container - Syringe Tube.");
				// Points are added here and not in PlaceEvidence, so the buffered replay of the
				// placement telegram never scores again.
				LabReport.Instance.SessionPointsTotal += 25;
				LabReport.Instance.AddWithTimeStamp($"|+25pts| for collecting evidence in proper container. Total player score: {LabReport.Instance.SessionPointsTotal}");
				if (grabComponent.IsHeld())
				{
					grabComponent.GetHeldBy().First().PlayHapticVibration(0.5f, 0.5f);
				}
				if (component.IsHeld())
				{
					component.ForceHandsRelease();
				}
				if (privateStachedEvidenceRef.associatedEvidenceBox != null)
				{
					associatedEvidenceBox = privateStachedEvidenceRef.associatedEvidenceBox;
					associatedEvidenceBox.SetHighlightActive(status: true);
				}
				PlaceEvidenceNetworked(privateStachedEvidenceRef.PhotonView.ViewID);
			}
		}
	}

	private void PlaceEvidenceNetworked(int evidenceViewID)
	{
		// AllBuffered makes clients that join later replay the placement, while OpenTube is sent
		// unbuffered; for them the buffered placement alone leaves the lid shown and the tube
		// closed.
		base.photonView.SendTelegram("PlaceEvidenceInTube", RpcTarget.AllBuffered, evidenceViewID);
	}

	private void PlaceEvidence(int evidenceViewID)
	{
		privateStachedEvidenceRef = PhotonView.Find(evidenceViewID).GetComponent<ForensicsPhysicalEvidence>();
		privateStachedEvidenceRef.isAlreadyCollected = true;
		privateStachedEvidenceRef.PlaceInContainer();
		if (privateStachedEvidenceRef.gameObject.IsTaggedAs(collectionContainerComponent.desiredEvidenceTag))
		{
			collectionContainerComponent.containsDesiredEvidence = true;
		}
		syringePlaceholder.SetActive(value: true);
		lidCloseAudioSource.Play();
		isTubeOpen = false;
		isEvidencePlaced = true;
		lidObject.SetActive(value: true);
		if (privateStachedEvidenceRef.associatedEvidenceBox != null)
		{
			associatedEvidenceBox = privateStachedEvidenceRef.associatedEvidenceBox;
		}
		rb.mass = 3f;
	}

	private void OpenTubeNetworked()
	{
		base.photonView.SendTelegram("OpenTube", RpcTarget.All);
	}

	private void OpenTube()
	{
		lidObject.SetActive(value: false);
		lidOpenAudioSource.Play();
		triggerDelegateObject.gameObject.SetActive(value: true);
		isTubeOpen = true;
	}

	public void LazyRegister()
	{
		// The names registered here must match the strings passed to SendTelegram above; the
		// second handler takes the evidence PhotonView ID.
		Telegram.Register("OpenTube", base.photonView, delegate()
		{
			OpenTube();
		});
		Telegram.Register("PlaceEvidenceInTube", base.photonView, delegate(int evidenceViewID)
		{
			PlaceEvidence(evidenceViewID);
		});
	}
}
