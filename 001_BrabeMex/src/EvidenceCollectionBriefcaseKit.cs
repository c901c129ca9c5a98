/*
 * Respawns forensic evidence items in a networked briefcase when an item is taken out of it. Once
 * the player is in a Photon room, the master client sends a buffered telegram, and every client
 * that receives it registers the seven prefabs under fixed names in the Photon prefab pool. When a
 * BriefcaseObject's collider leaves the briefcase trigger, CheckForTriggerExitObj matches its type
 * to a prefab name and a spawn parent. It also raises that type's counter. Only the master client
 * then starts the inherited SpawnCoroutine. LazyRegister must run for the telegram names to reach
 * RegisterPrefabs and SetMarkerMesh.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using VXR;

public class EvidenceCollectionBriefcaseKit : MobileBriefcaseSpawner, ILazyTelegram
{
	[Header("Prefabs")]
    [SerializeField] private GameObject faradayBagPrefab;
    [SerializeField] private GameObject xlFaradayBagPrefab;
    [SerializeField] private GameObject kapakPrefab;
    [SerializeField] private GameObject handgunBoxPrefab;
    [SerializeField] private GameObject evidenceMarkerPrefab;
    [SerializeField] private GameObject evidenceBagPrefab;
    [SerializeField] private GameObject cardboardBoxPrefab;
    [Header("Spawn Parents")]
    [SerializeField] private Transform faradaySpawnParent;
    [SerializeField] private Transform xlFaradaySpawnParent;
    [SerializeField] private Transform kapakSpawnParent;
    [SerializeField] private Transform handgunBoxSpawnParent;
    [SerializeField] private Transform syringeTubeSpawnParent;
    [SerializeField] private Transform evidenceMarkerSpawnParent;
    [SerializeField] private Transform evidenceBagSpawnParent;
    [SerializeField] private Transform cardboardBoxSpawnParent;
    /// <summary>
    /// Per-type spawn counters, each compared with the exiting object's spawnLimit. They only grow,
    /// so a type stops respawning for good once it reaches that limit.
    /// </summary>
    private int faradaySpawnCount;
    private int xlFaradaySpawnCount;
    private int kapakSpawnCount;
    private int handgunBoxSpawnCount;
    private int evidenceMarkerSpawnCount;
    private int evidenceBagSpawnCount;
    private int cardboardBoxSpawnCount;
    [Header("Marker Meshes")]
    [SerializeField] private Mesh[] markerMeshes;


	protected override void Awake()
	{
		base.Awake();
		// The syringe and XL Faraday items are never respawned here: they have no branch below.
		// Their colliders are still added to the inherited collider list that the base class
		// tracks.
		Collider[] SyringesColliders = syringeTubeSpawnParent.GetComponentsInChildren<Collider>();
		Collider[] xlfaradayColliders = xlFaradaySpawnParent.GetComponentsInChildren<Collider>();
		foreach (Collider collider in SyringesColliders)
		{
			itemCollidersInBriefcase.Add(collider);
		}
		foreach (Collider collider in xlfaradayColliders)
		{
			itemCollidersInBriefcase.Add(collider);
		}
		// The coroutine is started before the component may be disabled. A disabled MonoBehaviour
		// keeps running coroutines it already started, so non-active spawners still wait for the
		// room and take part in registration.
		StartCoroutine(WaitForConnectedThenRegister());
		if (!isSetAsActiveSpawner)
		{
			this.enabled = false;
		}
	}

	protected IEnumerator WaitForConnectedThenRegister()
	{
		// Polls every frame until PhotonNetwork.InRoom is true. The master-client check below is
		// only meaningful once inside a room.
		yield return new WaitUntil(() => PhotonNetwork.InRoom); // Wait until you enter a room or join one

        // Only the master sends the request, so the registration message is sent once per room
        // instead of once per client.
        if (PhotonNetwork.IsMasterClient)
        {
            RegisterPrefabsNetworked();
        }
	}

	protected void RegisterPrefabsNetworked()
	{
		// Requests RpcTarget.AllBuffered, Photon's target for every client with buffering for
		// later joiners. Each client then registers the same prefabs locally.
		photonView.SendTelegram("RegisterPrefabsNetworked", RpcTarget.AllBuffered);
	}

	// Called from Telegram

	protected void RegisterPrefabs()
    {
        // These string keys must match the prefabName values chosen in CheckForTriggerExitObj, or
        // the spawn will look up an unregistered name.
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsFaraday", faradayBagPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsXLFaraday", xlFaradayBagPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsKapak", kapakPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsHandgunBox", handgunBoxPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsEvidenceMarker", evidenceMarkerPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsEvidenceBag", evidenceBagPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsCardboardBox", cardboardBoxPrefab);
    }


	protected override void CheckForTriggerExitObj(Collider other)
	{
		// Clients that are not the active spawner ignore exits entirely, so their counters stay at
		// zero.
		if(isSetAsActiveSpawner)
		{
			if (other.attachedRigidbody && other.attachedRigidbody.GetComponent<BriefcaseObject>())
			{
				BriefcaseObject thisBriefcaseObject = other.attachedRigidbody.GetComponent<BriefcaseObject>();
				// The blacklist makes each BriefcaseObject trigger at most one respawn, even if
				// its collider leaves the trigger again later.
				if (thisBriefcaseObject != null && !blacklistObjects.Contains(thisBriefcaseObject))
				{
					blacklistObjects.Add(thisBriefcaseObject);
					RemoveObjCollidersFromBriefcase(thisBriefcaseObject.gameObject);//remove the obj colliders from the array of colliders. Do not want spawn detect triggers until all of these go away
					Transform spawnParent = this.transform;
					string prefabName = "";
                    bool willSpawn = false;
                    // Worked example: with spawnLimit 3, the first three Faraday exits see counts
                    // 0, 1 and 2 and spawn. The fourth sees 3, fails the check and falls through,
                    // leaving willSpawn false.
                    if (thisBriefcaseObject.objectType == BriefcaseObjectType.Faraday && faradaySpawnCount < thisBriefcaseObject.spawnLimit)
                    {
                        prefabName = "ForensicsFaraday";
                        spawnParent = faradaySpawnParent;
                        faradaySpawnCount++;
                        willSpawn = true;
                    }
                    else if (thisBriefcaseObject.objectType == BriefcaseObjectType.Kapak && kapakSpawnCount < thisBriefcaseObject.spawnLimit)
                    {
                        prefabName = "ForensicsKapak";
                        spawnParent = kapakSpawnParent;
                        kapakSpawnCount++;
                        willSpawn = true;
                    }
                    else if (thisBriefcaseObject.objectType == BriefcaseObjectType.HandgunBox && handgunBoxSpawnCount < thisBriefcaseObject.spawnLimit)
                    {
                        prefabName = "ForensicsHandgunBox";
                        spawnParent = handgunBoxSpawnParent;
                        handgunBoxSpawnCount++;
                        willSpawn = true;
                    }
                    else if (thisBriefcaseObject.objectType == BriefcaseObjectType.EvidenceMarker && evidenceMarkerSpawnCount < thisBriefcaseObject.spawnLimit)
                    {
                        prefabName = "ForensicsEvidenceMarker";
                        spawnParent = evidenceMarkerSpawnParent;
                        evidenceMarkerSpawnCount++;
                        willSpawn = true;
                    }
                    else if (thisBriefcaseObject.objectType == BriefcaseObjectType.EvidenceBag && evidenceBagSpawnCount < thisBriefcaseObject.spawnLimit)
                    {
                        prefabName = "ForensicsEvidenceBag";
                        spawnParent = evidenceBagSpawnParent;
                        evidenceBagSpawnCount++;
                        willSpawn = true;
                    }
                    else if (thisBriefcaseObject.objectType == BriefcaseObjectType.CardboardBox && cardboardBoxSpawnCount < thisBriefcaseObject.spawnLimit)
                    {
                        prefabName = "ForensicsCardboardBox";
                        spawnParent = cardboardBoxSpawnParent;
                        cardboardBoxSpawnCount++;
                        willSpawn = true;
                    }
                    // The counter, parentForSpawnedObject and hasBeenSpawned are updated on every
                    // active-spawner client. Only the master actually spawns the networked object.
                    if (willSpawn)
                    {
                        parentForSpawnedObject = spawnParent;
                        thisBriefcaseObject.hasBeenSpawned = true;
					    if (PhotonNetwork.IsMasterClient)
						{
							StartCoroutine(SpawnCoroutine(prefabName, spawnParent));		
						}
                    }
				}
			}
		}
	}

	/// <summary>
	/// Also toggles the two parents that hold the non-respawned syringe and XL Faraday items.
	/// </summary>
	public override void SetItemsActive(bool active)
	{
		base.SetItemsActive(active);
		syringeTubeSpawnParent.gameObject.SetActive(active);
		xlFaradaySpawnParent.gameObject.SetActive(active);
	}

	protected void SetMarkerMesh()
	{
		// The counter is raised before the spawn starts, so the first marker reads index 1 and the
		// second reads index 2.
		mostRecentSpawnedObject.GetComponent<MeshFilter>().mesh = markerMeshes[evidenceMarkerSpawnCount];
	}


	#region ILazyTelegram
	public override void LazyRegister()
	{
		base.LazyRegister();
		// Binds the telegram names to local methods on this photonView. The names must match the
		// strings used in SendTelegram.
		Telegram.Register("RegisterPrefabsNetworked", photonView, RegisterPrefabs);
		Telegram.Register("SetMarkerMesh", photonView, SetMarkerMesh);
	}

	#endregion
}
