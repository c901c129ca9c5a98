/*
 * Keeps a room-wide count of networked objects spawned from registered prefab collections, with
 * the master client doing all creation and destruction. Non-master clients forward spawn and
 * destroy requests to the master as named telegram messages. The master runs the routines, updates
 * spawnedCount and spawnedViewIds, and pushes the new count to the others. Receivers compare the
 * old and new counts in SyncSpawnLimit to replay the matching UnityEvents. Prefabs are registered
 * in Start under a "Spawnable: " prefix so Instantiate can find them by that name.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using TelegramSystem;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Events;

public class UserObjectSpawner_Creator : MonoBehaviourPunCallbacks, IPunObservable, ILazyTelegram
{
    /// <summary>
    /// Sender of every telegram and the view the handlers in LazyRegister are registered on.
    /// </summary>
    private PhotonView pView;

    /// <summary>
    /// When false, the routines leave spawnedCount untouched and no count is synced or serialized.
    /// </summary>
    [SerializeField] private bool useSpawnLimit = true;
    public int spawnLimit = 32;

    [SerializeField] private ObjectCollection[] objectCollections;

    public UnityEvent onSpawn,
        onSpawnFail,
        onDestroySpawned,
        onReachLimit,
        onUnderLimit;

    /// <summary>
    /// Counts spawns the master accepted; on other clients it mirrors the master through
    /// SyncSpawnLimit.
    /// </summary>
    private int spawnedCount = 0;
    public int GetSpawnedCount { get => spawnedCount; }

    /// <summary>
    /// View IDs of objects this instance instantiated; only the master adds to it, and DestroyRPC
    /// ignores any id not listed here.
    /// </summary>
    private readonly HashSet<int> spawnedViewIds = new HashSet<int>();

    public static UserObjectSpawner_Creator instance;

    public HighlightManager hoverHighlight, possessedHighlight, trashHighlight;


    #region Init

    private void Awake()
    {
        // Whichever instance wakes last becomes the static instance.
        instance = this;
        pView = GetComponent<PhotonView>();
    }

    private void Start()
    {
        RegisterCollection();
    }

    public void LazyRegister()
    {
        // These names must match the strings passed to SendTelegram below; the cast on the second
        // handler gives the two-argument lambda a concrete delegate type.
        Telegram.Register("SyncSpawnLimit", pView, (int updatedSpawnedCount) => SyncSpawnLimit(updatedSpawnedCount));
        Telegram.Register("RequestMasterSpawn", pView, (System.Action<string, Vector3>)((string prefabName, Vector3 pos) => SpawnRPC(prefabName, pos)));
        Telegram.Register("RequestMasterDestroy", pView, (int photonViewId) => DestroyRPC(photonViewId));
    }

    #endregion Init

    #region Spawn / Destroy Controller

    public void Spawn(GameObject objectToSpawn, Transform spawnPoint)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // Only the prefab name and position are used, so the prefab must belong to a
            // collection registered under the same name.
            StartCoroutine(SpawnRoutine(objectToSpawn.name, spawnPoint.position));
        }
        else
        {
            // Reaches SpawnRPC on the master through the "RequestMasterSpawn" handler.
            pView.SendTelegram("RequestMasterSpawn", RpcTarget.MasterClient, objectToSpawn.name, spawnPoint.position);
        }
    }


    #endregion Spawn / Destroy Controller

    #region Spawn / Destroy RPC

    public void SpawnRPC(string prefabName, Vector3 pos)
    {
        StartCoroutine(SpawnRoutine(prefabName, pos));
    }

    public void DestroyRPC(int photonViewId)
    {
        if (!spawnedViewIds.Contains(photonViewId))
            return;

        DestroySpawned(PhotonNetwork.GetPhotonView(photonViewId));
    }

    #endregion Spawn / Destroy RPC

    #region Spawn / Destroy Routines

    private IEnumerator SpawnRoutine(string objectToSpawnName, Vector3 spawnPoint)
    {
        if (this.useSpawnLimit)
        {
            // The count is reserved before Instantiate. Example with limit 32: at 31 it becomes 32
            // and the spawn proceeds, then onReachLimit fires; the next request sees 32 >= 32 and
            // fails.
            if (this.spawnedCount >= this.spawnLimit)
            {
                PreventSpawn();
                onSpawnFail?.Invoke();
                yield break;
            }
            else if (this.spawnedCount < this.spawnLimit)
            {
                this.spawnedCount++;
            }
            else
                yield break;
        }

        // The name must match the key built in RegisterCollection.
        var spawnObj = PhotonNetwork.Instantiate("Spawnable: " + objectToSpawnName, spawnPoint, Quaternion.Euler(0, 0, 0));

        if (spawnObj != null && spawnObj.TryGetComponent(out PhotonView spawnedView))
            spawnedViewIds.Add(spawnedView.ViewID);

        onSpawn?.Invoke();

        if (this.useSpawnLimit)
        {
            // Other clients take this count and replay onSpawn and onReachLimit in SyncSpawnLimit.
            pView.SendTelegram("SyncSpawnLimit", RpcTarget.Others, spawnedCount);
            if (this.spawnedCount == spawnLimit)
                onReachLimit?.Invoke();
        }
    }
    public void DestroySpawned(XRUserTransformable obj)
    {
        var photonView = obj.GetPhotonView;

        if (PhotonNetwork.IsMasterClient)
        {
            DestroySpawned(photonView);
            return;
        }

        // With this flag set, a non-master's request stops here and is never sent.
        if (AlgebraScalesManager.instance.OnlyHostCanSpawnAndDestroy)
            return;

        pView.SendTelegram("RequestMasterDestroy", RpcTarget.MasterClient, photonView.ViewID);
    }
    public void DestroySpawned(Collider col)
    {
        PhotonView PV;
        // The PhotonView is looked up on the collider's attached rigidbody, not on the collider's
        // own object.
        if (!col.attachedRigidbody.TryGetComponent(out PV))
        {
            Debug.LogError("No Photon View on object to destroy");
            return;
        }

        if (PhotonNetwork.IsMasterClient)
        {
            DestroySpawned(PV);
            return;
        }

        pView.SendTelegram("RequestMasterDestroy", RpcTarget.MasterClient, PV.ViewID);
    }

    public void DestroySpawned(GameObject gameObject)
    {
        PhotonView PV;
        if (!gameObject.TryGetComponent(out PV))
        {
            // Objects without a PhotonView are ignored without a log.
            return;
        }

        if (PhotonNetwork.IsMasterClient)
        {
            DestroySpawned(PV);
            return;
        }

        pView.SendTelegram("RequestMasterDestroy", RpcTarget.MasterClient, PV.ViewID);
    }

    public void DestroySpawned(PhotonView otherPhotonView)
    {
        // Every destroy path ends here on the master; called directly on a client it does nothing.
        if (!PhotonNetwork.IsMasterClient)
            return;

        if (otherPhotonView == null)
        {
            return;
        }

        StartCoroutine(DestroyRoutine(otherPhotonView));
    }

    [Button]
    public void DestroyAllObjects()
    {
        if (!PhotonNetwork.IsMasterClient)
            return;

        // Targets every XRUserTransformable in the scene, whether or not its id is in
        // spawnedViewIds.
        var solidObjects = FindObjectsByType<XRUserTransformable>(FindObjectsSortMode.None);

        foreach (var obj in solidObjects)
            DestroySpawned(obj.GetPhotonView);

        foreach (var scale in AlgebraScalesManager.instance.playgroundScales)
            scale.ResetScale();

        onDestroySpawned?.Invoke();
        if (this.useSpawnLimit)
        {
            // The per-object routines have already decremented and synced the count; it is then
            // set to zero and synced once more.
            this.spawnedCount = 0;
            pView.SendTelegram("SyncSpawnLimit", RpcTarget.Others, spawnedCount);
        }

    }

    private IEnumerator DestroyRoutine(PhotonView otherPhotonView)
    {
        if (otherPhotonView == null)
        {
            yield break;
        }

        if (this.useSpawnLimit)
        {
            // Checked before the decrement, so at 32 of 32 the count falls to 31 and onUnderLimit
            // fires once.
            if (this.spawnedCount == this.spawnLimit)
                onUnderLimit?.Invoke();

            // Keeps the count from going below zero.
            if (this.spawnedCount > 0)
            {
                this.spawnedCount--;
            }
            
            pView.SendTelegram("SyncSpawnLimit", RpcTarget.Others, spawnedCount);
        }

        onDestroySpawned?.Invoke();
        // The id leaves the set before the network destroy.
        spawnedViewIds.Remove(otherPhotonView.ViewID);
        PhotonNetwork.Destroy(otherPhotonView);

    }

    #endregion Spawn / Destroy Routines

    #region Observable Methods

    /// <summary>
    /// Runs on receivers of a telegram or serialization and compares against the previous count.
    /// Example with limit 32: local 31, update 32 gives onSpawn then onReachLimit; local 32, update
    /// 30 gives onDestroySpawned and onUnderLimit.
    /// </summary>
    private void SyncSpawnLimit(int updatedSpawnedCount)
    {
        // If the number of spawned objects has increased (an object has been created)
        if (updatedSpawnedCount > this.spawnedCount)
        {
            onSpawn?.Invoke();

            // If the number of spawned objects has been newly altered to meet the spawn limit (previously below)
            if (updatedSpawnedCount == this.spawnLimit)
            {
                onReachLimit?.Invoke();
            }
        }
        // If the number of spawned objects has decreased (an object has been destroyed)
        else if (updatedSpawnedCount < this.spawnedCount)
        {
            onDestroySpawned?.Invoke();

            // If the number of spawned objects has been newly altered from meeting the spawn limit, to being below (previously at cup)
            if (this.spawnedCount == this.spawnLimit)
            {
                onUnderLimit?.Invoke();
            }
        }

        // Stored only after the comparisons, which need the old value.
        this.spawnedCount = updatedSpawnedCount;
    }


    #endregion Observable Methods

    #region Utilities

    public void PreventSpawn()
    {
    }

    private void RegisterCollection()
    {
        foreach (var item in objectCollections)
        {
            foreach (var prefab in item.collection.prefabs)
            {
                // The prefix keys these entries in the pool; SpawnRoutine builds the same key for
                // Instantiate.
                PhotonNetwork.PrefabPool.RegisterPrefab("Spawnable: " + prefab.name, prefab);
            }
        }
    }

    #endregion Utilities

    #region Photon Callbacks

    /// <summary>
    /// When a new player joins the Photon Room, the Master Client must ensure the new player receives the current spawn count
    /// </summary>
    /// <param name="newPlayer"></param>
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        // If Master, inform the new player of the current spawn count
        if (PhotonNetwork.IsMasterClient)
        {
            if (newPlayer.IsMasterClient)
            {
                pView.RequestOwnership();
            }
            else if (this.useSpawnLimit)
            {
                // A joining non-master player gets the current count directly instead of waiting
                // for a change.
                pView.SendTelegram("SyncSpawnLimit", newPlayer, this.spawnedCount);
            }
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (!useSpawnLimit)
            return;

        // The writing side sends the count each serialization, and the reading side routes it
        // through SyncSpawnLimit, so events fire only when the value changes.
        if (stream.IsWriting)
        {
            stream.SendNext(spawnedCount);
        }
        else
        {
            int updatedSpawnedCount = (int)stream.ReceiveNext();
            this.SyncSpawnLimit(updatedSpawnedCount);
        }
    }

    #endregion Photon Callbacks
}
