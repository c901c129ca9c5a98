/*
 * Draws an on-screen microphone volume meter with Unity's immediate-mode GUI. Update samples the
 * recording manager's microphone volume once per updateInterval, scales it against a running peak
 * and appends it to a bounded queue. OnGUI reads that queue each GUI pass to draw a recording
 * status label, optional scale lines, one colored bar per sample and the start and end threshold
 * lines. Start has to run first, because it builds the label style, textures and queue the other
 * two methods use.
 */
using UnityEngine;
using System.Collections.Generic;
using BRATAREL;

/// <summary>
/// Simple script to draw the volume over time of the recorded audio
/// </summary>
public class VoiceDetectionVisualizer : MonoBehaviour
{
    /// <summary>
    /// If left unassigned, Start searches the scene for one; if none is found or it has no
    /// MicrophoneHandler, Update stores nothing and OnGUI draws nothing.
    /// </summary>
    [SerializeField] private VoiceRecordingManager voiceRecordingManager;
    [SerializeField] private Vector2 position = new Vector2(20f, 20f);
    [SerializeField] private float width = 400f;
    [SerializeField] private float height = 50f;
    [SerializeField] private int maxDataPoints = 100;
    [SerializeField] private float updateInterval = 0.05f;
    /// <summary>
    /// Only the threshold values are divided by this; bar heights are scaled by currentMaxVolume
    /// instead.
    /// </summary>
    [SerializeField] private float maxVolume = 1f; // Maximum expected volume value
    /// <summary>
    /// Used as the Lerp factor applied once per sample, so 0 freezes the peak and 1 jumps straight
    /// to a louder sample.
    /// </summary>
    [SerializeField] private float volumeSmoothing = 0.1f; // How quickly currentMaxVolume adapts
    [SerializeField] private float yScale = 1f; // Vertical scaling factor (0-1)
    [SerializeField] private bool showScaleLines = true;
    [SerializeField] private int numberOfScaleLines = 5;

    private GUIStyle labelStyle;
    private Texture2D volumeBarTexture;
    private Texture2D thresholdLineTexture;
    private Texture2D grayBarTexture;
    private Texture2D redBarTexture;
    private Texture2D greenBarTexture;
    /// <summary>
    /// Holds normalized samples from oldest to newest, capped at maxDataPoints entries.
    /// </summary>
    private Queue<float> volumeHistory;
    private float lastUpdateTime;
    /// <summary>
    /// Only ever grows, since it is lerped toward the larger of itself and the new sample; starting
    /// at 1, samples at or below 1 never move it.
    /// </summary>
    private float currentMaxVolume = 1f;

    void Start()
    {
        if (voiceRecordingManager == null)
        {
            voiceRecordingManager = FindObjectOfType<VoiceRecordingManager>();
        }

        if (labelStyle == null)
        {
            labelStyle = new GUIStyle();
            labelStyle.normal.textColor = Color.white;
            labelStyle.fontSize = 14;
            labelStyle.fontStyle = FontStyle.Bold;
            labelStyle.alignment = TextAnchor.MiddleLeft;
        }

        // Create textures
        volumeBarTexture = new Texture2D(1, 1);
        volumeBarTexture.SetPixel(0, 0, new Color(0f, 0.8f, 0f, 0.8f));
        volumeBarTexture.Apply();

        // The only texture from Start that OnGUI draws, used for both the scale lines and the
        // threshold lines.
        thresholdLineTexture = new Texture2D(1, 1);
        thresholdLineTexture.SetPixel(0, 0, new Color(1f, 0f, 0f, 0.8f));
        thresholdLineTexture.Apply();

        grayBarTexture = new Texture2D(1, 1);
        grayBarTexture.SetPixel(0, 0, new Color(0.5f, 0.5f, 0.5f, 0.8f));
        grayBarTexture.Apply();

        redBarTexture = new Texture2D(1, 1);
        redBarTexture.SetPixel(0, 0, new Color(1f, 0f, 0f, 0.8f));
        redBarTexture.Apply();

        greenBarTexture = new Texture2D(1, 1);
        greenBarTexture.SetPixel(0, 0, new Color(0f, 1f, 0f, 0.8f));
        greenBarTexture.Apply();

        volumeHistory = new Queue<float>();
        lastUpdateTime = Time.time;
    }

    void Update()
    {
        // Throttled by elapsed time rather than frames; with 0.05 s and 100 points the queue spans
        // about the last five seconds.
        if (Time.time - lastUpdateTime >= updateInterval)
        {
            if (voiceRecordingManager?.MicrophoneHandler != null)
            {
                float newVolume = voiceRecordingManager.MicrophoneHandler.GetCurrentVolume();
                
                // Update current max volume with smoothing for adaptive scaling
                currentMaxVolume = Mathf.Lerp(currentMaxVolume, Mathf.Max(currentMaxVolume, newVolume), volumeSmoothing);
                
                // Normalize against the adaptive max and clamp between 0 and 1
                float normalizedVolume = Mathf.Clamp01((newVolume / currentMaxVolume));
                
                // With the peak at 1 a sample of 0.4 is stored as 0.4; after a 2.0 sample lifts
                // the peak to 1.1 (smoothing 0.1), the same 0.4 is stored as about 0.36.
                volumeHistory.Enqueue(normalizedVolume);

                // Remove old data points
                while (volumeHistory.Count > maxDataPoints)
                {
                    volumeHistory.Dequeue();
                }
            }

            // Reset even when no handler is present, so retries stay on the same interval.
            lastUpdateTime = Time.time;
        }
    }

