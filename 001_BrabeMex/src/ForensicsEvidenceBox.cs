using NaughtyAttributes;

using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Linq;

using Photon.Pun;

using TelegramSystem;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using BrabeMex.Misc;
using Forensics.ForensicsEvidence;

/// <summary>
/// Box that counts deposited evidence, spawns networked placeholder icons in fixed slots, and
/// completes the "Collect all evidence" objective. Placement is sent as buffered telegrams so late
/// joiners replay the same sequence.
/// </summary>
public class ForensicsEvidenceBox : MonoBehaviourPun, ILazyTelegram
{
	[Header("UI/Effects")]
	[SerializeField] private TextMeshProUGUI evidenceCountText = null;
	[SerializeField] private TextMeshProUGUI positiveFeedbackText = null;
	[SerializeField] private GameObject pointsTextGameObject = null;
	private RectTransform pointsTextRect;
	private TextMeshProUGUI pointsText;
	[SerializeField] private LeanTweenType pointsMovementTweenType = LeanTweenType.notUsed;
	[SerializeField] private LeanTweenType pointsScaleTweenType = LeanTweenType.notUsed;
	[SerializeField] private ParticleSystem addToBoxParticle = null;
	[SerializeField] private GameObject highlight = null;
	private Vector3 pointsStartLocalPosition;

	[Header("Evidence Container Things")]
	[SerializeField] private bool registersAllBoxPrefabs;
	[SerializeField] private Transform[] evidenceContainerSpawnPoints;

	[SerializeField] private GameObject brownPaperBagPrefab = null;
	[SerializeField] private GameObject kapakPrefab = null;
	[SerializeField] private GameObject faradayPrefab = null;
	[SerializeField] private GameObject syringeTubePrefab = null;
	[SerializeField] private GameObject handgunBoxPrefab = null;
	[SerializeField] private GameObject evidenceFlagPrefab = null;
	[SerializeField] private GameObject cardboardBoxPrefab = null;

	/// <summary>
	/// The kapak and faraday placeholders are the only ones given a position offset; the others sit
	/// at their slot origin.
	/// </summary>
	private Vector3 kapakPlaceholderPositionOffset = new Vector3(0f, 0f, -0.0829f);

	private Vector3 kapakPlaceholderScaleOffset = new Vector3(0.53810513f, 0.53810513f, 0.53810513f);
	private Vector3 brownBagPlaceholderScaleOffset = new Vector3(0.37301308f, 0.37301308f, 0.37301305f);
	private Vector3 handgunBoxPlaceholderScaleOffset = new Vector3(0.43578207f, 0.43578213f, 0.43578213f);
	private Vector3 evidenceFlagPlaceholderScaleOffset = new Vector3(0.5797958f, 0.5797958f, 0.57979584f);
	private Vector3 faradayPlaceholderPositionOffset = new Vector3(0f, 0f, -0.0829f);
	private Vector3 faradayPlaceholderScaleOffset = new Vector3(0.56269455f, 0.7071394f, 0.4689122f);
	private Vector3 syringeTubePlaceholderScaleOffset = new Vector3(0.97005165f, 0.9700518f, 0.97005165f);
	private Vector3 cardboardBoxPlaceholderScaleOffset = new Vector3(0.39f, 0.39f, 0.39f);

	private Image[] spawnPointIcons;
	private int evidenceContainerSpawnIndex = 0;

	private Quaternion kapakPlaceholderRotationOffset;

	private Quaternion brownBagPlaceholderRotationOffset;
	private Quaternion handgunBoxPlaceholderRotationOffset;
	private Quaternion evidenceFlagPlaceholderRotationOffset;
	private Quaternion faradayPlaceholderRotationOffset;
	private Quaternion syringeTubePlaceholderRotationOffset;
	private Quaternion cardboardBoxRotationOffset;

	[Header("Evidence Container Ring Colors")]
	[SerializeField] private Color correctRingColor;

	[SerializeField] private Color incorrectRingColor;

	// The evidence actually placed in box
	public List<ForensicEvidence> evidenceInBox { get; private set; }

	[Header("Logic")]
	[SerializeField] private TriggerDelegateObject trigger = null;
	public List<ForensicsPhysicalEvidence> physicalEvidenceInRoom;
	[SerializeField] private List<FlaggableEvidence> flaggableEvidenceInRoom;

