/*
 * Gives an electron its pulsing look. At Start it replaces any ParticleSystem and Light on the
 * object with a configured trail and point light. Each frame ElectronVisualsManager calls
 * UpdateVisual with shared timings, which sets the renderer's _BaseColor, the scale, and the light
 * and trail colors from a cycling palette and the electron's energy. enableVisualEffects gates
 * those updates, while EnableVisuals also switches the material emission, trail emission and
 * light.
 */
using UnityEngine;

[RequireComponent(typeof(ElectronMovement))]
public class ElectronVisuals : MonoBehaviour
{
    [Header("Visual Settings")]
    public Color baseColor = new Color(0.3f, 0.7f, 1f);
    public float pulseSpeed = 2f;
    public float minScale = 0.8f;
    public float maxScale = 1.2f;
    
    [Header("Emission Settings")]
    public float baseEmissionIntensity = 0.5f;  // Base glow intensity
    public float emissionPulseIntensity = 0.3f;  // How much the glow pulses
    public float emissionPulseSpeed = 3f;  // General emission speed
    [Range(0f, 2f)]
    public float energyEmissionInfluence = 0.5f;  // How much energy affects emission
    public float colorCycleSpeed = 0.5f;  // How fast colors cycle

    /// <summary>
    /// When false, UpdateVisual leaves the renderer alone, so colors set elsewhere, such as the
    /// temperature control's black base, stay in place.
    /// </summary>
    public bool enableVisualEffects = true;

    [Header("Trail Settings")]
    public bool enableTrail = true;
    public float trailLifetime = 0.5f;
    public float trailSize = 0.2f;

    [Header("Glow Settings")]
    public bool enableGlow = true;
    public float glowRange = 2f;
    public float minGlowIntensity = 0.5f;
    public float maxGlowIntensity = 2f;

    /// <summary>
    /// ElectronVisualsManager reads these from the first visual only, so the values on other
    /// instances do not change the shared clock.
    /// </summary>
    public float EmissionPulseSpeed => emissionPulseSpeed;
    public float ColorCycleSpeed => colorCycleSpeed;

    private ElectronMovement electronMovement;
    private ParticleSystem trailEffect;
    private Light electronGlow;
    private Renderer electronRenderer;
    private MaterialPropertyBlock propBlock;

    private static readonly Color[] cycleColors = new Color[]
    {
        new Color(0.3f, 0.7f, 1f),    // Light blue
        new Color(0.3f, 1f, 0.7f),    // Light green
        new Color(0.7f, 1f, 0.3f),    // Yellow-green
        new Color(1f, 0.7f, 0.3f),    // Orange
        new Color(0.7f, 0.3f, 1f),    // Purple
    };

    private void Start()
    {
        electronMovement = GetComponent<ElectronMovement>();
        electronRenderer = GetComponent<Renderer>();
        propBlock = new MaterialPropertyBlock();
        SetupVisualEffects();
    }

    private void SetupVisualEffects()
    {
        if (enableTrail)
        {
            SetupTrail();
        }

        if (enableGlow)
        {
            SetupGlow();
        }
    }

    private void SetupTrail()
    {
        var existingParticle = GetComponent<ParticleSystem>();
        // DestroyImmediate removes any existing system at once so that the AddComponent below does
        // not collide with it.
        if (existingParticle != null) DestroyImmediate(existingParticle);

        trailEffect = gameObject.AddComponent<ParticleSystem>();
        var main = trailEffect.main;
        // This start color is only the initial value; UpdateVisual replaces it each frame with the
        // current emission color.
        main.startColor = baseColor;
        main.startLifetime = trailLifetime;
        main.startSize = trailSize;

        var trails = trailEffect.trails;
        trails.enabled = true;
        trails.ratio = 1f;
        trails.lifetime = 0.2f;
    }

