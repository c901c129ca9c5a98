using System.Collections;
using System.Runtime.InteropServices.WindowsRuntime;
using UnityEngine;
using UnityEngine.UIElements;
using BrabeMex;

public class BlendShapeSpeak : MonoBehaviour
{
    #region Speaking Variables

    [Tooltip("References assigned before runtime will be lost because UMA rebuilds the renderer.")]
    [SerializeField] private SkinnedMeshRenderer meshRend;
    [Header("Speaking Variables")]
    private int firstSpeakingBlendshape = 8;
    private int lastSpeakingBlendshape = 21;
    private int currentVisemeIndex;
    public float minInterval = 0.1f;  // Minimum time between activations
    public float maxInterval = 0.2f;  // Maximum time between activations
    public float lerpDuration = 0.2f; // Duration to lerp between weights

    public float lowestSpeakingWeight = 50;
    public float maxWeight = 100;
    public float minWeight = 0;

    public float minVolume = 0.00001f;
    public float maxVolume = 0.025f;

    private float currentVolume;

    #endregion

    bool isSpeaking;      // Tracks whether this object is currently "speaking"
    bool speakingBlendshapesAvailable;
    public bool startSpeaking;
    private Coroutine speakCoroutine;
    private Coroutine stopLerpCoroutine;

    /// <summary>
    /// This is polled every frame. Start and Stop both return early when the state already matches,
    /// so only changes have an effect.
    /// </summary>
    private void Update()
    {
        if (startSpeaking)
        {
            StartTalking();
        }
        else
        {
            StopTalking();
        }
    }



    /// <summary>
    /// This must run after UMA builds the mesh. Until it does, speakingBlendshapesAvailable stays
    /// false and talking is ignored.
    /// </summary>
    public void ApplyProperSpeakingIndicies()
    {
        if (meshRend == null)
        {
            meshRend = GetComponentInChildren<SkinnedMeshRenderer>();
        }

        speakingBlendshapesAvailable = false;
        if (meshRend == null || meshRend.sharedMesh == null)
        {
            return;
        }

        firstSpeakingBlendshape = meshRend.sharedMesh.GetBlendShapeIndex("viseme_sil");
        lastSpeakingBlendshape = meshRend.sharedMesh.GetBlendShapeIndex("viseme_U");

        int blendshapeCount = meshRend.sharedMesh.blendShapeCount;
        // The visemes are assumed to be a contiguous index range from viseme_sil to viseme_U. A
        // missing or reversed name disables speaking.
        speakingBlendshapesAvailable = firstSpeakingBlendshape >= 0 &&
                                       lastSpeakingBlendshape >= 0 &&
                                       firstSpeakingBlendshape <= lastSpeakingBlendshape &&
                                       lastSpeakingBlendshape < blendshapeCount;
    }

    // --------------------------------------------------------------------------
    // PUBLIC METHODS
    // --------------------------------------------------------------------------

    /// <summary>
    /// Call this to start/stop the "speaking" blendshape changes at runtime.
    /// </summary>
    public void SetSpeaking(bool speaking, float volume)
    {
        currentVolume = volume;
        startSpeaking = speaking;
    }

    // --------------------------------------------------------------------------
    // INTERNALS
    // --------------------------------------------------------------------------

    private void StartTalking()
    {
        if (isSpeaking || !speakingBlendshapesAvailable)
        {
            return;
        }

        isSpeaking = true;

        // Stop any lerp coroutine that might be in progress
        if (stopLerpCoroutine != null)
        {
            StopCoroutine(stopLerpCoroutine);
            stopLerpCoroutine = null;
        }

        // Only start a new speaking coroutine if there isn't one already
        if (speakCoroutine == null)
        {
            speakCoroutine = StartCoroutine(Speak());
        }
    }

    private void StopTalking()
    {
        if (!isSpeaking)
        {
            return;
        }

        isSpeaking = false;

        // Stop the current speaking coroutine if it's running
        if (speakCoroutine != null)
        {
            StopCoroutine(speakCoroutine);
            speakCoroutine = null;
        }

        // Skip reset lerp if speaking blendshapes are not configured/available.
        if (!speakingBlendshapesAvailable || !IsValidBlendshapeIndex(currentVisemeIndex))
        {
            return;
        }

        // Start a new coroutine to lerp back to zero weight,
        // but store its reference in a separate variable
        // so we can still track the main speakCoroutine stuff.
        float currentWeight = meshRend.GetBlendShapeWeight(currentVisemeIndex);

        if (stopLerpCoroutine != null)
        {
            StopCoroutine(stopLerpCoroutine);
        }

        stopLerpCoroutine = StartCoroutine(StopLerpRoutine(currentVisemeIndex, currentWeight));
    }

