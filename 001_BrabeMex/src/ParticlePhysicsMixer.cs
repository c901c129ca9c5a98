/*
 * Runs a networked particle mixer. A trigger collects particles into a batch, and pressing the mix
 * button spins the blades, shrinks the batch and fades the emission, with FinishMixing scheduled
 * at 80% of the blade time. Particles that enter during a mix wait in a queue, which becomes the
 * next batch. On the master client FinishMixing counts up and down quarks and asks the factory for
 * a proton, a neutron or an unstable particle, matching the factory's creation event by a random
 * request ID. A buffered telegram then makes every client push, tint and shrink the result, and
 * LazyRegister must run to bind that telegram.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

using BrabeMex.Misc;

public class ParticlePhysicsMixer : MonoBehaviourPun, ILazyTelegram
{
    [Header("Metal Blades")]
    [SerializeField]
    private Transform metalBladesTransform;
    [SerializeField]
    private float metalBladesAnimationRotationAdd = 3600f;
    [SerializeField]
    private float metalBladesAnimationDuration = 6f;
    [SerializeField]
    private LeanTweenType mixerBladesEaseType;
    [SerializeField]
    private ParticleSystem mixerParticles;

    [Header("Audio")]
    [SerializeField]
    private AudioSource mixingAudioSource;
    [SerializeField]
    private AudioSource crushAudioSource;
    [SerializeField]
    private AudioSource ballRollingSound;

    [Header("Extras")]
    [SerializeField]
    private TriggerDelegateObject mixerTrigger;
    [SerializeField]
    private Transform respawnHeldParticleTransform;

    [SerializeField]
    private Transform createdParticleSpawnPoint;
    [SerializeField]
    private PhysicsParticleFactory factory;
    [SerializeField]
    private ExtraParticleAttributes particleAttributes;

    /// <summary>
    /// Current batch; at FinishMixing it is replaced by a copy of the queue.
    /// </summary>
    List<PhysicsParticle> particlesInCollider;
    /// <summary>
    /// True from PressMixButton until FinishMixing; it routes trigger entries and blocks a second
    /// press.
    /// </summary>
    private bool isMixing;

    // Store these references for particle emission animation
    private ParticleSystem.EmissionModule emissionModule;
    /// <summary>
    /// Captured in Start and restored after every fade, so each mix starts from the same rate
    /// rather than from 0.
    /// </summary>
    private float originalEmissionRate;
    /// <summary>
    /// Particles that entered while a mix was running.
    /// </summary>
    private List<PhysicsParticle> enqueuedParticlesInCollider;

    void Start()
    {
        particlesInCollider = new List<PhysicsParticle>();
        enqueuedParticlesInCollider = new List<PhysicsParticle>();

        mixerTrigger.OnTriggerEnterEvent += OnMixerTriggerEnter;
        mixerTrigger.OnTriggerExitEvent += OnMixerTriggerExit;

        emissionModule = mixerParticles.emission;
        originalEmissionRate = emissionModule.rateOverTime.constant; // Store original emission rate
    }

    private void OnMixerTriggerEnter(Collider other)
    {
        // Tracks only colliders whose rigidbody object carries the Particle tag; the Contains
        // checks keep a particle with several colliders from being listed twice.
        if (other.attachedRigidbody.gameObject.IsTaggedAs("Particle"))
        {
            PhysicsParticle particle = other.GetComponent<PhysicsParticle>();

            if (!isMixing)
            {
                if (!particlesInCollider.Contains(particle))
                    particlesInCollider.Add(particle);
            }
            else
            {
                if (!enqueuedParticlesInCollider.Contains(particle))
                    enqueuedParticlesInCollider.Add(particle);
            }
        }
    }

    private void OnMixerTriggerExit(Collider other)
    {
        if (other.attachedRigidbody.gameObject.IsTaggedAs("Particle"))
        {
            PhysicsParticle particle = other.GetComponent<PhysicsParticle>();
            // A particle that leaves during a mix is removed from the active batch, so it no
            // longer counts toward the recipe.
            if (particlesInCollider.Contains(particle))
            {   
                particlesInCollider.Remove(particle);
            }
            else if (enqueuedParticlesInCollider.Contains(particle))
            {
                enqueuedParticlesInCollider.Remove(particle);
            }
        }
    }

    public void PressMixButton()
    {
        if (isMixing) return;
        isMixing = true;

        // Held particles are dropped from every hand and moved to respawnHeldParticleTransform
        // before the animation starts.
        foreach(var particle in particlesInCollider)
        {
            if(particle.GetGrabComponent.HeldCount() > 0)
                ReleaseHeldParticleWhenMixButtonPressed(particle);
        }
        
        // Sound and blades run even with an empty batch; the crush effects need at least one
        // particle.
        mixingAudioSource.Play();

        SpinMixerBlades();

        if(particlesInCollider.Count > 0)
        {
            // Only the client that owns the first particle's PhotonView writes the lab report
            // entry.
            if (particlesInCollider[0].gameObject.GetPhotonView().IsMine)
            {
                // Builds a space-separated name list that ends with a trailing space.
                string particlesMixed = "";
                foreach (var particle in particlesInCollider)
                {
                    particlesMixed += particle.GetParticleDisplayName + " ";
                }
                LabReport.Instance.AddWithTimeStamp("Mixed these particles together in the particle mixer: " + particlesMixed);
            }

            mixerParticles.Play();
            crushAudioSource.Play();

            AnimateParticleScaling();
            AnimateParticleEmission();
        }
    }

    private void ReleaseHeldParticleWhenMixButtonPressed(PhysicsParticle particle)
    {
        particle.GetGrabComponent.ForceHandsRelease();
        particle.transform.position = respawnHeldParticleTransform.position;
    }

    private void SpinMixerBlades()
    {
        // Cancelling first keeps a new spin from stacking on a running one.
        LeanTween.cancel(metalBladesTransform.gameObject);
        LeanTween.rotateAroundLocal(metalBladesTransform.gameObject, Vector3.up, metalBladesAnimationRotationAdd, metalBladesAnimationDuration).setEase(mixerBladesEaseType);

        // With the default 6 s duration, the rolling sound starts at 4.38 s for 2 or more
        // particles and FinishMixing runs at 4.8 s, before the blade and scale tweens end at 6 s.
        if(particlesInCollider.Count > 1)
            LeanTween.delayedCall(metalBladesAnimationDuration * 0.73f, () => ballRollingSound.Play());
        
        LeanTween.delayedCall(metalBladesAnimationDuration * 0.8f, FinishMixing);
    }

    // Method to animate particle scaling smoothly
    private void AnimateParticleScaling()
    {
        foreach (var particle in particlesInCollider)
        {
            // Shrinks each particle to zero over the full blade duration.
            LeanTween.scale(particle.gameObject, Vector3.zero, metalBladesAnimationDuration).setEase(mixerBladesEaseType);
        }
    }

    // Method to animate particle emission rate smoothly
    private void AnimateParticleEmission()
    {
        // Tweens from the current rate to 0. MinMaxCurve is a struct, so each step copies it, sets
        // the constant and assigns it back.
        float currentEmissionRate = emissionModule.rateOverTime.constant;

        // Animate emission rate
        LeanTween.value(gameObject, currentEmissionRate, 0f, metalBladesAnimationDuration).setOnUpdate((float val) =>
        {
            ParticleSystem.MinMaxCurve emissionCurve = emissionModule.rateOverTime;
            emissionCurve.constant = val;
            emissionModule.rateOverTime = emissionCurve;
        }).setEase(mixerBladesEaseType).setOnComplete(ResetParticleEmission);
    }

    private void ResetParticleEmission()
    {
        ParticleSystem.MinMaxCurve emissionCurve = emissionModule.rateOverTime;
        emissionCurve.constant = originalEmissionRate; // Reset emission to the original rate
        emissionModule.rateOverTime = emissionCurve;
    }

    /// <summary>
    /// Clearing isMixing here sends later entries straight to the active batch. The recipe check
    /// needs the batch intact, so it must run before the batch is replaced.
    /// </summary>
    private void FinishMixing()
    {
        mixerParticles.Stop();
        

        isMixing = false;

        // Runs only on the master client and only with 2 or more particles.
        if (particlesInCollider.Count > 1 && PhotonNetwork.IsMasterClient)
            CheckRecipeAndSpawnedCreatedParticle();
        
        particlesInCollider.Clear();

        // A new list is made here, so clearing the queue on the next line leaves the new batch
        // intact.
        particlesInCollider = new List<PhysicsParticle>(enqueuedParticlesInCollider);

        enqueuedParticlesInCollider.Clear();
    }

    /// <summary>
    /// Up quarks count as like and down quarks as unlike. Exactly 3 particles with 2 up and 1 down
    /// give a proton, and 1 up with 2 down give a neutron. Anything else, such as up, up, down plus
    /// a fourth particle, gives UnstableParticle.
    /// </summary>
    private void CheckRecipeAndSpawnedCreatedParticle()
    {
        int likeChargeQuarks = 0;
        int unlikeChargeQuarks = 0;

        // Tags this spawn so the callback ignores other creations; the upper bound of Range is
        // exclusive.
        int spawnRequestID = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

        foreach (var particle in particlesInCollider)
        {
            if(particle.GetFamily == ParticleFamily.Quarks)
            {
                switch (particle.GetParticleID)
                {
                    case ParticleIdentity.Up_Quark :
                        likeChargeQuarks++;
                        break;
                    case ParticleIdentity.Down_Quark :
                        unlikeChargeQuarks++;
                        break;
                }
            }
        }

        Action<PhysicsParticle, int> thisCallback = null; /// Required since we are not sure which particle would get spawned from
                                                /// So, we add it then remove it after processing (S - Single Responsibility).

        thisCallback = (spawnedParticle, id) => 
        {
            // Ignores creations for other requests and unsubscribes itself on a match, so it runs
            // once.
            if (id != spawnRequestID) return;

            factory.OnParticleCreated -= thisCallback;
            // The view ID is what gets sent, since the telegram carries the particle by its
            // PhotonView ID.
            int viewID = spawnedParticle.gameObject.GetPhotonView().ViewID;

            SetSpawnedParticlePropertiesNetworked(viewID);
        };

        factory.OnParticleCreated += thisCallback;

        if (likeChargeQuarks == 2 && unlikeChargeQuarks == 1 && particlesInCollider.Count == 3)
        {
            factory.CreateParticleNetworked(ParticleIdentity.Proton, createdParticleSpawnPoint.position, spawnRequestID);
        }
        else if (likeChargeQuarks == 1 && unlikeChargeQuarks == 2 && particlesInCollider.Count == 3)
        {
            factory.CreateParticleNetworked(ParticleIdentity.Neutron, createdParticleSpawnPoint.position, spawnRequestID);
        }
        else
        {
            factory.CreateParticleNetworked(ParticleIdentity.UnstableParticle, createdParticleSpawnPoint.position, spawnRequestID);
        }
    }

    private void SetSpawnedParticlePropertiesNetworked(int viewID)
    {
        // AllBuffered makes clients that join later apply the same properties.
        photonView.SendTelegram("SetSpawnedParticleProperties", Photon.Pun.RpcTarget.AllBuffered, (object) viewID);
    }

    /// <summary>
    /// Runs on every client. It pushes the particle along the mixer's forward axis with a 0.8
    /// impulse, applies the shiny effect, adds a blue rim for a neutron or a red rim for a proton,
    /// and scales the particle to 60%.
    /// </summary>
    private void SetSpawnedParticleProperties(int viewID)
    {
        GameObject spawnedParticle = PhotonView.Find(viewID).gameObject;
        PhysicsParticle particle = spawnedParticle.GetComponent<PhysicsParticle>();
        if (particle)
        {
            particle.GetComponent<Rigidbody>().AddForce(transform.forward * 0.8f, ForceMode.Impulse);
            particleAttributes.ApplyAndDestroyShinyParticle(particle);

            if (particle.GetParticleID == ParticleIdentity.Neutron)
                particleAttributes.ApplyRimMaterial(particle, ColorMaterialType.Blue);
            else if (particle.GetParticleID == ParticleIdentity.Proton)
                particleAttributes.ApplyRimMaterial(particle, ColorMaterialType.Red);

            particle.transform.localScale *= 0.6f;  /// Smaller than normal quark since it is created.
        }
        else Debug.LogError("Spawned Particle from mixer does not have PhysicsParticle class attached! Aborting set properties..");
    }

    /// <summary>
    /// The name must match the one sent in SetSpawnedParticlePropertiesNetworked, and the
    /// Action&lt;int&gt; matches its single view ID payload.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("SetSpawnedParticleProperties", photonView, new System.Action<int>(SetSpawnedParticleProperties));
    }
}