    private void SetupGlow()
    {
        var existingLight = GetComponent<Light>();
        if (existingLight != null) DestroyImmediate(existingLight);

        electronGlow = gameObject.AddComponent<Light>();
        electronGlow.type = LightType.Point;
        electronGlow.color = baseColor;
        electronGlow.intensity = minGlowIntensity;
        electronGlow.range = glowRange;
    }

    public void UpdateVisual(float pulseTime, float colorCycleTime)
    {
        // Also returns when Start found no Renderer.
        if (!enableVisualEffects || electronRenderer == null) return;

        float energy = electronMovement.Energy;

        // Calculate emission colors using actual color properties
        int baseColorIndex = Mathf.FloorToInt(colorCycleTime % cycleColors.Length);
        // Example: colorCycleTime 6.25 with five colors gives base index 1, next index 2 and a
        // lerp of 0.25.
        int nextColorIndex = (baseColorIndex + 1) % cycleColors.Length;
        float lerpValue = colorCycleTime % 1f;

        // Get current color
        Color currentColor = Color.Lerp(cycleColors[baseColorIndex], cycleColors[nextColorIndex], lerpValue);

        // Create emission colors based on current color
        Color minEmissionColor = currentColor * 0.2f;  // Dim version of current color
        // With pulseTime 0.5 and the default intensity of 0.5, the emission comes out at 0.35
        // times the current color.
        Color maxEmissionColor = currentColor * baseEmissionIntensity;  // Bright version

        // Blend between dim and bright based on pulse
        Color emissionColor = Color.Lerp(minEmissionColor, maxEmissionColor, pulseTime);

        // Influence from energy
        float energyInfluence = 1f + (energy * energyEmissionInfluence);
        // Energy brightens it further: energy 0.8 with influence 0.5 scales it by 1.4, giving 0.49
        // times the current color.
        Color finalEmissionColor = emissionColor * energyInfluence;


        // The result goes into _BaseColor through the property block, which overrides the material
        // per renderer without making a material copy.
        electronRenderer.GetPropertyBlock(propBlock);
        propBlock.SetColor("_BaseColor", finalEmissionColor);
        electronRenderer.SetPropertyBlock(propBlock);

        // Update scale
        transform.localScale = Vector3.one * Mathf.Lerp(minScale, maxScale, pulseTime);

        // Update glow light
        if (electronGlow != null && enableGlow)
        {
            // Update light intensity
            electronGlow.intensity = Mathf.Lerp(minGlowIntensity, maxGlowIntensity, energy) * (0.5f + pulseTime * 0.5f);
            // With energy 0.8 and pulseTime 0.5, the intensity above is Lerp(0.5, 2, 0.8) = 1.7
            // times 0.75 = 1.275; the light and trail take the color before energy scaling.
            electronGlow.color = emissionColor;
        }
        
        // Update trail particle system if present
        if (trailEffect != null && enableTrail)
        {
            var main = trailEffect.main;
            main.startColor = emissionColor;
        }
    }
    public void EnableVisuals(bool enable)
    {
        // Disabling the component does not stop UpdateVisual, because the manager calls it
        // directly; the enableVisualEffects flag is what stops it.
        this.enabled = enable;
        enableVisualEffects = enable;
        
        if (electronRenderer != null)
        {
            // Reading .material gives this renderer its own material instance, so the keyword
            // changes affect only this electron.
            var material = electronRenderer.material;
            if (enable)
            {
                material.EnableKeyword("_EMISSION");
                material.SetFloat("_UseEmission", 1);
            }
            else
            {
                material.DisableKeyword("_EMISSION");
                material.SetFloat("_UseEmission", 0);
            }
        }

        if (trailEffect != null)
        {
            var emission = trailEffect.emission;
            emission.enabled = enable && enableTrail;
        }
        
        if (electronGlow != null)
        {
            electronGlow.enabled = enable && enableGlow;
        }
        
        if (!enable)
        {
            // Resets the pulse scale so a disabled electron stays at its normal size.
            transform.localScale = Vector3.one;
        }
    }
}