    private IEnumerator StopLerpRoutine(int blendshapeIndex, float currentWeight)
    {
        yield return LerpBlendshapeWeight(blendshapeIndex, currentWeight, minWeight);

        // Once done, clear our reference to indicate we're not runnning a lerp anymore.
        stopLerpCoroutine = null;
    }

    private IEnumerator Speak()
    {
        // If meshRend is null, try to find it so we can set blendshapes if available.
        if (meshRend == null)
        {
            meshRend = GetComponentInChildren<SkinnedMeshRenderer>();
        }

        if (!speakingBlendshapesAvailable)
        {
            isSpeaking = false;
            speakCoroutine = null;
            yield break;
        }

        while (isSpeaking)
        {
            // Pick a random blendshape index each cycle
            currentVisemeIndex = Random.Range(firstSpeakingBlendshape, lastSpeakingBlendshape + 1);

            // Lerp from current weight to specified ending weight
            float targetWeight = CalculateBSWeight(currentVolume);
            float currentWeight = meshRend.GetBlendShapeWeight(currentVisemeIndex);
            // The lerp starts from the shape's present weight, so a shape left partly open blends
            // on without a jump.
            yield return LerpBlendshapeWeight(currentVisemeIndex, currentWeight, targetWeight);

            // Wait until isSpeaking is false or we've exceeded the wait time
            float waitTime = Random.Range(minInterval, maxInterval);
            float elapsedWait = 0f;
            // The wait ends early when speaking stops, so the mouth does not hold open after
            // speech ends.
            while (isSpeaking && elapsedWait < waitTime)
            {
                elapsedWait += Time.deltaTime;
                yield return null;
            }

            // If we exited the while loop due to waitTime being reached, lerp back to 0
            if (isSpeaking)
            {
                yield return LerpBlendshapeWeight(currentVisemeIndex, targetWeight, minWeight);
            }
        }

        // Exiting the loop because isSpeaking is false => mouth closing
        speakCoroutine = null;
    }

    private bool IsValidBlendshapeIndex(int blendshapeIndex)
    {
        return meshRend != null
               && meshRend.sharedMesh != null
               && blendshapeIndex >= 0
               && blendshapeIndex < meshRend.sharedMesh.blendShapeCount;
    }

    private void SetBlendShapeWeightSafe(int blendshapeIndex, float weight)
    {
        if (IsValidBlendshapeIndex(blendshapeIndex))
        {
            meshRend.SetBlendShapeWeight(blendshapeIndex, weight);
        }
    }

    private IEnumerator LerpBlendshapeWeight(int blendshapeIndex, float startWeight, float endWeight)
    {
        // Safety check: if this isn't a valid index on the current mesh, skip out.
        if (!IsValidBlendshapeIndex(blendshapeIndex))
        {
            yield break;
        }

        float elapsedTime = 0f;
        // A zero or negative duration becomes a tiny one, which avoids dividing by zero and
        // finishes in one frame.
        float duration = (lerpDuration > 0f) ? lerpDuration : 0.0001f;

        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            // t can exceed 1 on the last frame. Lerp clamps it, and the exact end weight is set
            // after the loop.
            float t = elapsedTime / duration;
            float newWeight = Mathf.Lerp(startWeight, endWeight, t);

            SetBlendShapeWeightSafe(blendshapeIndex, newWeight);
            yield return null;
        }

        // Ensure final value is exactly end weight
        SetBlendShapeWeightSafe(blendshapeIndex, endWeight);
    }

    private float CalculateBSWeight(float value)
    {
        float VolumeRange = maxVolume - minVolume;

        if (VolumeRange <= 0)
        {
            return lowestSpeakingWeight;
        }

        // Volume maps linearly onto weight, then is raised to at least lowestSpeakingWeight. For
        // example, a volume of 0.0125 gives about 50, so quiet speech still opens the mouth
        // halfway.
        float newWeight = (((value - minVolume) * (maxWeight - minWeight)) / (VolumeRange) + minWeight);

        if (newWeight > maxWeight)
        {
            newWeight = maxWeight;
        }

        if (newWeight < lowestSpeakingWeight)
        {
            newWeight = lowestSpeakingWeight;
        }

        return newWeight;
    }

}
