/*
 * Spins the object's local rotation every frame at a base rate, plus an optional sine wobble on
 * each axis. The step is scaled by an eased 0..1 factor that follows isActive. Once that factor
 * reaches zero while inactive, the object can snap back to the rotation captured on Awake or
 * OnEnable.
 */
using UnityEngine;

public class InspectSpin3D : MonoBehaviour
{
    [Header("Spin Speeds (deg/sec)")]
    [SerializeField] private Vector3 baseDegreesPerSecond = new Vector3(0f, 60f, 0f);

    [Header("Multi-Axis Wobble (deg/sec)")]
    [SerializeField] private bool enableWobble = true;
    [SerializeField] private Vector3 wobbleDegreesPerSecond = new Vector3(18f, 0f, 12f);
    [SerializeField] private float wobbleFrequency = 0.8f; // cycles/sec

    [Header("Easing")]
    [SerializeField] private bool easeInOut = true;
    [SerializeField] private float easeInSeconds = 0.20f;
    [SerializeField] private float easeOutSeconds = 0.20f;

    [Header("Optional: Reset When Disabled")]
    [SerializeField] private bool resetToStartRotationOnDisable = true;

    [Header("State")]
    public bool isActive;

    private Quaternion startRotation;
    /// <summary>
    /// Blend factor that multiplies each rotation step, so the spin ramps up and down instead of
    /// starting or stopping abruptly.
    /// </summary>
    private float active01; // 0..1
    private float seed;

    private void Awake()
    {
        startRotation = transform.localRotation;
        // Phase offset of 0..1000 seconds, so separate instances do not wobble in step with each
        // other.
        seed = Random.value * 1000f;
    }

    private void OnEnable()
    {
        // Recaptured on each enable, so a reset returns to the pose held when the object was last
        // enabled.
        startRotation = transform.localRotation;
    }

    private void Update()
    {
        float dt = Time.deltaTime;

        // Ease 0..1
        if (easeInOut)
        {
            float target = isActive ? 1f : 0f;
            // Rising uses the ease-in time, falling uses the ease-out time; with 0.2 s and dt
            // 0.016 the factor moves 0.08 per frame and reaches 1 in 0.2 s.
            float speed = (target > active01) ? easeInSeconds : easeOutSeconds;

            // Near-zero durations snap straight to the target instead of dividing by a tiny
            // number.
            if (speed <= 0.0001f) active01 = target;
            else active01 = Mathf.MoveTowards(active01, target, dt / speed);
        }
        else
        {
            active01 = isActive ? 1f : 0f;
        }

        if (active01 <= 0f)
        {
            // The reset applies only once the spin has fully eased out and isActive is false.
            if (!isActive && resetToStartRotationOnDisable)
                transform.localRotation = startRotation;
            return;
        }

        Vector3 degPerSec = baseDegreesPerSecond;

        if (enableWobble)
        {
            float t = Time.time + seed;

            float sinA = Mathf.Sin(t * Mathf.PI * 2f * wobbleFrequency);
            // The three axes run at 1, 1.31 and 0.77 times wobbleFrequency, so their peaks drift
            // apart rather than lining up.
            float cosA = Mathf.Cos(t * Mathf.PI * 2f * wobbleFrequency * 1.31f);

            Vector3 wobble = new Vector3(
                wobbleDegreesPerSecond.x * sinA,
                wobbleDegreesPerSecond.y * cosA,
                wobbleDegreesPerSecond.z * Mathf.Sin(t * Mathf.PI * 2f * wobbleFrequency * 0.77f)
            );

            degPerSec += wobble;
        }

        Vector3 deltaEuler = degPerSec * dt * active01;
        // Multiplying on the right applies the step about the object's own local axes.
        transform.localRotation *= Quaternion.Euler(deltaEuler);
    }
}
