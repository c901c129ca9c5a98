/*
 * Models one fire that the player puts out by spraying an extinguisher at it. StartFire plays its
 * particles and sounds and enables its box collider. Each HandleParticleCollision call adds the
 * extinguisher's strength times a fire-class efficacy, then shrinks the fire, rescales the
 * collider and lowers the volume in proportion to progress. When progress reaches 1,
 * ExtinguishFire raises OnFireExtinguished, stops the fire and shows smoke. The extinguisher feeds
 * sweep and spray time in through AddSweepingTime, and GetSweepingScore turns their ratio into a
 * percentage for an optional debug label; ResetFire restores every per-fire value and calls
 * StartFire again.
 */
using NaughtyAttributes;
using TMPro;
using UnityEngine;

public class Fire : MonoBehaviour
{
    public delegate void OnFireExtinguishedDelegate(ExtinguisherType type);

    /// <summary>
    /// Raised from ExtinguishFire with the type of currentExtinguisher, the extinguisher that last
    /// hit this fire.
    /// </summary>
    public OnFireExtinguishedDelegate OnFireExtinguished;

    //Values for measuring how effectively the player spayed on and around this fire
    float timeSpentSweepingOnThisFire = 0.0001f;
    /// <summary>
    /// Both timers start at 0.0001 instead of zero, and ResetFire restores that value, so
    /// GetSweepingScore never divides by zero; because the starting values are equal, their ratio
    /// is exactly 1, which that method reports as 0.
    /// </summary>
    float timeSpentSprayingOnThisFire = 0.0001f;

    [SerializeField] FireType FireType;

    /// <summary>
    /// Running sum of extinguisher strength times efficacy; dividing it by
    /// particlesRequiredToExtinguish gives progress from 0 to 1.
    /// </summary>
    float currentExtinguishParticlesApplied;

    [SerializeField] ParticleSystem[] particleSystems;
    [SerializeField] AudioSource[] soundEffects;          // Drag your sound source here
    /// <summary>
    /// Volume of each source when Awake ran, index-aligned with soundEffects, so scaling by
    /// progress is always relative to the starting volume and never compounds.
    /// </summary>
    private float[] originalVolumes;

    [SerializeField] private float particlesRequiredToExtinguish = 100f;

    /// <summary>
    /// Set only when a different extinguisher starts hitting the fire, then reused for every later
    /// hit from that extinguisher.
    /// </summary>
    float efficacyMultiplier = 1f;

    //-------Debug Testing Values
    [SerializeField] bool debugSweepDisplay;
    [SerializeField][ShowIf("debugSweepDisplay")] GameObject sweepScoreUI;
    [SerializeField][ShowIf("debugSweepDisplay")] TextMeshProUGUI sweepScoreText;
    /// <summary>
    /// Compared by reference so the efficacy check reruns only when the extinguisher changes;
    /// ResetFire clears it.
    /// </summary>
    FireExtinguisher currentExtinguisher;

    [SerializeField] GameObject extinguishSmokeParticleParent;

    [Button("StartFire")]
    void StartTest()
    {
        StartFire();
    }
    
    [Button("ExtinguishFire")]
    void ExtinguishTest()
    {
        ExtinguishFire();
    }

    #region Setup Methods
    private BoxCollider thisCollider;
    private Vector3 originalColliderSize;
    void Awake()
    {
        thisCollider = GetComponent<BoxCollider>();
        // Baseline size that HandleParticleCollision scales from on every hit, instead of from the
        // current size.
        originalColliderSize = thisCollider.size;

        originalVolumes = new float[soundEffects.Length];
        for (int i = 0; i < soundEffects.Length; i++)
        {
            originalVolumes[i] = soundEffects[i].volume;
        }

    }

