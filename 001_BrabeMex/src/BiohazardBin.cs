/*
 * Animates a pedal bin that opens when the local player walks near and closes when they leave. It
 * disposes of tagged items dropped inside and strips a glove when a gloved hand enters the place
 * trigger. Open and close requests are set as queue flags, which Update turns into LeanTween
 * sequences once the opposite motion has finished. The isOpening, isOpen, isClosing and isClosed
 * flags track the phase. A disposal closes the bin, destroys the item over the network once
 * closing ends, then reopens after one second.
 */
using Autohand;

using NaughtyAttributes;

using Photon.Pun;

using UnityEngine;

using BrabeMex.Misc;

public class BiohazardBin : MonoBehaviour
{
	[SerializeField] private string desiredTagForDestroyObject;

	[Header ("Triggers")]
	[SerializeField] private TriggerDelegateObject placeTrigger;

	[SerializeField] private TriggerDelegateObject playerTrigger;

	[Header ("UI Notification")]
	[SerializeField] private LeanTweenHint uiHint;

	[SerializeField] private float showHintDelay;
	[SerializeField] private float hideHintDelay;

	[Header ("Glove Disposal")]
	[SerializeField] private GlovesApplicator glovesApplicator;

	[Header ("Mesh Objects")]
	[SerializeField] private GameObject pedal;

	[SerializeField] private GameObject arm;
	[SerializeField] private GameObject lid;

	[Header ("Target Rotations")]
	[SerializeField] private Vector3 pedalTargetRotation = new Vector3 (21f, 0f, 0f);

	[SerializeField] private Vector3 armTargetRotation = new Vector3 (-34f, 0f, 0f);
	[SerializeField] private Vector3 lidTargetRotation = new Vector3 (-95.6f, 0f, 0f);

	[Header ("OPEN PARAMS")]
	[Header ("LeanTween Params")]
	[Range (.1f, 2f)]
	[SerializeField] private float pedalTotalTime = .602f;

	[Range (.1f, 2f)]
	[SerializeField] private float armDelay = .229f;

	[Range (.1f, 2f)]
	[SerializeField] private float armTotalTime = .473f;

	[Range (.1f, 2f)]
	[SerializeField] private float lidDelay = .751f;

	[Range (.1f, 2f)]
	[SerializeField] private float lidTotalTime = 1.99f;

	[Header ("OPEN TYPES")]
	[Header ("LeanTween Types")]
	[SerializeField] private LeanTweenType pedalLeanTweenType = LeanTweenType.easeOutBounce;

	[SerializeField] private LeanTweenType armLeanTweenType = LeanTweenType.easeInCubic;
	[SerializeField] private LeanTweenType lidLeanTweenType = LeanTweenType.easeInElastic;

	[Header ("CLOSE PARAMS")]
	[Header ("LeanTween Params")]
	[Range (.1f, 2f)]
	[SerializeField] private float pedalCloseTotalTime = .602f;

	[Range (.1f, 2f)]
	[SerializeField] private float armCloseDelay = .229f;

	[Range (.1f, 2f)]
	[SerializeField] private float armCloseTotalTime = .473f;

	[Range (.1f, 2f)]
	[SerializeField] private float lidCloseDelay = .751f;

	[Range (.1f, 2f)]
	[SerializeField] private float lidCloseTotalTime = 1.99f;

	[Header ("CLOSE TYPES")]
	[Header ("LeanTween Types")]
	[SerializeField] private LeanTweenType pedalCloseLeanTweenType = LeanTweenType.easeOutBounce;

	[SerializeField] private LeanTweenType armCloseLeanTweenType = LeanTweenType.easeInCubic;
	[SerializeField] private LeanTweenType lidCloseLeanTweenType = LeanTweenType.easeInElastic;

	[Header ("Audio")]
	[SerializeField] private float openSoundDelay;
	[SerializeField] private float closeSoundDelay;

	[SerializeField] private AudioSource garbageCanAudioSource;
	[SerializeField] private AudioSource incineratorAudioSource;
	[SerializeField] private AudioSource gloveRemoveAudioSource;

	[SerializeField] private AudioClip garbageCanOpen;
	[SerializeField] private AudioClip garbageCanClose;

	private bool isOpening;
	private bool isClosing;
	private bool isOpen;
	private bool isClosed;

