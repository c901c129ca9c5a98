using UnityEngine;
using UnityEngine.Events;

public class MaterialAlphaController : MonoBehaviour
{
    [Header("Renderer Settings")]
    [SerializeField]
    private Renderer targetRenderer;
    [SerializeField]
    private string colorPropertyName = "_Color";

    [Header("Alpha Control")]
    [SerializeField]
    private float currentAlpha = 1.0f;
    
    [SerializeField]
    private bool updateOnStart = true;

    [Header("Events")]
    [SerializeField]
    private UnityEvent<float> onAlphaChanged;

    private Material targetMaterial;
    private Color originalColor;
    /// <summary>
    /// Once true, Initialize returns at once until a new renderer is assigned through TargetRenderer.
    /// </summary>
    private bool isInitialized = false;

    // Public properties
    public Renderer TargetRenderer
    {
        get => targetRenderer;
        set
        {
            targetRenderer = value;
            // The flag is cleared so Initialize takes the material of the newly assigned renderer.
            isInitialized = false;
            Initialize();
        }
    }
    
    public float CurrentAlpha
    {
        get => currentAlpha;
        set => SetAlpha(value);
    }
    
    public UnityEvent<float> OnAlphaChanged => onAlphaChanged;

    void Start()
    {
        Initialize();
        
        if (updateOnStart)
        {
            SetAlpha(currentAlpha);
        }
    }

    void Initialize()
    {
        if (isInitialized) return;
        
        // Auto-find renderer if not assigned
        if (targetRenderer == null)
        {
            targetRenderer = GetComponent<Renderer>();
        }
        
        if (targetRenderer != null)
        {
            // Get the material (this creates an instance)
            targetMaterial = targetRenderer.material;
            
            if (targetMaterial != null)
            {
                // The starting colour is stored so ResetToOriginalAlpha can bring back the
                // material's first alpha.
                originalColor = targetMaterial.GetColor(colorPropertyName);
                isInitialized = true;
            }
            else
            {
                Debug.LogWarning("MaterialAlphaController: No material found on the target renderer!", this);
            }
        }
        else
        {
            Debug.LogWarning("MaterialAlphaController: No renderer assigned and no renderer found on this GameObject!", this);
        }
    }

    /// <summary>
    /// Sets the material's alpha value
    /// </summary>
    /// <param name="alpha">Alpha value (0-1)</param>
    public void SetAlpha(float alpha)
    {
        if (!isInitialized)
        {
            Initialize();
        }
        
        if (targetMaterial == null)
        {
            Debug.LogWarning("MaterialAlphaController: No material available!", this);
            return;
        }

        // Out-of-range inputs are clamped, so 1.4 becomes 1 and -0.2 becomes 0, both in
        // currentAlpha and in the event value.
        alpha = Mathf.Clamp01(alpha);
        currentAlpha = alpha;
        
        // The RGB is read fresh each call so colour changes made elsewhere are kept; only alpha is
        // replaced.
        Color currentColor = targetMaterial.GetColor(colorPropertyName);
        Color newColor = new Color(currentColor.r, currentColor.g, currentColor.b, alpha);
        
        targetMaterial.SetColor(colorPropertyName, newColor);
        
        // Invoke the event
        onAlphaChanged?.Invoke(alpha);
    }
    
    /// <summary>
    /// Smoothly transitions to a target alpha value
    /// </summary>
    /// <param name="targetAlpha">Target alpha value</param>
    /// <param name="duration">Transition duration in seconds</param>
    public void FadeToAlpha(float targetAlpha, float duration)
    {
        // Starting a second fade does not stop the first; both run and write alpha each frame.
        StartCoroutine(FadeCoroutine(targetAlpha, duration));
    }
    
    private System.Collections.IEnumerator FadeCoroutine(float targetAlpha, float duration)
    {
        float startAlpha = currentAlpha;
        float elapsedTime = 0f;
        
        // A zero or negative duration skips the loop and jumps straight to the target.
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            // Progress can pass 1 on the final frame; Lerp clamps it, so alpha never overshoots.
            float progress = elapsedTime / duration;
            float newAlpha = Mathf.Lerp(startAlpha, targetAlpha, progress);
            
            SetAlpha(newAlpha);
            yield return null;
        }
        
        // Ensure we reach the exact target value
        SetAlpha(targetAlpha);
    }

    /// <summary>
    /// Resets the material to its original alpha value
    /// </summary>
    public void ResetToOriginalAlpha()
    {
        if (isInitialized)
        {
            // Does nothing if the material was never found.
            SetAlpha(originalColor.a);
        }
    }

    /// <summary>
    /// Makes the material completely transparent
    /// </summary>
    public void MakeTransparent()
    {
        SetAlpha(0f);
    }

    /// <summary>
    /// Makes the material completely opaque
    /// </summary>
    public void MakeOpaque()
    {
        SetAlpha(1f);
    }

    /// <summary>
    /// Toggles between fully transparent and fully opaque
    /// </summary>
    public void ToggleTransparency()
    {
        // Exactly 0.5 counts as transparent, so the toggle makes it opaque.
        if (currentAlpha > 0.5f)
        {
            MakeTransparent();
        }
        else
        {
            MakeOpaque();
        }
    }
    
    void OnValidate()
    {
        // Update material in editor when alpha changes
        if (Application.isPlaying && isInitialized)
        {
            SetAlpha(currentAlpha);
        }
    }
}
