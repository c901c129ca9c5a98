/*
 * Spawns briefcase items over Photon and keeps, on each client, a list of the colliders of items
 * in the briefcase so they can be switched on or off together. Awake fills that list from the
 * colliders under itemsParent. SpawnCoroutine instantiates a prefab and broadcasts its view ID so
 * that every client reparents the object and adds its colliders. RemoveObjCollidersFromBriefcase
 * takes an object's colliders back out, and LazyRegister links the telegram names to their local
 * handlers.
 */
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelegramSystem;
using UMA;
using UnityEngine;
using VXR.Hardware;

public class MobileBriefcaseSpawner : MonoBehaviourPun, ILazyTelegram
{
    protected virtual void Awake()
    {
        blacklistObjects = new List<BriefcaseObject>();
        itemCollidersInBriefcase = new List<Collider>();
        foreach(Collider collider in itemsParent.GetComponentsInChildren<Collider>())
        {
            itemCollidersInBriefcase.Add(collider);
        }
        // Exit events from the trigger go to CheckForTriggerExitObj, which is virtual and empty in
        // this class.
        trigger.OnTriggerExitEvent += CheckForTriggerExitObj;
    }

    protected virtual void CheckForTriggerExitObj(Collider other) {}
     
    protected IEnumerator SpawnCoroutine(string prefabName, Transform parent)
    {
        // The flag stays true through the one-second wait until the spawn and its telegrams have
        // been sent.
        isSpawnCoroutineRunning = true;
        yield return new WaitForSeconds(1);
        // Only the client running this coroutine instantiates the prefab. Other clients find the
        // object through the view ID broadcast on the next line.
        int viewId = PhotonNetwork.Instantiate(prefabName, parent.position, parent.rotation).GetPhotonView().ViewID;
        SetCurrentSpawnedObjectNetworked(viewId);
        // These two prefab names get an extra broadcast after the object has been registered.
        if(prefabName == "FingerprintCard")
        {
            SetFingerprintCardNumberNetworked();
        }
        if (prefabName == "ForensicsEvidenceMarker"){
            SetMarkerMeshNetworked();
        }
        isSpawnCoroutineRunning = false;
    }

    public virtual void SetItemsActive(bool active)
    {
        itemsParent.SetActive(active);
    }

    protected void RemoveObjCollidersFromBriefcase(GameObject objToRemove)
    {
        List<Collider> objColliders = objToRemove.GetComponentsInChildren<Collider>().ToList();
        List<Collider> collidersToRemove = new List<Collider>();
        if(objToRemove.GetComponent<Collider>() != null)
        {
            objColliders.Add(objToRemove.GetComponent<Collider>());
        }
        // Matches are collected first and removed afterwards, because removing from
        // itemCollidersInBriefcase inside a foreach over it would throw.
        for(int i = 0; i < objColliders.Count; i++)
        {
            foreach(Collider collider in itemCollidersInBriefcase)
            {
                if(collider == objColliders[i])
                {
                    collidersToRemove.Add(collider);
                }
            }
        }
        foreach(Collider collider in collidersToRemove)
        {
            itemCollidersInBriefcase.Remove(collider);
        }
    }

    //propagate most recent spawned object to every client for collider detection and item collider enabling/disabling
    protected void SetCurrentSpawnedObjectNetworked(int viewID)
    {
        photonView.SendTelegram("SetCurrentSpawnedBriefcaseObject", RpcTarget.All, viewID);
    }

    protected void SetCurrentSpawnedObject(int viewID)
    {
        // The handler looks up the object by view ID on each client. Reparenting it and adding its
        // colliders lets later SetItemCollidersActive calls toggle it along with the original
        // items.
        mostRecentSpawnedObject = PhotonView.Find(viewID).gameObject;
        mostRecentSpawnedObject.transform.parent = parentForSpawnedObject;
        foreach (Collider col in mostRecentSpawnedObject.GetComponentsInChildren<Collider>())
        {
            itemCollidersInBriefcase.Add(col);
        }
        if (mostRecentSpawnedObject.GetComponent<Collider>() != null)
        {
            itemCollidersInBriefcase.Add(mostRecentSpawnedObject.GetComponent<Collider>());
        }
    }


    public void SetItemCollidersActiveNetworked(bool active)
    {
        photonView.SendTelegram("SetItemCollidersActive", RpcTarget.All, active);
    }


    /// <summary>
    /// This covers every collider now in the list, whether added in Awake or when an object was
    /// spawned.
    /// </summary>
    protected void SetItemCollidersActive(bool active)
    {
        foreach (Collider col in itemCollidersInBriefcase)
        {
            col.enabled = active;
        }
    }

    protected void SetMarkerMeshNetworked()
    {
        photonView.SendTelegram("SetMarkerMesh", RpcTarget.All);
    }

    protected void SetFingerprintCardNumberNetworked()
    {
        photonView.SendTelegram("SetFingerprintCardNumber", RpcTarget.All);
    }

    public virtual void LazyRegister()
    {
        Telegram.Register("SetCurrentSpawnedBriefcaseObject", photonView, new Action<int>(SetCurrentSpawnedObject));
        Telegram.Register("SetItemCollidersActive", photonView, new Action<bool>(SetItemCollidersActive));
    }
    
    [SerializeField] protected GameObject itemsParent;
    [SerializeField] protected TriggerDelegateObject trigger;
    protected List<BriefcaseObject> blacklistObjects;
    protected List<Collider> itemCollidersInBriefcase;
    protected Transform parentForSpawnedObject;
    protected GameObject mostRecentSpawnedObject;
    public bool isSetAsActiveSpawner { get; set; }
    protected bool isSpawnCoroutineRunning;
}
