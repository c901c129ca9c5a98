/*
 * Briefcase spawner for the presumptive testing kit: each item type taken out of the case is
 * replaced by a networked copy until that type reaches its per-object spawn limit. Photon prefab
 * names are registered on every client by a buffered telegram that the master client sends once it
 * is in a room, and LazyRegister binds that telegram to RegisterPrefabs. The test tubes under
 * their own parent join the case's item colliders and are shown and hidden with the other items.
 */
using System.Collections;

using Photon.Pun;

using TelegramSystem;
using TMPro;
using UnityEngine;

public class PresumptiveTestingKit : MobileBriefcaseSpawner, ILazyTelegram
{
	[Header ("Prefabs")]
	[SerializeField] private GameObject swabPrefab;

	[SerializeField] private GameObject phenolphthaleinPrefab;
	[SerializeField] private GameObject hydrogenPeroxidePrefab;
	[SerializeField] private GameObject distilledWaterPrefab;
	[SerializeField] private GameObject alcoholPrefab;
	[SerializeField] private GameObject URSPrefab;
	[SerializeField] private GameObject paperStripPrefab;

	[Header ("Spawn Parents")]
	[SerializeField] private Transform testTubeSpawnParent;

	[SerializeField] private Transform swabSpawnParent;

	[SerializeField] private Transform phenolphthaleinSpawnParent;
	[SerializeField] private Transform hydrogenPeroxideSpawnParent;
	[SerializeField] private Transform distilledWaterSpawnParent;
	[SerializeField] private Transform URSSpawnParent;
	[SerializeField] private Transform alcoholSpawnParent;
	[SerializeField] private Transform paperSpawnParent;

	[Header ("Extra")]
	[SerializeField] private GameObject indexNotes;

	// Spawn Count
	private int swabSpawnCount;

	private int phenolphthaleinSpawnCount;
	private int hydrogenPeroxideSpawnCount;
	private int distilledWaterSpawnCount;
	private int URSSpawnCount;
	private int alcoholSpawnCount;
	private int paperSpawnCount;

	protected override void Awake ()
	{
		base.Awake ();

		// Test tube colliders are added to the same collider list the base class keeps for items
		// in the case.
		foreach (Collider c in testTubeSpawnParent.GetComponentsInChildren<Collider> ())
		{
			itemCollidersInBriefcase.Add (c);
		}

		StartCoroutine (WaitForConnectedThenRegister ());

		// The coroutine is started before the component disables itself, and disabling a
		// MonoBehaviour does not stop coroutines it already started, so inactive spawners still
		// wait for the room.
		if (!isSetAsActiveSpawner) {
			enabled = false;
		}
	}

	protected IEnumerator WaitForConnectedThenRegister ()
	{
		// Checks every frame until the client has joined a room, and only the master then sends
		// the telegram.
		yield return new WaitUntil (() => { return PhotonNetwork.InRoom; });
		if (PhotonNetwork.IsMasterClient) {
			RegisterPrefabsNetworked ();
		}
	}

	protected void RegisterPrefabsNetworked ()
	{
		// AllBuffered makes late joiners receive the telegram too, and the name sent must match
		// the key given to Telegram.Register in LazyRegister.
		photonView.SendTelegram (nameof (RegisterPrefabsNetworked), RpcTarget.AllBuffered);
	}

	protected void RegisterPrefabs ()
	{
		// The spawn strings used in CheckForTriggerExitObj must equal these keys for a spawn to
		// find its prefab.
		PhotonNetwork.PrefabPool.RegisterPrefab ("ForensicsSwab", swabPrefab);
		PhotonNetwork.PrefabPool.RegisterPrefab ("ForensicsPhenolphthalein", phenolphthaleinPrefab);
		PhotonNetwork.PrefabPool.RegisterPrefab ("ForensicsHydrogenPeroxide", hydrogenPeroxidePrefab);
		PhotonNetwork.PrefabPool.RegisterPrefab ("ForensicsDistilledWater", distilledWaterPrefab);
		PhotonNetwork.PrefabPool.RegisterPrefab ("ForensicsURS", URSPrefab);
		PhotonNetwork.PrefabPool.RegisterPrefab ("ForensicsAlcohol", alcoholPrefab);
		PhotonNetwork.PrefabPool.RegisterPrefab ("ForensicsPaperStrip", paperStripPrefab);
	}

