/*
 * Drives all electron visuals from one clock each frame, using the speeds of the first visual and
 * a sine pulse remapped to 0..1, so every electron pulses and cycles colors in step.
 */
using UnityEngine;

public class ElectronVisualsManager : MonoBehaviour
{
    [SerializeField] private ElectronVisuals[] visuals;

    private float pulseSpeed;
    private float colorSpeed;
    private void Update()
    {
        if (visuals.Length == 0) return;

        pulseSpeed = visuals[0].EmissionPulseSpeed;
        colorSpeed = visuals[0].ColorCycleSpeed;

        float pulseTime = (Mathf.Sin(Time.time * pulseSpeed) + 1) * 0.5f;

        float colorCycleTime = Time.time * colorSpeed;

        for (int i = 0; i < visuals.Length; i++)
        {
            visuals[i].UpdateVisual(pulseTime, colorCycleTime);
        }
    }
}
