/*
 * Ties a looping sound's volume to the rigidbody's acceleration. Each physics step it takes the
 * change in velocity, zeroes values under a dead zone and smooths the result exponentially. It
 * then maps that linearly to 0..maxVolume and pauses the source when it is effectively silent.
 */
using UnityEngine;

public class PlayAudioWithForce : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private Rigidbody rb;

    [Header("Tuning")]
    [Tooltip("Acceleration (m/s^2) at which volume reaches maxVolume.")]
    [SerializeField] private float accelForMaxVolume = 5f;

    [Tooltip("Max volume to ramp up to.")]
    [Range(0f, 1f)]
    [SerializeField] private float maxVolume = 1f;

    [Tooltip("Acceleration below this is treated as standstill (prevents tiny jitter noise).")]
    [SerializeField] private float deadZoneAccel = 0.05f;

    [Header("Smoothing")]
    [Tooltip("How quickly volume follows changes. Higher = snappier.")]
    [SerializeField] private float volumeLerpSpeed = 10f;

    private Vector3 _prevVelocity;
    private float _smoothedAccel;

    /// <summary>
    /// Unity calls Reset in the editor when the component is added, which fills in both references.
    /// </summary>
    private void Reset()
    {
        rb = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();
    }

    private void Awake()
    {
        if (!rb)
            rb = GetComponent<Rigidbody>();

        audioSource.loop = true;              // loop so it can sit silent
        audioSource.playOnAwake = false;
        audioSource.volume = 0f;

        // Seeding the previous velocity keeps the first step from reading the whole starting
        // velocity as acceleration.
        _prevVelocity = rb.linearVelocity;

        // Start looping playback immediately
        if (!audioSource.isPlaying)
            audioSource.Play();
    }

    private void FixedUpdate()
    {
        if (rb == null)
        {
            if (audioSource.isPlaying) audioSource.Stop();
            return;
        }

        float dt = Time.fixedDeltaTime;
        if (dt <= 0f) return;

        Vector3 vel = rb.linearVelocity;
        Vector3 deltaV = vel - _prevVelocity;
        Vector3 accelVec = deltaV / dt;
        float accelMag = accelVec.magnitude;

        _prevVelocity = vel;

        if (accelMag < deadZoneAccel)
            accelMag = 0f;

        // Frame-rate-independent smoothing: with speed 10 and dt 0.02, each step closes 1 - e^-0.2
        // ≈ 18% of the gap.
        _smoothedAccel = Mathf.Lerp(
            _smoothedAccel,
            accelMag,
            1f - Mathf.Exp(-volumeLerpSpeed * dt)
        );

        // Volume ramp (0..maxVolume)
        float t = accelForMaxVolume <= 0f ? 0f : Mathf.Clamp01(_smoothedAccel / accelForMaxVolume);
        // With a smoothed 2.5 m/s² and 5 for full volume, t is 0.5 and the volume is 0.5 ×
        // maxVolume.
        float targetVol = t * maxVolume;

        // Apply volume (smooth-ish because _smoothedAccel is already smoothed)
        audioSource.volume = targetVol;

        // At standstill, keep it effectively off (still looping, but silent)
        if (targetVol <= 0.0001f)
        {
            // Pause keeps the playback position, so UnPause resumes the loop where it stopped
            // instead of restarting it.
            if (audioSource.isPlaying)
                audioSource.Pause();
        }
        else
        {
            if (!audioSource.isPlaying)
                audioSource.UnPause();
        }
    }
}