	private bool isQueueingOpen;
	private bool isQueueingClose;

	private bool isQueueingCloseWithDestroy;

	private GameObject objectToDestroy;

	private GameObject playerGameObject;
	private Hand playerRightHand;
	private Hand playerLeftHand;

	[SerializeField] private ApplyRecipeOnActivate applyUMARecipie;

	[Button ("Pedal")]
	private void Pedal ()
	{
		QueueOpenBin ();
	}

	[Button ("Close")]
	private void Close ()
	{
		QueueCloseBin ();
	}

	[Button ("Reset")]
	private void ResetB ()
	{
		ResetBin ();
	}

	/// <summary>
	/// Looked up from LocalPlayerManager on first use and cached after that, as are both hands
	/// below.
	/// </summary>
	private GameObject PlayerGameObject {
		get {
			if (playerGameObject == null) {
				playerGameObject = LocalPlayerManager.GetInstance.aHPlayer.gameObject;
			}

			return playerGameObject;
		}
	}

	private Hand PlayerRightHand {
		get {
			if (playerRightHand == null) {
				playerRightHand = LocalPlayerManager.GetInstance.RightHand.Hand;
			}

			return playerRightHand;
		}
	}

	private Hand PlayerLeftHand {
		get {
			if (playerLeftHand == null) {
				playerLeftHand = LocalPlayerManager.GetInstance.LeftHand.Hand;
			}

			return playerLeftHand;
		}
	}

	private void Start ()
	{
		placeTrigger.OnTriggerEnterEvent += PlaceItem;
		playerTrigger.OnTriggerEnterEvent += CheckPlayerEnter;
		playerTrigger.OnTriggerExitEvent += CheckPlayerExit;
	}

	/// <summary>
	/// Only colliders with an attached Rigidbody count, and the tag is checked on the rigidbody's
	/// object rather than the collider's.
	/// </summary>
	private void PlaceItem (Collider other)
	{
		if (other.attachedRigidbody) {
			GameObject objectGO = other.attachedRigidbody.gameObject;

			// Hands are forced to let go and physics is turned on for the item, and the close is
			// queued with the destroy flag so that FinishClose disposes of it.
			if (objectGO.IsTaggedAs (desiredTagForDestroyObject)) {
				objectToDestroy = other.attachedRigidbody.gameObject;

				if (objectToDestroy.GetComponent<Grabbable> ()) {
					objectToDestroy.GetComponent<Grabbable> ().ForceHandsRelease ();
				}

				other.attachedRigidbody.isKinematic = false;
				other.attachedRigidbody.useGravity = true;

				isQueueingCloseWithDestroy = true;
				QueueCloseBin ();
			} else if (objectGO.IsTaggedAs ("hand")) {
				if (objectGO == PlayerLeftHand.gameObject && glovesApplicator.hasAppliedLeftHand) {
					RemoveGlove ("Left");
				} else if (objectGO == PlayerRightHand.gameObject && glovesApplicator.hasAppliedRightHand) {
					RemoveGlove ("Right");
				}
			}
		}
	}

	private void RemoveGlove (string hand)
	{
		if (hand == "Left") {
			glovesApplicator.hasAppliedLeftHand = false;
		}

		if (hand == "Right") {
			glovesApplicator.hasAppliedRightHand = false;
		}

		// The "Left" or "Right" string is passed on unchanged, and the same string picked the
		// applicator flag above.
		applyUMARecipie.RemoveRecipe (hand);

		if (gloveRemoveAudioSource.isPlaying) {
			gloveRemoveAudioSource.Stop ();
		}

		gloveRemoveAudioSource.Play ();
	}

	private void CheckPlayerEnter (Collider other)
	{
		// Entering while already open does nothing, and QueueOpenBin also skips while the bin is
		// opening.
		if (!isOpen && other.gameObject == PlayerGameObject) {
			QueueOpenBin ();
		}
	}

	private void CheckPlayerExit (Collider other)
	{
		if (!isClosed && other.gameObject == PlayerGameObject) {
			QueueCloseBin ();
		}
	}

