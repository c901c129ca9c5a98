/*
 * Creates and recycles particle objects on every Photon client. CreateParticleNetworked broadcasts
 * "CreateParticle". If a client holds a queued inactive instance of that identity, its handler
 * reuses it. Otherwise the master client instantiates a networked object and broadcasts
 * "SetParticleProperties" with its view ID, so each client positions, initializes, activates and
 * counts it. ReturnParticleNetworked reverses this: each client queues the object by identity and
 * deactivates it. LazyRegister binds the three message names to their handlers, and Awake
 * registers each database prefab under its identity name for PhotonNetwork.Instantiate.
 */
using UnityEngine;
using Photon.Pun;
using System;
using TelegramSystem;
using System.Collections.Generic;
using NaughtyAttributes;
using System.Linq;

public class PhysicsParticleFactory : MonoBehaviourPun, ILazyTelegram
{
    public PhysicsParticleDatabase particleDatabase;

    [SerializeField] private Transform poolParent;
    /// <summary>
    /// Cap on the per-client active count; creation requests beyond it are refused.
    /// </summary>
    [SerializeField] private int maxTotalParticles = 300;

    /// <summary>
    /// Per-identity queues of deactivated instances waiting for reuse.
    /// </summary>
    private Dictionary<ParticleIdentity, Queue<GameObject>> particlePools
        = new Dictionary<ParticleIdentity, Queue<GameObject>>();
    /// <summary>
    /// Incremented in SetParticleProperties and decremented in ReturnParticle, separately on each
    /// client.
    /// </summary>
    private int totalActiveParticles;

    /// <summary>
    /// Passes the new particle and the caller's spawnRequestID so a requester can match the result
    /// to its request.
    /// </summary>
    public event Action<PhysicsParticle, int> OnParticleCreated;
    /// <summary>
    /// Most recently activated instance. It is set to null when a creation is refused at the limit.
    /// </summary>
    private GameObject cachedCreatedParticle;

    /// <summary>
    /// Identities created in the current cycle, read by GetValidRandomParticle to avoid repeats.
    /// </summary>
    private HashSet<ParticleIdentity> spawnedParticles = new HashSet<ParticleIdentity>();

    [Button("Test Spawn Particle")]
    private void TestSpawn()
    {
        CreateParticleNetworked
            (particleDatabase.GetParticleByID(ParticleIdentity.Up_Quark).particleID, poolParent.position, 0);
    }
    private void Awake()
    {
        var particles = particleDatabase.GetAllParticles();
        foreach (var p in particles)
        {
            // The key is the identity's ToString, which must match the name passed to
            // PhotonNetwork.Instantiate in CreateParticle.
            PhotonNetwork.PrefabPool.RegisterPrefab(p.particleID.ToString(), p.prefab);
        }
    }

    #region Particle Creation
    public void CreateParticleNetworked(ParticleIdentity particleID, Vector3 position, int spawnRequestID)
    {
        // AllBuffered runs the handler on the sender too and replays it for clients that join
        // later.
        photonView.SendTelegram("CreateParticle", RpcTarget.AllBuffered, particleID, position, spawnRequestID);
    }

    private void CreateParticle(ParticleIdentity particleID, Vector3 position, int spawnRequestID)
    {
        // The identity is recorded before the limit check, so refused requests still count toward
        // the cycle. The set clears once its size reaches the database entry count.
        spawnedParticles.Add(particleID);
        if(spawnedParticles.Count >= particleDatabase.GetAllParticles().Count)
        {
            spawnedParticles.Clear();
        }

        if (totalActiveParticles >= maxTotalParticles)
        {
            Debug.LogError("Cannot create particle: Global particle limit reached.");
            cachedCreatedParticle = null;
            return;
        }

        if (!particlePools.ContainsKey(particleID))
        {
            particlePools[particleID] = new Queue<GameObject>();
        }

        var pool = particlePools[particleID];
        GameObject particle = null;

        // Pooled path: each client dequeues its own local instance and sets it up without any
        // further message.
        if (pool.Count > 0)
        {
            particle = pool.Dequeue();
            SetParticleProperties(particleID, particle, position, spawnRequestID);
        }
        else
        {
            PhysicsParticleData data = particleDatabase.GetParticleByID(particleID);

            // Non-master clients create nothing here. They receive the master's new object through
            // the SetParticleProperties message.
            if (data != null && PhotonNetwork.IsMasterClient)
            {
                GameObject particleObject = PhotonNetwork.Instantiate(data.particleID.ToString(), position, Quaternion.identity);
                SetParticlePropertiesNetworked(particleID, particleObject.GetPhotonView().ViewID, position, spawnRequestID);
            }

        }
    }

    private void SetParticlePropertiesNetworked(ParticleIdentity particleID, int particleInstancePhotonView, Vector3 position, int spawnRequestID)
    {
        photonView.SendTelegram("SetParticleProperties", RpcTarget.AllBuffered, particleID, particleInstancePhotonView, position, spawnRequestID);
    }

