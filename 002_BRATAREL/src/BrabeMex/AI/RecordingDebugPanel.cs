/*
 * Draws an IMGUI debug panel showing a voice recording manager's state, its thresholds and a
 * scrolling graph of microphone volume. Update samples the microphone handler every frame into a
 * 100-slot ring buffer and, while the manager records, times how long volume stays under the end
 * threshold. OnGUI reads that state to print status lines, derive the remaining silence time and
 * plot the graph. Start fills missing references from the manager's singleton, and OnDestroy
 * removes the subscription made there.
 */
using UnityEngine;
using BRATAREL;

namespace BrabeMex.AI {
    /// <summary>
    /// Debug panel for monitoring voice recording status and volume thresholds.
    /// Provides real-time visualization of microphone volume levels, recording state,
    /// and threshold settings to help developers understand and troubleshoot voice recording behavior.
    /// </summary>
    public class RecordingDebugPanel : MonoBehaviour {
        [Header("References")]
        [SerializeField] private VoiceRecordingManager voiceRecordingManager;
        /// <summary>
        /// If the inspector leaves this empty, Start takes it from the manager; if both stay null,
        /// volume reads fall back to 0 and the graph history stops advancing.
        /// </summary>
        [SerializeField] private MicrophoneHandlerBase microphoneHandler;
        
        [Header("Debug Panel Settings")]
        [SerializeField] private bool showDebugPanel = true;
        /// <summary>
        /// Top-left corner and size, in screen pixels, of the GUILayout area the whole panel is
        /// laid out in.
        /// </summary>
        [SerializeField] private Vector2 panelPosition = new Vector2(10, 10);
        [SerializeField] private Vector2 panelSize = new Vector2(400, 600);
        
        [Header("Graph Settings")]
        [SerializeField] private float graphScale = 1000f; // Scale factor for better visibility of small values
        [SerializeField] private float maxVolumeDisplay = 0.002f; // Maximum volume to display (adjust based on your mic)
        [SerializeField] private bool useLogScale = true; // Use logarithmic scale for better visibility
        
        // Debug information tracking
        private bool wasRecording;
        /// <summary>
        /// Time.time of the last OnRecordingStarted event; OnGUI subtracts it from the current time
        /// to show the duration.
        /// </summary>
        private float recordingStartTime;
        /// <summary>
        /// Time.time of the first frame in the current run below the end threshold, and 0 while no
        /// run is active.
        /// </summary>
        private float volumeBelowThresholdStartTime;
        private bool isVolumeBelowThreshold;
        private float lastVolumeCheckTime;
        
        // Volume history for graph
        private float[] volumeHistory = new float[VOLUME_HISTORY_SIZE];
        /// <summary>
        /// After each Update every slot holds the same value, because the loop there rewrites the
        /// whole array with the manager's current threshold.
        /// </summary>
        private float[] startThresholdHistory = new float[VOLUME_HISTORY_SIZE];
        private float[] endThresholdHistory = new float[VOLUME_HISTORY_SIZE];
        /// <summary>
        /// Sizes the three history arrays above, and drives the ring index and the clear loop.
        /// </summary>
        private const int VOLUME_HISTORY_SIZE = 100;
        /// <summary>
        /// Slot the next sample is written to, which once the buffer has wrapped is also the oldest
        /// sample; DrawLine starts reading from here.
        /// </summary>
        private int volumeHistoryIndex = 0;

        private void Start() {
            // Initialize references if not set
            if (voiceRecordingManager == null) {
                // Inspector references take priority; the singleton is only consulted when the
                // field was left empty.
                voiceRecordingManager = VoiceRecordingManager.Instance;
            }
            
            if (microphoneHandler == null && voiceRecordingManager != null) {
                microphoneHandler = voiceRecordingManager.MicrophoneHandler;
            }
            
            // Subscribe to recording events if voice recording manager is available
            if (voiceRecordingManager != null) {
                voiceRecordingManager.OnRecordingStarted += OnRecordingStarted;
            }
        }
        
