/*
 * Refills a briefcase as supplies are taken out of its trigger volume. It acts when a collider
 * whose attached Rigidbody carries a BriefcaseObject leaves for the first time. The object's type
 * then picks a Photon prefab key and spawn point, and the matching counter is raised if it is
 * still below that object's spawnLimit. Only the master client spawns the replacement, one second
 * later. Each object is remembered, so taking the same object out again never triggers another
 * spawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class BelveTraStationaryBriefcase : MonoBehaviourPun
{
    [Header("Prefabs")]
    [SerializeField] private GameObject evidenceBagPrefab;
    [SerializeField] private GameObject fingerprintCardPrefab;
    [SerializeField] private GameObject fingerprintPowderPrefab;
    [SerializeField] private GameObject tapePiecePrefab;

    [Header("Spawn Parents")]
    [SerializeField] private Transform evidenceBagSpawnParent;
    [SerializeField] private Transform fingerprintCardSpawnParent;
    [SerializeField] private Transform fingerprintPowderSpawnParent;
    [SerializeField] private Transform tapePieceSpawnParent;

    /// <summary>
    /// Per-type spawn counts compared against each exiting object's own spawnLimit. They never
    /// decrease, so once a type reaches the limit it is not refilled again.
    /// </summary>
    private int evidenceBagSpawnCount;
    private int fingerprintCardSpawnCount;
    private int fingerprintPowderSpawnCount;
    private int tapePieceSpawnCount;

    /// <summary>
    /// Objects that have already left the trigger once. An object is added before the limit check,
    /// so one whose type is already at its limit is also recorded and never considered again.
    /// </summary>
    private List<BriefcaseObject> blacklistObjects;

    private void Start()
    {
        blacklistObjects = new List<BriefcaseObject>();
        
        PhotonNetwork.PrefabPool.RegisterPrefab("EvidenceBag", evidenceBagPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("FingerprintCard", fingerprintCardPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("FingerprintPowder", fingerprintPowderPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("TapePiece", tapePiecePrefab);
    }

    private void OnTriggerExit(Collider other)
    {
        if(other.attachedRigidbody && other.attachedRigidbody.GetComponent<BriefcaseObject>())
        {
            BriefcaseObject thisObject = other.attachedRigidbody.GetComponent<BriefcaseObject>();
           
            if (thisObject != null && !blacklistObjects.Contains(thisObject))
            {
                blacklistObjects.Add(thisObject);

                // Placeholder values; they are used only when one of the four branches below sets
                // found.
                Transform parent = transform;
                string nm = "";

                bool found = false;

                if (thisObject.objectType == BriefcaseObjectType.EvidenceBag && evidenceBagSpawnCount < thisObject.spawnLimit)
                {
                    nm = "EvidenceBag";
                    parent = evidenceBagSpawnParent;
                    evidenceBagSpawnCount++;
                    found = true;
                }
                else if (thisObject.objectType == BriefcaseObjectType.FingerprintCard && fingerprintCardSpawnCount < thisObject.spawnLimit)
                {
                    nm = "FingerprintCard";
                    parent = fingerprintCardSpawnParent;
                    fingerprintCardSpawnCount++;
                    found = true;
                }
                else if (thisObject.objectType == BriefcaseObjectType.MagneticPowderContainer && fingerprintPowderSpawnCount < thisObject.spawnLimit)
                {
                    nm = "FingerprintPowder";
                    parent = fingerprintPowderSpawnParent;
                    fingerprintPowderSpawnCount++;
                    found = true;
                }
                else if(thisObject.objectType == BriefcaseObjectType.TapePiece && tapePieceSpawnCount < thisObject.spawnLimit)
                {
                    nm = "TapePiece";
                    parent = tapePieceSpawnParent;
                    tapePieceSpawnCount++;
                    found = true;
                }

                // The counters and the list update on every client, but only the master client
                // instantiates, so one replacement is created for the room.
                if (found && PhotonNetwork.IsMasterClient)
                {
                    StartCoroutine(SpawnCoroutine(nm, parent));
                }
            }
        }
    }

    /// <summary>
    /// Waits one second, then instantiates the named prefab at the spawn parent's position and
    /// rotation. The new object is not parented, and the returned view is not kept.
    /// </summary>
    IEnumerator SpawnCoroutine(string prefabName, Transform parent)
    {
        yield return new WaitForSeconds(1f);

        var temp = PhotonNetwork.Instantiate(prefabName, parent.position, parent.rotation, 0).GetPhotonView();
    }
}