    bool hasReceivedParticlesFirstTime = false;
    void AdjustFireVolume(float extinguishProgress)
    {
        // Example: progress 0.5 gives a scale of 0.75, so a source that started at 0.8 plays at
        // 0.6.
        float volumeScale = Mathf.Lerp(1f, 0.5f, extinguishProgress); // Fire volume scales down from 100% to 50%

        foreach (AudioSource source in soundEffects)
        {
            // IndexOf finds this source's slot so the matching original volume is read.
            source.volume = originalVolumes[System.Array.IndexOf(soundEffects, source)] * volumeScale;
        }
    }

    public void AddSweepingTime(float sweepingTime, float sprayingTime)
    {
        timeSpentSweepingOnThisFire += sweepingTime;
        timeSpentSprayingOnThisFire += sprayingTime;
    }

    Vector3 scaleAdjustment;

    void UpdateSweepScoreDisplay(float score)
    {
        if (debugSweepDisplay)
        {
            if(sweepScoreUI.activeSelf == false)
            {
                sweepScoreUI.SetActive(true);
                // Detaching the label lets it keep its own scale; its world position is instead
                // set two units above the fire on every call.
                sweepScoreUI.transform.parent = null;
                sweepScoreUI.transform.localScale = Vector3.zero;
                LeanTween.scale(sweepScoreUI, Vector3.one, 0.5f).setEaseOutBack();
            }
            sweepScoreText.text = $"{score}%";

            sweepScoreUI.transform.position = transform.position + new Vector3(0, 2, 0);
        }
    }

    public void StartFire()
    {
        thisCollider = GetComponent<BoxCollider>();
        // The size is re-read here, and ResetFire puts the collider back to originalColliderSize
        // just before calling this, so the baseline stays the full size.
        originalColliderSize = thisCollider.size;

        if (debugSweepDisplay) 
        { 
            sweepScoreUI.SetActive(false);
            sweepScoreUI.transform.localScale = Vector3.zero;
        }

        // Full-size scale that HandleParticleCollision multiplies by the remaining fraction.
        scaleAdjustment = new Vector3(1.2f, 1.2f, 1.2f);

        foreach (ParticleSystem system in particleSystems)
        {
            system.Play();
        }
        foreach (AudioSource source in soundEffects)
        {
            source.Play();
        }
        thisCollider.enabled = true;
    }

    public void StopFire()
    {
        foreach (ParticleSystem system in particleSystems)
        {
            system.Stop();
        }
        foreach (AudioSource source in soundEffects)
        {
            source.Stop();
        }
        thisCollider.enabled = false;
    }