        private void Update() {
            // Always update volume history for the graph
            if (microphoneHandler != null) {
                float currentVolume = microphoneHandler.GetCurrentVolume();
                volumeHistory[volumeHistoryIndex] = currentVolume;
                // Write then advance, wrapping 99 back to 0, so after 100 frames each new sample
                // overwrites the oldest one.
                volumeHistoryIndex = (volumeHistoryIndex + 1) % VOLUME_HISTORY_SIZE;
                
                // Store threshold values in history
                for (int i = 0; i < VOLUME_HISTORY_SIZE; i++) {
                    // The 0.1 and 0.05 fallbacks apply only when the manager is null, and this
                    // loop runs only while a microphone handler exists.
                    startThresholdHistory[i] = voiceRecordingManager?.StartVolumeThreshold ?? 0.1f;
                    endThresholdHistory[i] = voiceRecordingManager?.EndVolumeThreshold ?? 0.05f;
                }
            }
            
            // Track volume threshold timing for debugging
            if (voiceRecordingManager != null && voiceRecordingManager.IsRecording) {
                // Read again rather than reused from the block above, so this still yields 0 when
                // no handler is set.
                float currentVolume = microphoneHandler?.GetCurrentVolume() ?? 0f;
                float endThreshold = voiceRecordingManager.EndVolumeThreshold;
                
                // Only strictly lower volume counts as silence; a volume exactly equal to the end
                // threshold ends the run.
                if (currentVolume < endThreshold) {
                    // Only the first silent frame of a run stamps the start time, so the timer
                    // spans the whole continuous stretch; e.g. silent from 3.0s, at 4.2s OnGUI
                    // shows 1.20s below threshold.
                    if (!isVolumeBelowThreshold) {
                        isVolumeBelowThreshold = true;
                        volumeBelowThresholdStartTime = Time.time;
                    }
                } else {
                    isVolumeBelowThreshold = false;
                    volumeBelowThresholdStartTime = 0f;
                }
            }
        }
        
        /// <summary>
        /// Resets the silence timer so a run left over from an earlier recording can't carry into
        /// the new one.
        /// </summary>
        private void OnRecordingStarted() {
            wasRecording = true;
            recordingStartTime = Time.time;
            isVolumeBelowThreshold = false;
            volumeBelowThresholdStartTime = 0f;
        }
        
        private void OnRecordingEnded(AudioClip clip) {
            wasRecording = false;
        }