	protected override void CheckForTriggerExitObj (Collider other)
	{
		if (isSetAsActiveSpawner) {
			if (other.attachedRigidbody) {
				if (other.attachedRigidbody.GetComponent<BriefcaseObject> ()) {
					Debug.LogError ("IS ACTIVE SPAWNER AND HAS BO");
					BriefcaseObject briefcaseObject = other.attachedRigidbody.GetComponent<BriefcaseObject> ();
					if (briefcaseObject != null) {
						// Each object is handled only once. It is blacklisted before the type
						// check, so an object over its limit is never reconsidered either.
						if (!blacklistObjects.Contains (briefcaseObject)) {
							blacklistObjects.Add (briefcaseObject);
							RemoveObjCollidersFromBriefcase (briefcaseObject.gameObject);

							Transform parentTransform = transform;
							string spawnString = "";
							bool applyForSpawn = false;

							// Counts are per type and compared against the leaving object's own
							// spawnLimit, so with spawnLimit 3 the first three swabs taken out
							// spawn replacements and the fourth does not. The counts rise on every
							// client running this, although only the master spawns.
							if (briefcaseObject.objectType == BriefcaseObjectType.Swab && swabSpawnCount < briefcaseObject.spawnLimit) {
								spawnString = "ForensicsSwab";
								parentTransform = swabSpawnParent;
								swabSpawnCount++;
								applyForSpawn = true;
								Debug.LogError ("SWab");
							} else if (briefcaseObject.objectType == BriefcaseObjectType.Phenolphthalein && phenolphthaleinSpawnCount < briefcaseObject.spawnLimit) {
								spawnString = "ForensicsPhenolphthalein";
								parentTransform = phenolphthaleinSpawnParent;
								phenolphthaleinSpawnCount++;
								applyForSpawn = true;
							} else if (briefcaseObject.objectType == BriefcaseObjectType.HydrogenPeroxide && hydrogenPeroxideSpawnCount < briefcaseObject.spawnLimit) {
								spawnString = "ForensicsHydrogenPeroxide";
								parentTransform = hydrogenPeroxideSpawnParent;
								hydrogenPeroxideSpawnCount++;
								applyForSpawn = true;
							} else if (briefcaseObject.objectType == BriefcaseObjectType.DistilledWater && distilledWaterSpawnCount < briefcaseObject.spawnLimit) {
								spawnString = "ForensicsDistilledWater";
								parentTransform = distilledWaterSpawnParent;
								distilledWaterSpawnCount++;
								applyForSpawn = true;
							} else if (briefcaseObject.objectType == BriefcaseObjectType.URS && URSSpawnCount < briefcaseObject.spawnLimit) {
								spawnString = "ForensicsURS";
								parentTransform = URSSpawnParent;
								URSSpawnCount++;
								applyForSpawn = true;
							} else if (briefcaseObject.objectType == BriefcaseObjectType.Alcohol && alcoholSpawnCount < briefcaseObject.spawnLimit) {
								spawnString = "ForensicsAlcohol";
								parentTransform = alcoholSpawnParent;
								alcoholSpawnCount++;
								applyForSpawn = true;
							} else if (briefcaseObject.objectType == BriefcaseObjectType.PaperStrip && paperSpawnCount < briefcaseObject.spawnLimit) {
								spawnString = "ForensicsPaperStrip";
								parentTransform = paperSpawnParent;
								paperSpawnCount++;
								applyForSpawn = true;
							}

							if (applyForSpawn) {
								// parentForSpawnedObject and hasBeenSpawned are set on every
								// client, while only the master starts SpawnCoroutine.
								parentForSpawnedObject = parentTransform;
								briefcaseObject.hasBeenSpawned = true;

								if (PhotonNetwork.IsMasterClient) {
									StartCoroutine (SpawnCoroutine (spawnString, parentTransform));
								}
							}
						}
					}
				}
			}
		}
	}

	public override void SetItemsActive (bool active)
	{
		base.SetItemsActive (active);
		// Shows or hides the test tubes and index notes together with the base items.
		testTubeSpawnParent.gameObject.SetActive (active);
		indexNotes.SetActive (active);
	}

	public override void LazyRegister ()
	{
		base.LazyRegister ();
		Telegram.Register ("RegisterPrefabsNetworked", photonView, RegisterPrefabs);
	}
}
