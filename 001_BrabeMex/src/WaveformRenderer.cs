using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Ensure this component exists on the GameObject with a CanvasRenderer
[RequireComponent(typeof(CanvasRenderer))]
public class WaveformRenderer : Graphic
{
    [Header("Appearance")]
    [SerializeField] private int barCount = 100; // Number of bars to display across the width
    [SerializeField][Range(0f, 1f)] private float barWidthRatio = 0.8f; // Ratio of bar width to its slot width (e.g., 0.8 = 80% width, 20% space)
    [SerializeField] private float minHeight = 2f; // Minimum bar height in pixels
    [SerializeField] private float maxHeight = 150f; // Maximum bar height in pixels (RectTransform height is the true limit)
    [SerializeField] private float amplitudeScale = 100f; // How much the raw audio amplitude affects bar height
    [SerializeField][Tooltip("Number of bars to scroll per second")] private float scrollSpeed = 8f;
    [SerializeField][Tooltip("Max duration (seconds) of audio samples to buffer for smoothing")] private float maxBufferDuration = 1f; // Limit memory usage
    [SerializeField] private Color silentColor = Color.grey; // Color for bars during silence
    [SerializeField] private Color loudColor = Color.white; // Color for bars during speech

    [Header("Animation")]
    [SerializeField][Tooltip("How quickly the newest bar grows towards its target height")] private float growSpeed = 15f; // Speed multiplier for height interpolation
    [SerializeField][Tooltip("Threshold to stop animating the newest bar")] private float animationCompleteThreshold = 0.1f; // Stop lerping when closer than this

    // --- Runtime Data ---
    private List<float> currentAudioData = new List<float>(); // Store the current raw amplitude for each bar
    private List<float> displayBarHeights = new List<float>(); // Store the displayed heights
    private Queue<float> sampleAmplitudeBuffer = new Queue<float>(); // Buffer of recent raw samples
    private float timeSinceLastScroll = 0f;
    private float horizontalScrollOffset = 0f;
    private bool isScrolling = false;
    private bool isStaticDisplay = false;
    private int sampleRate = 0; // Current audio sample rate
    private int maxSampleBufferSize = 0; // Max number of samples to keep in buffer
    private bool isPaused = false; // Flag to pause scrolling

    private const float MinHeightEpsilon = 0.01f; // For floating point comparison

    protected override void Start()
    {
        base.Start();
        InitializeBuffers();
    }

    private void InitializeBuffers()
    {
        // Any size change resets every bar, so resized buffers never show stale heights.
        bool needsClear = (currentAudioData.Count != barCount || displayBarHeights.Count != barCount);

        // Initialize/Resize audio data buffer (amplitude storage)
        while (currentAudioData.Count < barCount) currentAudioData.Add(0f);
        while (currentAudioData.Count > barCount) currentAudioData.RemoveAt(0);

        // Initialize/Resize display height buffer
        while (displayBarHeights.Count < barCount) displayBarHeights.Add(minHeight);
        while (displayBarHeights.Count > barCount) displayBarHeights.RemoveAt(0);

        if (needsClear) ClearWaveform();
    }

    // Sets the audio sample rate and derives the sample buffer size from it
    public void SetSampleRate(int rate)
    {
        sampleRate = rate;
        // Calculate max samples based on the buffer duration
        maxSampleBufferSize = (sampleRate > 0 && maxBufferDuration > 0) ? Mathf.CeilToInt(sampleRate * maxBufferDuration) : 0;
    }


    // Updates the waveform with a new chunk of raw audio data
    public void UpdateWaveform(float[] newDataChunk)
    {
        // A static display or an unset sample rate blocks live data until ClearWaveform or
        // SetSampleRate.
        if (isStaticDisplay || sampleRate <= 0 || maxSampleBufferSize <= 0) return;

        // Ensure buffers are ready
        if (!isScrolling) InitializeBuffers();

        isScrolling = true;

        // Push new numbers into buffer
        if (newDataChunk != null)
        {
            foreach (float sample in newDataChunk)
            {
                sampleAmplitudeBuffer.Enqueue(Mathf.Abs(sample));
            }
        }

        // Trim buffer if too big
        while (sampleAmplitudeBuffer.Count > maxSampleBufferSize)
        {
            sampleAmplitudeBuffer.Dequeue();
        }
    }

