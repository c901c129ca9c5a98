using System.Collections;
using TMPro;
using UnityEngine;

public class ECGReadingController : MonoBehaviour
{
    [Header("Electrocardio Graph Simulation Configuration")]
    public CurrentHeartCondition heartCondition;
    public float sampleRate = 1000;
    public float duration = 10;
    public float heartRate = 60;
    private int numSamples;
    private float sampleInterval;
    private float time;
    public float amplitude = 1;

    [Header("Electrocardio Graph Configuration")]
    public TMP_Text ECGraphHeader;
    
    /// <summary>
    /// Runs one sample per sampleInterval for duration seconds; 1000 × 10 gives 10000 samples.
    /// </summary>
    void Start()
    {
        numSamples = Mathf.RoundToInt(sampleRate * duration);
        sampleInterval = 1.0f / sampleRate;
        time = 0;

        StartCoroutine(SimulateECG());
    }
    
    IEnumerator SimulateECG()
    {
        while (time <= duration)
        {
            // t is normalized to 0–1 over the run, so the sine uses that fraction, not seconds.
            float t = time / duration;

            // Generate the synthetic ECG signal at time 't'
            float ecgValue = amplitude * GenerateECGValue(t);

            // Log the ECG signal and show it on the header
            Debug.Log("Time: " + time + ", ECG Value: " + ecgValue * 100);

            ECGraphHeader.text = Mathf.RoundToInt(ecgValue * 100).ToString();

            // Wait for the sample interval
            time += sampleInterval;
            // WaitForSeconds cannot resume faster than once a frame, so 1 ms steps really advance
            // about one per frame.
            yield return new WaitForSeconds(sampleInterval);
        }
    }
    
    float GenerateECGValue(float t)
    {
        // Define the parameters for the synthetic ECG waveform
        float cardiacCycleDuration = 60.0f/heartRate; // Duration of the cardiac cycle in seconds
        // At 60 bpm the cycle is 1.0, so a full sine wave takes t = 1; noise adds up to ±0.1 on
        // top.
        float cyclePhase = Mathf.Sin(2 * Mathf.PI * t / cardiacCycleDuration);
        float noise = Random.Range(-0.1f, 0.1f);

        // Combine components to generate synthetic waveform
        float ecgValue = cyclePhase + noise;

        return ecgValue;
    }
}
