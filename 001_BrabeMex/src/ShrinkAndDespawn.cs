/*
 * Waits for a delay, then scales the object down to zero over a set duration and destroys it.
 * Begin starts this only once.
 */
using System.Collections;
using UnityEngine;

public class ShrinkAndDespawn : MonoBehaviour
{
    [SerializeField] private float delayBeforeShrink = 10f;
    [SerializeField] private float shrinkDuration = 1.2f;

    private bool _started;

    public void Begin(float delay, float duration)
    {
        // Later calls still overwrite these values. The delay is fixed once the wait starts, but
        // the shrink duration is read on every frame.
        delayBeforeShrink = delay;
        shrinkDuration = duration;

        if (_started) return;
        _started = true;

        StartCoroutine(Routine());
    }

    private IEnumerator Routine()
    {
        Vector3 startScale = transform.localScale;

        yield return new WaitForSeconds(delayBeforeShrink);

        float t = 0f;
        while (t < shrinkDuration)
        {
            t += Time.deltaTime;
            // Clamping means the last frame lands exactly on zero scale, even if it overshoots the
            // duration.
            float a = Mathf.Clamp01(t / shrinkDuration);
            transform.localScale = Vector3.LerpUnclamped(startScale, Vector3.zero, a);
            yield return null;
        }

        Destroy(gameObject);
    }
}