	// Evidence that's been placed down
	public int getNumCollectedEvidence
	{
		get
		{
			return placedEvidence.Count;
		}

		set {}
	}

	public List<ForensicEvidence> placedEvidence { get; private set; }

	// Audio sources
	[Header("Audio")]
	[SerializeField] private AudioSource placeEvidenceAudioSource;
	[SerializeField] private AudioSource positiveFeedbackAudioSource = null;

	// Evidence (flags + physical evidence) 
	private int evidenceTotal;
	private Vector3 positionOffsetOfSpawnedPlaceholder;
	private Quaternion rotationOffsetOfSpawnedPlaceholder;
	private Vector3 scaleOffsetOfSpawnedPlaceholder;
	private Color setRingColor = Color.white;

	//Called on awake
	private void Awake() {
		// Only one box in the scene should have this set, so each prefab name is registered with
		// the pool once. PhotonNetwork.Instantiate below looks prefabs up by these exact names.
		if (registersAllBoxPrefabs) {
			PhotonNetwork.PrefabPool.RegisterPrefab("BrownPaperEvidenceBag", brownPaperBagPrefab);
			PhotonNetwork.PrefabPool.RegisterPrefab("Kapak", kapakPrefab);
			PhotonNetwork.PrefabPool.RegisterPrefab("FaradayBag", faradayPrefab);
			PhotonNetwork.PrefabPool.RegisterPrefab("SyringeTube", syringeTubePrefab);
			PhotonNetwork.PrefabPool.RegisterPrefab("HandgunBox", handgunBoxPrefab);
			PhotonNetwork.PrefabPool.RegisterPrefab("EvidenceFlag", evidenceFlagPrefab);
			PhotonNetwork.PrefabPool.RegisterPrefab("CardboardBox", cardboardBoxPrefab);
		}
	}

	// Called before the first frame
	void Start()
	{
		// Init placedEvidence list
		placedEvidence = new List<ForensicEvidence>();

		// Setting OnColliderTriggerEnter callback in TriggerDelegationObject
		trigger.OnTriggerEnterEvent += OnColliderTriggerEnter;

		// Setting flag evidence callback
		foreach (FlaggableEvidence flagEvidence in flaggableEvidenceInRoom) {
			flagEvidence.OnFlagEvidence += FlagEvidence;
		}

		// Setting associatedEvidenceBox in physical evidence 
		// This class is set here because it handles the instantiation
		foreach (ForensicsPhysicalEvidence physEvidence in physicalEvidenceInRoom) {
			physEvidence.associatedEvidenceBox = this;
		}

		// Starting total of room evidence. Misc evidence placed later raises it by one each, so
		// the target can grow during the session.
		evidenceTotal = physicalEvidenceInRoom.Count + flaggableEvidenceInRoom.Count;

		SetEvidenceCountText(0);

		// Getting gameobject instance start positions
		pointsStartLocalPosition = pointsTextGameObject.transform.localPosition;

		// Init list
		evidenceInBox = new List<ForensicEvidence>();

		// Getting instance references
		pointsTextRect = pointsTextGameObject.GetComponent<RectTransform>();
		pointsText = pointsTextGameObject.GetComponent<TextMeshProUGUI>();

		// Slot i's icon is the first Image under spawn point i. The icon and slot arrays must stay
		// the same length because both are indexed by evidenceContainerSpawnIndex.
		spawnPointIcons = new Image[evidenceContainerSpawnPoints.Length];

		for (int i = 0; i < evidenceContainerSpawnPoints.Length; i++) {
			spawnPointIcons[i] = evidenceContainerSpawnPoints[i].GetComponentInChildren<Image>();
		}

		kapakPlaceholderRotationOffset = Quaternion.Euler(270, 0, 0);
		handgunBoxPlaceholderRotationOffset = Quaternion.Euler(270, 0, 0);
		brownBagPlaceholderRotationOffset = Quaternion.Euler(270, 0, 0);
		evidenceFlagPlaceholderRotationOffset = Quaternion.Euler(270, 0, 0);
		faradayPlaceholderRotationOffset = Quaternion.Euler(270, 0, 0);
		syringeTubePlaceholderRotationOffset = Quaternion.Euler(300, 270, 90);
		cardboardBoxRotationOffset = Quaternion.Euler(270, 0, 0);

		brownBagPlaceholderScaleOffset = new Vector3(0.37301308f, 0.37301308f, 0.37301305f);
		handgunBoxPlaceholderScaleOffset = new Vector3(0.43578207f, 0.43578213f, 0.43578213f);
		kapakPlaceholderScaleOffset = new Vector3(0.53810513f, 0.53810513f, 0.53810513f);
		evidenceFlagPlaceholderScaleOffset = new Vector3(0.5797958f, 0.5797958f, 0.57979584f);
		faradayPlaceholderScaleOffset = new Vector3(0.56269455f, 0.7071394f, 0.4689122f);
		syringeTubePlaceholderScaleOffset = new Vector3(0.97005165f, 0.9700518f, 0.97005165f);
		// This overrides the field initializer (0.39), so the cardboard placeholder ends up at
		// about a quarter of that size.
		cardboardBoxPlaceholderScaleOffset = new Vector3(0.09699299f, 0.09699299f, 0.09699299f);

		scaleOffsetOfSpawnedPlaceholder = Vector3.one;
	}

