/*
 * Respawns fingerprinting items in a networked briefcase, following the same flow as the other
 * briefcase kits. Once in a Photon room, the master client sends a buffered telegram, and each
 * receiving client registers the tape, powder container and card prefabs in the Photon prefab
 * pool. An item leaving the trigger is matched by type, counted against its spawnLimit and
 * respawned by the master client through the inherited SpawnCoroutine. SetFingerprintCardNumber
 * labels the newest card from the card counter.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using VXR;

public class FingerprintBriefcaseKit : MobileBriefcaseSpawner, ILazyTelegram
{
    [Header("Prefabs")]
    [SerializeField] private GameObject tapePiecePrefab;
    [SerializeField] private GameObject magneticPowderContainerPrefab;
    [SerializeField] private GameObject fingerprintCardPrefab;
    [Header("Spawn Parents")]
    [SerializeField] private Transform tapePieceSpawnParent;
    [SerializeField] private Transform magneticApplicatorSpawnParent;
    [SerializeField] private Transform magneticPowderContainerSpawnParent;
    [SerializeField] private Transform fingerprintCardSpawnParent;
    /// <summary>
    /// Each counter is checked against the exiting object's spawnLimit and only ever increases.
    /// </summary>
    private int tapePieceSpawnCount;
    private int magneticPowderContainerSpawnCount;
    private int fingerprintCardSpawnCount;
    
    [Header("Extra")]
    [SerializeField] private GameObject indexNotes;
    
	protected override void Awake()
	{
		base.Awake();
		// The magnetic applicators have no respawn branch below. Their colliders are only added to
		// the inherited collider list.
		Collider[] magneticPowderApplicatorColliders = magneticApplicatorSpawnParent.GetComponentsInChildren<Collider>();
		foreach (Collider collider in magneticPowderApplicatorColliders)
		{
			itemCollidersInBriefcase.Add(collider);
		}
		// Started before a possible disable, because disabling the component does not stop a
		// coroutine it has already started.
		StartCoroutine(WaitForConnectedThenRegister());
		if (!isSetAsActiveSpawner)
		{
			this.enabled = false;
		}
	}

	protected IEnumerator WaitForConnectedThenRegister()
	{
		// Waits until in a room, so that IsMasterClient refers to this room's master.
		yield return new WaitUntil(() => PhotonNetwork.InRoom); // Wait until you enter a room or join one

        if (PhotonNetwork.IsMasterClient)
        {
            RegisterPrefabsNetworked();
        }
	}

	protected void RegisterPrefabsNetworked()
	{
		// This name differs from the one used by the evidence kit, so the two kits' registrations
		// stay separate when both exist.
		photonView.SendTelegram("RegisterPrefabsNetworkedFingerprinting", RpcTarget.AllBuffered);

	}

	// Called from Telegram

	protected void RegisterPrefabs()
    {
        PhotonNetwork.PrefabPool.RegisterPrefab("TapePiece", tapePiecePrefab);
        // This key must match the prefabName chosen in CheckForTriggerExitObj exactly, spelling
        // included.
        PhotonNetwork.PrefabPool.RegisterPrefab("MagenticPowderContainer", magneticPowderContainerPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("FingerprintCard", fingerprintCardPrefab);
    }

	protected override void CheckForTriggerExitObj(Collider other)
	{
		if(isSetAsActiveSpawner)
		{
			if (other.attachedRigidbody && other.attachedRigidbody.GetComponent<BriefcaseObject>())
			{
				BriefcaseObject thisBriefcaseObject = other.attachedRigidbody.GetComponent<BriefcaseObject>();
				// The blacklist guarantees at most one respawn per BriefcaseObject.
				if (thisBriefcaseObject != null && !blacklistObjects.Contains(thisBriefcaseObject))
				{
					blacklistObjects.Add(thisBriefcaseObject);
					RemoveObjCollidersFromBriefcase(thisBriefcaseObject.gameObject);//remove the obj colliders from the array of colliders. Do not want spawn detect triggers until all of these go away
					Transform spawnParent = this.transform;
					string prefabName = "";
                    bool willSpawn = false;
                    // Worked example: with spawnLimit 2, tape exits at counts 0 and 1 spawn. A
                    // third exit sees 2 and spawns nothing.
                    if (thisBriefcaseObject.objectType == BriefcaseObjectType.TapePiece && tapePieceSpawnCount < thisBriefcaseObject.spawnLimit)
                    {
                        prefabName = "TapePiece";
                        spawnParent = tapePieceSpawnParent;
                        tapePieceSpawnCount++;
                        willSpawn = true;
                    }
                    else if (thisBriefcaseObject.objectType == BriefcaseObjectType.MagneticPowderContainer && magneticPowderContainerSpawnCount < thisBriefcaseObject.spawnLimit)
                    {
                        prefabName = "MagenticPowderContainer";
                        spawnParent = magneticPowderContainerSpawnParent;
                        magneticPowderContainerSpawnCount++;
                        willSpawn = true;
                    }
                    else if (thisBriefcaseObject.objectType == BriefcaseObjectType.FingerprintCard && fingerprintCardSpawnCount < thisBriefcaseObject.spawnLimit)
                    {
                        prefabName = "FingerprintCard";
                        spawnParent = fingerprintCardSpawnParent;
                        fingerprintCardSpawnCount++;
                        willSpawn = true;
                    }
                    if (willSpawn)
                    {
                        // These state changes happen on every active-spawner client. The master
                        // alone starts the spawn.
                        parentForSpawnedObject = spawnParent;
                        thisBriefcaseObject.hasBeenSpawned = true;
					    if (PhotonNetwork.IsMasterClient)
						{
                            Debug.LogError("Called from fingerprinting");
							StartCoroutine(SpawnCoroutine(prefabName, spawnParent));		
						}
                    }
				}
			}
		}
	}


	/// <summary>
	/// Also shows or hides the applicators and the index notes along with the base items.
	/// </summary>
	public override void SetItemsActive(bool active)
	{
		base.SetItemsActive(active);
		magneticApplicatorSpawnParent.gameObject.SetActive(active);
        indexNotes.SetActive(active);
	}

    private void SetFingerprintCardNumber()
    {
        // The counter has already been raised for this card, so the first card spawned gets lift
        // number 2 (count 1 plus 1).
        mostRecentSpawnedObject.GetComponent<SingleFingerprintCard>().SetLiftNumber(fingerprintCardSpawnCount + 1);
    }
	#region ILazyTelegram
	public override void LazyRegister()
	{
		base.LazyRegister();
		// These names must match the strings passed to SendTelegram, or the calls will not reach
		// these methods.
		Telegram.Register("RegisterPrefabsNetworkedFingerprinting", photonView, RegisterPrefabs);
        Telegram.Register("SetFingerprintCardNumber", photonView, SetFingerprintCardNumber);
	}

	#endregion
}
