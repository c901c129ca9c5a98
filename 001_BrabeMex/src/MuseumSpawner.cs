/*
 * When a tagged object leaves the trigger, only the client that owns it acts. That client records
 * the object, raises OnObjectSpawned, waits spawnDelay, instantiates a replacement of
 * objectToSpawn at spawnTransform, and then tells other clients, buffered, to record the taken
 * object by its view ID. Each client keeps spawnedObjects and spawnedObjectGrabbables as parallel
 * lists. Clearing is sent to all clients: each one forces hands off its grabbables, but only the
 * master client destroys the objects. Start must run before the trigger fires or any telegram
 * arrives, because the lists are created there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;

/// <summary>
/// Respawns the stand's object when a tagged object leaves the trigger, and keeps a list of the
/// objects taken from the stand so they can be cleared later.
/// </summary>
public class MuseumSpawner : MonoBehaviourPun, ILazyTelegram
{
    /// <summary>
    /// On the owner this is raised before the replacement exists, because instantiation waits
    /// spawnDelay.
    /// </summary>
    public delegate void OnObjectSpawnedDelegate ();
    public OnObjectSpawnedDelegate OnObjectSpawned;

    [SerializeField]
    private string desiredSpawnObjectTag;
    [SerializeField]
    private float spawnDelay = 1f;
    [SerializeField]
    private Transform spawnTransform;
    [SerializeField]
    private GameObject objectToSpawn;

    WaitForSeconds spawnWaitForSeconds;

    [SerializeField]
    private TriggerDelegateObject trigger;

    List<GameObject> spawnedObjects;
    List<Autohand.Grabbable> spawnedObjectGrabbables;

    void Start ()
    {
        spawnedObjects = new List<GameObject> ();
        spawnedObjectGrabbables = new List<Autohand.Grabbable> ();

        // Registers the prefab under its own name, the same name later passed to
        // PhotonNetwork.Instantiate.
        PhotonNetwork.PrefabPool.RegisterPrefab (objectToSpawn.name, objectToSpawn);

        trigger.OnTriggerExitEvent += OnObjectExit;

        spawnWaitForSeconds = new WaitForSeconds (spawnDelay);
    }

    /// <summary>
    /// The leaving collider must have an attached Rigidbody. The Contains check keeps an object
    /// carried back in and out again from spawning a second replacement.
    /// </summary>
    void OnObjectExit (Collider other)
    {
        var otherGameObject = other.attachedRigidbody.gameObject;

        if (otherGameObject.IsTaggedAs (desiredSpawnObjectTag) &&
            !spawnedObjects.Contains (otherGameObject))
        {
            var photonView = otherGameObject.GetPhotonView ();
            Debug.LogError ("SPAWN");
            if (photonView.IsMine)
            {
                spawnedObjects.Add (otherGameObject);
                spawnedObjectGrabbables.Add (otherGameObject.GetComponent<Autohand.Grabbable> ());
                OnObjectSpawned?.Invoke ();
                StartCoroutine (SpawnObjectCoroutine (photonView.ViewID));
            }
        }
    }

    IEnumerator SpawnObjectCoroutine (int takenViewID)
    {
        yield return spawnWaitForSeconds;
        PhotonNetwork.Instantiate (
            objectToSpawn.name,
            spawnTransform.position,
            spawnTransform.rotation
        );

        SetSpawnedObjectNetworked (takenViewID);
    }

    /// <summary>
    /// Sends the taken object's view ID, not the replacement's. OthersBuffered excludes the sender,
    /// which has already recorded the object itself.
    /// </summary>
    void SetSpawnedObjectNetworked (int viewID)
    {
        photonView.SendTelegram (
            "SetSpawnedObject",
            RpcTarget.OthersBuffered,
            viewID
        );
    }

    void SetSpawnedObject (int viewID)
    {
        var go = PhotonView.Find (viewID).gameObject;
        spawnedObjects.Add (go);
        spawnedObjectGrabbables.Add (go.GetComponent<Autohand.Grabbable> ());
        OnObjectSpawned?.Invoke ();
    }

    public void DestroyAllObjectsOfThisTypeNetworked ()
    {
        photonView.SendTelegram (
            "DestroyAllObjects",
            RpcTarget.All
        );
    }

    /// <summary>
    /// Does nothing when no grabbables are recorded. Held objects are released first; the master
    /// then destroys everything one frame later, skipping entries Unity already reports as
    /// destroyed.
    /// </summary>
    private void DestroyAllObjectsOfThisType ()
    {
        if (spawnedObjectGrabbables.Count > 0)
        {
            foreach (var obj in spawnedObjectGrabbables)
            {
                if (obj.IsHeld ())
                {
                    obj.ForceHandsRelease ();
                }
            }
            spawnedObjectGrabbables.Clear ();
            if (PhotonNetwork.IsMasterClient)
            {
                StartCoroutine (DestroyObjsCoroutine ());
            }
            else
            {
                spawnedObjects.Clear ();
            }
        }
    }

    IEnumerator DestroyObjsCoroutine ()
    {
        yield return new WaitForEndOfFrame ();
        foreach (var obj in spawnedObjects)
        {
            if (obj)
            {
                PhotonNetwork.Destroy (obj);
            }
        }
        spawnedObjects.Clear ();
    }

    /// <summary>
    /// These names must match the strings in SetSpawnedObjectNetworked and
    /// DestroyAllObjectsOfThisTypeNetworked.
    /// </summary>
    public void LazyRegister ()
    {
        Telegram.Register ("SetSpawnedObject", photonView, (Action<int>)SetSpawnedObject);
        Telegram.Register ("DestroyAllObjects", photonView, (Action)DestroyAllObjectsOfThisType);
    }
}
