/*
 * Spawns replacement up and down quarks when a tracked quark leaves this object's trigger. Start
 * initializes child particles from their override data, records their view IDs, takes the database
 * from them, and sets up counters, rules and prefab registrations. OnTriggerExit, on every client,
 * counts each tracked particle's first exit. After one second the master client then instantiates
 * a networked copy at the matching spawn transform. A buffered message then has every client
 * track, shrink, initialize and freeze the new copy, so copies trigger spawns too. Each prefab
 * name is capped at 20 spawns.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class QuarkSpawner : MonoBehaviourPun, ILazyTelegram
{
    [Header("Prefabs")]
    [SerializeField] protected GameObject upQuarkPrefab;
    [SerializeField] protected GameObject downQuarkPrefab;

    /// <summary>
    /// Maps an identity to a name that serves as both the counter key and the Photon prefab name,
    /// plus the action that bumps that counter.
    /// </summary>
    private Dictionary<SpawnRuleKey, (string prefabName, System.Action onSpawn)> spawnRules;
    private Dictionary<string, int> spawnCounts = new Dictionary<string, int>();
    private int spawnLimitPerParticle = 20;

    /// <summary>
    /// Particles whose exit was already handled; a particle is handled at most once.
    /// </summary>
    private List<PhysicsParticle> blacklistObjects;
    /// <summary>
    /// View IDs of particles this spawner tracks; exits by any other particle are ignored.
    /// </summary>
    private List<int> spawnedPhotonViews;

    [SerializeField] private Transform upQuarkSpawnTransform;
    [SerializeField] private Transform downQuarkSpawnTransform;

    private PhysicsParticleDatabase particleDatabase;

    private void Start()
    {
        spawnedPhotonViews = new List<int>();
        PhysicsParticle[] particles = GetComponentsInChildren<PhysicsParticle>();
        foreach (PhysicsParticle particle in particles)
        {
            particle.InitOverrideParticle();
            spawnedPhotonViews.Add(particle.gameObject.GetPhotonView().ViewID);

            // The database comes from the last child processed, and stays null if there are no
            // children.
            particleDatabase = particle.particleDatabase;
        }

        InitializeSpawnCounts();
        InitializeSpawnRules();
        RegisterPrefabs();
        blacklistObjects = new List<PhysicsParticle>();
    }

    private void InitializeSpawnCounts()
    {
        // Initialize spawn counts for particles
        spawnCounts["UpQuark"] = 0;
        spawnCounts["DownQuark"] = 0;
    }

    private void InitializeSpawnRules()
    {
        // Define spawn rules for quarks
        spawnRules = new Dictionary<SpawnRuleKey, (string, System.Action)>
        {
            { new SpawnRuleKey(ParticleIdentity.Up_Quark), ("UpQuark", () => spawnCounts["UpQuark"]++) },
            { new SpawnRuleKey(ParticleIdentity.Down_Quark), ("DownQuark", () => spawnCounts["DownQuark"]++) },
        };
    }

    private void RegisterPrefabs()
    {
        // Register quark prefabs
        Dictionary<string, GameObject> quarkPrefabs = new Dictionary<string, GameObject>
        {
            { "UpQuark", upQuarkPrefab },
            { "DownQuark", downQuarkPrefab }
        };

        foreach (var prefab in quarkPrefabs)
        {
            // The keys "UpQuark" and "DownQuark" are the names SpawnCoroutine passes to
            // PhotonNetwork.Instantiate.
            PhotonNetwork.PrefabPool.RegisterPrefab(prefab.Key, prefab.Value);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Colliders without an attached Rigidbody yield null and are ignored.
        var particle = other.attachedRigidbody?.GetComponent<PhysicsParticle>();
        if (particle == null || blacklistObjects.Contains(particle))
        {
            return;
        }
        if(!spawnedPhotonViews.Contains(particle.gameObject.GetPhotonView().ViewID))
        {
            return;
        }

        // The particle is blacklisted before the rule lookup, so tracked particles without a rule
        // are also handled only once.
        blacklistObjects.Add(particle);

        var key = new SpawnRuleKey(particle.GetParticleID);
        if (spawnRules.TryGetValue(key, out var rule))
        {
            // Counters rise on every client, which keeps the limit consistent across clients.
            // Example: the 20th counted exit spawns, the 21st does not.
            if (spawnCounts[rule.prefabName] < spawnLimitPerParticle)
            {
                rule.onSpawn();

                // Only the master instantiates, so each counted exit creates a single networked
                // object.
                if (PhotonNetwork.IsMasterClient)
                {
                    switch (key.ParticleIdentity)
                    {
                        case ParticleIdentity.Up_Quark:
                            StartCoroutine(SpawnCoroutine
                                (rule.prefabName, upQuarkSpawnTransform.position, upQuarkSpawnTransform.rotation, key.ParticleIdentity));
                            break;
                        case ParticleIdentity.Down_Quark:
                            StartCoroutine(SpawnCoroutine
                                (rule.prefabName, downQuarkSpawnTransform.position, downQuarkSpawnTransform.rotation, key.ParticleIdentity));
                            break;
                    }
                }
            }
        }
    }

    private IEnumerator SpawnCoroutine(string prefabName, Vector3 setSpawnPos, Quaternion setSpawnRot,
        ParticleIdentity identity)
    {
        // Waits one second before instantiating.
        yield return new WaitForSeconds(1f);
        int viewID = PhotonNetwork.Instantiate
                (prefabName, setSpawnPos, setSpawnRot).gameObject.GetPhotonView().ViewID;
        SetSpawnedParticlePropertiesNetworked(identity, viewID);
    }

    private void SetSpawnedParticlePropertiesNetworked(ParticleIdentity identity, int pViewID)
    {
        // Sent to All with buffering, so a player who joins later also runs this setup for
        // earlier spawns.
        photonView.SendTelegram("SetSpawnedParticleProperties", RpcTarget.AllBuffered, identity, pViewID);
    }

    private void SetSpawnedParticleProperties(ParticleIdentity identity, int pViewID)
    {
        spawnedPhotonViews.Add(pViewID);

        var particle = PhotonView.Find(pViewID).GetComponent<PhysicsParticle>();
        // Multiplies the current scale, so a prefab at scale 1 becomes 0.8.
        particle.transform.localScale *= 0.8f;
        particle.particleDataOverride = true;
        particle.particleDatabase = particleDatabase;
        particle.particleIDOverride = identity;
        // Applies the identity through the override path; Initialize takes effect only on the
        // first call.
        particle.InitOverrideParticle();
        
        var rb = particle.GetComponent<Rigidbody>();
        if(rb != null)
        {
            // Kinematic, so physics does not move the spawned quark.
            rb.isKinematic = true;
        }
    }

    public void LazyRegister()
    {
        Telegram.Register("SetSpawnedParticleProperties", base.photonView, 
            new System.Action<ParticleIdentity, int>(SetSpawnedParticleProperties));
    }

    /// <summary>
    /// Default struct equality compares the ParticleIdentity field, so keys built from the same
    /// identity match in the dictionary.
    /// </summary>
    private struct SpawnRuleKey
    {
        public ParticleIdentity ParticleIdentity;

        public SpawnRuleKey(ParticleIdentity particleIdentity)
        {
            ParticleIdentity = particleIdentity;
        }
    }
}
