/*
 * Respawns networked balls and planets. When a rigidbody tagged Ball leaves this trigger for the
 * first time, the object's own tag picks a prefab name and a spawn parent. One second later the
 * master client instantiates that prefab at the parent's pose. The new object's view ID then goes
 * out as a SetSpawnParent telegram to RpcTarget.All, and each receiver parents the object under
 * the spawn parent that matches its tag. Start registers every prefab name in the pool that
 * Instantiate looks up, and LazyRegister binds the telegram name to SetParent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;

public class BasketballSpawner : MonoBehaviourPun, ILazyTelegram
{
    /// <summary>
    /// Every ball that has already caused a respawn. Entries are never removed, so each ball object
    /// can cause at most one spawn from this spawner.
    /// </summary>
    private List<GameObject> blacklistObjects = new();

    [Header("Prefabs")]
    [SerializeField]
    protected GameObject basketBallPrefab;

    [SerializeField]
    protected GameObject mercuryPrefab;

    [SerializeField]
    protected GameObject venusPrefab;

    [SerializeField]
    protected GameObject earthPrefab;

    [SerializeField]
    protected GameObject marsPrefab;

    [SerializeField]
    protected GameObject jupiterPrefab;

    [SerializeField]
    protected GameObject saturnPrefab;

    [SerializeField]
    protected GameObject uranusPrefab;

    [SerializeField]
    protected GameObject neptunePrefab;

    [Header("Spawn Parents")]
    [SerializeField]
    protected Transform basketBallSpawnParent;

    [SerializeField]
    protected Transform mercurySpawnParent;

    [SerializeField]
    protected Transform venusSpawnParent;

    [SerializeField]
    protected Transform earthSpawnParent;

    [SerializeField]
    protected Transform marsSpawnParent;

    [SerializeField]
    protected Transform jupiterSpawnParent;

    [SerializeField]
    protected Transform saturnSpawnParent;

    [SerializeField]
    protected Transform uranusSpawnParent;

    [SerializeField]
    protected Transform neptuneSpawnParent;

    /// <summary>
    /// Scratch value rewritten on each exit. The chosen parent is passed to the coroutine as an
    /// argument, so a later exit that overwrites this field does not change a spawn already
    /// waiting.
    /// </summary>
    private Transform setSpawnParent;

    private void Start()
    {
        // These names must match the strings passed to PhotonNetwork.Instantiate in
        // SpawnCoroutine, which looks the prefab up in this pool.
        PhotonNetwork.PrefabPool.RegisterPrefab("Basketball", basketBallPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("Mercury", mercuryPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("Venus", venusPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("Earth", earthPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("Mars", marsPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("Jupiter", jupiterPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("Saturn", saturnPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("Uranus", uranusPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("Neptune", neptunePrefab);
    }

    private void OnTriggerExit(Collider other)
    {
        // Tags are read from the rigidbody's GameObject rather than the collider, so a ball built
        // from several child colliders counts as one object.
        if (other.attachedRigidbody.gameObject.IsTaggedAs("Ball"))
        {
            var entered = other.attachedRigidbody.gameObject;
            setSpawnParent = transform;
            string prefabName = "";
            bool shouldSpawn = false;
            // A ball tagged Ball but carrying none of the nine tags below is still added here with
            // shouldSpawn left false, so it never spawns anything later either.
            if (!blacklistObjects.Contains(entered))
            {
                blacklistObjects.Add(entered);

                if (entered.IsTaggedAs("Basketball"))
                {
                    prefabName = "Basketball";
                    setSpawnParent = basketBallSpawnParent;
                    shouldSpawn = true;
                }
                else if (entered.IsTaggedAs("Mercury"))
                {
                    prefabName = "Mercury";
                    setSpawnParent = mercurySpawnParent;
                    shouldSpawn = true;
                }
                else if (entered.IsTaggedAs("Venus"))
                {
                    prefabName = "Venus";
                    setSpawnParent = venusSpawnParent;
                    shouldSpawn = true;
                }
                else if (entered.IsTaggedAs("Earth"))
                {
                    prefabName = "Earth";
                    setSpawnParent = earthSpawnParent;
                    shouldSpawn = true;
                }
                else if (entered.IsTaggedAs("Mars"))
                {
                    prefabName = "Mars";
                    setSpawnParent = marsSpawnParent;
                    shouldSpawn = true;
                }
                else if (entered.IsTaggedAs("Jupiter"))
                {
                    prefabName = "Jupiter";
                    setSpawnParent = jupiterSpawnParent;
                    shouldSpawn = true;
                }
                else if (entered.IsTaggedAs("Saturn"))
                {
                    prefabName = "Saturn";
                    setSpawnParent = saturnSpawnParent;
                    shouldSpawn = true;
                }
                else if (entered.IsTaggedAs("Uranus"))
                {
                    prefabName = "Uranus";
                    setSpawnParent = uranusSpawnParent;
                    shouldSpawn = true;
                }
                else if (entered.IsTaggedAs("Neptune"))
                {
                    prefabName = "Neptune";
                    setSpawnParent = neptuneSpawnParent;
                    shouldSpawn = true;
                }

                // Every client sees the trigger, but only the master spawns, so each exit yields
                // one networked copy.
                if (shouldSpawn && PhotonNetwork.IsMasterClient)
                {
                    StartCoroutine(SpawnCoroutine(prefabName, setSpawnParent));
                }
            }
        }
    }

    private IEnumerator SpawnCoroutine(string prefabName, Transform parent)
    {
        // Example: a ball that leaves at time t reappears at its spawn parent's position and
        // rotation at t + 1 second.
        yield return new WaitForSeconds(1);
        var networkedSpawnedObject = PhotonNetwork.Instantiate(prefabName, parent.position, parent.rotation);
        var spawnedViewID = networkedSpawnedObject.GetPhotonView().ViewID;
        SetParentNetworked(spawnedViewID);
    }

    private void SetParentNetworked(int viewID)
    {
        photonView.SendTelegram("SetSpawnParent", RpcTarget.All, viewID);
    }

    /// <summary>
    /// Each client picks the parent from the spawned object's own tag, so the result does not
    /// depend on which exits this client's trigger saw.
    /// </summary>
    private void SetParent(int viewID)
    {
        var spawned = PhotonView.Find(viewID).gameObject;
        spawned.transform.parent = SpawnParentFor(spawned);
    }

    private Transform SpawnParentFor(GameObject spawned)
    {
        if (spawned.IsTaggedAs("Basketball")) return basketBallSpawnParent;
        if (spawned.IsTaggedAs("Mercury")) return mercurySpawnParent;
        if (spawned.IsTaggedAs("Venus")) return venusSpawnParent;
        if (spawned.IsTaggedAs("Earth")) return earthSpawnParent;
        if (spawned.IsTaggedAs("Mars")) return marsSpawnParent;
        if (spawned.IsTaggedAs("Jupiter")) return jupiterSpawnParent;
        if (spawned.IsTaggedAs("Saturn")) return saturnSpawnParent;
        if (spawned.IsTaggedAs("Uranus")) return uranusSpawnParent;
        if (spawned.IsTaggedAs("Neptune")) return neptuneSpawnParent;
        // Objects with none of the nine tags are parented under this spawner's own transform.
        return transform;
    }

    public void LazyRegister()
    {
        // This string must equal the one sent in SetParentNetworked, or the broadcast has no
        // handler.
        Telegram.Register("SetSpawnParent", photonView, (Action<int>)SetParent);
    }
}
