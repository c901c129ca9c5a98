/*
 * Networked evidence bag with three blend-shape states: weight 0 is flat, 50 is open and 100 is
 * sealed around evidence. Grabbing a flat bag sends an unbuffered PlayBagGrab telegram that opens
 * it on every client. PlayBagBlend toggles between flat and open until evidence is placed. While
 * the bag is open, held physical evidence or a powder sample entering the trigger is broadcast as
 * a buffered PlaceEvidenceInBag telegram. Its handler marks the evidence collected, seals the bag
 * from 50 to 100 and makes it heavier. Blending advances in FixedUpdate, once per physics step.
 */
using Autohand;
using Photon.Pun;
using System.Linq;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;

public class Kapak : MonoBehaviourPun, ILazyTelegram
{
	[SerializeField]
	private SkinnedMeshRenderer bagSkinnedMeshRenderer;

	[Header("Trigger")]
	[SerializeField]
	private TriggerDelegateObject triggerDelegateObject;

	[Header("Audio")]
	[SerializeField]
	private AudioSource bagGrabAudioSource;

	[SerializeField]
	private AudioSource bagOpenAudioSource;

	[SerializeField]
	private AudioSource bagCloseAudioSource;

	[SerializeField]
	private AudioSource powderCollectAudioSource;

	[Header("Colliders")]
	[SerializeField]
	private BoxCollider flattenedCollider;

	[SerializeField]
	private BoxCollider openCollider;

	private bool isBagOpen;

	private bool isBlendingBag;

	[Header("Blending")]
	[SerializeField]
	private float bagBlendSpeed;

	private float bagBlendProgress;

	private float desiredBagEndBlendProgress;