	/// <summary>
	/// Clears the destroy flag first so the next FinishClose does not dispose again, then reopens
	/// after 1 s, completing a close, destroy and open cycle.
	/// </summary>
	private void DisposeItem (GameObject other)
	{
		isQueueingCloseWithDestroy = false;
		PhotonNetwork.Destroy (other.GetPhotonView ());

		incineratorAudioSource.Play ();

		LeanTween.delayedCall (1f, () => {
			QueueOpenBin ();
		});
	}

	/// <summary>
	/// Restores only the mesh rotations, and the state flags keep their values.
	/// </summary>
	private void ResetBin ()
	{
		pedal.transform.localRotation = Quaternion.identity;
		arm.transform.localRotation = Quaternion.identity;
		lid.transform.localRotation = Quaternion.identity;
	}

	private void Update ()
	{
		// Open wins when both are queued. After OpenBin sets isOpening, a pending close waits
		// until FinishOpen clears it, about lidDelay + lidTotalTime + 0.3 s later.
		if (isQueueingOpen && !isClosing) {
			OpenBin ();

			isQueueingOpen = false;
		} else if (isQueueingClose && !isOpening) {
			CloseBin ();

			isQueueingClose = false;
		}
	}

	public void QueueOpenBin ()
	{
		// The flags start false, so the first open request is accepted.
		if (!isOpen && !isOpening) {
			isQueueingOpen = true;
		}
	}

	private void OpenBin ()
	{
		isClosed = false;
		isOpening = true;

		LeanTween.delayedCall (showHintDelay, () => {
			uiHint.QueueOpenUI ();
		});

		LeanTween.delayedCall (openSoundDelay, () => {
			garbageCanAudioSource.PlayOneShot (garbageCanOpen);
		});

		LeanTween.rotateLocal (pedal, pedalTargetRotation, pedalTotalTime).setEase (pedalLeanTweenType);

		LeanTween.delayedCall (armDelay, () => {
			LeanTween.rotateLocal (arm, armTargetRotation, armTotalTime).setEase (armLeanTweenType);
		});

		LeanTween.delayedCall (lidDelay, () => {
			LeanTween.rotateLocal (lid, lidTargetRotation, lidTotalTime).setEase (lidLeanTweenType);
		});

		// With the defaults, 0.751 + 1.99 + 0.3 = 3.041 s after OpenBin the bin counts as open,
		// later than the pedal (0.602 s) and arm (0.229 + 0.473 s) tweens end.
		LeanTween.delayedCall (lidDelay + lidTotalTime + .3f, () => {
			FinishOpen ();
		});
	}

	private void FinishOpen ()
	{
		isOpening = false;
		isOpen = true;
	}

	public void QueueCloseBin ()
	{
		// isClosed also starts false, so a close can be queued before any open has happened.
		if (!isClosed && !isClosing) {
			isQueueingClose = true;
		}
	}

	private void CloseBin ()
	{
		isOpen = false;
		isClosing = true;

		LeanTween.delayedCall (hideHintDelay, () => {
			uiHint.QueueCloseUI ();
		});

		LeanTween.delayedCall (closeSoundDelay, () => {
			garbageCanAudioSource.PlayOneShot (garbageCanClose);
		});

		LeanTween.rotateLocal (pedal, Vector3.zero, pedalCloseTotalTime).setEase (pedalCloseLeanTweenType);

		LeanTween.delayedCall (armCloseDelay, () => {
			LeanTween.rotateLocal (arm, Vector3.zero, armCloseTotalTime).setEase (armCloseLeanTweenType);
		});

		LeanTween.delayedCall (lidCloseDelay, () => {
			// The lid turns back by -lidTargetRotation.x degrees about its local x axis, 95.6 with
			// the defaults, instead of tweening to zero like the pedal and arm.
			LeanTween.rotateAroundLocal (lid, Vector3.right, -lidTargetRotation.x, lidCloseTotalTime).setEase (lidCloseLeanTweenType);
		});

		LeanTween.delayedCall (lidCloseDelay + lidCloseTotalTime + .3f, () => {
			FinishClose ();
		});
	}

	private void FinishClose ()
	{
		isClosing = false;
		isClosed = true;

		// Only a close started by PlaceItem carries the destroy flag, and a close from the player
		// leaving does not.
		if (isQueueingCloseWithDestroy) {
			DisposeItem (objectToDestroy);
		}
	}
}
