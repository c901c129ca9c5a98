/*
 * Pulses the green emission of the target's material between minIntensity and maxIntensity, moving
 * pulseSpeed units per second and reversing direction at each bound.
 */
using UnityEngine;

public class PulsatingEmission : MonoBehaviour
{
    public GameObject target;
    Material mat;

    void Start()
    {
        // Renderer.material gives this renderer its own material instance, so other objects
        // sharing the material do not pulse.
        mat = target.GetComponent<Renderer>().material;
        mat.EnableKeyword("_EMISSION");
        mat.SetColor("_EmissionColor", Color.green * minIntensity);
        currentIntensity = minIntensity;
        targetIntensity = maxIntensity;
    }

    void Update()
    {
        currentIntensity = Mathf.MoveTowards(currentIntensity, targetIntensity, Time.deltaTime * pulseSpeed);
        // Example: with the defaults 0 to 1 at speed 0.5, one rise takes two seconds, then the
        // target flips and the fall takes two more.
        if (currentIntensity >= maxIntensity)
        {
            currentIntensity = maxIntensity;
            targetIntensity = minIntensity;
        }
        else if (currentIntensity <= minIntensity)
        {
            currentIntensity = minIntensity;
            targetIntensity = maxIntensity;
        }
        mat.SetColor("_EmissionColor", Color.green * currentIntensity);
    }

    public float maxIntensity = 1f;
    public float minIntensity;
    public float pulseSpeed = 0.5f;
    private float currentIntensity;
    private float targetIntensity = 1f;
}