	// Callback for when a collider collides with the trigger delegation object
	private void OnColliderTriggerEnter(Collider other)
	{
		// Check if it has some collection TYPE
		if (other.attachedRigidbody.GetComponent<ForensicsCollectionContainer>()) {
			// Gets ref to collection container
			ForensicsCollectionContainer collectionContainer = other.attachedRigidbody.GetComponent<ForensicsCollectionContainer>();

			// Check if the container has been stuffed with evidence to check if I should turn it off and place it
			if (collectionContainer.hasEvidence && collectionContainer.grabComponent) {
				// Only a container that holds evidence and has a grab component is placed; an
				// empty container touching the trigger is ignored.
				Autohand.Grabbable grabComponent = collectionContainer.grabComponent;

				// Only a held container gets released and placed
				if (grabComponent.IsHeld()) {
					// The release callback fires before the hands are forced off, so listeners
					// still see the holding hand. GetHeldBy()[0] assumes at least one hand, which
					// IsHeld() guarantees.
					grabComponent.onRelease.Invoke(grabComponent.GetHeldBy()[0], grabComponent);
					grabComponent.ForceHandsRelease();

					// Run for all multiples in the container
					// There's more evidence we want to place
					if (collectionContainer.canContainMultipleEvidence && collectionContainer.numEvidenceInContainer > 1) {
						// Run place evidence, and pass extra info so we can properly end the container logic
						foreach (ForensicsPhysicalEvidence physEv in collectionContainer.multiplePhysicalEvidence) {
							// One telegram is sent per evidence item, all sharing the container's
							// view ID. The first one marks the container as placed, so only one
							// placeholder appears for the whole container.
							PlaceEvidenceNetworked(collectionContainer.gameObject.GetPhotonView().ViewID, physEv.GetComponent<PhotonView>().ViewID, true);
						}
					} else {
						// There isn't, so just place the stached evidence normally
						PlaceEvidenceNetworked(collectionContainer.gameObject.GetPhotonView().ViewID, collectionContainer.stachedEvidence.GetComponent<PhotonView>().ViewID, false);
					}

					// Score
					// 25 points for depositing the stached evidence in the box
					LabReport.Instance.SessionPointsTotal += 25;
					// Points are only added on the client whose hand triggered the deposit; they
					// are not sent over the network.
					LabReport.Instance.AddWithTimeStamp($"|+25pts| for depositing |{collectionContainer.containerType.ToString()}| in evidence box. Total player score: {LabReport.Instance.SessionPointsTotal}");
				}
			}
		}
	}

	// Called by the IEvidence callback
	public void FlagEvidence(FlaggableEvidence flaggableEvidence)
	{
		// Find which flag was flagged within the list
		for (int i = 0; i < flaggableEvidenceInRoom.Count; i++) {
			// A flag that is not in the list, for example one already flagged and removed, is
			// ignored.
			if (flaggableEvidenceInRoom[i] == flaggableEvidence) {
				int index = i;
				AddFlaggedEvidenceToList(index);

				break;
			}
		}
	}

