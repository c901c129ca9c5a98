/*
 * Spawns and removes user objects over Photon, with the master client doing the actual network
 * instantiate and destroy while other clients forward requests by telegram unless
 * AlgebraScalesManager limits this to the host. A spawned count is checked against spawnLimit and
 * pushed to other clients three ways: telegrams, OnPhotonSerializeView, and a direct send to each
 * joining player. Every incoming count goes through SyncSpawnLimitRPC, which fires the UnityEvents
 * by comparing it with the local value. Equation spawns skip the limit and are attached to an
 * EquationGenerator on every client through a buffered telegram. Awake registers the prefabs and
 * LazyRegister binds the telegram names to their handlers.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using Autohand;
using CreatorSpace;
using PN = Photon.Pun;
using UnityEngine.Events;
using TelegramSystem;


public class UserObjectSpawner : PN.MonoBehaviourPunCallbacks,PN.IPunObservable, ILazyTelegram
{
    private PN.PhotonView pView;
    [SerializeField] private ObjectCollection[] objectCollections;
    public UnityEvent onSpawn;
    public UnityEvent onSpawnFail;
    public UnityEvent onDestroySpawned;
    public UnityEvent onReachLimit;
    public UnityEvent onUnderLimit;
    public int spawnLimit = 32;
    private int spawnedCount = 0;
    public int GetSpawnedCount => spawnedCount;
    /// <summary>
    /// Assigned in Awake, so it holds whichever spawner woke last.
    /// </summary>
    public static UserObjectSpawner Instance;

    public HighlightManager hoverHighlight;
    public HighlightManager possessedHighlight;
    public HighlightManager trashHighlight;

    private void Awake()
    {
        Instance = this;
        pView = GetComponent<PN.PhotonView>();
        // Registers the prefabs before any PhotonNetwork.Instantiate call looks them up by the
        // "Spawnable: " key.
        RegisterCollection();
    }

    /// <summary>
    /// The explicit Action casts give the six- and four-argument lambdas a concrete delegate type,
    /// so Register knows the parameter list to decode.
    /// </summary>
    public void LazyRegister() {
        Telegram.Register("AlgebraSyncSpawnLimit", pView,
            (int updatedSpawnLimit) => SyncSpawnLimitRPC(updatedSpawnLimit));
        Telegram.Register("AlgebraRequestMasterSpawn", pView,
            (System.Action<string, Vector3, bool, int, bool, int>)((string prefabName, Vector3 pos, bool equationSpawn, int generatorID, bool onLeft, int count) => SpawnRPC(prefabName, pos, equationSpawn, generatorID, onLeft, count)));
        Telegram.Register("EquationSpawn", pView,
            (System.Action<int, int, bool, int>)((int objectID, int generatorID, bool onLeft, int count) => EquationSpawnRPC(objectID, generatorID, onLeft, count)));
        Telegram.Register("AlgebraRequestMasterDestroy", pView,
            (int photonViewId, bool equationSpawned) => DestroyRPC(photonViewId, equationSpawned));
    }

    public void Spawn(GameObject objectToSpawn,Transform spawnPoint, bool equationSpawn, int generatorID, bool onLeft, int count)
    {        
        // The master instantiates locally; any other client can only ask the master, and when the
        // manager's host-only flag is set the request is dropped.
        if(PN:: PhotonNetwork.IsMasterClient)
        {
            StartCoroutine(SpawnRoutine(objectToSpawn.name, spawnPoint.position, equationSpawn, generatorID, onLeft, count));
        }
        else {
            if (!AlgebraScalesManager.instance.OnlyHostCanSpawnAndDestroy) {
                pView.SendTelegram("AlgebraRequestMasterSpawn", PN::RpcTarget.MasterClient, objectToSpawn.name, spawnPoint.position, equationSpawn, generatorID, onLeft, count);
            }
        }

        // This report line is written on the calling client even when the request was dropped or
        // later refused at the limit.
        LabReport.Instance?.AddWithTimeStamp($"Spawned in {objectToSpawn.name}");
    }
    public void SpawnRPC(string prefabName,Vector3 pos, bool equationSpawn,int generatorID, bool onLeft, int count)
    {
        StartCoroutine(SpawnRoutine(prefabName, pos, equationSpawn, generatorID, onLeft, count));
    }

    public void DestroyRPC(int photonViewId, bool equationSpawned)
    {
        DestroySpawned(PN::PhotonNetwork.GetPhotonView(photonViewId), equationSpawned);
    }

    IEnumerator SpawnRoutine(string objectToSpawnName,Vector3 spawnPoint, bool equationSpawn, int generatorID, bool onLeft, int count)
    {
        // Only ordinary spawns are capped; equation spawns are created even at or above
        // spawnLimit.
        if (!equationSpawn && spawnedCount >= spawnLimit)
        {
            yield break;
        }
        // The "Spawnable: " prefix must match the key used in RegisterCollection, or Photon cannot
        // find the prefab.
        GameObject tmp =PN::PhotonNetwork.Instantiate("Spawnable: "+objectToSpawnName, spawnPoint,
            Quaternion.Euler(0,0,0));
        tmp.GetComponent<XRUserTransformable>();
        if (equationSpawn)
        {
            tmp.GetComponent<AlgebraScaleObject>().equationSpawned = true;
            // AllBuffered makes players who join later also run EquationSpawnRPC and get the same
            // parenting and counter label.
            pView.SendTelegram("EquationSpawn",
                PN::RpcTarget.AllBuffered, tmp.GetComponent<PN::PhotonView>().ViewID, generatorID, onLeft, count);
        }
        onSpawn?.Invoke();
        // Sends the master's current count so other clients' SyncSpawnLimitRPC can fire their
        // matching events.
        pView.SendTelegram("AlgebraSyncSpawnLimit",
            PN::RpcTarget.Others, spawnedCount);
        if (spawnedCount == spawnLimit)
        {
            onReachLimit?.Invoke();
        }
        yield break;
    }
    public void EquationSpawnRPC(int objectID,int generatorID, bool onLeft, int count)
    {
        
        // Scans every AlgebraScaleObject for the given view ID; if none matches, the first one
        // found is used.
        var spawnedScale = FindObjectsByType<AlgebraScaleObject>(FindObjectsSortMode.None);
        var foundObject = spawnedScale[0];
        foreach(var spawnedObject in spawnedScale)
        {
            if(objectID == spawnedObject.GetComponent<PN::PhotonView>().ViewID)
            {
                foundObject = spawnedObject;
            }
        }
        foundObject.count = count;
        var rb =foundObject.GetBody;
        // Kinematic, gravity off and grabbing disabled keep the object where the generator places
        // it.
        rb.isKinematic = true;
        rb.useGravity = false;
        foundObject.GetComponent<Grabbable>().enabled = false;
        SelectionBubble.OnBubbleReady(foundObject.gameObject, (SelectionBubble bubble) =>
        {
            bubble.gameObject.SetActive(false);
        });
        
        // Same lookup as above for the generator: match by view ID, otherwise the first generator
        // found.
        var generators = FindObjectsByType<EquationGenerator>(FindObjectsSortMode.None);
        var generator = generators[0];
        foreach (var generatorObject in generators)
        {
            if (generatorID == generatorObject.GetComponent<PN::PhotonView>().ViewID)
            {
                generator = generatorObject;
            }
        }
        generator.spawnedObjects.Add(foundObject.gameObject);

        // onLeft picks which of the generator's spawn parents the object sits under.
        foundObject.transform.parent = generator.GetSpawnParent(onLeft);
        var counter = Instantiate(generator.countText, foundObject.transform);
        counter.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = $"x{foundObject.count}";
        var prefab = foundObject.gameObject;
        float scale;
        CreatorSpaceUtils.ScalePrefab(ref prefab, generator.leftSpawn);
        // Puts the label 0.15 along the object's up axis, 0.025 against its forward and 0.025
        // along its right, in world units.
        var offset = (foundObject.transform.position + (foundObject.transform.up * 0.15f)) - (foundObject.transform.forward * 0.025f) + (foundObject.transform.right * 0.025f);
        counter.transform.position = offset;
        scale = foundObject.transform.localScale.magnitude;
        // Since the counter is a child, dividing by the parent's scale magnitude keeps it about
        // the same world size; a unit scale has magnitude about 1.732, giving 0.1 / 1.732 ≈ 0.058
        // per axis.
        counter.transform.localScale = Vector3.one * (0.1f / scale);

    }
    /// <summary>
    /// Each DestroySpawned overload resolves a PhotonView, then the master destroys directly and
    /// others forward the view ID, subject to the host-only flag.
    /// </summary>
    public void DestroySpawned(XRUserTransformable obj)
    {
        PN.PhotonView otherPhotonView = obj.GetPhotonView;
        if (PN::PhotonNetwork.IsMasterClient)
        {
            DestroySpawned(otherPhotonView, false);
        }
        else
        {
            if (!AlgebraScalesManager.instance.OnlyHostCanSpawnAndDestroy) { 
            pView.SendTelegram("AlgebraRequestMasterDestroy", PN::RpcTarget.MasterClient, otherPhotonView.ViewID, false);
            }
        }
    }
    public void DestroySpawned(Collider col)
    {
        // Reads the view from the attached rigidbody's object, so a hit on a child collider still
        // finds it.
        if (!col.attachedRigidbody.TryGetComponent(out PN.PhotonView otherPhotonView))
        {
            Debug.LogError("No Photon View on object to destroy");
            return;
        }
        if (PN::PhotonNetwork.IsMasterClient)
        {
            DestroySpawned(otherPhotonView, false);
        }
        else
        {
            if (!AlgebraScalesManager.instance.OnlyHostCanSpawnAndDestroy) { 
            pView.SendTelegram("AlgebraRequestMasterDestroy", PN::RpcTarget.MasterClient, otherPhotonView.ViewID, false);
            }
        }
    }
    public void DestroySpawned(GameObject gameObject, bool equationSpawned)
    {
        if(!gameObject.TryGetComponent(out PN::PhotonView otherPhotonView))
        {
            Debug.Log("No photonview for " + gameObject);
            return;
        }
        if (PN::PhotonNetwork.IsMasterClient)
        {
            DestroySpawned(otherPhotonView, equationSpawned);
        }
        else
        {
            if (!AlgebraScalesManager.instance.OnlyHostCanSpawnAndDestroy) { 
            pView.SendTelegram("AlgebraRequestMasterDestroy", PN::RpcTarget.MasterClient, otherPhotonView.ViewID, equationSpawned);
            }
        }
    }

    /// <summary>
    /// The report line is written on any client, but only the master with a live view goes on to
    /// destroy.
    /// </summary>
    public void DestroySpawned(PN::PhotonView otherPhotonView,bool equationSpawned)
    {
        if (otherPhotonView != null)
        {
            LabReport.Instance?.AddWithTimeStamp($"Destroyed {otherPhotonView.gameObject.name}");
        }
        if (!PN::PhotonNetwork.IsMasterClient)
        {
            return;
        }
        if (otherPhotonView == null)
        {
            return;
        }

        StartCoroutine(DestroyRoutine(otherPhotonView, equationSpawned));

    }
    /// <summary>
    /// NaughtyAttributes shows this as an inspector button.
    /// </summary>
    [Button()]
    public void DestroyAllObjects()
    {
        if (!PN::PhotonNetwork.IsMasterClient)
        {
            return;
        }
        var spawnedObjects = FindObjectsByType<XRUserTransformable>(FindObjectsSortMode.None);
        foreach (var obj in spawnedObjects)
        {
            // Equation-spawned objects are kept, and each XRUserTransformable is expected to carry
            // an AlgebraScaleObject.
            if (!obj.GetComponent<AlgebraScaleObject>().equationSpawned)
            {
                DestroySpawned(obj.GetPhotonView, false);
            }
        }

        foreach(var scale in AlgebraScalesManager.instance.playgroundScales)
        {
            scale.ResetScale();
        }
        // The count is reset here, after the per-object destroys, and then broadcast once.
        spawnedCount = 0;
        onDestroySpawned?.Invoke();
        pView.SendTelegram("AlgebraSyncSpawnLimit",
            PN::RpcTarget.Others, spawnedCount);
    }
    IEnumerator DestroyRoutine(PN::PhotonView otherPhotonView, bool equationSpawn)
    {
        if (!otherPhotonView)
        {
            Debug.Log("No photon view");
            yield break;
        }
        if (!equationSpawn)
        {
            // Being exactly at the limit before a removal means this removal drops below it, so
            // onUnderLimit fires first.
            if (spawnedCount == spawnLimit)
            {
                onUnderLimit?.Invoke();
            }
            // For an ordinary object with the count at zero or below, the routine returns without
            // destroying anything.
            if (spawnedCount <= 0)
            {
                yield break;
            }
        }
        pView.SendTelegram("AlgebraSyncSpawnLimit",
            PN::RpcTarget.Others, spawnedCount);
        onDestroySpawned?.Invoke();
        // Destroying through PhotonNetwork removes the object on all clients.
        PN::PhotonNetwork.Destroy(otherPhotonView);
        yield break;
    }


    /// <summary>
    /// Only a change fires events: a higher count fires onSpawn and, on reaching spawnLimit,
    /// onReachLimit; a lower one fires onDestroySpawned and, if the old count was at the limit,
    /// onUnderLimit. For example, with limit 32, local 31 and incoming 32, both onSpawn and
    /// onReachLimit fire.
    /// </summary>
    void SyncSpawnLimitRPC(int updatedSpawnedCount)
    {
        if (updatedSpawnedCount > spawnedCount)
        {
            onSpawn?.Invoke();
            if (updatedSpawnedCount == spawnLimit)
            {
                onReachLimit?.Invoke();
            }
        }
        else if (updatedSpawnedCount < spawnedCount)
        {
            onDestroySpawned?.Invoke();
            if (spawnedCount == spawnLimit)
            {
                onUnderLimit?.Invoke();
            }
        }
        spawnedCount = updatedSpawnedCount;

    }

    private void RegisterCollection()
    {
        foreach (var collection in objectCollections)
        {
            foreach (GameObject obj in collection.collection.prefabs)
            {
                PN::PhotonNetwork.PrefabPool.RegisterPrefab("Spawnable: " + obj.name, obj);

            }
        }
    }

    /// <summary>
    /// Only the master acts; if the new player is itself master the view's ownership is requested,
    /// otherwise the count is sent to that one player.
    /// </summary>
    public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
    {
        if (!PN::PhotonNetwork.IsMasterClient)
        {
            return;
        }
        if (newPlayer.IsMasterClient)
        {
            pView.RequestOwnership();
            return;
        }
        pView.SendTelegram("AlgebraSyncSpawnLimit",
            newPlayer, spawnedCount);
    }

    public void OnPhotonSerializeView(PN::PhotonStream stream, PN::PhotonMessageInfo info)
    {
        // The writing side sends the count; readers route it through SyncSpawnLimitRPC so their
        // events fire as with a telegram.
        if (stream.IsWriting)
        {
            stream.SendNext(spawnedCount);
        }
        else
        {
            int serializedSpawnLimit = (int)stream.ReceiveNext();
            SyncSpawnLimitRPC(serializedSpawnLimit);
        }
    }

    /// <summary>
    /// Passing a negative increment lowers the count and fires the removal events instead.
    /// </summary>
    public void IncrementSpawnCount(int increment)
    {
        SyncSpawnLimitRPC(spawnedCount + increment);
    }
}