    public void HandleParticleCollision(FireExtinguisher extinguisher)
    {
        //If new extinguisher, run efficacy check
        if (extinguisher != currentExtinguisher)
        {
            currentExtinguisher = extinguisher;

            //Now check against the type of fire to ensure efficacy
            Debug.LogError("GOT HERE");
            // A Class A fire loses 20% against C02, a Class B fire gets no progress from Water,
            // and every other pairing counts in full.
            if (this.FireType == FireType.ClassA)
            {
                if (extinguisher.ExtinguisherType == ExtinguisherType.C02)
                {
                    efficacyMultiplier = 0.8f;
                }
                else
                {
                    efficacyMultiplier = 1f;
                }
            }
            else if (this.FireType == FireType.ClassB)
            {
                if (extinguisher.ExtinguisherType == ExtinguisherType.Water)
                {
                    Debug.LogError("WATER!");
                    efficacyMultiplier = 0f;
                }
                else
                {
                    efficacyMultiplier = 1f;
                }
            } 
            else
            {
                efficacyMultiplier = 1f;
            }

        }
        // Example: a Foam extinguisher (1.7) on a fire needing 100 needs about 59 hits, while
        // Water on a Class B fire adds 0 per hit.
        currentExtinguishParticlesApplied += extinguisher.ExtinguishMultiplier * efficacyMultiplier;

        //Scale fire down
        float extinguishPercentage = currentExtinguishParticlesApplied / particlesRequiredToExtinguish;
        extinguishPercentage = Mathf.Clamp01(extinguishPercentage);

        // Example: at 50% progress the scale is 1.2 × 0.5 = 0.6.
        transform.localScale = scaleAdjustment * (1f - extinguishPercentage);

        //Also scale box collider.  
        Vector3 colliderScaleAdjustment = new Vector3(1f / transform.localScale.x, 1f / transform.localScale.y, 1f / transform.localScale.z);

        //Limit collider scaling adjustment
        float colliderScaleLimit = 200f;
        // The inverse of the fire's scale cancels its shrinking, so the collider keeps its
        // starting world size (a scale of 0.6 gives × 1.67 on the collider). At full progress the
        // scale is 0 and the inverse is infinite, so each axis is capped at 200.
        if (colliderScaleAdjustment.x > colliderScaleLimit) colliderScaleAdjustment.x = colliderScaleLimit;
        if (colliderScaleAdjustment.y > colliderScaleLimit) colliderScaleAdjustment.y = colliderScaleLimit;
        if (colliderScaleAdjustment.z > colliderScaleLimit) colliderScaleAdjustment.z = colliderScaleLimit;

        thisCollider.size = Vector3.Scale(originalColliderSize, colliderScaleAdjustment);

        //Next, track the player's sweeping score. 
        if (extinguisher != null)
        {
            float sweepingScore = GetSweepingScore();
            UpdateSweepScoreDisplay(sweepingScore);
        }

        AdjustFireVolume(extinguishPercentage);

        // Because of the clamp, the fire goes out on the hit that brings the total to the required
        // amount or beyond it.
        if (extinguishPercentage >= 1f)
        {
            ExtinguishFire();
        }
    }

    public float GetSweepingScore()
    {
        if(timeSpentSprayingOnThisFire == 0) { return 0; }
        if(timeSpentSweepingOnThisFire == 0) { return 0; }
        // Equal times, including the untouched 0.0001 starting values, score 0.
        if(timeSpentSweepingOnThisFire / timeSpentSprayingOnThisFire == 1f) { return 0f; }

        // Example: 0.5 s of sweeping over 1.0 s of spraying gives 50; the clamp keeps the result
        // at or below 100.
        return Mathf.Clamp(timeSpentSweepingOnThisFire / timeSpentSprayingOnThisFire * 100f, 0f, 100f);
    }

    public void ExtinguishFire()
    {
        Debug.Log("Fire extinguished!");

        // Listeners are called before StopFire, so they run while the particles and collider are
        // still active.
        OnFireExtinguished?.Invoke(currentExtinguisher.ExtinguisherType);

        StopFire();

        extinguishSmokeParticleParent.SetActive(true);

        if (debugSweepDisplay)
        {
            LeanTween.scale(sweepScoreUI, Vector3.zero, 0.5f).setOnComplete(() =>
            {
                sweepScoreUI.SetActive(false);
            });
        }
    }

    public void ResetFire()
    {
        extinguishSmokeParticleParent.SetActive(false);

        if (!thisCollider)
        {
            thisCollider = GetComponent<BoxCollider>();
        }

        if (debugSweepDisplay)
        {
            sweepScoreUI.transform.localScale = Vector3.zero;
            sweepScoreUI.gameObject.SetActive(false);
            sweepScoreText.text = "0%";
        }

        efficacyMultiplier = 1f;

        currentExtinguisher = null;
        // The scale returns to one; the next hit applies the 1.2 scaleAdjustment again.
        this.transform.localScale = Vector3.one;

        // Must come before StartFire, which re-caches the collider size as the new baseline.
        thisCollider.size = originalColliderSize;

        timeSpentSprayingOnThisFire = 0.0001f;
        timeSpentSweepingOnThisFire = 0.0001f;

        currentExtinguishParticlesApplied = 0f;

        for (int i = 0; i < soundEffects.Length; i++)
        {
            soundEffects[i].volume = originalVolumes[i];
        }

        StartFire();
    }

    #endregion
}
