/*
 * Hides a set of target objects at start and reveals them by scaling from zero to their cached
 * scale when a Player-tagged collider enters this trigger. Optionally it shrinks and deactivates
 * them again on exit. Awake caches each target's starting scale once. Show and Hide flip isShown
 * and restart one shared coroutine, which animates from whatever scale the targets have at that
 * moment, while HideImmediate skips the animation.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
public class TriggerScaleReveal : MonoBehaviour
{
    [Header("Targets")]
    [Tooltip("Objects that will be disabled + scaled to 0 on Start, then enabled + scaled up on Player enter.")]
    [SerializeField] private GameObject[] targets;

    [Header("Animation")]
    [SerializeField, Min(0.01f)] private float lerpSeconds = 0.25f;
    [SerializeField] private AnimationCurve ease = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [Header("Behavior")]
    [Tooltip("If true, will shrink + disable again when Player exits.")]
    [SerializeField] private bool hideOnExit = false;

    /// <summary>
    /// Index-aligned with targets; a null entry holds Vector3.one, so indices never shift.
    /// </summary>
    private Vector3[] originalScales;
    private Coroutine animRoutine;
    /// <summary>
    /// Guards CacheOriginalScales so scales are read only once, before Start zeroes them; a later
    /// read would see the zeroed scale.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// The desired state. Show and Hide return early when it already matches, so repeated enters or
    /// exits do not restart the animation.
    /// </summary>
    private bool isShown;

    private void Awake()
    {
        CacheOriginalScales();
    }

    private void Start()
    {
        // "Disable at start"
        HideImmediate();
    }

    /// <summary>
    /// Clearing the handle keeps RestartAnim and HideImmediate from stopping a coroutine that is no
    /// longer running.
    /// </summary>
    private void OnDisable()
    {
        // Safety: stop animation if something disables the host
        if (animRoutine != null)
        {
            StopCoroutine(animRoutine);
            animRoutine = null;
        }
    }

    private void CacheOriginalScales()
    {
        if (initialized) return;

        // A missing array becomes empty, so every loop over targets runs zero times.
        if (targets == null) targets = System.Array.Empty<GameObject>();

        originalScales = new Vector3[targets.Length];

        for (int i = 0; i < targets.Length; i++)
        {
            var go = targets[i];
            if (go == null)
            {
                originalScales[i] = Vector3.one;
                continue;
            }

            originalScales[i] = go.transform.localScale;

            // If something starts at 0 scale accidentally (common), treat it as 1
            if (originalScales[i] == Vector3.zero)
                originalScales[i] = Vector3.one;
        }

        initialized = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Any Player-tagged collider shows the targets; all other colliders are ignored.
        if (!other.CompareTag("Player")) return;
        Show();
    }

    private void OnTriggerExit(Collider other)
    {
        if (!hideOnExit) return;
        if (!other.CompareTag("Player")) return;
        Hide();
    }

    public void Show()
    {
        if (!initialized) CacheOriginalScales();
        if (isShown) return;
        isShown = true;

        RestartAnim(targetVisible: true);
    }

    public void Hide()
    {
        if (!initialized) CacheOriginalScales();
        if (!isShown) return;
        isShown = false;

        RestartAnim(targetVisible: false);
    }

    public void HideImmediate()
    {
        if (!initialized) CacheOriginalScales();

        if (animRoutine != null)
        {
            StopCoroutine(animRoutine);
            animRoutine = null;
        }

        for (int i = 0; i < targets.Length; i++)
        {
            var go = targets[i];
            if (go == null) continue;
            // Scale is zeroed before deactivation, so a later Show grows the target from nothing.
            go.transform.localScale = Vector3.zero;
            go.SetActive(false);
        }

        isShown = false;
    }

    private void RestartAnim(bool targetVisible)
    {
        if (animRoutine != null)
        {
            StopCoroutine(animRoutine);
            animRoutine = null;
        }

        // Only one scale coroutine runs at a time; the previous one is stopped before the new one
        // starts.
        animRoutine = StartCoroutine(ScaleRoutine(targetVisible));
    }

    private IEnumerator ScaleRoutine(bool visible)
    {
        // Ensure we can see the animation
        if (visible)
        {
            // Targets are activated first so the growth is visible; hidden ones sit at zero scale,
            // so they appear from nothing.
            for (int i = 0; i < targets.Length; i++)
            {
                var go = targets[i];
                if (go == null) continue;
                if (!go.activeSelf) go.SetActive(true);
            }
        }

        // Floors the duration so the division below never divides by zero.
        float dur = Mathf.Max(0.0001f, lerpSeconds);
        float t = 0f;

        // Snapshot start scales
        Vector3[] from = new Vector3[targets.Length];
        Vector3[] to = new Vector3[targets.Length];

        for (int i = 0; i < targets.Length; i++)
        {
            var go = targets[i];
            if (go == null) continue;

            // Starting from the current scale lets a Hide that interrupts a half-finished Show
            // shrink from mid-size instead of jumping.
            from[i] = go.transform.localScale;
            to[i] = visible ? originalScales[i] : Vector3.zero;
        }

        while (t < dur)
        {
            // If user triggers Hide while showing (or vice versa), abort quickly.
            if (visible != isShown) yield break;

            // Example: with a 0.25 s duration, after 0.1 s u is 0.4 and the scale is lerped by
            // ease(0.4). The last frame clamps u to 1.
            t += Time.deltaTime;
            float u = Mathf.Clamp01(t / dur);
            // A missing curve falls back to linear. LerpUnclamped lets a curve that leaves 0..1
            // overshoot the target scale.
            float e = ease != null ? ease.Evaluate(u) : u;

            for (int i = 0; i < targets.Length; i++)
            {
                var go = targets[i];
                if (go == null) continue;
                go.transform.localScale = Vector3.LerpUnclamped(from[i], to[i], e);
            }

            yield return null;
        }

        // Snap final
        for (int i = 0; i < targets.Length; i++)
        {
            var go = targets[i];
            if (go == null) continue;
            // Snapping ends exactly on the cached scale or on zero, whatever the last eased frame
            // reached.
            go.transform.localScale = visible ? originalScales[i] : Vector3.zero;
        }

        // If hiding, turn off at the end (this is what "disables it" after shrink)
        if (!visible)
        {
            for (int i = 0; i < targets.Length; i++)
            {
                var go = targets[i];
                if (go == null) continue;
                go.SetActive(false);
            }
        }

        // Cleared so a later RestartAnim or OnDisable does not try to stop a finished coroutine.
        animRoutine = null;
    }
}
