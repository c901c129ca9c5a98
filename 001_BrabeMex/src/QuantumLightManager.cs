/*
 * Lets buttons step a light through three colors and three intensities and adjusts a particle
 * system to match. The frequency methods move colorIndex within the palette and recolor the light
 * and five emissive renderers. The intensity methods move the light's intensity in 0.1 steps.
 * After every change, CheckParticleEmission decides whether particles play, and picks an emission
 * rate from the color and intensity, pulling intensity back down where a color allows less.
 */
using UnityEngine;

public class QuantumLightManager : MonoBehaviour
{
    [SerializeField] private Light lightSource;
    [SerializeField] private Renderer lightRenderer;
    [SerializeField] private Renderer lightRenderer2;
    [SerializeField] private Renderer lightRenderer3;
    [SerializeField] private Renderer lightRenderer4;
    [SerializeField] private Renderer lightRenderer5;
    [SerializeField] private ParticleSystem particleSystem;
    
    
    /// <summary>
    /// Index order runs from the lowest to the highest frequency color, and CheckParticleEmission's
    /// cases depend on this order.
    /// </summary>
    private Color[] colors = { Color.yellow, new Color(0.8f, 0.6f, 1f), new Color(0.5f, 0f, 0.5f) }; //yellow, light purple, dark purple
    public int colorIndex = 0;
    
    
    /// <summary>
    /// The limits are checked before each 0.1 step, so intensity moves roughly between 0.1 and 0.3.
    /// At about 0.2, 0.2 &gt; 0.11 allows a drop to about 0.1, and at 0.1 it stops.
    /// </summary>
    private float maxIntensity = 0.3f;
    private float minIntensity = 0.11f;

    void Start()
    {
        SetLightColor(colors[colorIndex]);
    }

    //Move to the next, higher-frequency color
    public void IncreaseLightFrequency()
    {
        // At the last color the index stays put, but emission is still rechecked.
        if (colorIndex < colors.Length - 1)
        {
            colorIndex++;
            SetLightColor(colors[colorIndex]);
            
        }
        
        CheckParticleEmission();
    }
    
    //Move to the previous, lower-frequency color
    public void DecreaseLightFrequency()
    {
        if (colorIndex > 0)
        {
            colorIndex--;
            SetLightColor(colors[colorIndex]);
        }
        
        CheckParticleEmission();
    }
    
    //Increase light intensity (more photons =  more energy)
    public void IncreaseLightIntensity()
    {
        // After the step, CheckParticleEmission may pull the intensity back down again, for
        // example to 0.1 at the first color.
        if (lightSource.intensity < maxIntensity)
        {
            lightSource.intensity += 0.1f; // Increase light intensity
        }
        
        CheckParticleEmission();
    }
    
    // Decrease light intensity (fewer photons = less energy)      
    public void DecreaseLightIntensity()
    {
        if (lightSource.intensity > minIntensity)
        {
            lightSource.intensity -= 0.1f; // Decrease light intensity
        }
        
        CheckParticleEmission();
    }

// Ultraviolet light is at the highest photon energy (blue,purple, higher photons)
// Infrared light is at the lowest photon energy (cold, colorful, and has lower photons)
    private void SetLightColor(Color color)
    {
        // Only the light's color changes here; its intensity and the particle rate are handled by
        // CheckParticleEmission.
        lightSource.color = color; // set light color

        // set the light sphere color and emission
        if (lightRenderer != null)
        {
            // Each renderer gets its own material instance, which is tinted, and the same color is
            // written to the shader's emission color.
            lightRenderer.material.color = color;
            lightRenderer.material.SetColor("_EmissionColor", color);
            lightRenderer2.material.color = color;
            lightRenderer2.material.SetColor("_EmissionColor", color);
            lightRenderer3.material.color = color;
            lightRenderer3.material.SetColor("_EmissionColor", color);
            lightRenderer4.material.color = color;
            lightRenderer4.material.SetColor("_EmissionColor", color);
            lightRenderer5.material.color = color;
            lightRenderer5.material.SetColor("_EmissionColor", color);
        }
    }
    
    /// <summary>
    /// Plays the particle system for the two purple colors and stops it for yellow. The switch then
    /// maps the current intensity to an emission rate: yellow gives 5 and forces 0.1, light purple
    /// gives 5 or 25 and caps at 0.2, and dark purple gives 5, 25 or 50 for 0.1, 0.2 or 0.3.
    /// </summary>
    private void CheckParticleEmission()
    {
        //emit particles only for the purple colors
        if (colorIndex > 0)
        {
            Debug.Log("colorIndex > 0");
            particleSystem.Play();
        }
        else
        {
            Debug.Log("else statement");
            particleSystem.Stop();
        }

        // Intensity is compared with Approximately, so a value that matches none of 0.1, 0.2 or
        // 0.3 leaves the rate as it was.
        switch (colorIndex)
        {
            case 0:
                
                if (Mathf.Approximately(lightSource.intensity, 0.1f))
                {
                    SetEmissionRate(particleSystem, 5f);
                }
                
                else if (Mathf.Approximately(lightSource.intensity, 0.2f))
                {
                    // Yellow allows only the lowest intensity, so a raised intensity is snapped
                    // back to 0.1.
                    SetEmissionRate(particleSystem, 5f);
                    lightSource.intensity = 0.1f;
                }
                
                else if (Mathf.Approximately(lightSource.intensity, 0.3f)) 
                {
                    SetEmissionRate(particleSystem, 5f);
                    lightSource.intensity = 0.1f;
                }
                
                break;

            case 1:
                
                if (Mathf.Approximately(lightSource.intensity, 0.1f))
                {
                    SetEmissionRate(particleSystem, 5f);
                }
                
                else if (Mathf.Approximately(lightSource.intensity, 0.2f))
                {
                    SetEmissionRate(particleSystem, 25f);
                }
                
                else if (Mathf.Approximately(lightSource.intensity, 0.3f))
                {
                     // Light purple tops out at 0.2: an increase to 0.3 keeps the rate at 25 and
                     // drops the intensity back.
                     SetEmissionRate(particleSystem, 25f);
                     lightSource.intensity = 0.2f;
                }

                break;

            case 2:

                Debug.Log(lightSource.intensity);
                if (Mathf.Approximately(lightSource.intensity, 0.1f))
                {
                    SetEmissionRate(particleSystem, 5f);
                }

                else if (Mathf.Approximately(lightSource.intensity, 0.2f))
                {
                    SetEmissionRate(particleSystem, 25f);
                }

                else if (Mathf.Approximately(lightSource.intensity, 0.3f))
                {
                    // Only dark purple reaches the highest rate, 50.
                    SetEmissionRate(particleSystem, 50f);
                }

                break;
        }
    }

    /// <summary>
    /// The emission module is a handle that writes through to the system, so setting the rate on
    /// the local copy changes the particle system itself.
    /// </summary>
    public void SetEmissionRate(ParticleSystem particleSystem, float rate)
    {
        var emission = particleSystem.emission;
        emission.rateOverTime = rate;
    }
}