    void OnGUI()
    {
        if (voiceRecordingManager?.MicrophoneHandler == null)
        {
            return;
        }

        // Add recording status
        string statusText = voiceRecordingManager.IsRecording ? "Recording" : "Not Recording";
        Color statusColor = voiceRecordingManager.IsRecording ? new Color(1, 0.3f, 0.3f) : new Color(0.5f, 0.5f, 0.5f);
        
        // labelStyle is shared, so the scale labels drawn below also take this status color.
        labelStyle.normal.textColor = statusColor;
        GUI.Label(
            new Rect(position.x, position.y - 20, width, 20),
            statusText,
            labelStyle
        );

        // Draw scale lines and labels if enabled
        if (showScaleLines)
        {
            // The loop is inclusive, so 5 gives six lines at 0, 0.2, 0.4, 0.6, 0.8 and 1.
            for (int i = 0; i <= numberOfScaleLines; i++)
            {
                float value = (float)i / numberOfScaleLines;
                // GUI y grows downward, so value 0 sits at the bottom edge; with position.y 20,
                // height 50 and yScale 1, value 0.2 gives y = 60.
                float y = position.y + height - (value * height * yScale);
                
                // Draw line
                GUI.DrawTexture(
                    new Rect(
                        position.x,
                        y,
                        width,
                        1
                    ),
                    thresholdLineTexture
                );
                
                // Draw label
                float scaleValue = value * currentMaxVolume; // Higher value at top
                string labelText = scaleValue.ToString("F2");
                GUI.Label(
                    new Rect(position.x - 40, y - 10, 35, 20),
                    labelText,
                    labelStyle
                );
            }
        }

        // Bars fill the full width only once the queue is full; 400 px over 100 points gives 4 px
        // bars, and fewer samples leave the right side empty.
        float barWidth = width / maxDataPoints;
        int i2 = 0;
        float[] dataPoints = volumeHistory.ToArray();
        // Samples are tested against the end threshold over maxVolume, even though they were
        // normalized by currentMaxVolume.
        float normalizedEndThreshold = voiceRecordingManager.EndVolumeThreshold / maxVolume;
        
        // Draw volume bars
        foreach (float volume in dataPoints)
        {
            float barHeight = volume * height * yScale;
            
            Rect barRect = new Rect(
                position.x + (i2 * barWidth),
                position.y + height - barHeight,
                barWidth,
                barHeight
            );

            Color barColor;
            // The array keeps queue order, so the last element is the newest sample.
            if (!voiceRecordingManager.IsRecording && i2 == dataPoints.Length - 1)
            {
                barColor = new Color(0.5f, 0.5f, 0.5f, 0.8f); // Latest bar gray when not recording
            }
            else if (volume < normalizedEndThreshold)
            {
                barColor = new Color(1f, 0, 0, 0.8f); // Red below end threshold
            }
            else
            {
                barColor = new Color(0, 1f, 0, 0.8f); // Green at or above end threshold
            }

            // Create a temporary texture with the current color
            Texture2D barTexture = new Texture2D(1, 1);
            barTexture.SetPixel(0, 0, barColor);
            barTexture.Apply();

            GUI.DrawTexture(barRect, barTexture);
            // Destroyed right after drawing so the per-bar textures made on every GUI pass do not
            // pile up.
            Destroy(barTexture);

            i2++;
        }

        // Draw both threshold lines
        float startThresholdHeight = (voiceRecordingManager.StartVolumeThreshold / maxVolume) * height * yScale;
        // With a threshold of 0.3, maxVolume 1, height 50 and yScale 1, the line sits 15 px above
        // the bottom edge.
        float endThresholdHeight = (voiceRecordingManager.EndVolumeThreshold / maxVolume) * height * yScale;
        
        // Start threshold line
        Rect startLineRect = new Rect(
            position.x,
            position.y + height - startThresholdHeight,
            width,
            2
        );
        
        // End threshold line
        Rect endLineRect = new Rect(
            position.x,
            position.y + height - endThresholdHeight,
            width,
            2
        );

        // Both lines use the same red texture and 2 px height, so they look identical on screen.
        GUI.DrawTexture(startLineRect, thresholdLineTexture);
        GUI.DrawTexture(endLineRect, thresholdLineTexture);
    }

    /// <summary>
    /// Releases the textures created in Start; the per-bar textures have already been destroyed in
    /// OnGUI.
    /// </summary>
    void OnDestroy()
    {
        // Cleanup textures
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
