/*
 * Slows the ConveyorBeltPhysics on this object for freezeTime seconds after each
 * FreezeConveyorBelt call. Each call moves the end time forward and divides the belt's current
 * multiplier by beltSpeedDivisor, floored at minMultiplier. It also restarts the freeze audio and
 * particles and pauses the robot spawner. The multiplier from before the freeze is cached only at
 * the start of a freeze window. A single polling coroutine waits for the end time, then restores
 * that multiplier, resumes spawning, fades the audio out and stops the particles.
 */
using System.Collections;
using UnityEngine;

public class ConveyorModification : MonoBehaviour
{
    private ConveyorBeltPhysics conveyorBeltPhysics;

    [Header("Freezing")]
    [SerializeField] private float freezeTime = 3;
    [SerializeField] private ParticleSystem snowflakeParticle;

    [SerializeField] private float beltSpeedDivisor = 2f;
    [SerializeField] private RobotSpawner robotSpawner;

    [SerializeField] private AudioSource freezeAudio;

    [Header("Audio Fade")]
    [SerializeField, Min(0.01f)] private float fadeOutDuration = 0.35f;
    [SerializeField, Range(0.01f, 1f)] private float minMultiplier = 0.15f;

    /// <summary>
    /// The belt multiplier from before the current freeze window; this is what gets restored when
    /// the freeze ends.
    /// </summary>
    private float cachedMultiplier = 1f;
    private float cachedBeltSpeed;
    private float cachedFreezeAudioVolume;
    private bool isFrozen;
    /// <summary>
    /// Absolute Time.time at which the freeze ends; each call moves it forward.
    /// </summary>
    private float freezeEndTime;
    private Coroutine freezeRoutine;
    private Coroutine fadeRoutine;

    private void Awake()
    {
        conveyorBeltPhysics = GetComponent<ConveyorBeltPhysics>();
        // Fades bring the volume to zero, so the authored volume is kept here for restoring.
        if (freezeAudio != null)
            cachedFreezeAudioVolume = freezeAudio.volume;
    }

    public void FreezeConveyorBelt()
    {
        if (conveyorBeltPhysics == null) return;

        // Extend freeze timer
        freezeEndTime = Time.time + freezeTime;

        // Only cache base multiplier once per freeze window
        if (!isFrozen)
            cachedMultiplier = conveyorBeltPhysics.SpeedMultiplier;

        isFrozen = true;

        // Stop any fade-out that might be in progress
        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
            fadeRoutine = null;
        }

        // Start / restart audio
        if (freezeAudio != null)
        {
            freezeAudio.volume = cachedFreezeAudioVolume;
            freezeAudio.Stop();
            freezeAudio.Play();
        }

        if (snowflakeParticle != null)
        {
            // Stop + start helps restart looping particles reliably
            snowflakeParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            snowflakeParticle.Play();
        }

        robotSpawner?.PauseSpawning();
        LabReport.Instance.AddWithTimeStamp("Slowed conveyor belt with freeze spray");

        // A divisor below 1 is raised to 1, so a freeze never speeds the belt up. With a
        // multiplier of 1 and divisor 2, a first call gives 0.5, a second gives 0.25, and a third
        // gives 0.15 once floored, yet the end of the freeze restores 1.
        float divisor = Mathf.Max(1f, beltSpeedDivisor);
        float mult = conveyorBeltPhysics.SpeedMultiplier / divisor;
        mult = Mathf.Max(minMultiplier, mult);
        conveyorBeltPhysics.SetSpeedMultiplier(mult);

        // Only one timer coroutine runs; later calls just move freezeEndTime forward.
        if (freezeRoutine == null)
            freezeRoutine = StartCoroutine(FreezeConveyorBeltCoroutine());
    }

    private IEnumerator FreezeConveyorBeltCoroutine()
    {
        while (isFrozen)
        {
            // Checked every frame, so a call that moves freezeEndTime forward keeps the loop
            // going.
            if (Time.time >= freezeEndTime)
                break;

            yield return null;
        }

        // Restore belt speed
        conveyorBeltPhysics.SetSpeedMultiplier(cachedMultiplier);

        // The spawner's null check means the freeze still works when no spawner is set.
        robotSpawner?.ResumeSpawning();

        // Fade-out audio instead of a hard stop
        if (freezeAudio != null)
        {
            if (fadeRoutine != null) StopCoroutine(fadeRoutine);
            fadeRoutine = StartCoroutine(FadeOutAndStopFreezeAudio());
        }

        if (snowflakeParticle != null && snowflakeParticle.isPlaying)
            snowflakeParticle.Stop();

        // Cleared so the next freeze window caches a fresh base multiplier.
        isFrozen = false;
        freezeRoutine = null;
    }

    private IEnumerator FadeOutAndStopFreezeAudio()
    {
        // If the audio has already stopped, only the volume is reset.
        if (!freezeAudio.isPlaying)
        {
            freezeAudio.volume = cachedFreezeAudioVolume;
            fadeRoutine = null;
            yield break;
        }

        float startVol = freezeAudio.volume;
        float t = 0f;
        // Floored to avoid dividing by zero in the fade ratio.
        float dur = Mathf.Max(0.01f, fadeOutDuration);

        while (t < dur)
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / dur);
            freezeAudio.volume = Mathf.Lerp(startVol, 0f, k);
            yield return null;
        }

        freezeAudio.Stop();
        // The volume is reset after stopping so the next Play starts at full volume.
        freezeAudio.volume = cachedFreezeAudioVolume;
        fadeRoutine = null;
    }
}
