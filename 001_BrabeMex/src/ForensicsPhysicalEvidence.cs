/*
 * Holds the state of one piece of physical evidence and the switches that show, hide, freeze or
 * move it. Awake collects child colliders and renderers, but only for box evidence. Start caches
 * the photon view and grabbable, then reads the object's tags to choose the container it belongs
 * in. Init marks the object as misc evidence. The Set methods, InitForLab and DeactivatePhysics
 * use those cached lists and the grabbable, so they depend on Awake, Start or Init having run.
 */
using NaughtyAttributes;

using System.Collections.Generic;
using System.Linq;

using Photon.Pun;

using UnityEngine;

using BrabeMex.Misc;

public class ForensicsPhysicalEvidence : ForensicEvidence
{
	private PhotonView photonView;
    private Rigidbody rb;
	private string[] tags;
	public bool isRandomizable = false;
	[ShowIf("isRandomizable")]
	[SerializeField] private GameObject randomizedSpawnsParent = null;
	public bool isBoxEvidence = false;
	[Header("BoxThings")]
	[ShowIf("isBoxEvidence")]
	public float localYPosInBox;
	[ShowIf("isBoxEvidence")]
	public Vector3 localRotInBox;

	[ShowIf("isBoxEvidence")]
	public int numSlotsConsumed = 1;

	/// <summary>
	/// Assigned in the evidence box's Start for each item in its room list.
	/// </summary>
	public ForensicsEvidenceBox associatedEvidenceBox { get; set; }
	public bool isMiscEvidence { get; set; }
	public PhotonView PhotonView { get { return photonView; } set { } }
	public Autohand.Grabbable grabbable { get; set; }

	// The collection container this instance is attached to
	public ForensicsCollectionContainer evidenceCollectionContainer { get; set; }
	public bool isAlreadyCollected { get; set; } = false;
	public bool isSpecialEvidence { get; set; } = false;
	public string correctContainerDisplayName = "Evidence Bag";

	public List<MeshRenderer> meshRenderers { get; private set; }
	public List<Collider> colliders { get; private set; }

	// Called on awake
	private void Awake()
	{
		rb = GetComponent<Rigidbody>();

		meshRenderers = new List<MeshRenderer>();
		colliders = new List<Collider>();
		// For any other object both lists stay empty, so SetMeshesActive and SetCollidersActive do
		// nothing; passing true also gathers components on inactive children.
		if (isBoxEvidence) {
			colliders.AddRange(GetComponentsInChildren<Collider>(true));
			meshRenderers.AddRange(GetComponentsInChildren<MeshRenderer>(true));
		}
	}

	// Called before the first frame
	private void Start()
	{
		if (GetComponent<PhotonView>()) {
			photonView = GetComponent<PhotonView>();
		}

		if (GetComponent<Autohand.Grabbable>()) {
			grabbable = GetComponent<Autohand.Grabbable>();
		}

		if (gameObject.GetTags() != null) {
			tags = this.gameObject.GetTags().ToArray();
			// If several tags match, the last one decides the display name; if none match, the
			// name stays "Evidence Bag" and isSpecialEvidence keeps its false default.
			foreach (string tagValue in tags) {
				if (tagValue != null) {
					switch (tagValue) {
						case "Electronics":
							isSpecialEvidence = true;
							correctContainerDisplayName = "Faraday Bag";
							break;
						case "XLElectronics":
							isSpecialEvidence = true;
							correctContainerDisplayName = "XL Faraday Bag";
							break;
						case "Narcotics":
							isSpecialEvidence = true;
							correctContainerDisplayName = "Kapak";
							break;
						case "Syringe":
							isSpecialEvidence = true;
							correctContainerDisplayName = "Syringe Tube";
							break;
						case "Handgun":
							isSpecialEvidence = true;
							correctContainerDisplayName = "Handgun Box";
							break;
					}
				}
			}
		}
	}

	public void Init()
	{
		if (GetComponent<PhotonView>()) {
			photonView = GetComponent<PhotonView>();
		}

		if (GetComponent<Autohand.Grabbable>()) {
			grabbable = GetComponent<Autohand.Grabbable>();
		}

		// The evidence box's PlaceEvidence sends misc evidence down a separate path and raises its
		// evidence total by one.
		isMiscEvidence = true;
	}

	public void InitForLab()
	{
		// Relies on grabbable as cached by Start or Init; each release then detaches the object
		// from its parent.
		grabbable.OnReleaseEvent += OnReleaseGrab;

		// Turning stuff on
		SetMeshesActive(true);
		SetCollidersActive(true);
		SetGrabbableActive(true);
	}

	public void PlaceInContainer()
    {
		this.gameObject.SetActive(false);
		this.transform.parent = null;
	}

	private void OnReleaseGrab(Autohand.Hand hand, Autohand.Grabbable grabbable) {
		this.transform.parent = null;
	}

	// Toggle all rendering
	public void SetMeshesActive(bool active)
	{
		foreach (MeshRenderer renderers in meshRenderers) {
			renderers.enabled = active;
		}
	}

	// Toggle all colliders
	public void SetCollidersActive(bool active)
	{
		foreach (Collider collider in colliders) {
			collider.enabled = active;
		}
	}

	
	public void SetGrabbableActive(bool active) {
		grabbable.enabled = active;
	}
	

	// Called when I wanna randomize spawn
	public void RandomizeSpawn()
	{
		if (randomizedSpawnsParent) {
			if (isRandomizable) {
				// The integer upper bound is exclusive, so with three children the index is 0, 1
				// or 2.
				int randomChildIndex = Random.Range(0, randomizedSpawnsParent.transform.childCount);

				rb.position = randomizedSpawnsParent.transform.GetChild(randomChildIndex).transform.position;
				rb.rotation = randomizedSpawnsParent.transform.GetChild(randomChildIndex).transform.rotation;
			}

			// The spawn parent is destroyed even when randomizing is off, so later calls, once it
			// is gone, leave the body where it is.
			Destroy(randomizedSpawnsParent);
		}
	}

	// Turn off gravity & stop colliders and grabbing
	public void DeactivatePhysics()
	{
		SetCollidersActive(false);
		SetGrabbableActive(false);

		// Making the body kinematic stops gravity and forces from moving it while its colliders
		// and grabbing are off.
		rb.isKinematic = true;
	}
}
