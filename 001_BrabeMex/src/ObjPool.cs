using System.Collections.Generic;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

/// <summary>
/// ObjPool
/// ======================
/// A lightweight object pool for Photon Networked prefabs in Unity.
/// 
/// This pool is designed around a single rule:
/// only the Master Client ever chooses which object to create or reuse.
/// All other clients never act independently for spawning. Instead, they
/// request the Master Client to spawn, release or consume an object.
///
/// Core idea
/// ---------
/// This pool does NOT manage one pool per prefab class or one pool per tag.
/// Instead, one pool manages many prefab keys.
///
/// Example:
/// - DoorStateCompLock prefab key = "DoorStateCompLock"
/// - DoorStateCompMath prefab key = "DoorStateCompMath"
/// - DoorStateCompKeypad prefab key = "DoorStateCompKeypad"
///
/// But in a DoorPool:
/// - spawnMode = useMultiplePrefabs
/// - prefabKeys = ["DoorStateCompLock", "DoorStateCompMath", "DoorStateCompKeypad"]
/// - GetRandomObj(...) randomly picks one of those keys
///
/// Why this is better than one pool per prefab/tag
/// ------------------------------------------------
/// Without this, you would need:
/// - one pool/pref for DoorStateCompLock
/// - one pool/pref for DoorStateCompMath
/// - one pool/pref for DoorStateCompKeypad
/// - plus extra bookkeeping to prefer different tags and avoid repeats
///
/// With this pool:
/// - all door variants live in one pool
/// - the pool itself randomly chooses an available variant
/// - visibility is also owned by the pool, not sprinkled across systems
///
/// Networking model
/// ----------------
/// Every pooled object still uses the same Photon RPC structure:
///
/// 1) A client calls:
///    objPool.GetObj(position, rotation, prefabKey)
///    or:
///    objPool.GetRandomObj(position, rotation)
///    or:
///    objPool.ReleaseObj(obj)
///
/// 2) If that client is NOT the MasterClient:
///    - the request is forwarded to the MasterClient
///
/// 3) MasterClient reuses an existing object if one is available in that prefab's queue.
///    Otherwise, while under capacity:
///    - MasterClient instantiates the requested prefab
///
/// 4) The pool master then sends a telegram to all clients to activate the object.
///    This keeps visibility authority (who is allowed to enable/disable objects) held by the master client.
///
/// TYPE REGISTRATION
/// -----------------
/// Two modes are supported:
///
/// Single-prefab mode:
/// - set `usesMultiplePrefabs = false`
/// - assign `objPrefab`
/// - prefab key = `objName`
///
/// Multiple-prefab mode:
/// - set `usesMultiplePrefabs = true`
/// - assign `objPrefabs`
/// - each prefab gets a DISTINCT key so it is never ambiguous
///
/// This matters because the pool is no longer tag-driven.
/// It is purely prefab-key driven, which is what makes the multi-prefab version generic and reusable.
///
/// Pool model
/// ----------
/// maxObjCount = maximum number of networked objects the pool may create
///
/// pooledObjects = list of objects already placed in the scene
///     in "Existing Objects Mode"
///
/// prefabKeys selection
/// --------------------
/// prefabKeys[0] is the default/fallback key.
///
/// When the pool must choose among multiple prefabs:
/// - while the pool can still create more objects, it randomly chooses the prefab to create next
/// - otherwise it randomly chooses among prefab keys that currently have inactive objects available
///
/// In single-prefab mode, this naturally reduces to just `[0]`.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class ObjPool : MonoBehaviourPunCallbacks, ILazyTelegram
{
    /// <summary>
    /// objName is also the key prefix in multi-prefab mode, so two pools sharing a name would
    /// register colliding keys.
    /// </summary>
    [Header("Pool Settings")]
    [SerializeField] protected string objName;
    /// <summary>
    /// In existing-objects mode this is later capped at the number of captured objects.
    /// </summary>
    [SerializeField, Min(1)] protected int maxObjCount = 10;
    [SerializeField] protected ObjectPoolSpawnMode spawnMode =
        ObjectPoolSpawnMode.ObjectsDontExistYet;

    [Header("Prefab / Spawn")]
    [SerializeField] protected bool usesMultiplePrefabs = false;

    [SerializeField, HideIf(nameof(usesMultiplePrefabs))]
    protected GameObject objPrefab;

    [SerializeField, ShowIf(nameof(usesMultiplePrefabs))]
    protected GameObject[] objPrefabs;

    [Header("Existing Objects Mode")]
    [SerializeField, ShowIf(nameof(spawnMode), ObjectPoolSpawnMode.ObjectsAlreadyExistDisabled)]
    protected List<GameObject> pooledObjects = new List<GameObject>();

    /// <summary>
    /// Ready, inactive objects per prefab key, stored as ViewIDs so every client can resolve the
    /// same object.
    /// </summary>
    protected readonly Dictionary<string, Queue<int>> availableByKey =
        new Dictionary<string, Queue<int>>();

    /// <summary>
    /// ViewIDs currently handed out; an ID is in this set or in a ready queue, never both.
    /// </summary>
    protected readonly HashSet<int> inUseViewIds =
        new HashSet<int>();

    /// <summary>
    /// Remembers each object's bucket so a release returns it to the queue it came from.
    /// </summary>
    protected readonly Dictionary<int, string> viewIdToKey =
        new Dictionary<int, string>();

    /// <summary>
    /// Counts objects this pool has made or captured; compared against maxObjCount before creating
    /// more.
    /// </summary>
    protected int createdCount;
    protected string[] prefabKeys;

    /// <summary>
    /// Returns how many items are currently leased out.
    /// </summary>
    public int ActiveCount => inUseViewIds.Count;

    // ---------------------------------------------------------------------
    // Initialization
    // ---------------------------------------------------------------------

    protected virtual void Awake()
    {
        RegisterPrefabs();

        // Prefabs are registered first, so the existing objects can be assigned prefabKeys[0].
        if (spawnMode == ObjectPoolSpawnMode.ObjectsAlreadyExistDisabled)
            InitializeExistingPool();
    }

    /// <summary>
    /// Registers all prefab keys this pool is able to spawn.
    ///
    /// IMPORTANT:
    /// - each key must be unique
    /// - duplicates are not allowed, because the pool stores one ready queue per key
    /// - a repeated key would collapse two different prefabs into the same bucket and make
    ///   the randomization semantics ambiguous
    /// </summary>
    protected virtual void RegisterPrefabs()
    {
        if (!usesMultiplePrefabs)
        {
            if (!objPrefab)
            {
                Debug.LogError("[ObjPool] objPrefab is null.");
                return;
            }

            // Registering with Photon's prefab pool lets PhotonNetwork.Instantiate resolve this
            // key on every client.
            PhotonNetwork.PrefabPool.RegisterPrefab(objName, objPrefab);
            prefabKeys = new[] { objName };

            if (!availableByKey.ContainsKey(objName))
                availableByKey.Add(objName, new Queue<int>());

            return;
        }

        if (objPrefabs == null || objPrefabs.Length == 0)
        {
            Debug.LogError("[ObjPool] usesMultiplePrefabs is true but objPrefabs is empty.");
            return;
        }

        prefabKeys = new string[objPrefabs.Length];

        for (int i = 0; i < objPrefabs.Length; i++)
        {
            GameObject prefab = objPrefabs[i];

            if (!prefab)
            {
                Debug.LogError($"[{nameof(ObjPool)}] objPrefabs[{i}] is null.");
                // A null entry leaves a null key in prefabKeys, and the random picker skips null
                // keys.
                continue;
            }

            // Key is objName plus the prefab's name, so two prefabs with the same name in one pool
            // would share a bucket.
            string prefabKey = $"{objName}_{prefab.name}";
            prefabKeys[i] = prefabKey;

            PhotonNetwork.PrefabPool.RegisterPrefab(prefabKey, prefab);

            if (!availableByKey.ContainsKey(prefabKey))
                availableByKey.Add(prefabKey, new Queue<int>());
        }
    }

    /// <summary>
    /// Captures existing scene objects.
    ///
    /// In `useMultiplePrefabs` mode, these existing objects are treated as a single
    /// shared ready pool and are assigned
    /// bucket `prefabKeys[0]` as their default/fallback bucket here.
    /// </summary>
    protected virtual void InitializeExistingPool()
    {
        // Rebuilds all bookkeeping from the scene list, so calling it again through Configure does
        // not double-count objects.
        inUseViewIds.Clear();
        viewIdToKey.Clear();

        foreach (KeyValuePair<string, Queue<int>> kvp in availableByKey)
            kvp.Value.Clear();

        for (int i = 0; i < pooledObjects.Count; i++)
        {
            GameObject go = pooledObjects[i];
            if (!go) continue;

            PhotonView pv = go.GetComponent<PhotonView>();

            if (!pv)
            {
                Debug.LogError(
                    $"[ObjPool] '{go.name}' is in pooledObjects but has no PhotonView."
                );
                continue;
            }

            string key = (prefabKeys != null && prefabKeys.Length > 0 && !string.IsNullOrEmpty(prefabKeys[0]))
                ? prefabKeys[0]
                : objName;

            if (!availableByKey.ContainsKey(key))
                availableByKey.Add(key, new Queue<int>());

            viewIdToKey[pv.ViewID] = key;

            // Objects already active in the scene count as leased; only inactive ones can be
            // claimed.
            if (go.activeInHierarchy)
                inUseViewIds.Add(pv.ViewID);
            else
                availableByKey[key].Enqueue(pv.ViewID);
        }

        int total = 0;

        foreach (Queue<int> q in availableByKey.Values)
            total += q.Count;

        total += inUseViewIds.Count;

        // The cap can only shrink to what exists, since this mode never instantiates new objects.
        maxObjCount = Mathf.Min(maxObjCount, total);
        createdCount = total;
    }

    // ---------------------------------------------------------------------
    // Public API
    // ---------------------------------------------------------------------

    /// <summary>
    /// Requests a pooled object and chooses the prefab randomly.
    ///
    /// This is the main random-selection entry point for multiple-prefab pools.
    /// It chooses a prefab key first, then forwards into the normal pooled spawn flow.
    ///
    /// Example:
    /// doorPool.GetRandomObj(pos, rot)
    ///
    /// may return any one of:
    /// - DoorStateCompLock
    /// - DoorStateCompMath
    /// - DoorStateCompKeypad
    /// </summary>
    public GameObject GetRandomObj(Vector3 position, Quaternion rotation)
    {
        string key = GetRandomAvailableOrCreatableKey();

        if (string.IsNullOrEmpty(key))
            return null;

        // A null key means nothing can be created or reused right now, so no request reaches the
        // master.
        return GetObj(position, rotation, key);
    }

    /// <summary>
    /// Values below 1 are raised to 1.
    /// </summary>
    public void Configure(int newMaxObjCount)
    {
        newMaxObjCount = Mathf.Max(1, newMaxObjCount);

        // While objects still need to be created, this only changes the spawn ceiling.
        if (spawnMode == ObjectPoolSpawnMode.ObjectsDontExistYet)
        {
            // Never configure below the number of objects already created.
            maxObjCount = Mathf.Max(newMaxObjCount, createdCount);
            return;
        }

        if (spawnMode == ObjectPoolSpawnMode.ObjectsAlreadyExistDisabled)
        {
            InitializeExistingPool();

            // Allow configuring a smaller active limit in existing-objects mode.
            maxObjCount = Mathf.Min(newMaxObjCount, createdCount);
            return;
        }

        maxObjCount = newMaxObjCount;
    }

    /// <summary>
    /// Requests a pooled object for a specific prefab key.
    /// In single-prefab mode, prefabKey is typically just the objName.
    /// In multiple-prefab mode, prefabKey must be one of the registered keys.
    /// </summary>
    public GameObject GetObj(Vector3 position, Quaternion rotation, string prefabKey)
    {
        // Unlike ConsumeViewId, which returns silently, this logs an error when called outside a
        // room.
        if (!PhotonNetwork.InRoom)
        {
            Debug.LogError("[ObjPool] Must be in a Photon room to use this pool.");
            return null;
        }

        // Non-master callers always get null; the object appears later through the master's
        // telegram, so callers must not rely on the return value.
        if (!PhotonNetwork.IsMasterClient)
        {
            photonView.SendTelegram(
                nameof(RequestSpawn),
                RpcTarget.MasterClient,
                position,
                rotation,
                prefabKey
            );
            return null;
        }

        return MasterGetOrCreate(position, rotation, prefabKey);
    }

    public void ReleaseObj(GameObject obj)
    {
        if (!obj)
            return;

        PhotonView pv = obj.GetComponent<PhotonView>();

        if (!pv)
        {
            Debug.LogError(
                $"[ObjPool] Tried to release '{obj.name}' but it has no PhotonView."
            );
            return;
        }

        if (!PhotonNetwork.IsMasterClient)
        {
            photonView.SendTelegram(
                nameof(RequestRelease),
                RpcTarget.MasterClient,
                pv.ViewID
            );
            return;
        }

        MasterRelease(pv.ViewID);
    }

    // ---------------------------------------------------------------------
    // Randomization helpers
    // ---------------------------------------------------------------------

    protected string GetRandomAvailableOrCreatableKey()
    {
        if (prefabKeys == null || prefabKeys.Length == 0)
            return null;

        // 1) Fresh pool case:
        //    if there is remaining creation budget,
        //    we can random a prefab key here and let MasterGetOrCreate create it.
        if (spawnMode == ObjectPoolSpawnMode.ObjectsDontExistYet &&
            createdCount < maxObjCount)
        {
            // While there is creation budget the key is chosen even if that prefab has nothing
            // ready; MasterGetOrCreate then reuses one if it can or creates a new one.
            return prefabKeys[Random.Range(0, prefabKeys.Length)];
        }

        // 2) Collect ready inactive objects that already exist in some prefab's queue.
        List<string> available = null;

        for (int i = 0; i < prefabKeys.Length; i++)
        {
            string key = prefabKeys[i];
            if (string.IsNullOrEmpty(key))
                continue;

            Queue<int> q;

            if (availableByKey.TryGetValue(key, out q) && q.Count > 0)
            {
                if (available == null)
                    available = new List<string>(prefabKeys.Length);

                available.Add(key);
            }
        }

        // 3) If at least one prefab currently has an inactive object ready,
        //    randomly choose one of those ready prefab buckets.
        if (available != null && available.Count > 0)
            return available[Random.Range(0, available.Count)];

        return null;
    }

    // ---------------------------------------------------------------------
    // Master client logic
    // ---------------------------------------------------------------------

    /// <summary>
    /// Returns an existing object from the prefab's queue, or creates a new one
    /// with PhotonNetwork.Instantiate if capacity remains.
    /// </summary>
    protected GameObject MasterGetOrCreate(Vector3 position,
        Quaternion rotation, string prefabKey)
    {
        if (string.IsNullOrEmpty(prefabKey))
        {
            Debug.LogError($"[ObjPool] prefabKey was null/empty.");
            return null;
        }

        if (!availableByKey.ContainsKey(prefabKey))
        {
            Debug.LogError(
                $"[ObjPool] Unknown prefabKey '{prefabKey}'. Did you register it?"
            );
            return null;
        }

        PhotonView pv;

        // Reuse comes before growth, so objects are created only when nothing of that key is idle.
        if (inUseViewIds.Count < maxObjCount && TryClaimAvailable(prefabKey, out pv))
        {
            // The position is set only on the master; other clients rely on the object's own
            // network sync to move it.
            pv.transform.position = position;
            pv.transform.rotation = rotation;
            // Buffered so players joining later also see the object active.
            photonView.SendTelegram(
                nameof(InitializeSpawnedObject),
                RpcTarget.AllBuffered,
                pv.ViewID
            );

            return pv.gameObject;
        }

        // Pool is empty, but we can still grow.
        if (spawnMode == ObjectPoolSpawnMode.ObjectsDontExistYet &&
            createdCount < maxObjCount)
        {
            // Counted before Instantiate, so a failed or PhotonView-less spawn still uses up
            // budget.
            createdCount++;

            GameObject go = PhotonNetwork.Instantiate(
                prefabKey, position, rotation, 0, new object[] { prefabKey }
            );
            pv = go.GetComponent<PhotonView>();

            if (!pv)
            {
                Debug.LogError(
                    $"[ObjPool] Instantiated '{go.name}' has no PhotonView."
                );
                // Returned without being tracked, so this object can never be released back into a
                // queue.
                return go;
            }

            inUseViewIds.Add(pv.ViewID);
            viewIdToKey[pv.ViewID] = prefabKey;

            photonView.SendTelegram(
                nameof(InitializeSpawnedObject),
                RpcTarget.AllBuffered,
                pv.ViewID
            );
            
            // Activates it on the master right away so the caller gets a live object before the
            // telegram arrives.
            go.SetActive(true);

            return go;
        }

        Debug.LogWarning(
            $"[{nameof(ObjPool)}] Pool exhausted. '{objName}' Max = {maxObjCount}."
        );

        return null;
    }

    protected bool TryClaimAvailable(string prefabKey, out PhotonView pv)
    {
        pv = null;
        Queue<int> queue = availableByKey[prefabKey];

        // Limits the loop to one pass over the queue plus a margin, so stale entries cannot keep
        // it spinning.
        int guard = queue.Count + 5;

        while (queue.Count > 0 && guard-- > 0)
        {
            int viewId = queue.Dequeue();

            // An ID already leased is dropped from the queue here rather than handed out twice.
            if (inUseViewIds.Contains(viewId))
                continue;

            PhotonView found = PhotonView.Find(viewId);

            // IDs whose object is gone are discarded for good, which drains stale entries left by
            // destroyed objects.
            if (!found) continue;

            inUseViewIds.Add(viewId);
            viewIdToKey[viewId] = prefabKey;
            pv = found;
            return true;
        }

        return false;
    }

    protected void MasterRelease(int viewId)
    {
        // Ignores IDs that are not leased, so a repeated release cannot enqueue the same object
        // twice.
        if (!inUseViewIds.Remove(viewId))
            return;

        string key = null;
        string mapped;

        if (viewIdToKey.TryGetValue(viewId, out mapped))
            key = mapped;

        if (string.IsNullOrEmpty(key))
        {
            PhotonView pv = PhotonView.Find(viewId);
            if (pv != null && pv.InstantiationData != null &&
                pv.InstantiationData.Length > 0)
            {
                key = pv.InstantiationData[0] as string;
            }
        }

        // Unknown or missing keys fall back to the default bucket, creating it if needed, so the
        // object is never lost from the pool.
        if (string.IsNullOrEmpty(key) || !availableByKey.ContainsKey(key))
        {
            key = (prefabKeys != null && prefabKeys.Length > 0)
                ? prefabKeys[0]
                : objName;

            if (!availableByKey.ContainsKey(key))
                availableByKey.Add(key, new Queue<int>());
        }

        // Buffered deactivation keeps late joiners from seeing a released object that was shown by
        // an earlier buffered activation.
        photonView.SendTelegram(
            nameof(SetObjectActive),
            RpcTarget.AllBuffered,
            viewId,
            false
        );

        availableByKey[key].Enqueue(viewId);
    }

    // ---------------------------------------------------------------------
    // Request handlers
    // ---------------------------------------------------------------------

    protected void RequestSpawn(Vector3 position,
        Quaternion rotation, string prefabKey)
    {
        // Requests are routed to the master, but a master switch in between can deliver one to a
        // client that is no longer master.
        if (!PhotonNetwork.IsMasterClient)
            return;

        MasterGetOrCreate(position, rotation, prefabKey);
    }

    protected void RequestRelease(int viewId)
    {
        if (!PhotonNetwork.IsMasterClient)
            return;

        MasterRelease(viewId);
    }

    /// <summary>
    /// Runs on every client, including the master and late joiners from the buffer.
    /// </summary>
    protected virtual void InitializeSpawnedObject(int viewId)
    {
        PhotonView pv = PhotonView.Find(viewId);

        if (!pv)
            return;

        pv.gameObject.SetActive(true);
    }
    
    protected void SetObjectActive(int viewId, bool active)
    {
        PhotonView pv = PhotonView.Find(viewId);

        if (!pv)
            return;

        pv.gameObject.SetActive(active);
    }

    // ---------------------------------------------------------------------
    // Destroying objects:
    // ---------------------------------------------------------------------
    // Consume a referenced object Network-Wide via its PhotonView ViewID:
    public void ConsumeViewId(int viewId)
    {
        if (!PhotonNetwork.InRoom) return;

        if (!PhotonNetwork.IsMasterClient)
        {
            photonView.SendTelegram(
                nameof(RequestConsume),
                RpcTarget.MasterClient,
                viewId
            );
            return;
        }

        MasterConsume(viewId);
    }
    
    protected void RequestConsume(int viewId)
    {
        if (!PhotonNetwork.IsMasterClient) return;
        MasterConsume(viewId);
    }
    
    /// <summary>
    /// Permanently removes an object from the pool economy:
    /// - forget it from served memory
    /// - remove it from ready queues
    /// - decrement createdCount
    /// - destroy it on all clients
    /// </summary>
    protected void MasterConsume(int viewId)
    {
        // The lookup runs before the ownership check so objects known only by their instantiation
        // data can still be matched.
        PhotonView pv = PhotonView.Find(viewId);

        // Only objects of this pool may be consumed through it
        if (!BelongsToPool(viewId, pv))
            return;

        // Forget any served- memory of this view
        inUseViewIds.Remove(viewId);
        viewIdToKey.Remove(viewId);

        // Remove it from all ready queues
        foreach (KeyValuePair<string, Queue<int>> kvp in availableByKey)
        {
            Queue<int> q = kvp.Value;
            if (q.Count == 0) continue;

            // Rebuild queue without the destroyed ViewID
            int n = q.Count;
            Queue<int> newQ = new Queue<int>(n);

            while (q.Count > 0)
            {
                int id = q.Dequeue();
                if (id != viewId)
                    newQ.Enqueue(id);
            }

            while (newQ.Count > 0)
                q.Enqueue(newQ.Dequeue());
        }

        // Decrement budget so pool economy reflects destruction
        createdCount = Mathf.Max(0, createdCount - 1);

        // Destroy network-wide. (Master destroy is authoritative)
        if (pv)
        {
            PhotonNetwork.Destroy(pv.gameObject);
        }
    }

    /// <summary>
    /// Accepts objects tracked in bookkeeping, listed in the scene pool, or tagged at creation with
    /// one of this pool's keys.
    /// </summary>
    private bool BelongsToPool(int viewId, PhotonView pv)
    {
        if (viewIdToKey.ContainsKey(viewId) || inUseViewIds.Contains(viewId))
            return true;

        if (!pv)
            return false;

        if (pooledObjects != null && pooledObjects.Contains(pv.gameObject))
            return true;

        if (prefabKeys == null || pv.InstantiationData == null ||
            pv.InstantiationData.Length == 0)
            return false;

        string key = pv.InstantiationData[0] as string;
        return !string.IsNullOrEmpty(key) && System.Array.IndexOf(prefabKeys, key) >= 0;
    }
    
    // ---------------------------------------------------------------------
    // Telegram Registration to receive global telegrams
    // ---------------------------------------------------------------------
    public void LazyRegister()
    {
        Telegram.Register("RequestSpawn", photonView, (System.Action<Vector3, Quaternion, string>)((Vector3 pos, Quaternion rot, string key) => RequestSpawn(pos, rot, key)));
        Telegram.Register("RequestRelease", photonView, (System.Action<int>)RequestRelease);
        Telegram.Register("InitializeSpawnedObject", photonView, (System.Action<int>)InitializeSpawnedObject);
        Telegram.Register("SetObjectActive", photonView, SetObjectActive);
        Telegram.Register("RequestConsume", photonView, (System.Action<int>)RequestConsume);
    }
}