        /// <summary>
        /// Unity may call OnGUI several times per frame for layout and repaint events, so apart
        /// from the Clear button and the graph setting controls everything here only reads state.
        /// </summary>
        private void OnGUI() {
            if (!showDebugPanel) return;
            
            // Create panel area
            GUILayout.BeginArea(new Rect(panelPosition.x, panelPosition.y, panelSize.x, panelSize.y));
            
            // Panel background
            GUILayout.BeginVertical("box");
            
            // Title
            GUILayout.Label("Recording Debug Panel", GUI.skin.box);
            GUILayout.Space(10);
            
            // Recording Status
            GUILayout.Label("Recording Status:", GUI.skin.box);
            GUILayout.Label($"Is Recording: {voiceRecordingManager?.IsRecording ?? false}");
            GUILayout.Label($"Was Recording: {wasRecording}");
            
            if (voiceRecordingManager?.IsRecording ?? false) {
                float recordingDuration = Time.time - recordingStartTime;
                GUILayout.Label($"Recording Duration: {recordingDuration:F2}s");
            }
            
            GUILayout.Space(10);
            
            // Volume Information
            GUILayout.Label("Volume Information:", GUI.skin.box);
            float currentVolume = microphoneHandler?.GetCurrentVolume() ?? 0f;
            // E4 gives scientific notation such as 1.2345E-004 next to a six-decimal fixed form,
            // so very small levels stay readable.
            GUILayout.Label($"Current Volume: {currentVolume:E4} ({currentVolume:F6})");
            
            if (voiceRecordingManager != null) {
                GUILayout.Label($"Start Threshold: {voiceRecordingManager.StartVolumeThreshold:E4} ({voiceRecordingManager.StartVolumeThreshold:F6})");
                GUILayout.Label($"End Threshold: {voiceRecordingManager.EndVolumeThreshold:E4} ({voiceRecordingManager.EndVolumeThreshold:F6})");
                GUILayout.Label($"Start Time Threshold: {voiceRecordingManager.StartTimeThreshold:F2}s");
                GUILayout.Label($"End Time Threshold: {voiceRecordingManager.EndTimeThreshold:F2}s");
            }
            
            GUILayout.Space(10);
            
            // Threshold Analysis
            GUILayout.Label("Threshold Analysis:", GUI.skin.box);
            
            if (voiceRecordingManager != null) {
                float startThreshold = voiceRecordingManager.StartVolumeThreshold;
                float endThreshold = voiceRecordingManager.EndVolumeThreshold;
                
                // Start is inclusive while end is exclusive, matching the comparison Update uses
                // for the silence timer.
                bool aboveStartThreshold = currentVolume >= startThreshold;
                bool belowEndThreshold = currentVolume < endThreshold;
                
                GUILayout.Label($"Above Start Threshold: {aboveStartThreshold}");
                GUILayout.Label($"Below End Threshold: {belowEndThreshold}");
                
                if (voiceRecordingManager.IsRecording) {
                    GUILayout.Label($"Volume Below End Threshold: {isVolumeBelowThreshold}");
                    
                    if (isVolumeBelowThreshold) {
                        float timeBelowThreshold = Time.time - volumeBelowThresholdStartTime;
                        GUILayout.Label($"Time Below Threshold: {timeBelowThreshold:F2}s");
                        // Clamped at 0 so the countdown stops instead of going negative; e.g.
                        // EndTimeThreshold 1.5s after 2.0s below shows 0.00s and the stop label
                        // below appears.
                        GUILayout.Label($"Time Remaining: {Mathf.Max(0, voiceRecordingManager.EndTimeThreshold - timeBelowThreshold):F2}s");
                        
                        // This only reports what the panel computes from its own timer; nothing
                        // here stops the recording.
                        if (timeBelowThreshold >= voiceRecordingManager.EndTimeThreshold) {
                            GUILayout.Label("SHOULD STOP RECORDING!", GUI.skin.box);
                        }
                    }
                }
            }
            
            GUILayout.Space(10);
            
            // Volume Graph
            GUILayout.Label("Volume Graph:", GUI.skin.box);
            // Reserves a 350x150 slot in the current layout so the graph sits in order with the
            // other panel rows.
            var graphRect = GUILayoutUtility.GetRect(350, 150);
            DrawVolumeGraph(graphRect);
            
            GUILayout.Space(10);
            
            // Controls
            GUILayout.Label("Controls:", GUI.skin.box);
            // Clears only the volume samples; threshold history is rewritten from the manager on
            // the next Update while a handler is present.
            if (GUILayout.Button("Clear Data")) {
                ClearVolumeHistory();
            }
            
            GUILayout.Space(5);
            
            // Graph Settings
            GUILayout.Label("Graph Settings:", GUI.skin.box);
            // These controls write straight into the serialized fields, so a change is used by
            // ScaleValue on the next graph draw.
            useLogScale = GUILayout.Toggle(useLogScale, "Use Log Scale");
            
            GUILayout.BeginHorizontal();
            GUILayout.Label("Max Volume:", GUILayout.Width(80));
            maxVolumeDisplay = GUILayout.HorizontalSlider(maxVolumeDisplay, 0.0001f, 0.01f, GUILayout.Width(100));
            GUILayout.Label($"{maxVolumeDisplay:E3}", GUILayout.Width(60));
            GUILayout.EndHorizontal();
            
            GUILayout.BeginHorizontal();
            GUILayout.Label("Scale Factor:", GUILayout.Width(80));
            graphScale = GUILayout.HorizontalSlider(graphScale, 100f, 10000f, GUILayout.Width(100));
            GUILayout.Label($"{graphScale:F0}", GUILayout.Width(60));
            GUILayout.EndHorizontal();
            
            GUILayout.EndVertical();
            GUILayout.EndArea();
        }
        
