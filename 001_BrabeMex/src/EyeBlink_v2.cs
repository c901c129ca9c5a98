/*
 * Makes an avatar blink with a named blend shape. After a fixed five-second wait, it looks up the
 * shape's index and then loops: the weight ramps from 0 to 100 over 0.1 s, holds for 0.1 s, ramps
 * back over 0.1 s, then rests 3 s, about 3.3 s per blink. The loop stops when the shape is missing
 * or the renderer is gone, and OnDestroy stops the coroutine.
 */
using UnityEngine;

public class EyeBlink_v2 : MonoBehaviour
{
    /// <summary>
    /// Static, so all instances share one wait object.
    /// </summary>
    private static readonly WaitForSeconds InitialUmaRebuildWait = new(5f);

    [SerializeField] string blinkShapeName;
    public SkinnedMeshRenderer rend;

    private Coroutine blinkRoutine;
    /// <summary>
    /// -1 means no blink shape; GetBlendShapeIndex also returns -1 when the name is not on the
    /// mesh.
    /// </summary>
    private int blinkBlendshapeIndex = -1;

    private float blinkInterval = 3f;
    private float blinkDuration = 0.1f;

    private WaitForSeconds blinkDurationWait;
    private WaitForSeconds blinkIntervalWait;

    private void Start()
    {
        // The waits are built once here, so a later change to blinkDuration affects the ramps but
        // not the hold.
        blinkDurationWait = new WaitForSeconds(blinkDuration);
        blinkIntervalWait = new WaitForSeconds(blinkInterval);
        blinkRoutine = StartCoroutine(BlinkRoutine());
    }

    /// <summary>
    /// The index is reset to -1 first, so a failed lookup leaves no stale index and ends the loop.
    /// </summary>
    public void ApplyProperBlinkIndex()
    {
        if (rend == null)
        {
            rend = GetComponentInChildren<SkinnedMeshRenderer>();
        }

        blinkBlendshapeIndex = -1;

        if (rend == null || rend.sharedMesh == null || string.IsNullOrEmpty(blinkShapeName))
        {
            return;
        }

        blinkBlendshapeIndex = rend.sharedMesh.GetBlendShapeIndex(blinkShapeName);
    }

    private System.Collections.IEnumerator BlinkRoutine()
    {
        yield return InitialUmaRebuildWait;

        ApplyProperBlinkIndex();

        if (blinkBlendshapeIndex < 0 || rend == null)
        {
            yield break;
        }

        while (true)
        {
            // Checked every cycle; a destroyed renderer compares equal to null in Unity.
            if (blinkBlendshapeIndex < 0 || rend == null)
            {
                yield break;
            }

            // Smoothly increase the weight over time
            float elapsedTime = 0f;
            while (elapsedTime < blinkDuration)
            {
                // At 60 fps each step is about 0.0167 s, so a ramp takes about six frames. On the
                // last frame normalizedTime can pass 1, but Lerp clamps the weight at 100.
                elapsedTime += Time.deltaTime;
                float normalizedTime = elapsedTime / blinkDuration;
                float weight = Mathf.Lerp(0f, 100f, normalizedTime);
                rend.SetBlendShapeWeight(blinkBlendshapeIndex, weight);
                yield return null;
            }

            // Wait for a short duration
            rend.SetBlendShapeWeight(blinkBlendshapeIndex, 100f);
            yield return blinkDurationWait;

            // Smoothly decrease the weight over time
            elapsedTime = 0f;
            while (elapsedTime < blinkDuration)
            {
                elapsedTime += Time.deltaTime;
                float normalizedTime = elapsedTime / blinkDuration;
                float weight = Mathf.Lerp(100f, 0f, normalizedTime);
                rend.SetBlendShapeWeight(blinkBlendshapeIndex, weight);
                yield return null;
            }

            // Wait for an interval before blinking again
            rend.SetBlendShapeWeight(blinkBlendshapeIndex, 0f);
            yield return blinkIntervalWait;
        }
    }

    private void OnDestroy()
    {
        if (blinkRoutine != null)
        {
            StopCoroutine(blinkRoutine);
            blinkRoutine = null;
        }
    }
}