    /// <summary>
    /// Overload bound to the message. It resolves the view ID to the local object and then shares
    /// the setup path with pooled reuse.
    /// </summary>
    private void SetParticleProperties(ParticleIdentity particleID, int viewID, Vector3 position, int spawnRequestID)
    {
        GameObject particleInstance = PhotonView.Find(viewID).gameObject;
        SetParticleProperties(particleID, particleInstance, position, spawnRequestID);
    }

    private void SetParticleProperties(ParticleIdentity particleID, GameObject particleInstance, Vector3 position, int spawnRequestID)
    {
        if (particleInstance != null)
        {
            particleInstance.transform.position = position;

            PhysicsParticle physicsParticle = particleInstance.GetComponent<PhysicsParticle>();

            if (physicsParticle != null)
            {
                PhysicsParticleData data = particleDatabase.GetParticleByID(particleID);
                // Initialize applies data only on an instance's first setup.
                physicsParticle.Initialize(data);
            }

            totalActiveParticles++;

            cachedCreatedParticle = particleInstance;
            particleInstance.SetActive(true);

            // The event fires even without a PhysicsParticle component, passing null in that case.
            OnParticleCreated?.Invoke(particleInstance.GetComponent<PhysicsParticle>(), spawnRequestID);
        }
        else
        {
            Debug.LogError("Particle instance null!! Skipping Initialization.");
        }
    }

    public void ReturnParticleNetworked(int particleViewID)
    {
        photonView.SendTelegram("ReturnParticle", RpcTarget.AllBuffered, particleViewID);
    }

    /// <summary>
    /// Each client looks up the object by view ID, queues it under the identity from its data and
    /// deactivates it, so the object stays in the scene for reuse.
    /// </summary>
    private void ReturnParticle(int particleViewID)
    {
        PhysicsParticle particle = PhotonView.Find(particleViewID).GetComponent<PhysicsParticle>();
        var particleGo = particle.gameObject;
        if (particle != null)
        {
            ParticleIdentity identity = particle.GetParticleID;

            if (!particlePools.ContainsKey(identity))
            {
                particlePools[identity] = new Queue<GameObject>();
            }

            particlePools[identity].Enqueue(particleGo);

            particleGo.SetActive(false);

            totalActiveParticles--;
        }
    }

    /// <summary>
    /// Picks an identity not yet used in this cycle and requests it with request ID 0.
    /// </summary>
    public void CreateParticleWithUniqueCycle(Vector3 position)
    {
        ParticleIdentity identity = GetValidRandomParticle();
        CreateParticleNetworked(identity, position, 0);
    }

    private ParticleIdentity GetValidRandomParticle()
    {
        // These identities are never picked here.
        HashSet<ParticleIdentity> excludedIDs = new HashSet<ParticleIdentity>
        {
            ParticleIdentity.Neutron,
            ParticleIdentity.Proton,
            ParticleIdentity.UnstableParticle
        };

        // Example: with 10 entries, 3 excluded and 2 already in spawnedParticles, 5 candidates
        // remain.
        var validParticles = particleDatabase.GetAllParticles()
            .Where(p => !spawnedParticles.Contains(p.particleID) && !excludedIDs.Contains(p.particleID))
            .ToList();

        // Once every non-excluded identity has been used, the cycle restarts from all non-excluded
        // entries.
        if (validParticles.Count == 0)
        {
            spawnedParticles.Clear();
            validParticles = particleDatabase.GetAllParticles()
                .Where(p => !excludedIDs.Contains(p.particleID))
                .ToList();
        }

        // The integer Random.Range excludes its upper bound, giving an index from 0 to Count-1.
        PhysicsParticleData selectedParticle = validParticles[UnityEngine.Random.Range(0, validParticles.Count)];
        return selectedParticle.particleID;
    }

    #endregion

    #region Getters
    public int GetActiveParticleCount()
    {
        return totalActiveParticles;
    }

    public GameObject GetLatestCreatedParticle()
    {
        return cachedCreatedParticle;
    }
    #endregion

    private void LazyRegisterParticleToPrefabPool(PhysicsParticleData particleData)
    {
        string[] resourceCacheKeys = PhotonNetwork.PrefabPool.GetResourceCache().Keys.ToArray();
        foreach (string s in resourceCacheKeys)
        {
            if (s.Equals(particleData.particleID.ToString()))
            {
                return;
            }
        }
        PhotonNetwork.PrefabPool.RegisterPrefab(particleData.particleID.ToString(), particleData.prefab);
    }

    /// <summary>
    /// The registered names must match the strings passed to SendTelegram in this class.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("CreateParticle", photonView, new Action<ParticleIdentity, Vector3, int>(CreateParticle));
        Telegram.Register("ReturnParticle", photonView, new Action<int>(ReturnParticle));
        Telegram.Register("SetParticleProperties", photonView, new Action<ParticleIdentity, int, Vector3, int>(SetParticleProperties));
    }
}