    // Displays a static waveform based on the entire recorded audio data
    public void DisplayStaticWaveform(List<float> fullData)
    {
        isScrolling = false;
        isStaticDisplay = true;
        sampleAmplitudeBuffer.Clear();
        timeSinceLastScroll = 0f;
        horizontalScrollOffset = 0f;

        InitializeBuffers();
        float totalHeight = GetPixelAdjustedRect().height;

        if (fullData == null || fullData.Count == 0 || barCount <= 0)
        {
            SetVerticesDirty();
            return;
        }

        // Integer division drops the remainder; e.g. 1050 samples over 100 bars uses 10 per bar
        // and ignores the last 50.
        int samplesPerBar = fullData.Count / barCount;
        // With fewer samples than bars, each bar takes one sample and the bars past the data stay
        // at zero amplitude.
        if (samplesPerBar <= 0) samplesPerBar = 1;

        for (int i = 0; i < barCount; i++)
        {
            int startSampleIndex = i * samplesPerBar;
            int endSampleIndex = Mathf.Min(startSampleIndex + samplesPerBar, fullData.Count);

            float barAmplitude = 0f;

            if (startSampleIndex < fullData.Count)
            {
                float sum = 0f;
                int count = 0;
                for (int j = startSampleIndex; j < endSampleIndex; j++)
                {
                    sum += Mathf.Abs(fullData[j]);
                    count++;
                }
                barAmplitude = (count > 0) ? sum / count : 0f;
            }

            // For static, we skip buffering and go straight to data
            currentAudioData[i] = barAmplitude;
            displayBarHeights[i] = CalculateTargetPixelHeight(barAmplitude, totalHeight);
        }

        SetVerticesDirty();
    }

    // Clears the waveform display and resets state
    public void ClearWaveform()
    {
        isScrolling = false;
        isStaticDisplay = false;
        isPaused = false;
        sampleAmplitudeBuffer.Clear();
        timeSinceLastScroll = 0f;
        horizontalScrollOffset = 0f;

        if (currentAudioData.Count != barCount || displayBarHeights.Count != barCount)
            InitializeBuffers();

        for (int i = 0; i < barCount; i++)
        {
            currentAudioData[i] = 0f;
            displayBarHeights[i] = minHeight;
        }

        SetVerticesDirty();
    }

    // Sets the base color for the bars
    public void SetColor(Color newColor)
    {
        this.color = newColor;
    }


    // Pauses the scrolling and buffering of the waveform
    public void PauseScrolling()
    {
        isPaused = true;
    }

    // Resumes the scrolling and buffering of the waveform
    public void ResumeScrolling()
    {
        isPaused = false;
    }

    protected virtual void Update()
    {
        bool needsUpdate = false;
        Rect pixelRect = GetPixelAdjustedRect();
        float totalHeight = pixelRect.height;

        // Calculate width of a single bar segment (slot)
        float slotWidth = barCount > 0 ? pixelRect.width / barCount : 0;

        // Reset horizontal offset before calculation
        horizontalScrollOffset = 0f;

        if (isScrolling && !isPaused && scrollSpeed > 0 && sampleRate > 0 && barCount > 0 && slotWidth > 0)
        {
            timeSinceLastScroll += Time.deltaTime;
            float scrollInterval = 1.0f / scrollSpeed;

            // --- Discrete Bar Logic ---
            // Only move the list when the interval has fully passed
            while (timeSinceLastScroll >= scrollInterval)
            {
                // Ensure buffers match barCount
                if (currentAudioData.Count != barCount || displayBarHeights.Count != barCount)
                    InitializeBuffers();

                // 1. Shift all existing bars to the left
                for (int i = 0; i < barCount - 1; i++)
                {
                    currentAudioData[i] = currentAudioData[i + 1];
                    displayBarHeights[i] = displayBarHeights[i + 1];
                }

                // 2. Calculate new amplitude for the new bar
                // Number of samples that should appear in this new bar
                int samplesForInterval = Mathf.Max(1, Mathf.FloorToInt(scrollInterval * sampleRate));
                float sumAmplitude = 0f;
                int counted = 0;

                // Read from buffer and remove (dequeue) as we use them
                while (counted < samplesForInterval && sampleAmplitudeBuffer.Count > 0)
                {
                    sumAmplitude += sampleAmplitudeBuffer.Dequeue();
                    counted++;
                }

                // An empty buffer gives a zero-amplitude bar, which draws at minHeight.
                float averageAmplitude = counted > 0 ? sumAmplitude / counted : 0f;

                currentAudioData[barCount - 1] = averageAmplitude;

                // 3. Start new bar at minimum height (it will grow in the "Animation" section below)
                displayBarHeights[barCount - 1] = minHeight;

                // Remove the time we just used up for this bar
                timeSinceLastScroll -= scrollInterval;
            }

            // --- Smooth Animation Logic (Only for the Newest Tip) ---

            // 1. Calculate how far we are into the current bar (0.0 to 1.0)
            // We clamp to 1.0 just to be safe, though the while loop keeps it usually < 1.0
            float progress = Mathf.Clamp01(timeSinceLastScroll / scrollInterval);

            // 2. Shift everything LEFT by the progress amount (in pixels)
            // This creates the smooth sliding effect
            horizontalScrollOffset = progress * slotWidth;

            // 3. Animate the HEIGHT of the newest bar (Only the last one)
            if (barCount > 0)
            {
                int newestIndex = barCount - 1;

                // Get the target height (max possible for this amplitude)
                float targetPixelHeight = CalculateTargetPixelHeight(currentAudioData[newestIndex], totalHeight);

                // Grow from minHeight towards targetPixelHeight
                if (Mathf.Abs(displayBarHeights[newestIndex] - targetPixelHeight) > animationCompleteThreshold)
                {
                    displayBarHeights[newestIndex] = Mathf.Lerp(
                        displayBarHeights[newestIndex],
                        targetPixelHeight,
                        Time.deltaTime * growSpeed // Use growSpeed for this effect
                    );
                }
                else
                {
                    displayBarHeights[newestIndex] = targetPixelHeight; // Snap when close
                }
            }

            needsUpdate = true; // We moved the bars, so we need to redraw
        }

        if (needsUpdate)
        {
            SetVerticesDirty();
        }
    }

