/*
 * Spawns one networked organ object at a spawn point and keeps its record consistent across
 * clients. When Init is called, InitObject waits spawnDelay seconds and the master client spawns
 * through SpawnObject. SpawnObject instantiates the object, adds it to spawnedObjects and an
 * optional ChunkManager, and broadcasts its view ID. Every client then parents and tracks the
 * object in SetCurrentSpawnedObject and sets objectSpawned. Other clients reach spawn, respawn and
 * clear through RPC-prefixed methods that send telegrams to the master. LazyRegister must bind
 * those names before they arrive.
 */
using Autohand;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using System;

/// <summary>
/// Every telegram here is sent through this object's PhotonView, so one is required on the same
/// object.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class OrganGalleryRespawner : MonoBehaviourPun, IInit, TelegramSystem.ILazyTelegram
{
    [SerializeField]
    private bool useSpawnPositionRotation;

    /// <summary>
    /// Chooses whether SpawnObject and RespawnObject repeat the view-ID broadcast after spawnDelay
    /// or at once.
    /// </summary>
    [SerializeField]
    private bool spawnWithDelay = true;

    [SerializeField]
    [Range(0, 3f)]
    private float spawnDelay = 2;

    [SerializeField]
    private GameObject objectToSpawn;

    public Transform spawnPosition;

    [HideInInspector]
    public GameObject currentSpawnedObject;

    [Tooltip("Currently Spawned Objects from this Spawner.")]
    public List<GameObject> spawnedObjects = new List<GameObject>();

    [SerializeField]
    private ChunkManager galleryChunkManager;
    [HideInInspector]
    public bool objectSpawned = false;

    private WaitForSeconds delayWait;

    private void Awake()
    {
        delayWait = new WaitForSeconds(spawnDelay);

        // Registers the prefab by name, because the PhotonNetwork.Instantiate calls below pass
        // objectToSpawn.name.
        PhotonNetwork.PrefabPool.RegisterPrefab(objectToSpawn.name, objectToSpawn);
    }

    public void ResetObject()
    {
        currentSpawnedObject.GetComponent<Rigidbody>().isKinematic = true;
        currentSpawnedObject.transform.position = spawnPosition.position;
    }

    public void Init()
    {
        // Spawning starts only here, not from Start, so nothing spawns until Init is called.
        StartCoroutine(InitObject());
    }

    public void SpawnObject()
    {
        // objectSpawned blocks a second spawn until it is reset, which ResetOrgans and RespawnObjectAfterDeletion do.
        if (!objectSpawned && PhotonNetwork.IsMasterClient)
        {
            Debug.Log("check");

            if (useSpawnPositionRotation)
            {
                currentSpawnedObject = PhotonNetwork.Instantiate(objectToSpawn.name, spawnPosition.transform.position, spawnPosition.transform.rotation);
            }
            else
            {
                currentSpawnedObject = PhotonNetwork.Instantiate(objectToSpawn.name, spawnPosition.transform.position, Quaternion.identity);

            }

            // Either path sends the same view ID once more and sets objectSpawned, the delayed one
            // after spawnDelay; the Contains check in SetCurrentSpawnedObject keeps the repeat
            // from listing the object twice.
            if (spawnWithDelay)
            {
                StartCoroutine(SpawnObjectDelay());
            }
            else
            {
                SpawnObjectNoDelay();
            }

            if (galleryChunkManager)
            {
                galleryChunkManager.chunkedObjects.Add(currentSpawnedObject);
            }

            int spawnedViewID = currentSpawnedObject.GetComponent<PhotonView>().ViewID;

            spawnedObjects.Add(currentSpawnedObject);
            // Sent to All, so the master's own SetCurrentSpawnedObject also runs; it skips objects
            // already in the list.
            TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "OrganGalleryRespawner_SetCurrentSpawnedObject", Photon.Pun.RpcTarget.All, spawnedViewID);


        }
    }

    /// <summary>
    /// Unlike SpawnObject, this ignores objectSpawned and keeps the previous object in
    /// spawnedObjects, so each call adds one more tracked object.
    /// </summary>
    private void RespawnObject()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            if (useSpawnPositionRotation)
            {
                currentSpawnedObject = PhotonNetwork.Instantiate(objectToSpawn.name, spawnPosition.transform.position, spawnPosition.transform.rotation);
                currentSpawnedObject.transform.parent = this.transform;
            }
            else
            {
                currentSpawnedObject = PhotonNetwork.Instantiate(objectToSpawn.name, spawnPosition.transform.position, Quaternion.identity);
                currentSpawnedObject.transform.parent = this.transform;
            }

            if (spawnWithDelay)
            {
                StartCoroutine(SpawnObjectDelay());
            }
            else
            {
                SpawnObjectNoDelay();
            }

            if (galleryChunkManager)
            {
                galleryChunkManager.chunkedObjects.Add(currentSpawnedObject);
            }
            int spawnedViewID = currentSpawnedObject.GetComponent<PhotonView>().ViewID;

            spawnedObjects.Add(currentSpawnedObject);
            TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "OrganGalleryRespawner_SetCurrentSpawnedObject", Photon.Pun.RpcTarget.All, spawnedViewID);
        }
    }

    /// <summary>
    /// Waits a fixed spawnDelay rather than for room entry; with the default of 2, the spawn
    /// happens about two seconds after Init and is skipped if this client is not master by then.
    /// </summary>
    IEnumerator InitObject()
    {
        Debug.Log("checkinit");
        // spawn Object
        yield return new WaitForSeconds(spawnDelay);
        if (PhotonNetwork.IsMasterClient)
        {
            Debug.Log("checkmaster");
            SpawnObject();
        }

        if (!GetComponentInParent<Transform>().gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
        }
        yield return null;
    }

    /// <summary>
    /// Repeats the view-ID broadcast after delayWait and only then sets objectSpawned on this
    /// client.
    /// </summary>
    IEnumerator SpawnObjectDelay()
    {
        yield return delayWait;

        TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "OrganGalleryRespawner_SetCurrentSpawnedObject", Photon.Pun.RpcTarget.All, currentSpawnedObject.GetComponent<PhotonView>().ViewID);
        objectSpawned = true;
        yield return null;
    }

    private void SpawnObjectNoDelay()
    {
        TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "OrganGalleryRespawner_SetCurrentSpawnedObject", Photon.Pun.RpcTarget.All, currentSpawnedObject.GetComponent<PhotonView>().ViewID);
        objectSpawned = true;
    }

    public void RPCDestroyAllInstancesOfObjectType()
    {
        TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "OrganGalleryRespawner_DestroyAllInstancesOfObjectType", Photon.Pun.RpcTarget.MasterClient);
    }

    /// <summary>
    /// Master only: destroys each tracked object, then clears the list and the flag and spawns
    /// directly through SpawnObject without a telegram; with an empty list, or on other clients, it
    /// does nothing.
    /// </summary>
    public void ResetOrgans()
    {

        Debug.Log($"Resetting Organ Bag Positions: {this}");

        Debug.Log($"Count : {spawnedObjects}");

        if (spawnedObjects.Count > 0 && PhotonNetwork.IsMasterClient)
        {
            for (int i = 0; i < spawnedObjects.Count; i++)
            {
                PhotonNetwork.Destroy(spawnedObjects[i]);
            }
            Debug.Log($"All Organ Objects Destroyed: {this}");
            spawnedObjects.Clear();
            objectSpawned = false;
            SpawnObject();
            Debug.Log($"Organ Objects Respawned: {this}");
        }

    }

    /// <summary>
    /// Has no master check of its own; it is reached through the MasterClient telegram from
    /// RPCDestroyAllInstancesOfObjectType.
    /// </summary>
    private void DestroyAllInstancesOfObjectType()
    {
        if (spawnedObjects.Count > 0)
        {
            for (int i = 0; i < spawnedObjects.Count; i++)
            {
                PhotonNetwork.Destroy(spawnedObjects[i]);
            }

            RPCRespawnObjectAfterDeletion();
        }
    }

    private void RPCRespawnObjectAfterDeletion()
    {
        // AllBuffered reaches every current and later client, but only the master acts in
        // RespawnObjectAfterDeletion.
        TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "OrganGalleryRespawner_RespawnObjectAfterDeletion", Photon.Pun.RpcTarget.AllBuffered);
    }

    private void RespawnObjectAfterDeletion()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // Clearing both the list and the flag lets SpawnObject's guard pass again.
            spawnedObjects.RemoveRange(0, spawnedObjects.Count);
            objectSpawned = false;
            SpawnObject();
        }
    }

    public void LazyRegister()
    {
        // Names carry this class's prefix, distinct from ObjectRespawner's, and must match the
        // strings passed to SendTelegram in this class.
        TelegramSystem.Telegram.Register("OrganGalleryRespawner_SpawnObject", 
                                         photonView, 
                                         new System.Action(SpawnObject));

        TelegramSystem.Telegram.Register("OrganGalleryRespawner_RespawnObject", 
                                         photonView,
                                         new System.Action(RespawnObject));

        TelegramSystem.Telegram.Register("OrganGalleryRespawner_SetCurrentSpawnedObject", 
                                         photonView,
                                         new System.Action<int>(SetCurrentSpawnedObject));

        TelegramSystem.Telegram.Register("OrganGalleryRespawner_DestroyAllInstancesOfObjectType", 
                                         photonView, 
                                         new System.Action(DestroyAllInstancesOfObjectType));

        TelegramSystem.Telegram.Register("OrganGalleryRespawner_RespawnObjectAfterDeletion", 
                                         photonView,
                                         new System.Action(RespawnObjectAfterDeletion));
    }

    public void SetCurrentSpawnedObject(int viewID)
    {
        // Expects the view ID to exist on this client; if Find returns null, currentSpawnedObject
        // becomes null and the parenting line below throws.
        currentSpawnedObject = PhotonView.Find(viewID)?.gameObject;

        // Set on every receiving client, so non-master clients also hold the flag that SpawnObject
        // checks.
        objectSpawned = true;

        currentSpawnedObject.transform.parent = this.transform;
        // The guard matters because each spawn broadcasts the view ID twice, once from SpawnObject
        // or RespawnObject and once from the delay or no-delay path.
        if (!spawnedObjects.Contains(currentSpawnedObject))
        {
            spawnedObjects.Add(currentSpawnedObject);
        }
    }

    public void RPCSpawnObject()
    {
        // Routed to the master client, the only one that instantiates.
        TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "OrganGalleryRespawner_SpawnObject", Photon.Pun.RpcTarget.MasterClient);
        
    }

    public void RPCRespawnObject()
    {
        TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "OrganGalleryRespawner_RespawnObject", Photon.Pun.RpcTarget.MasterClient);
    }

}