	private bool isEvidencePlaced;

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
		// The stashed evidence is kept on this container component and is read and written through
		// privateStachedEvidenceRef.
		collectionContainerComponent = GetComponent<ForensicsCollectionContainer>();
		rb = GetComponent<Rigidbody>();
	}

	private void FixedUpdate()
	{
		if (isBlendingBag)
		{
			SetBagBlendShapeWeights();
		}
	}

	private void OnTriggerEnterEvent(Collider other)
	{
		if (isBagOpen && !isEvidencePlaced)
		{
            // Rigid body evidence colliders
            if ((bool)other.attachedRigidbody && (bool)other.attachedRigidbody.GetComponent<ForensicsPhysicalEvidence>())
            {
                privateStachedEvidenceRef = other.attachedRigidbody.GetComponent<ForensicsPhysicalEvidence>();
                // Any evidence not yet collected is accepted whatever its tag; the tag only
                // decides whether it scores 25 or 5 points below.
                if (!privateStachedEvidenceRef.isAlreadyCollected && (bool)privateStachedEvidenceRef.GetComponent<Grabbable>())
                {
                    Grabbable component = privateStachedEvidenceRef.GetComponent<Grabbable>();
                    // Only evidence held in a hand counts, so pieces that fall or drift into the
                    // opening are left alone.
                    if (component.IsHeld())
                    {
                        if (grabComponent.IsHeld())
                        {
                            grabComponent.GetHeldBy().First().PlayHapticVibration(0.5f, 0.5f);
                        }
                        component.ForceHandsRelease();
                        if (privateStachedEvidenceRef.associatedEvidenceBox != null)
                        {
                            associatedEvidenceBox = privateStachedEvidenceRef.associatedEvidenceBox;
                            associatedEvidenceBox.SetHighlightActive(status: true);
                        }
                        // Scoring follows the broadcast and stays out of PlaceEvidence, so the
                        // buffered replay for later joiners never scores again.
                        PlaceEvidenceNetworked(privateStachedEvidenceRef.PhotonView.ViewID);
                        if (privateStachedEvidenceRef.gameObject.IsTaggedAs(collectionContainerComponent.desiredEvidenceTag))
                        {
                            LabReport.Instance.AddWithTimeStamp("Collected evidence: |" + privateStachedEvidenceRef.GetEvidenceDisplayName + "| in proper evidence container - Kapak.");
                            LabReport.Instance.SessionPointsTotal += 25;
                            LabReport.Instance.AddWithTimeStamp($"|+25pts| for collecting evidence in proper container. Total player score: {LabReport.Instance.SessionPointsTotal}");
                            collectionContainerComponent.containsDesiredEvidence = true;
                        }
                        else
                        {
                            LabReport.Instance.AddWithTimeStamp("Collected evidence: |" + privateStachedEvidenceRef.GetEvidenceDisplayName + "| in incorrect evidence container - Kapak. Correct container was: " + privateStachedEvidenceRef.correctContainerDisplayName);
                            LabReport.Instance.SessionPointsTotal += 5;
                            LabReport.Instance.AddWithTimeStamp($"|+5pts| for collecting evidence in improper container. Total player score: {LabReport.Instance.SessionPointsTotal}");
                        }
                    }
                }
            }
            else if (other.gameObject.IsTaggedAs("PowderSample")) // Check if the other object is tagged as "PowderSample" instead
            {
                // The powder component is read from the collider itself rather than its rigidbody.
                // This path needs the bag, not the sample, to be held, and it logs no points.
                privateStachedEvidenceRef = other.GetComponent<ForensicsPhysicalEvidence>();
                if (grabComponent.IsHeld())
                {
                    if (grabComponent.IsHeld())
                    {
                        grabComponent.GetHeldBy().First().PlayHapticVibration(0.5f, 0.5f);
                    }
                    if (privateStachedEvidenceRef.associatedEvidenceBox != null)
                    {
                        associatedEvidenceBox = privateStachedEvidenceRef.associatedEvidenceBox;
                        associatedEvidenceBox.SetHighlightActive(status: true);
                    }
                    powderCollectAudioSource.Play();
                    PlaceEvidenceNetworked(privateStachedEvidenceRef.PhotonView.ViewID);
                    // Powder counts as desired evidence only when its tag matches.
                    if (privateStachedEvidenceRef.gameObject.IsTaggedAs(collectionContainerComponent.desiredEvidenceTag))
                    {
                        collectionContainerComponent.containsDesiredEvidence = true;
                    }
                }
            }
        }
	}

	private void PlaceEvidenceNetworked(int evidenceViewID)
	{
		base.photonView.SendTelegram("PlaceEvidenceInBag", RpcTarget.AllBuffered, evidenceViewID);
	}

	private void PlaceEvidence(int evidenceViewID)
	{
		// Runs on every client, including later joiners through the buffer, so all of them agree
		// that the bag is sealed.
		privateStachedEvidenceRef = PhotonView.Find(evidenceViewID).GetComponent<ForensicsPhysicalEvidence>();
		privateStachedEvidenceRef.isAlreadyCollected = true;
		if (privateStachedEvidenceRef.gameObject.IsTaggedAs(collectionContainerComponent.desiredEvidenceTag))
		{
			collectionContainerComponent.containsDesiredEvidence = true;
		}
		isEvidencePlaced = true;
		privateStachedEvidenceRef.PlaceInContainer();
		if (privateStachedEvidenceRef.associatedEvidenceBox != null)
		{
			associatedEvidenceBox = privateStachedEvidenceRef.associatedEvidenceBox;
		}
		ForceBagClosed();
		rb.mass = 2f;
	}

	public void PlayBagBlend()
	{
		// Requests are ignored once evidence is placed or while an animation is running, so a
		// sealed bag cannot be reopened.
		if (isEvidencePlaced || isBlendingBag)
		{
			return;
		}
		if (isBagOpen)
		{
			desiredBagEndBlendProgress = 0f;
			bagCloseAudioSource.Play();
		}
		else
		{
			// Opening stops at 50, because 100 is kept for the sealed state set by ForceBagClosed.
			desiredBagEndBlendProgress = 50f;
			bagOpenAudioSource.Play();
		}
		isBlendingBag = true;
	}

	private void ForceBagClosed()
	{
		bagCloseAudioSource.Play();
		bagBlendSpeed = 1f;
		// Restarts from the open weight of 50 and fixes the speed at 1, so sealing always takes 50
		// physics steps and bagBlendSpeed keeps the value 1 afterwards.
		bagBlendProgress = 50f;
		desiredBagEndBlendProgress = 100f;
		bagCloseAudioSource.Play();
		isBlendingBag = true;
	}

	private void OnGrab(Hand hand, Grabbable grabbable)
	{
		// After sealing, the bag is neither open nor blending, so a grab still sends PlayBagGrab:
		// the grab sound plays but PlayBagBlend returns early.
		if (!isBagOpen && !isBlendingBag)
		{
			base.photonView.SendTelegram("PlayBagGrab", RpcTarget.All);
		}
		// Once evidence is placed, each grab highlights its evidence box again.
		if (associatedEvidenceBox != null)
		{
			associatedEvidenceBox.SetHighlightActive(status: true);
		}
	}

	private void OnRelease(Hand hand, Grabbable grabbable)
	{
		// Checking for a HeldCount of 0 keeps the evidence box highlighted while a second hand
		// still holds the bag.
		if (associatedEvidenceBox != null && grabbable.HeldCount() == 0)
		{
			associatedEvidenceBox.SetHighlightActive(status: false);
		}
	}

	private void SetBagBlendShapeWeights()
	{
		// Steps toward the target without passing it and snaps within 0.2. The value 1 set in
		// ForceBagClosed reaches 100 exactly.
		if (Mathf.Abs(desiredBagEndBlendProgress - bagBlendProgress) > 0.2f)
		{
			bagSkinnedMeshRenderer.SetBlendShapeWeight(0, bagBlendProgress);
			bagBlendProgress = Mathf.MoveTowards(bagBlendProgress, desiredBagEndBlendProgress, Mathf.Abs(bagBlendSpeed));
			return;
		}
		bagBlendProgress = desiredBagEndBlendProgress;
		bagSkinnedMeshRenderer.SetBlendShapeWeight(0, desiredBagEndBlendProgress);
		isBlendingBag = false;
		// The end weight picks the state: 50 opens the bag, 100 seals it and 0 flattens it.
		if (desiredBagEndBlendProgress == 50f)
		{
			OnBagOpen();
		}
		else if (desiredBagEndBlendProgress == 100f)
		{
			OnBagCloseWithEvidenceInside();
		}
		else
		{
			OnBagClose();
		}
	}

	private void OnBagOpen()
	{
		isBagOpen = true;
		// The open and flat states each enable one of the two box colliders.
		flattenedCollider.gameObject.SetActive(value: false);
		openCollider.gameObject.SetActive(value: true);
	}

	private void OnBagClose()
	{
		isBagOpen = false;
		flattenedCollider.gameObject.SetActive(value: true);
		openCollider.gameObject.SetActive(value: false);
	}

	private void OnBagCloseWithEvidenceInside()
	{
		// Leaves the colliders as the open state set them.
		isBagOpen = false;
	}

	private void PlayBagGrab()
	{
		PlayBagBlend();
		bagGrabAudioSource.Play();
	}

	public void LazyRegister()
	{
		// These names must match the strings sent from OnGrab and PlaceEvidenceNetworked.
		Telegram.Register("PlayBagGrab", base.photonView, delegate()
		{
			PlayBagGrab();
		});
		Telegram.Register("PlaceEvidenceInBag", base.photonView, delegate(int evidenceViewID)
		{
			PlaceEvidence(evidenceViewID);
		});
	}
}