    // Calculates bar height based on amplitude, clamping and scaling
    private float CalculateTargetPixelHeight(float amplitude, float totalHeight)
    {
        // Height is kept between minHeight and the smaller of maxHeight and the rect height; e.g.
        // amplitude 0.5 × 100 = 50 px.
        return Mathf.Clamp(Mathf.Max(minHeight, amplitude * amplitudeScale), minHeight, Mathf.Min(maxHeight, Mathf.Max(minHeight, totalHeight)));
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        if (barCount <= 0) return;

        Rect pixelRect = GetPixelAdjustedRect();
        float totalWidth = pixelRect.width;
        float totalHeight = pixelRect.height;

        // Calculate width of a single bar segment (slot)
        float barSlotWidth = totalWidth / barCount;

        // Calculate the drawable width of the bar itself (less than the slot)
        // We draw based on this, centering it in the slot
        float barDrawWidth = barSlotWidth * barWidthRatio;
        float halfBarDrawWidth = barDrawWidth * 0.5f;

        // Calculate the position of the first bar's center
        float barCenterX = pixelRect.xMin + barSlotWidth * 0.5f;

        // Ensure displayBarHeights buffer matches barCount before drawing
        if (displayBarHeights.Count != barCount)
        {
            InitializeBuffers();
            if (displayBarHeights.Count != barCount) return;
        }

        // Calculate baseline Y coordinate (center of the rectangle)
        float baselineY = pixelRect.yMin + totalHeight * 0.5f;

        // Find the range of bars that are not at minimum height (for color gradient)
        int firstLoudIndex = -1, lastLoudIndex = -1;
        for (int i = 0; i < barCount; i++)
        {
            // Bars between the first and last loud bar all use loudColor, including quiet bars in
            // between.
            if (displayBarHeights[i] > minHeight + MinHeightEpsilon)
            {
                if (firstLoudIndex == -1)
                {
                    firstLoudIndex = i;
                }
                lastLoudIndex = i;
            }
        }

        for (int i = 0; i < barCount; i++)
        {
            float barCenterRaw = barCenterX + (i * barSlotWidth);

            // Apply scroll offset to the center
            // As offset increases (0->width), center decreases, moving bars LEFT.
            float barCenterPosX = barCenterRaw - horizontalScrollOffset;

            // Height is now the central displayBarHeights buffer
            float barHeight = displayBarHeights[i];
            barHeight = Mathf.Clamp(barHeight, minHeight, Mathf.Max(minHeight, totalHeight));

            // Determine color based on loudness range
            Color barColor;
            if (firstLoudIndex == -1)
            {
                // All bars are silent
                barColor = silentColor;
            }
            else
            {
                // Check if the current bar is within the active range [firstLoudIndex, lastLoudIndex]
                barColor = (i >= firstLoudIndex && i <= lastLoudIndex) ? loudColor : silentColor;
            }

            // Calculate vertical positions centered on the baselineY
            float yBottom = baselineY - barHeight * 0.5f;
            float yTop = baselineY + barHeight * 0.5f;

            // Define bar vertices based on draw width
            Vector2 pos0 = new Vector2(barCenterPosX - halfBarDrawWidth, yBottom); // Bottom-left
            Vector2 pos1 = new Vector2(barCenterPosX - halfBarDrawWidth, yTop);    // Top-left
            Vector2 pos2 = new Vector2(barCenterPosX + halfBarDrawWidth, yTop);    // Top-right
            Vector3 pos3 = new Vector3(barCenterPosX + halfBarDrawWidth, yBottom); // Bottom-right

            // Add vertices to helper
            vh.AddVert(pos0, barColor, Vector2.zero);
            vh.AddVert(pos1, barColor, Vector2.zero);
            vh.AddVert(pos2, barColor, Vector2.zero);
            vh.AddVert(pos3, barColor, Vector2.zero);

            // Add triangles (two per bar)
            int currentVertCount = i * 4;
            vh.AddTriangle(currentVertCount + 0, currentVertCount + 1, currentVertCount + 2);
            vh.AddTriangle(currentVertCount + 2, currentVertCount + 3, currentVertCount + 0);
        }
    }

    // Required by Graphic, provides a default white texture if none is assigned
    public override Texture mainTexture => s_WhiteTexture;
}
