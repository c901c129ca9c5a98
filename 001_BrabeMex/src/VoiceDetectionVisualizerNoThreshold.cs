/*
 * Samples the microphone volume of a voice recording manager at a fixed interval and keeps a
 * rolling, normalized history of it. Start finds a manager if none is assigned, builds a label
 * style and creates one-pixel colored textures. Update appends readings to volumeHistory, and
 * OnDestroy frees the textures created in Start. Each reading is divided by a running peak, so
 * stored values fall between 0 and 1 relative to the loudest sound heard so far.
 */
using UnityEngine;
using System.Collections.Generic;

public class VoiceDetectionVisualizerNoThreshold : MonoBehaviour
{
    [SerializeField]
    private LabsVoiceRecordingManagerContinuousNoThreshold voiceRecordingManager;
    [SerializeField]
    private Vector2 position = new Vector2(20, 20);
    [SerializeField]
    private float width = 400f;
    [SerializeField]
    private float height = 50f;
    /// <summary>
    /// Caps volumeHistory; once it grows past this many readings, the oldest are dropped.
    /// </summary>
    [SerializeField]
    private int maxDataPoints = 100;
    [SerializeField]
    private float updateInterval = 0.05f;
    [SerializeField]
    private float maxVolume = 1f;
    [SerializeField]
    private float volumeSmoothing = 0.1f;
    [SerializeField]
    private float yScale = 1f;
    [SerializeField]
    private bool showScaleLines = true;
    [SerializeField]
    private int numberOfScaleLines = 5;

    private GUIStyle labelStyle;

    // Textures for bars
    private Texture2D volumeBarTexture;
    private Texture2D thresholdLineTexture;
    private Texture2D grayBarTexture;
    private Texture2D redBarTexture;
    private Texture2D greenBarTexture;

    // Data histories
    private Queue<float> volumeHistory;
    private float lastUpdateTime;
    /// <summary>
    /// Running peak used to normalize readings. It starts at 1 and only rises, never decaying.
    /// </summary>
    private float currentMaxVolume = 1f;

    void Start()
    {
        if (voiceRecordingManager == null)
        {
            voiceRecordingManager = FindFirstObjectByType<LabsVoiceRecordingManagerContinuousNoThreshold>();
        }

        // Initialize GUI style
        if (labelStyle == null)
        {
            labelStyle = new GUIStyle();
            labelStyle.normal.textColor = Color.white;
            labelStyle.fontSize = 14;
            labelStyle.fontStyle = FontStyle.Bold;
            labelStyle.alignment = TextAnchor.MiddleLeft;
        }

        // Initialize textures
        volumeBarTexture = new Texture2D(1, 1);
        volumeBarTexture.SetPixel(0, 0, new Color(0f, 0.8f, 0f, 0.8f)); // Green for volume
        volumeBarTexture.Apply();

        thresholdLineTexture = new Texture2D(1, 1);
        thresholdLineTexture.SetPixel(0, 0, new Color(1f, 0f, 0f, 0.8f)); // Red for threshold line
        thresholdLineTexture.Apply();

        grayBarTexture = new Texture2D(1, 1);
        grayBarTexture.SetPixel(0, 0, new Color(0.5f, 0.5f, 0.5f, 0.8f)); // Gray for no speech
        grayBarTexture.Apply();

        redBarTexture = new Texture2D(1, 1);
        redBarTexture.SetPixel(0, 0, new Color(1f, 0f, 0f, 0.8f)); // Red for above start threshold
        redBarTexture.Apply();

        greenBarTexture = new Texture2D(1, 1);
        greenBarTexture.SetPixel(0, 0, new Color(0f, 1f, 0f, 0.8f)); // Green for below start threshold
        greenBarTexture.Apply();

        volumeHistory = new Queue<float>();
        lastUpdateTime = Time.time;
    }

    void Update()
    {
        // Time-based throttle: with the default 0.05 s interval, a reading is taken at most about
        // 20 times per second, and fewer at low frame rates.
        if (Time.time - lastUpdateTime >= updateInterval)
        {
            if (voiceRecordingManager?.MicrophoneHandler != null)
            {
                float currentVolume = voiceRecordingManager.MicrophoneHandler.GetCurrentVolume();
                // The peak moves only a fraction toward a louder reading. With a peak of 1, a
                // reading of 2 and smoothing of 0.1, the peak becomes 1.1, and the reading
                // normalizes to 2 / 1.1, clamped to 1.
                currentMaxVolume = Mathf.Lerp(currentMaxVolume, Mathf.Max(currentMaxVolume, currentVolume), volumeSmoothing);
                float normalizedVolume = Mathf.Clamp01(currentVolume / currentMaxVolume);
                volumeHistory.Enqueue(normalizedVolume);

                while (volumeHistory.Count > maxDataPoints)
                {
                    volumeHistory.Dequeue();
                }
            }
            // The timer resets even when no handler is available, so a missed reading is skipped
            // rather than caught up later.
            lastUpdateTime = Time.time;
        }
    }

    void OnDestroy()
    {
        // Textures created at runtime are not freed along with the component, so each one is
        // destroyed here.
        if (volumeBarTexture != null)
        {
            Destroy(volumeBarTexture);
        }
        if (thresholdLineTexture != null)
        {
            Destroy(thresholdLineTexture);
        }
        if (grayBarTexture != null)
        {
            Destroy(grayBarTexture);
        }
        if (redBarTexture != null)
        {
            Destroy(redBarTexture);
        }
        if (greenBarTexture != null)
        {
            Destroy(greenBarTexture);
        }
    }
}