        /// <summary>
        /// Draw order sets layering: grid first, then the volume line, then threshold lines on top,
        /// then the legend below the graph.
        /// </summary>
        private void DrawVolumeGraph(Rect rect) {
            // Draw background
            GUI.Box(rect, "");
            
            // Draw grid
            DrawGrid(rect);
            
            // Draw volume line
            DrawLine(rect, volumeHistory, Color.green, "Volume");
            
            // Draw threshold lines
            if (voiceRecordingManager != null) {
                // Threshold lines are plotted only with a manager present, so the fallback values
                // Update can store never reach the graph.
                DrawThresholdLine(rect, startThresholdHistory, Color.red, "Start Threshold");
                DrawThresholdLine(rect, endThresholdHistory, Color.orange, "End Threshold");
            }
            
            // Draw legend and scale info
            DrawLegend(rect);
            DrawScaleInfo(rect);
        }
        
        private void DrawGrid(Rect rect) {
            // 11 vertical and 6 horizontal one-pixel lines split the graph into 10 columns of 10
            // samples each and 5 bands of 0.2 in scaled height.
            Color gridColor = new Color(0.5f, 0.5f, 0.5f, 0.3f);
            
            // Vertical lines
            for (int i = 0; i <= 10; i++) {
                float x = rect.x + (rect.width * i / 10f);
                GUI.color = gridColor;
                GUI.DrawTexture(new Rect(x, rect.y, 1, rect.height), Texture2D.whiteTexture);
            }
            
            // Horizontal lines
            for (int i = 0; i <= 5; i++) {
                float y = rect.y + (rect.height * i / 5f);
                GUI.color = gridColor;
                GUI.DrawTexture(new Rect(rect.x, y, rect.width, 1), Texture2D.whiteTexture);
            }
            
            // GUI.color is global state, so it is reset to white to keep later labels and boxes
            // untinted.
            GUI.color = Color.white;
        }
        
        private void DrawLine(Rect rect, float[] data, Color color, string label) {
            if (data == null || data.Length == 0) return;
            
            GUI.color = color;
            
            // Draw line between points
            for (int i = 1; i < data.Length; i++) {
                // The minus and plus data.Length terms cancel, leaving (volumeHistoryIndex + i -
                // 1) % length and (volumeHistoryIndex + i) % length; with length 100 and index 30,
                // i=1 joins slots 30→31 and i=99 joins 28→29, so the oldest sample is at the left
                // and the newest at the right.
                int prevIndex = (volumeHistoryIndex - data.Length + i - 1 + data.Length) % data.Length;
                int currentIndex = (volumeHistoryIndex - data.Length + i + data.Length) % data.Length;
                
                float prevValue = data[prevIndex];
                float currentValue = data[currentIndex];
                
                float prevValueScaled = ScaleValue(prevValue);
                float currentValueScaled = ScaleValue(currentValue);
                
                // X advances by width/length per sample, so the newest point lands at 99/100 of
                // the width.
                float prevX = rect.x + (rect.width * (i - 1) / data.Length);
                float currentX = rect.x + (rect.width * i / data.Length);
                
                // Y is flipped because GUI coordinates grow downward: a scaled 0 sits on the
                // bottom edge and 1 on the top.
                float prevY = rect.y + rect.height - (prevValueScaled * rect.height);
                float currentY = rect.y + rect.height - (currentValueScaled * rect.height);
                
                // Draw line segment
                DrawLine(new Vector2(prevX, prevY), new Vector2(currentX, currentY), 2);
            }
            
            GUI.color = Color.white;
        }
        
        private void DrawThresholdLine(Rect rect, float[] data, Color color, string label) {
            if (data == null || data.Length == 0) return;
            
            GUI.color = color;
            
            // Slots are read in plain order without the ring offset; since Update fills every slot
            // with the same value, this draws a flat line at the current threshold.
            for (int i = 1; i < data.Length; i++) {
                float prevValue = data[i - 1];
                float currentValue = data[i];
                
                float prevValueScaled = ScaleValue(prevValue);
                float currentValueScaled = ScaleValue(currentValue);
                
                float prevX = rect.x + (rect.width * (i - 1) / data.Length);
                float currentX = rect.x + (rect.width * i / data.Length);
                
                float prevY = rect.y + rect.height - (prevValueScaled * rect.height);
                float currentY = rect.y + rect.height - (currentValueScaled * rect.height);
                
                DrawLine(new Vector2(prevX, prevY), new Vector2(currentX, currentY), 1);
            }
            
            GUI.color = Color.white;
        }
        