	// Called when the evidence was successfully flagged
	private void AddFlaggedEvidenceToList(int index)
	{
		// The flag moves from the room list to the placed list, so flagging it again finds no
		// match and does not count twice.
		placedEvidence.Add(flaggableEvidenceInRoom[index]);
		flaggableEvidenceInRoom.Remove(flaggableEvidenceInRoom[index]);

		// These offsets are stored in fields that InitPlaceholderNetworked sends. They must be set
		// before the networked instantiate below.
		this.positionOffsetOfSpawnedPlaceholder = Vector3.zero;
		this.rotationOffsetOfSpawnedPlaceholder = evidenceFlagPlaceholderRotationOffset;
		this.scaleOffsetOfSpawnedPlaceholder = evidenceFlagPlaceholderScaleOffset;

		setRingColor = correctRingColor;

		// Only the master client spawns the placeholder, so each placeholder is created once
		// across all clients.
		if (PhotonNetwork.IsMasterClient) {
			int photonViewID = PhotonNetwork.Instantiate("EvidenceFlag", evidenceContainerSpawnPoints[evidenceContainerSpawnIndex].position, Quaternion.identity).GetPhotonView().ViewID;
			InitPlaceholderNetworked(photonViewID);
		}

		addToBoxParticle.Play();
		SetEvidenceCountText(placedEvidence.Count);

		placeEvidenceAudioSource.Play();

		positiveFeedbackAudioSource.Play();
	}

	// Called when the evidence was successfully placed down
	private void SpawnEvidenceContainerPlaceholder(bool containerHasCorrectEvidence, ForensicsCollectionContainerType containerType)
	{
		// If the container type matches none of the branches below, the name stays empty and no
		// placeholder is spawned.
		string placeholderPrefabName = "";

		if (containerType == ForensicsCollectionContainerType.HandgunBox) {
			placeholderPrefabName = "HandgunBox";
			this.positionOffsetOfSpawnedPlaceholder = Vector3.zero;
			this.rotationOffsetOfSpawnedPlaceholder = handgunBoxPlaceholderRotationOffset;
			this.scaleOffsetOfSpawnedPlaceholder = handgunBoxPlaceholderScaleOffset;
		} else if (containerType == ForensicsCollectionContainerType.Faraday) {
			placeholderPrefabName = "FaradayBag";
			this.positionOffsetOfSpawnedPlaceholder = faradayPlaceholderPositionOffset;
			this.rotationOffsetOfSpawnedPlaceholder = faradayPlaceholderRotationOffset;
			this.scaleOffsetOfSpawnedPlaceholder = faradayPlaceholderScaleOffset;
		} else if (containerType == ForensicsCollectionContainerType.EvidenceBag) {
			placeholderPrefabName = "BrownPaperEvidenceBag";
			this.positionOffsetOfSpawnedPlaceholder = Vector3.zero;
			this.rotationOffsetOfSpawnedPlaceholder = brownBagPlaceholderRotationOffset;
			this.scaleOffsetOfSpawnedPlaceholder = brownBagPlaceholderScaleOffset;
		}else if (containerType == ForensicsCollectionContainerType.Kapak) {
			placeholderPrefabName = "Kapak";
			this.positionOffsetOfSpawnedPlaceholder = kapakPlaceholderPositionOffset;
			this.rotationOffsetOfSpawnedPlaceholder = kapakPlaceholderRotationOffset;
			this.scaleOffsetOfSpawnedPlaceholder = kapakPlaceholderScaleOffset;
		} else if (containerType == ForensicsCollectionContainerType.SyringeTube) {
			placeholderPrefabName = "SyringeTube";
			this.positionOffsetOfSpawnedPlaceholder = Vector3.zero;
			this.rotationOffsetOfSpawnedPlaceholder = syringeTubePlaceholderRotationOffset;
			this.scaleOffsetOfSpawnedPlaceholder = syringeTubePlaceholderScaleOffset;
		} else if (containerType == ForensicsCollectionContainerType.CardboardBox) {
			placeholderPrefabName = "CardboardBox";
			this.positionOffsetOfSpawnedPlaceholder = Vector3.zero;
			this.rotationOffsetOfSpawnedPlaceholder = cardboardBoxRotationOffset;
			this.scaleOffsetOfSpawnedPlaceholder = cardboardBoxPlaceholderScaleOffset;
		}

		if (containerHasCorrectEvidence) {
			setRingColor = correctRingColor;
		} else {
			setRingColor = incorrectRingColor;
		}

		// Colour and offsets are held in instance fields and passed in the RPC, so remote clients
		// apply this container's values, not whatever their own fields hold when InitPlaceholder runs.
		if (!placeholderPrefabName.Equals("") && PhotonNetwork.IsMasterClient) {
			int photonViewID = PhotonNetwork.Instantiate(placeholderPrefabName, evidenceContainerSpawnPoints[evidenceContainerSpawnIndex].position, Quaternion.identity).GetPhotonView().ViewID;
			InitPlaceholderNetworked(photonViewID);
		}
	}

