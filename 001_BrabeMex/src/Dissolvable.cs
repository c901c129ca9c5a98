/*
 * Replaces a renderer's material with a runtime copy of a dissolve material, then animates that
 * copy's _DissolveProgress float from 1 down to zero over dissolveSeconds. Optional particles and
 * audio play at the start. Awake makes the copy once. Dissolve, or the inspector test button,
 * restarts the coroutine, which caches the renderer's original material, raises OnDissolveFinish
 * at the end and puts the original back if swapBackToOriginalAfterDissolve is set. OnDisable
 * cancels a running dissolve and applies the same restore, so the finish event fires only for a
 * dissolve that ran to its end.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

[DisallowMultipleComponent]
public class Dissolvable : MonoBehaviour
{
    private static readonly int DissolveProgressID = Shader.PropertyToID("_DissolveProgress");

    [Header("Refs")]
    [SerializeField] private Renderer targetRenderer;
    [SerializeField] private Material dissolveMaterial;

    [SerializeField, Min(0.01f)] private float dissolveSeconds = 4f;

    [Header("Behavior")]
    [SerializeField] private bool swapBackToOriginalAfterDissolve = true;

    [Header("Optional Extras")]
    [SerializeField] private ParticleSystem acidifyParticle;
    [SerializeField] private AudioSource acidifyAudio;

    public delegate void OnDissolveFinishDelegate();
    public event OnDissolveFinishDelegate OnDissolveFinish;

    private Material _originalMaterial;
    /// <summary>
    /// Shared by every dissolve of this component and created only once, so restarts and renderer
    /// changes reuse the same copy.
    /// </summary>
    private Material _runtimeDissolveInstance;
    private Coroutine _dissolveRoutine;

    private void Awake()
    {
        EnsureDissolveInstance();
    }

    private void OnDisable()
    {
        if (_dissolveRoutine != null)
        {
            StopCoroutine(_dissolveRoutine);
            _dissolveRoutine = null;
        }

        if (swapBackToOriginalAfterDissolve)
        {
            RestoreOriginalMaterialIfPossible();
        }
    }

    [Button("Test Dissolve")]
    public void TestDissolve()
    {
        Dissolve();
    }

    public void Dissolve()
    {
        if (targetRenderer == null || dissolveMaterial == null)
        {
            return;
        }

        // A second call restarts from full progress instead of running two routines on the same
        // material copy.
        if (_dissolveRoutine != null)
        {
            StopCoroutine(_dissolveRoutine);
        }

        _dissolveRoutine = StartCoroutine(DissolveRoutine());
    }

    public void SetTargetRenderer(Renderer renderer)
    {
        targetRenderer = renderer;
        // Cleared so a later restore cannot put the previous renderer's material onto the new one;
        // the next dissolve caches afresh.
        _originalMaterial = null;
        EnsureDissolveInstance();
    }

    private void EnsureDissolveInstance()
    {
        if (_runtimeDissolveInstance != null)
        {
            return;
        }

        if (dissolveMaterial == null)
        {
            return;
        }

        // Create a runtime instance so changing properties doesn't modify the asset.
        _runtimeDissolveInstance = new Material(dissolveMaterial);
    }

    private IEnumerator DissolveRoutine()
    {
        EnsureDissolveInstance();
        if (_runtimeDissolveInstance == null)
        {
            yield break;
        }

        // Assign dissolve material
        // A restart finds the dissolve copy already on the renderer; the cached original is kept.
        if (targetRenderer.sharedMaterial != _runtimeDissolveInstance)
        {
            _originalMaterial = targetRenderer.material; // instance cache
        }
        targetRenderer.material = _runtimeDissolveInstance;

        // Start of acidify particle effect
        if (acidifyParticle)
        {
            acidifyParticle.Play();
        }

        // Sound
        if (acidifyAudio)
        {
            acidifyAudio.Play();
        }

        // Lerp using the ID and the inverse of the dissolveSeconds variable to avoid a division op
        float invDuration = 1f / Mathf.Max(0.0001f, dissolveSeconds);
        // Example: dissolveSeconds 4 gives invDuration 0.25; at 60 fps each frame subtracts about
        // 0.0042, so t reaches zero after roughly 240 frames.
        float t = 1f;

        _runtimeDissolveInstance.SetFloat(DissolveProgressID, 1f);

        while (t > 0f)
        {
            // Set before the decrement, so the last value written inside the loop is still
            // positive; the final value is written after the loop.
            _runtimeDissolveInstance.SetFloat(DissolveProgressID, t);
            t -= Time.deltaTime * invDuration;
            yield return null;
        }

        _runtimeDissolveInstance.SetFloat(DissolveProgressID, -0.07f);
        OnDissolveFinish?.Invoke();

        if (swapBackToOriginalAfterDissolve)
        {
            RestoreOriginalMaterialIfPossible();
        }

        _dissolveRoutine = null;
    }

    private void RestoreOriginalMaterialIfPossible()
    {
        if (targetRenderer == null || _originalMaterial == null)
        {
            return;
        }

        targetRenderer.material = _originalMaterial;
    }
    
}
