/*
 * Pulses a renderer's color alpha between the cached original alpha and minAlpha by writing a
 * MaterialPropertyBlock each frame instead of editing the color on the materials. Awake finds the
 * renderer, the property ID, and caches the original materials and color. Play restarts the cycle
 * and can swap every material slot to highlightMaterial, whose color then becomes the base. Stop,
 * also run on disable and destroy, restores alpha and materials. originalColor and originalAlpha
 * are shared state, rewritten whenever the materials change.
 */
using UnityEngine;

/// <summary>
/// Manually strobes the material alpha/BaseColor alpha on an active 3D model.
///
/// This does NOT use a shader-side UnscaledTime variable.
/// It animates the renderer's material color at runtime via MaterialPropertyBlock.
/// </summary>
public class MaterialAlphaStrobe : MonoBehaviour
{
    [Header("Strobe")]
    [SerializeField] private bool playOnEnable = true;
    /// <summary>
    /// Seconds per full bright-dim-bright cycle.
    /// </summary>
    [SerializeField] private float cycleDuration = 1.25f;

    [Header("URP Color Property")]
    [SerializeField] private string colorPropertyName = "_BaseColor";

    [SerializeField] private Renderer targetRenderer = null;

    [Range(0f, 1f)]
    [SerializeField] private float minAlpha = 0f;


    [Header("Optional Highlight Material Replacement")]
    [SerializeField] private bool replaceMaterialsOnPlay = false;
    [SerializeField] private Material highlightMaterial = null;

    /// <summary>
    /// Reused for every write; ApplyAlpha reads the renderer's current block first so other
    /// overrides in it are kept.
    /// </summary>
    private MaterialPropertyBlock propertyBlock;
    private int colorPropertyId;

    private Material[] originalSharedMaterials;
    /// <summary>
    /// The RGB for every write; only the alpha is replaced.
    /// </summary>
    private Color originalColor;
    private float originalAlpha = 1f;

    private bool isPlaying;
    private bool materialsReplaced;
    private float timer;

    private void Awake()
    {
        if (targetRenderer == null)
        {
            targetRenderer = GetComponent<Renderer>();
        }

        propertyBlock = new MaterialPropertyBlock();
        colorPropertyId = Shader.PropertyToID(colorPropertyName);

        CacheOriginalMaterials();
        CacheOriginalColor();
    }

    private void OnEnable()
    {
        if (playOnEnable)
        {
            Play();
        }
    }

    private void OnDisable()
    {
        Stop();
    }

    private void OnDestroy()
    {
        Stop();
    }

    private void Update()
    {
        if (!isPlaying)
            return;

        if (targetRenderer == null)
            return;

        timer += Time.deltaTime;

        // Fraction of the current cycle: with cycleDuration 1.25 and timer 1.5, 1.5 / 1.25 = 1.2,
        // so t = 0.2.
        float t = Mathf.Repeat(timer / cycleDuration, 1f);

        // Smooth back-and-forth pulse between original alpha and minAlpha.
        float pulse = 0.5f + 0.5f * Mathf.Cos(t * Mathf.PI * 2f);

        // pulse is 1 at t = 0, giving originalAlpha, and 0 at t = 0.5, giving minAlpha; at t =
        // 0.25 pulse is 0.5, so with minAlpha 0 and originalAlpha 1 the alpha is 0.5.
        float alpha = Mathf.Lerp(
            minAlpha,
            originalAlpha,
            pulse);

        ApplyAlpha(alpha);
    }

    /// <summary>
    /// Restarts from full alpha. Without a renderer it returns before isPlaying is set, so Update
    /// stays idle.
    /// </summary>
    public void Play()
    {
        if (targetRenderer == null)
            return;

        timer = 0f;
        isPlaying = true;

        if (replaceMaterialsOnPlay)
        {
            ReplaceWithHighlightMaterial();
        }

        ApplyAlpha(originalAlpha);
    }

    /// <summary>
    /// Can run when not playing; the material restore acts only if materials were replaced.
    /// </summary>
    public void Stop()
    {
        isPlaying = false;

        RestoreOriginalAlpha();
        RestoreOriginalMaterials();
    }

    /// <summary>
    /// Originals are cached only while not already replaced, so a second call does not store the
    /// highlight materials as the originals.
    /// </summary>
    public void ReplaceWithHighlightMaterial()
    {
        if (targetRenderer == null || highlightMaterial == null)
            return;

        if (!materialsReplaced)
        {
            CacheOriginalMaterials();
        }

        // One slot per existing material, so a multi-material renderer shows the highlight on
        // every slot.
        Material[] replacementMaterials = new Material[targetRenderer.sharedMaterials.Length];

        for (int i = 0; i < replacementMaterials.Length; i++)
        {
            replacementMaterials[i] = highlightMaterial;
        }

        targetRenderer.sharedMaterials = replacementMaterials;

        materialsReplaced = true;

        // The highlight material's color becomes the base, so the strobe pulses its alpha rather
        // than the original's.
        CacheOriginalColorFromMaterial(highlightMaterial);
        ApplyAlpha(originalAlpha);
    }

    /// <summary>
    /// Rereads the base color from the restored materials so later writes use their color, not the
    /// highlight's.
    /// </summary>
    public void RestoreOriginalMaterials()
    {
        if (targetRenderer == null)
            return;

        if (!materialsReplaced)
            return;

        if (originalSharedMaterials == null)
            return;

        targetRenderer.sharedMaterials = originalSharedMaterials;

        materialsReplaced = false;

        CacheOriginalColor();
        ApplyAlpha(originalAlpha);
    }

    private void RestoreOriginalAlpha()
    {
        if (targetRenderer == null)
            return;

        ApplyAlpha(originalAlpha);
    }

    private void ApplyAlpha(float alpha)
    {
        if (targetRenderer == null)
            return;

        targetRenderer.GetPropertyBlock(propertyBlock);

        Color finalColor = originalColor;
        finalColor.a = alpha;

        propertyBlock.SetColor(colorPropertyId, finalColor);

        targetRenderer.SetPropertyBlock(propertyBlock);
    }

    private void CacheOriginalMaterials()
    {
        if (targetRenderer == null)
            return;

        originalSharedMaterials = targetRenderer.sharedMaterials;
    }

    /// <summary>
    /// Reads only the first material (sharedMaterial), even when the renderer has several.
    /// </summary>
    private void CacheOriginalColor()
    {
        if (targetRenderer == null || targetRenderer.sharedMaterial == null)
            return;

        CacheOriginalColorFromMaterial(targetRenderer.sharedMaterial);
    }

    private void CacheOriginalColorFromMaterial(Material material)
    {
        if (material == null)
            return;

        // If the material lacks the property, the previously cached color and alpha stay in use.
        if (!material.HasProperty(colorPropertyId))
            return;

        originalColor = material.GetColor(colorPropertyId);
        originalAlpha = originalColor.a;
    }
}