	// These networked methods are necessary because some actions needs to be synced for everyone

	// Network the method to all clients
	private void PlaceEvidenceNetworked(int collectionContainerViewID, int physicalEvidenceViewID, bool containsMultipleEvidence)
	{
		// Note: ignore this weird extension stuff, it just allows you to send arguments in :/
		photonView.SendTelegram("PlaceEvidence", RpcTarget.AllBuffered, collectionContainerViewID, physicalEvidenceViewID, containsMultipleEvidence);
	}

	// Telegram method
	private void PlaceEvidence(int collectionContainerViewID, int physicalEvidenceViewID, bool containsMultipleEvidence)
	{
		// Cache physical evidence and collection container
		ForensicsPhysicalEvidence physEvidence = PhotonView.Find(physicalEvidenceViewID).GetComponent<ForensicsPhysicalEvidence>();
		// Both view IDs must still resolve on every client when the buffered call runs; otherwise
		// Find returns null here.
		ForensicsCollectionContainer collectionContainer = PhotonView.Find(collectionContainerViewID).GetComponent<ForensicsCollectionContainer>();

		// Handle Misc. Evidence
		if (physEvidence.isMiscEvidence == true) {
			// Misc evidence adds to both the count and the total. The count text is not refreshed
			// on this path.
			evidenceTotal++;

			collectionContainer.PlaceContainerInBox();
			placedEvidence.Add(physEvidence);

			ActivateEffects(collectionContainer);

			// Add single fingerprint card to evidence
			if (physEvidence.GetComponent<SingleFingerprintCard>()) {
				evidenceInBox.Add(physEvidence);
			}

			return;
		}

		// Handle regular evidence
		// Find which physical evidence was placed within the list
		for (int i = 0; i < physicalEvidenceInRoom.Count; i++) {
			// Evidence not in the room list, for example already placed, is skipped entirely, with
			// no effects and no count change.
			if (physicalEvidenceInRoom[i] == physEvidence) {
				int index = i;
				AddPlacedEvidenceToList(index);

				// Kick it from the hands if it's been grabbed
				if (collectionContainer.GetComponent<Autohand.Grabbable>()) {
					// The held check is on the evidence's own container, which may differ from the
					// container being deposited.
					Autohand.Grabbable physicalEvidenceGrabComponent = physEvidence.evidenceCollectionContainer.GetComponent<Autohand.Grabbable>();
					if (physicalEvidenceGrabComponent.IsHeld()) {
						physicalEvidenceGrabComponent.onRelease.Invoke(physicalEvidenceGrabComponent.GetHeldBy()[0], physicalEvidenceGrabComponent);
						physicalEvidenceGrabComponent.ForceHandsRelease();
					}
				}

				evidenceInBox.Add(physEvidence);
				ActivateEffects(collectionContainer);
				SetEvidenceCountText(placedEvidence.Count);

				collectionContainer.PlaceContainerInBox();

				break;
			}
		}
	}

	// Called when the evidence was successfully placed down
	private void AddPlacedEvidenceToList(int index)
	{
		placedEvidence.Add(physicalEvidenceInRoom[index]);
		physicalEvidenceInRoom.Remove(physicalEvidenceInRoom[index]);
	}

