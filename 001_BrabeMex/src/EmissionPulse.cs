/*
 * Periodically flashes the emission colour of one material. Update adds frame time to a timer and,
 * once pulseInterval seconds have passed with no pulse running, starts the DoPulse coroutine. That
 * coroutine ramps emission from black up to emissionOnColor and back down to black over
 * pulseDuration. The isPulsing flag, shared by Update and the coroutine, stops pulses from
 * overlapping. Every colour change goes through SetEmissionColor, which does nothing when no
 * material is assigned.
 */
using UnityEngine;
using System.Collections;

public class EmissionPulse : MonoBehaviour
{
    [SerializeField] protected Material targetMaterial;
    [SerializeField] protected Color emissionOnColor = Color.white;
    [SerializeField] protected float pulseInterval = 7f;
    [SerializeField] protected float pulseDuration = 0.5f;

    /// <summary>
    /// Applied once in Start, before any pulse; after the first pulse finishes, the emission rests
    /// at black instead.
    /// </summary>
    protected readonly Color startColor = new Color(12f, 12f, 12f);
    protected float timer = 0f;
    protected bool isPulsing = false;

    protected virtual void Start()
    {
        SetEmissionColor(startColor);
        if(targetMaterial != null)
        {
            targetMaterial.EnableKeyword("_EMISSION");
        }
    }

    protected virtual void Update()
    {
        timer += Time.deltaTime;

        if (!isPulsing && timer >= pulseInterval)
        {
            StartCoroutine(DoPulse());
            // The timer is reset only when a pulse starts and keeps counting during the pulse, so
            // with the defaults each pulse begins 7 s after the previous one began, not 7 s after
            // it ended.
            timer = 0f;
        }
    }

    protected virtual IEnumerator DoPulse()
    {
        isPulsing = true;

        // Each half takes pulseDuration / 2. With 0.5 s that is 0.25 s up and 0.25 s down, and at
        // t = 0.125 the factor is 0.5, halfway between black and emissionOnColor. A zero duration
        // skips both loops and jumps straight to the end colours.
        float halfDuration = pulseDuration / 2f;
        float t = 0f;

        // Lerp from black to emissionOnColor
        while (t < halfDuration)
        {
            float lerpFactor = t / halfDuration;
            SetEmissionColor(Color.Lerp(Color.black, emissionOnColor, lerpFactor));
            yield return null;
            t += Time.deltaTime;
        }

        // Reset t for the return pulse
        SetEmissionColor(emissionOnColor);

        t = 0f;

        // Lerp from emissionOnColor to black
        while (t < halfDuration)
        {
            float lerpFactor = t / halfDuration;
            SetEmissionColor(Color.Lerp(emissionOnColor, Color.black, lerpFactor));
            yield return null;
            t += Time.deltaTime;
        }

        // The loops stop before the factor reaches 1, so the end colour is written explicitly, as
        // emissionOnColor was between the halves. Clearing isPulsing only here lets Update
        // schedule the next pulse.
        SetEmissionColor(Color.black);
        isPulsing = false;
    }

    protected virtual void SetEmissionColor(Color color)
    {
        if(targetMaterial == null)
        {
            return;
        }

        targetMaterial.SetColor("_EmissionColor", color);
    }
}
