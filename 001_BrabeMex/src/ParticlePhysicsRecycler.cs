/*
 * Breaks a proton or neutron back into quarks. When the owner's CompositeParticle enters the
 * trigger while the recycler is idle, the owner sends ValidParticleEnter to all clients. Each
 * client then moves the particle along a chute for 5 s and spins two blades for 7 s. At 5 s the
 * master returns the consumed particle to the factory. At 7 s the master spawns three quarks half
 * a second apart, each tagged with a random request ID, and once all three creation callbacks
 * arrive it sends a buffered telegram so every client shrinks, pushes and decorates them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

using BrabeMex.Misc;

public class ParticlePhysicsRecycler : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField]
    private GameObject frontBlade;
    [SerializeField]
    private GameObject rearBlade;

    [SerializeField]
    private ParticleSystem crushParticles;

    [SerializeField]
    private Transform outParticleSpawnTransform;
    [SerializeField]
    private Transform inParticleStartTransform;
    [SerializeField]
    private Transform inParticleEndTransform;

    [SerializeField]
    private TriggerDelegateObject particleTrigger;
    [SerializeField]
    private PhysicsParticleFactory factory;

    [SerializeField]
    private ExtraParticleAttributes particleAttributes;

    /// <summary>
    /// Longer than the 5 s chute move, so the particle is returned before any quark spawns.
    /// </summary>
    readonly int bladesTurnAnimDuration = 7; //secs
    /// <summary>
    /// Degrees added to each blade over the animation.
    /// </summary>
    readonly int bladesRotateAdd = 3060;

    /// <summary>
    /// Set on every client in InsertValidParticle and cleared in FinishCrushing; while it is set,
    /// new inserts are refused.
    /// </summary>
    private bool isRecycling;

    [SerializeField]
    private AudioSource crushAudioSource;

    // Keep track of recycled particles and their spawn requests
    private readonly Dictionary<int, PhysicsParticle> recycledSpawnedParticles = new Dictionary<int, PhysicsParticle>();
    private readonly List<int> activeSpawnRequestIDs = new List<int>();

    private void Start()
    {
        particleTrigger.OnTriggerEnterEvent += OnParticleTriggerEnter;
    }

    private void OnParticleTriggerEnter(Collider other)
    {
        // Only the owning client reacts, so the insert telegram is sent once.
        if (!isRecycling && other.gameObject.IsTaggedAs("CompositeParticle") 
            && other.gameObject.GetPhotonView().IsMine)
        {
            if (other.GetComponent<PhysicsParticle>())
                LabReport.Instance.AddWithTimeStamp("Added a " + other.GetComponent<PhysicsParticle>().GetParticleDisplayName + " to the particle recylcer.");

            InsertValidParticleNetworked(other.gameObject.GetPhotonView().ViewID);
        }
        
    }

    private void InsertValidParticleNetworked(int particlePhotonViewID)
    {
        photonView.SendTelegram("ValidParticleEnter", Photon.Pun.RpcTarget.All, (object) particlePhotonViewID);
    }

    private void InsertValidParticle(int particlePhotonViewID)
    {
        isRecycling = true;

        // The identity is read now, because the particle object is returned to the factory before
        // FinishCrushing needs it.
        GameObject inParticle = PhotonView.Find(particlePhotonViewID).gameObject;
        ParticleIdentity inParticleID = inParticle.GetComponent<PhysicsParticle>().GetParticleID;

        inParticle.transform.position = inParticleStartTransform.position;

        LeanTween.move(inParticle, inParticleEndTransform, 5f).setOnComplete(() => ReturnCrushedParticle(inParticle.GetPhotonView().ViewID));
        LeanTween.rotateAroundLocal(frontBlade, -Vector3.right, bladesRotateAdd, bladesTurnAnimDuration);
        // The blade tween ends at 7 s and decides the quark recipe.
        LeanTween.rotateAroundLocal(rearBlade, Vector3.right, bladesRotateAdd, bladesTurnAnimDuration).setOnComplete(() => FinishCrushing(inParticleID));

        crushParticles.Play();
        crushAudioSource.Play();
    }

    private void ReturnCrushedParticle(int viewID)
    {
        if (PhotonNetwork.IsMasterClient)
            factory.ReturnParticleNetworked(viewID);
    }

    /// <summary>
    /// Stops the effects on every client, but only the master spawns quarks. A proton yields down,
    /// up, up and a neutron yields down, down, up; any other identity leaves the list empty, so
    /// nothing spawns.
    /// </summary>
    private void FinishCrushing(ParticleIdentity particleID)
    {
        crushParticles.Stop();
        isRecycling = false;

        if (!PhotonNetwork.IsMasterClient) return;

        // Initialize coroutine to spawn particles with delay
        // Clear state for new recycling process
        recycledSpawnedParticles.Clear();
        activeSpawnRequestIDs.Clear();

        List<(ParticleIdentity, int)> particlesToSpawn = new List<(ParticleIdentity, int)>();
        if (particleID == ParticleIdentity.Neutron)
        {
            particlesToSpawn.Add((ParticleIdentity.Down_Quark, UnityEngine.Random.Range(int.MinValue, int.MaxValue)));
            particlesToSpawn.Add((ParticleIdentity.Down_Quark, UnityEngine.Random.Range(int.MinValue, int.MaxValue)));
            particlesToSpawn.Add((ParticleIdentity.Up_Quark, UnityEngine.Random.Range(int.MinValue, int.MaxValue)));
        }
        else if (particleID == ParticleIdentity.Proton)
        {
            particlesToSpawn.Add((ParticleIdentity.Down_Quark, UnityEngine.Random.Range(int.MinValue, int.MaxValue)));
            particlesToSpawn.Add((ParticleIdentity.Up_Quark, UnityEngine.Random.Range(int.MinValue, int.MaxValue)));
            particlesToSpawn.Add((ParticleIdentity.Up_Quark, UnityEngine.Random.Range(int.MinValue, int.MaxValue)));
        }

        StartCoroutine(SpawnParticlesWithDelay(particlesToSpawn));
    }

    /// <summary>
    /// For each request, registers a handler that reacts only to its own ID, unsubscribes itself
    /// and stores the quark. The third stored quark triggers finalization. Spawns are 0.5 s apart,
    /// so the last request goes out 1 s after the first.
    /// </summary>
    private IEnumerator SpawnParticlesWithDelay(List<(ParticleIdentity, int)> spawnRequests)
    {
        foreach (var (particleType, requestID) in spawnRequests)
        {
            // Register handler for this specific spawn request
            activeSpawnRequestIDs.Add(requestID);

            Action<PhysicsParticle, int> handler = null;
            handler = (particle, receivedID) =>
            {
                if (receivedID != requestID) return;

                factory.OnParticleCreated -= handler;

                recycledSpawnedParticles[receivedID] = particle;

                // Check if all particles have been spawned
                if (recycledSpawnedParticles.Count == 3)
                {
                    FinalizeSpawnedRecycledParticles();
                }
            };
            factory.OnParticleCreated += handler;

            // Spawn the particle
            factory.CreateParticleNetworked(particleType, outParticleSpawnTransform.position, requestID);

            yield return new WaitForSeconds(0.5f); // Delay between spawns
        }
    }

    private void FinalizeSpawnedRecycledParticles()
    {

        // Called only at a count of 3, so exactly three IDs fill the array in dictionary order.
        int[] viewIDs = new int[3];
        int i = 0;

        // Collect the view IDs of the spawned particles
        foreach (var spawnedPair in recycledSpawnedParticles)
        {
            viewIDs[i++] = spawnedPair.Value.GetComponent<PhotonView>().ViewID;
        }

        // Finalize properties
        SetSpawnedParticlePropertiesNetworked(viewIDs);

        // Reset for next use
        recycledSpawnedParticles.Clear();
        activeSpawnRequestIDs.Clear();
    }

    private void SetSpawnedParticlePropertiesNetworked(int[] viewIDs)
    {
        // AllBuffered makes clients that join later apply the same properties.
        photonView.SendTelegram("SetSpawnedParticleProperties", Photon.Pun.RpcTarget.AllBuffered, (object) viewIDs);
    }

    /// <summary>
    /// Runs on every client. It stops the crush sound that played through the crushing, then for
    /// each quark halves its scale, pushes it with a 0.3 impulse along forward and applies the
    /// shiny effect.
    /// </summary>
    private void SetSpawnedParticleProperties(int[] viewIDs)
    {
        crushAudioSource.Stop();
        foreach(var id in viewIDs)
        {
            GameObject spawnedParticle = PhotonView.Find(id).gameObject;
            PhysicsParticle particle = spawnedParticle.GetComponent<PhysicsParticle>();
            if(particle)
            {
                particle.transform.localScale *= 0.5f;  /// Smaller than normal quark since it is created.
                particle.GetComponent<Rigidbody>().AddForce(transform.forward * 0.3f, ForceMode.Impulse);
                particleAttributes.ApplyAndDestroyShinyParticle(particle);
            }
            else Debug.LogError("Spawned Particle from mixer does not have PhysicsParticle class attached! Aborting set properties..");
        }
    }

    /// <summary>
    /// The Action&lt;int&gt; and Action&lt;int[]&gt; types match the payloads sent with each name.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("ValidParticleEnter", photonView, new System.Action<int>(InsertValidParticle));
        Telegram.Register("SetSpawnedParticleProperties", photonView, new System.Action<int[]>(SetSpawnedParticleProperties));
    }
}