	/// <summary>
	/// Once every slot is filled (index at or past Length), no placeholder or points animation
	/// runs, but the container is still marked placed and the sounds still play.
	/// </summary>
	private void ActivateEffects(ForensicsCollectionContainer collectionContainer)
	{
		if (evidenceContainerSpawnPoints.Length > evidenceContainerSpawnIndex) {
			// Instantiate the flat preview
			if (collectionContainer.isPlacedInCollectionBox == false) {
				SpawnEvidenceContainerPlaceholder(collectionContainer.containsDesiredEvidence, collectionContainer.containerType);
				collectionContainer.isPlacedInCollectionBox = true;
			}

			// Killing it just in case it's still running
			LeanTween.cancel(pointsTextGameObject);

			// Resetting start local position and alpha
			pointsTextGameObject.transform.localPosition = pointsStartLocalPosition;
			pointsTextGameObject.transform.localScale = Vector3.zero;
			// TMP alpha is 0 to 1, so 100 is clamped to fully opaque. The fade below then drives
			// it back to 0.
			pointsText.alpha = 100;

			// Getting "move to" position
			float newY = pointsStartLocalPosition.y + 0.5f;

			// Active points text
			pointsTextGameObject.SetActive(true);

			// Scaling text in
			LeanTween
				.scale(pointsTextGameObject, Vector3.one, 2f)
				.setEase(pointsScaleTweenType);

			// Moving text upwards
			LeanTween
				.moveLocalY(pointsTextGameObject, newY, 2f)
				.setEase(pointsMovementTweenType);

			// Temp. color ref
			Color tempColor = pointsText.color;

			// "Fading out" points text
			LeanTween
				.value(pointsTextGameObject, 1f, 0f, 2f)
				.setEase(LeanTweenType.easeInQuad)
				.setOnUpdate((float val) => {
					// Update color
					tempColor.a = val;
					pointsText.color = tempColor;
				})
				.setOnComplete(() => {
					pointsTextGameObject.SetActive(false);
				});

			// Activating effects
			addToBoxParticle.Play();

			placeEvidenceAudioSource.Play();

			positiveFeedbackAudioSource.Play();
		} else {
			if (!collectionContainer.isPlacedInCollectionBox) {
				collectionContainer.isPlacedInCollectionBox = true;
			}

			addToBoxParticle.Play();

			placeEvidenceAudioSource.Play();

			positiveFeedbackAudioSource.Play();
		}
	}

	// Set the text thats showing how many pieces of evidence has been deposited
	public void SetEvidenceCountText(int count)
	{
		// Sets the TMP text to x/x
		evidenceCountText.text = $"{count}/{evidenceTotal}";

		// Complete the "collect all evidence" if the count is set to the total
		if (count == evidenceTotal) {
			positiveFeedbackText.gameObject.SetActive(true);

			VXRLModuleCompletion.Instance.TryGetObjectiveIndexWithTitle("Collect all evidence", out int objectiveIndex);
			// A scene with no objective of this title returns quietly after showing the feedback
			// text.
			if (objectiveIndex == -1) return;

			VXRLModuleCompletion.CompleteObjective(objectiveIndex);
		}
	}

	// Turning highlight on and off
	public void SetHighlightActive(bool status)
	{
		highlight.gameObject.SetActive(status);
	}

	// Called after the container has been spawned such that all clients are in sync
	private void InitPlaceholderNetworked(int placeholderPhotonView)
	{
		// Note: ignore this weird extension stuff, it just allows you to send arguments in :/
		photonView.SendTelegram("InitPlaceholder", RpcTarget.AllBuffered, placeholderPhotonView, positionOffsetOfSpawnedPlaceholder, rotationOffsetOfSpawnedPlaceholder, scaleOffsetOfSpawnedPlaceholder, setRingColor.r, setRingColor.g, setRingColor.b, setRingColor.a);
	}

	// Called immediately after setting parent to ensure all clients are synced
	private void InitPlaceholder(int placeholderPhotonView, Vector3 positionOffset, Quaternion rotationOffset, Vector3 scaleOffset, float r, float g, float b, float a)
	{
		// Find placeholder with the viewID and then init it
		GameObject placeholder = PhotonView.Find(placeholderPhotonView).gameObject;

		// Setting parent first to ensure things stay local
		placeholder.transform.parent = evidenceContainerSpawnPoints[evidenceContainerSpawnIndex];

		// Setting appearance offsets
		placeholder.transform.localPosition = positionOffset;
		placeholder.transform.localRotation = rotationOffset;
		placeholder.transform.localScale = scaleOffset;

		// Set properties for the next spawn
		spawnPointIcons[evidenceContainerSpawnIndex].color = new Color(r, g, b, a);

		// Activating the collection slot object
		evidenceContainerSpawnPoints[evidenceContainerSpawnIndex].gameObject.SetActive(true);

		// Every client increments the index here, so each placeholder goes to the next slot in RPC
		// order. That order must match the master's spawn order.
		evidenceContainerSpawnIndex++;
	}

	// Lazy registration for photon
	public void LazyRegister()
	{
		Telegram.Register("PlaceEvidence", photonView, new Action<int, int, bool>(PlaceEvidence));
		Telegram.Register("InitPlaceholder", photonView, new Action<int, Vector3, Quaternion, Vector3, float, float, float, float>(InitPlaceholder));
	}
}