        private float ScaleValue(float value) {
            // Both branches map a raw volume to a fraction of graph height; the linear one clamps
            // to 0..1, so anything at or above maxVolumeDisplay pins to the top edge.
            if (useLogScale) {
                // Logarithmic scaling for better visibility of small values
                if (value <= 0) return 0;
                // Numerator and denominator both use log10(x*graphScale+1), so 0 maps to 0 and
                // maxVolumeDisplay to 1; with defaults 1000 and 0.002, a volume of 0.001 gives
                // log10(2)/log10(3) ≈ 0.63 instead of 0.5 linear. This result isn't clamped, so
                // louder samples map above 1 and plot above the graph's top edge.
                return Mathf.Log10(value * graphScale + 1) / Mathf.Log10(maxVolumeDisplay * graphScale + 1);
            } else {
                // Linear scaling
                return Mathf.Clamp01(value / maxVolumeDisplay);
            }
        }
        
        private void DrawLine(Vector2 start, Vector2 end, int thickness) {
            // A zero-length segment draws nothing, since the loop below never runs when distance
            // is 0.
            Vector2 direction = (end - start).normalized;
            float distance = Vector2.Distance(start, end);
            
            // Stamps one square per pixel of segment length, stepping from start toward end.
            for (int i = 0; i < distance; i++) {
                Vector2 point = start + direction * i;
                // thickness / 2 is integer division, so thickness 1 gives no offset and thickness
                // 2 centers the square by shifting it 1 pixel.
                GUI.DrawTexture(new Rect(point.x - thickness / 2, point.y - thickness / 2, thickness, thickness), Texture2D.whiteTexture);
            }
        }
        
        private void DrawLegend(Rect rect) {
            // The legend gets its own 80-pixel-tall GUILayout area placed 5 pixels below the graph
            // rect.
            GUILayout.BeginArea(new Rect(rect.x, rect.y + rect.height + 5, rect.width, 80));
            
            GUILayout.BeginHorizontal();
            GUI.color = Color.green;
            // The dot glyph takes its tint from GUI.color, which is reset to white before each
            // text label so only the dots carry the series colors.
            GUILayout.Label("●", GUILayout.Width(20));
            GUI.color = Color.white;
            GUILayout.Label("Volume", GUILayout.Width(60));
            
            GUI.color = Color.red;
            GUILayout.Label("●", GUILayout.Width(20));
            GUI.color = Color.white;
            GUILayout.Label("Start Threshold", GUILayout.Width(100));
            
            GUI.color = Color.orange;
            GUILayout.Label("●", GUILayout.Width(20));
            GUI.color = Color.white;
            GUILayout.Label("End Threshold", GUILayout.Width(100));
            GUILayout.EndHorizontal();
            
            GUILayout.BeginHorizontal();
            GUILayout.Label($"Scale: {(useLogScale ? "Log" : "Linear")}", GUILayout.Width(80));
            GUILayout.Label($"Max: {maxVolumeDisplay:E3}", GUILayout.Width(100));
            GUILayout.Label($"Scale Factor: {graphScale}", GUILayout.Width(120));
            GUILayout.EndHorizontal();
            
            GUILayout.EndArea();
        }
        
        private void DrawScaleInfo(Rect rect) {
            // Scale info is shown in the legend
        }
        
        private void ClearVolumeHistory() {
            for (int i = 0; i < VOLUME_HISTORY_SIZE; i++) {
                volumeHistory[i] = 0f;
            }
            volumeHistoryIndex = 0;
        }
        
        /// <summary>
        /// Removing the handler stops the manager from invoking OnRecordingStarted on this
        /// destroyed panel.
        /// </summary>
        private void OnDestroy() {
            if (voiceRecordingManager != null) {
                voiceRecordingManager.OnRecordingStarted -= OnRecordingStarted;
            }
        }
    }
}
