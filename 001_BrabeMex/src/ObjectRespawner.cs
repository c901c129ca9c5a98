/*
 * Spawns a networked prefab at a spawn point and keeps every client's record of it in step. Only
 * the master client instantiates it through PhotonNetwork. The master then parents the object
 * under this respawner, adds it to spawnedObjects and an optional ChunkManager, and sends its view
 * ID so other clients resolve and track it in SetCurrentSpawnedObject. Other clients request
 * spawning, respawning or clearing through RPC-prefixed methods that send telegrams to the master.
 * Clearing destroys each tracked object, then a buffered broadcast makes the master empty its list
 * and spawn a fresh one. LazyRegister must bind the telegram names before any of these arrive.
 */
using Autohand;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using System.Linq;
using static RaycastFireSafetyObj;
using ExitGames.Client.Photon;

public class ObjectRespawner : MonoBehaviourPun, IInit, TelegramSystem.ILazyTelegram
{
    public delegate void OnObjectSpawnedDelegate();

    public OnObjectSpawnedDelegate OnObjectSpawned;

    [SerializeField]
    private bool useSpawnPositionRotation;

    [SerializeField]
    [Range(0, 3f)]
    private float spawnDelay = 1.5f;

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

        // Registers the prefab under its name, because every PhotonNetwork.Instantiate call here
        // passes objectToSpawn.name rather than the object.
        PhotonNetwork.PrefabPool.RegisterPrefab(objectToSpawn.name, objectToSpawn);
    }

    /// <summary>
    /// Each name here must match the string passed to SendTelegram elsewhere in this class, or the
    /// telegram has no handler.
    /// </summary>
    public void LazyRegister()
    {
        TelegramSystem.Telegram.Register("ObjectRespawner_SpawnObject", photonView, new System.Action(SpawnObject));
        TelegramSystem.Telegram.Register("ObjectRespawner_RespawnObject", photonView, new System.Action(RespawnObject));
        TelegramSystem.Telegram.Register("ObjectRespawner_SetCurrentSpawnedObject", photonView, new System.Action<int>(SetCurrentSpawnedObject));
        TelegramSystem.Telegram.Register("ObjectRespawner_DestroyAllInstancesOfObjectType", photonView, new System.Action(DestroyAllInstancesOfObjectType));
        TelegramSystem.Telegram.Register("ObjectRespawner_RespawnObjectAfterDeletion", photonView, new System.Action(RespawnObjectAfterDeletion));
    }

    private void Start()
    { 
        StartCoroutine(InitObject());
    }

    public void ResetObject()
    {
        // Making the body kinematic stops physics from moving it while it is placed back at the
        // spawn point; requires a spawned object with a Rigidbody.
        currentSpawnedObject.GetComponent<Rigidbody>().isKinematic = true;
        currentSpawnedObject.transform.position = spawnPosition.position;
    }

    public void RPCSpawnObject()
    {
        // Targets only the master client, the one that instantiates.
        TelegramSystem.PhotonViewExtension.SendTelegram(photonView, 
            "ObjectRespawner_SpawnObject", 
            Photon.Pun.RpcTarget.MasterClient);
    }

    public void RPCRespawnObject()
    {
        TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "ObjectRespawner_RespawnObject", Photon.Pun.RpcTarget.MasterClient);
    }

    public void SpawnObject()
    {
        Debug.LogError("RECIEVE SPAWN");
        // Non-master clients receiving this telegram do nothing beyond the log line.
        if(PhotonNetwork.IsMasterClient)
            {
            // Raised before instantiation, so listeners still see the previous object in
            // currentSpawnedObject.
            OnObjectSpawned?.Invoke();

            Debug.LogError("INSTANTIATE");
            if (useSpawnPositionRotation)
            {
                currentSpawnedObject = PhotonNetwork.Instantiate(objectToSpawn.name, spawnPosition.transform.position, spawnPosition.transform.rotation);
            }
            else
            {
                currentSpawnedObject = PhotonNetwork.Instantiate(objectToSpawn.name, spawnPosition.transform.position, Quaternion.identity);
            }
            
            currentSpawnedObject.transform.parent = this.transform;

            spawnedObjects.Add(currentSpawnedObject);
            if (galleryChunkManager)
            {
                galleryChunkManager.chunkedObjects.Add(currentSpawnedObject);
            }

            int spawnedViewID = currentSpawnedObject.GetComponent<PhotonView>().ViewID;

            // OthersBuffered also reaches clients that join later; the master is left out because
            // it already tracks the object.
            TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "ObjectRespawner_SetCurrentSpawnedObject", Photon.Pun.RpcTarget.OthersBuffered, spawnedViewID);
        }
    }

    private void RespawnObject()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // Drops the previous object from tracking before it is replaced; the object itself is
            // not destroyed here.
            spawnedObjects.Remove(currentSpawnedObject);

            if (useSpawnPositionRotation)
            {
                currentSpawnedObject = PhotonNetwork.Instantiate(objectToSpawn.name, spawnPosition.transform.position, spawnPosition.transform.rotation);
            }
            else
            {
                currentSpawnedObject = PhotonNetwork.Instantiate(objectToSpawn.name, spawnPosition.transform.position, Quaternion.identity);
            }


            if (galleryChunkManager)
            {
                galleryChunkManager.chunkedObjects.Add(currentSpawnedObject);
            }

            spawnedObjects.Add(currentSpawnedObject);

            int spawnedViewID = currentSpawnedObject.GetComponent<PhotonView>().ViewID;

            // Sent unbuffered, so only clients already in the room pick up this respawned object.
            TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "ObjectRespawner_SetCurrentSpawnedObject", Photon.Pun.RpcTarget.Others, spawnedViewID);
        }
    }

    /// <summary>
    /// Does nothing if the view ID is not found on this client.
    /// </summary>
    public void SetCurrentSpawnedObject(int viewID)
    {
        Debug.LogError("test");
        PhotonView foundView = PhotonView.Find(viewID);
        if (foundView == null)
        {
            return;
        }
        currentSpawnedObject = foundView.transform.gameObject;
        objectSpawned = true;
        // Added without a duplicate check, so receiving the same view ID twice lists the object
        // twice.
        spawnedObjects.Add(currentSpawnedObject);
        currentSpawnedObject.transform.parent = this.transform;
    }

    /// <summary>
    /// Waits until the client is in a room, which PhotonNetwork.Instantiate needs; only the master
    /// spawns, and others receive the object through the buffered telegram.
    /// </summary>
    IEnumerator InitObject()
    {
        // spawn Object
        yield return new WaitUntil(() => PhotonNetwork.InRoom);

        if (PhotonNetwork.IsMasterClient)
        {
            Debug.LogError("Ready To Spawn");
            SpawnObject();
        }

        if (!GetComponentInParent<Transform>().gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
        }
        yield return null;
    }

    IEnumerator SpawnObjectDelay(int viewID)
    {
        yield return delayWait;

        TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "ObjectRespawner_SetCurrentSpawnedObject", Photon.Pun.RpcTarget.Others, currentSpawnedObject.GetComponent<PhotonView>().ViewID);
        objectSpawned = true;
        spawnedObjects.Add(currentSpawnedObject);
        yield return null;
    }

    private void SpawnObjectNoDelay(int viewID)
    {
        TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "ObjectRespawner_SetCurrentSpawnedObject", Photon.Pun.RpcTarget.Others, currentSpawnedObject.GetComponent<PhotonView>().ViewID);
        objectSpawned = true;
        spawnedObjects.Add(currentSpawnedObject);
    }

    public void RPCDestroyAllInstancesOfObjectType()
    {
        TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "ObjectRespawner_DestroyAllInstancesOfObjectType", Photon.Pun.RpcTarget.MasterClient);
    }

    private void DestroyAllInstancesOfObjectType()
    {
        // Reached through the MasterClient telegram; an empty list skips both the destroy loop and
        // the respawn broadcast.
        if(spawnedObjects.Count > 0)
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
        // AllBuffered delivers to every current and later client, but only the master acts in
        // RespawnObjectAfterDeletion.
        TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "ObjectRespawner_RespawnObjectAfterDeletion", Photon.Pun.RpcTarget.AllBuffered);
    }

    private void RespawnObjectAfterDeletion()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // Empties the list of destroyed objects, then requests a fresh spawn through the
            // master-client telegram.
            spawnedObjects.RemoveRange(0, spawnedObjects.Count);
            RPCSpawnObject();
        }
    }

    public void Init()
    {
    }
}
