using TMPro;
using UnityEngine;
using RTLTMPro;

/// <summary>
/// Splits fullText into sentence chunks of at most maxCharactersPerChunk characters, shares
/// clipTime among them by a content weight, and shows them in turn while following the AudioSource
/// time.
/// </summary>
public class SubtitleDisplay : MonoBehaviour
{
    public RTLTextMeshPro textObj;
    public AudioClip audioClip;
    public AudioSource audioSource;
    public float clipTime;
    public float startTime;
    public string fullText;
    public System.Collections.Generic.List<string> textChunks;

    [Header("Chunk Settings")]
    [Tooltip("Maximum characters per subtitle chunk")]
    private int maxCharactersPerChunk = 50;

    [Header("Timing Weight Factors")]
    [Tooltip("Base weight per word (higher = more time per word)")]
    public float wordWeight = 1.0f;
    [Tooltip("Additional weight for commas (pause factor)")]
    public float commaWeight = 0.3f;
    [Tooltip("Additional weight for semicolons (pause factor)")]
    public float semicolonWeight = 0.4f;
    [Tooltip("Additional weight for sentence endings (. ! ?)")]
    public float sentenceEndWeight = 0.5f;
    [Tooltip("Additional weight for colons")]
    public float colonWeight = 0.4f;
    [Tooltip("Additional weight for dashes")]
    public float dashWeight = 0.2f;

    // Private variables
    private System.Collections.Generic.List<float> chunkStartTimes;
    private System.Collections.Generic.List<float> chunkDurations;
    private Coroutine displayCoroutine;
    private bool isPaused = false;
    private int currentChunkIndex = 0;
    private float pausedTime = 0f;
    private bool isSequenceActive;
    private float lastAudioTime;
    private bool pendingStart;
    private bool audioFinished;

    [Header("WebGL Compatibility")]
    [Tooltip("Minimum time each subtitle chunk must be displayed before audio sync can skip it. Prevents WebGL timing issues from skipping early chunks.")]
    public float minimumChunkDisplayTime = 0.15f;  // 150ms minimum display time per chunk

    [Tooltip("Enable to log detailed subtitle timing information for debugging WebGL issues")]
    public bool debugSubtitleTiming = false;

    void OnDisable()
    {
        // Unity stops coroutines when the object is disabled, so the handle is dropped. The
        // sequence flags are not reset here.
        displayCoroutine = null;
    }

    void OnEnable()
    {
        // A start requested while inactive is replayed here, taking the current audio time as the
        // start position when the audio is playing.
        if (pendingStart)
        {
            pendingStart = false;
            if (audioSource != null && audioSource.isPlaying)
            {
                startTime = audioSource.time;
            }
            StartSequence();
        }
    }

    public void PrepareForHighlighting(string text, float _clipTime, float _startTime)
    {
        // Canonicalize punctuation/typography before chunking
        fullText = TextUtility.NormalizeText(text) ?? text;
        clipTime = _clipTime;
        startTime = _startTime;

        // Defensive fix: If clipTime is 0 or negative, estimate a reasonable duration
        if (clipTime <= 0 && !string.IsNullOrEmpty(fullText))
        {
            // Estimate ~2.5 words per second for comfortable reading
            int wordCount = fullText.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries).Length;
            // The fallback duration is the word count divided by 2.5, with a 2 s floor. For
            // example, 20 words give 8 s.
            clipTime = Mathf.Max(2.0f, wordCount / 2.5f);
            Debug.LogWarning($"[SubtitleDisplay] clipTime was 0, estimating duration as {clipTime:F2}s based on {wordCount} words");
        }

        // Create text chunks by splitting into sentence lines
        textChunks = new System.Collections.Generic.List<string>();
        var sentences = SplitIntoSentences(fullText);
        foreach (var s in sentences)
        {
            if (string.IsNullOrEmpty(s.Trim())) continue;
            // The length is checked before trimming, so a sentence with leading or trailing spaces
            // may be split even if its trimmed text fits.
            if (s.Length <= maxCharactersPerChunk)
            {
                textChunks.Add(s.Trim());
            }
            else
            {
                // If a sentence exceeds the max chunk size, split more aggressively by words
                ChunkSentence(s.Trim());
            }
        }

        // Calculate timing chunks with additional metadata like silence
        CalculateChunkTimings();
    }

    private System.Collections.Generic.List<string> SplitIntoSentences(string text)
    {
        System.Collections.Generic.List<string> sentences = new System.Collections.Generic.List<string>();
        string currentSentence = "";

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            currentSentence += c;

            // Check if this is a sentence ending
            if (c == '.' || c == '!' || c == '?')
            {
                // Check for multiple sentence-ending punctuation
                int punctuationCount = 1;
                while (i + 1 < text.Length && IsSentenceEndPunctuation(text[i + 1]))
                {
                    i++;
                    currentSentence += text[i];
                    punctuationCount++;
                }

                // Check if this is a real sentence end (next char is space or end of text)
                bool isSentenceEnd = true;
                // A stop followed directly by a letter, as in "Dr.Smith", does not end the
                // sentence. A stop followed by a space always ends one, so "Dr. Smith" is split.
                if (i + 1 < text.Length && char.IsLetter(text[i + 1]))
                {
                    isSentenceEnd = false; // This is likely an abbreviation like "Dr." or "Mr."
                }

                if (isSentenceEnd)
                {
                    sentences.Add(currentSentence.Trim());
                    currentSentence = "";
                }
            }
        }

        // Add any remaining text
        if (!string.IsNullOrEmpty(currentSentence.Trim()))
        {
            sentences.Add(currentSentence.Trim());
        }

        return sentences;
    }

    private bool IsSentenceEndPunctuation(char c)
    {
        return (c == '.' || c == '!' || c == '?');
    }

    private void ChunkSentence(string sentence)
    {
        // Split a long sentence into smaller chunks by words
        string[] words = sentence.Split(' ');
        string currentChunk = "";

        foreach (string word in words)
        {
            string potentialChunk = string.IsNullOrEmpty(currentChunk)
                ? word
                : currentChunk + " " + word;

            if (potentialChunk.Length <= maxCharactersPerChunk)
            {
                currentChunk = potentialChunk;
            }
            else
            {
                if (!string.IsNullOrEmpty(currentChunk))
                {
                    textChunks.Add(currentChunk);
                }
                currentChunk = word;

                // If a single word is too long, just cut it
                if (currentChunk.Length > maxCharactersPerChunk)
                {
                    // A word longer than the limit is cut to its first maxCharactersPerChunk
                    // characters. The rest is dropped.
                    textChunks.Add(currentChunk.Substring(0, maxCharactersPerChunk));
                    currentChunk = "";
                }
            }
        }

        // Add the last chunk if any
        if (!string.IsNullOrEmpty(currentChunk))
        {
            textChunks.Add(currentChunk);
        }
    }

    private void CalculateChunkTimings()
    {
        chunkStartTimes = new System.Collections.Generic.List<float>();
        chunkDurations = new System.Collections.Generic.List<float>();

        if (textChunks.Count == 0)
            return;

        // Calculate relative weight for each chunk based on content
        System.Collections.Generic.List<float> chunkWeights = new System.Collections.Generic.List<float>();
        float totalWeight = 0;

        foreach (string chunk in textChunks)
        {
            float weight = CalculateChunkWeight(chunk);
            chunkWeights.Add(weight);
            totalWeight += weight;
        }

        // Calculate start times and durations based on weights
        float currentStartTime = 0;
        for (int i = 0; i < textChunks.Count; i++)
        {
            chunkStartTimes.Add(currentStartTime);

            // Distribute the total clipTime according to the calculated weights
            float chunkDuration = (chunkWeights[i] / totalWeight) * clipTime;
            chunkDurations.Add(chunkDuration);

            currentStartTime += chunkDuration;
        }
    }

    private float CalculateChunkWeight(string chunk)
    {
        // Count words
        int wordCount = chunk.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries).Length;

        // Base weight is word count * wordWeight
        float weight = wordCount * wordWeight;

        // Adjust weight based on average word length
        float avgWordLength = chunk.Length / Mathf.Max(1f, (float)wordCount);
        // The weight is scaled by 0.8 plus the average word length over 10. For example, 5 words
        // in 30 characters give an average of 6, so the factor is 1.4.
        weight *= 0.8f + (avgWordLength / 10f); // Longer words get slightly more time

        // Add weights for punctuation and text structure
        weight += commaWeight * CountPunctuationGroups(chunk, ',');
        weight += semicolonWeight * CountPunctuationGroups(chunk, ';');
        weight += colonWeight * CountPunctuationGroups(chunk, ':');
        // A hyphen and an em dash each count as a separate group.
        weight += dashWeight * (CountPunctuationGroups(chunk, '-') + CountPunctuationGroups(chunk, '—'));

        // Sentence endings count once per chunk, not per character
        int sentenceEnds = CountSentenceEndGroups(chunk);
        if (sentenceEnds > 0)
        {
            weight += sentenceEndWeight * sentenceEnds;
        }

        // Ensure minimum time for very short chunks
        return Mathf.Max(0.5f, weight);
    }

    /// <summary>
    /// Counts runs rather than characters, so ",," or "..." adds weight only once.
    /// </summary>
    private int CountPunctuationGroups(string text, char punctuation)
    {
        int occurrences = 0;
        bool inGroup = false;

        foreach (char c in text)
        {
            if (c == punctuation)
            {
                if (!inGroup)
                {
                    occurrences++;
                    inGroup = true;
                }
            }
            else
            {
                inGroup = false;
            }
        }

        return occurrences;
    }

    private int CountSentenceEndGroups(string text)
    {
        int occurrences = 0;
        bool inGroup = false;

        foreach (char c in text)
        {
            if (c == '.' || c == '!' || c == '?')
            {
                if (!inGroup)
                {
                    occurrences++;
                    inGroup = true;
                }
            }
            else
            {
                inGroup = false;
            }
        }

        return occurrences;
    }

    void Update()
    {
        // Check for audio resync while sequence is playing
        if (isSequenceActive && audioSource != null && audioSource.isPlaying)
        {
            // Check if the audio time jumped since the last frame (external seek)
            float currentAudioTime = audioSource.time;
            float drift = Mathf.Abs(currentAudioTime - lastAudioTime);

            // If drift is large (>0.5s), we likely had a seek, restart from new position
            if (drift > 0.5f)
            {
                RestartFromAudioTime(currentAudioTime);
            }

            lastAudioTime = currentAudioTime;
        }
    }

    private void RestartFromAudioTime(float audioTime)
    {
        if (textChunks == null || textChunks.Count == 0)
            return;

        // Find which chunk should be displayed at the new audio time
        int newChunkIndex = 0;
        for (int i = 0; i < chunkStartTimes.Count; i++)
        {
            if (audioTime >= chunkStartTimes[i])
                newChunkIndex = i;
            else
                break;
        }

        // Only restart if we're actually jumping to a different chunk
        if (newChunkIndex != currentChunkIndex)
        {
            StopSequence(true);
            startTime = audioTime;
            StartSequence();
        }
    }

    // Start the sequential display
    public void StartSequence()
    {
        if (textChunks == null || textChunks.Count == 0)
        {
            UnityEngine.Debug.LogWarning("No text chunks to display. Call PrepareForHighlighting first.");
            return;
        }

        // Coroutines cannot start on an inactive object, so the start is deferred to OnEnable.
        if (!gameObject.activeInHierarchy)
        {
            pendingStart = true;
            return;
        }

        if (displayCoroutine != null)
        {
            StopCoroutine(displayCoroutine);
        }

        isPaused = false;
        isSequenceActive = true;
        audioFinished = false;

        // Find the correct chunk to start from based on audio position
        currentChunkIndex = 0;
        for (int i = 0; i < chunkStartTimes.Count; i++)
        {
            if (startTime >= chunkStartTimes[i])
                currentChunkIndex = i;
            else
                break;
        }

        // Track current audio time for resync detection
        if (audioSource != null && audioSource.isPlaying)
        {
            lastAudioTime = audioSource.time;
        }

        // Start the display coroutine
        float initialDelay = startTime - chunkStartTimes[currentChunkIndex];
        displayCoroutine = StartCoroutine(DisplaySequence(initialDelay));
    }

    // Clear the displayed text immediately
    public void ClearSubtitles()
    {
        textObj.text = "";
    }

    private System.Collections.IEnumerator DisplaySequence(float initialDelay)
    {
        // If there's an initial delay (starting mid-sequence), wait for the remainder of the chunk
        if (initialDelay > 0)
        {
            // When resuming mid-chunk, only the remaining part of the chunk's duration is waited.
            float remainingTime = chunkDurations[currentChunkIndex] - initialDelay;
            if (remainingTime > 0)
            {
                textObj.text = textChunks[currentChunkIndex];

                yield return StartCoroutine(WaitWithAudioSync(remainingTime, currentChunkIndex));
            }

            // The index moves past the partial chunk even if nothing remained of it, so the loop
            // starts at the next chunk.
            currentChunkIndex++;
        }

        // Continue with remaining chunks
        for (int i = currentChunkIndex; i < textChunks.Count; i++)
        {
            if (isPaused)
            {
                pausedTime = Time.time;
                yield break;
            }

            currentChunkIndex = i;


            textObj.text = textChunks[i];

            yield return StartCoroutine(WaitWithAudioSync(chunkDurations[i], i));

        }

        textObj.text = "";
        displayCoroutine = null;
        isSequenceActive = false;
    }

    /// <summary>
    /// WebGL-optimized coroutine that waits for chunk duration but allows early skip 
    /// when audio has advanced to the next chunk. Modified to reduce aggressive 
    /// skipping that could cause missed subtitles on some WebGL platforms.
    /// </summary>
    private System.Collections.IEnumerator WaitWithAudioSync(float duration, int chunkIndex)
    {
        // Chunk times are measured from the clip start, so they are compared directly with
        // audioSource.time.
        float targetEndTime = chunkStartTimes[chunkIndex] + chunkDurations[chunkIndex];
        float chunkDisplayStartTime = Time.realtimeSinceStartup;

        // Only do audio sync checks if we have an audio source
        if (audioSource != null && audioSource.clip != null)
        {
            float previousAudioTime = audioSource.time;
            while (true)
            {
                if (isPaused)
                {
                    pausedTime = Time.time;
                    yield break;
                }

                float realDisplayTime = Time.realtimeSinceStartup - chunkDisplayStartTime;
                float currentAudioTime = audioSource.time;

                // A clip that reached its end stops and rewinds, so the audio time drops while not playing
                if (audioSource.isPlaying) audioFinished = false;
                else if (currentAudioTime < previousAudioTime) audioFinished = true;
                previousAudioTime = currentAudioTime;

                // CRITICAL FIX: Always ensure minimum display time before any audio sync advancement
                // This prevents aggressive skipping in WebGL that could cause subtitles to be missed
                if (realDisplayTime < minimumChunkDisplayTime)
                {
                    yield return null; // Wait until minimum time has passed
                    continue;
                }

                // Check if we should advance to the next chunk based on audio time
                // (but only if we're past minimum display time - already checked above)
                if (chunkIndex < textChunks.Count - 1)
                {
                    float nextChunkStartTime = chunkStartTimes[chunkIndex + 1];
                    if (currentAudioTime >= nextChunkStartTime)
                    {
                        break; // Move to next chunk
                    }
                }

                // Also check if we've reached the expected end of this chunk based on audio
                // (but again, only if minimum display time has passed - already checked above)
                if (currentAudioTime >= targetEndTime || audioFinished)
                {
                    break;
                }

                // A paused AudioSource, or one not yet started, never advances, so this loop keeps
                // the chunk up until the audio plays again or the sequence is paused.
                if (!audioSource.isPlaying)
                {
                    // Audio is not playing: keep the current chunk and check again next frame
                    yield return null;
                    continue;
                }

                yield return null; // Wait a frame before checking again
            }
        }
        else
        {
            // No audio sync available, just wait the full duration
            yield return new WaitForSeconds(duration);
        }
    }

    // Resume the paused sequence
    public void ResumeSequence()
    {
        if (isPaused && textChunks != null && textChunks.Count > 0)
        {
            isPaused = false;

            // Calculate how long we were paused and adjust timing
            float pauseDuration = pausedTime - (Time.time - chunkDurations[currentChunkIndex]);

            // Recalculate remaining time for current chunk
            float remainingTime = Mathf.Max(0, chunkDurations[currentChunkIndex] - pauseDuration);

            // Ensure only active behaviour triggers the coroutine
            if (!gameObject.activeInHierarchy)
            {

                return;
            }


            // Continue sequence
            displayCoroutine = StartCoroutine(DisplaySequence(chunkDurations[currentChunkIndex] - remainingTime));
        }
    }

    // Pause the sequence
    public void StopSequence(bool clearText = true)
    {
        if (displayCoroutine != null)
        {
            StopCoroutine(displayCoroutine);
            displayCoroutine = null;
        }

        // Stopping also marks the sequence paused, so ResumeSequence can continue it later.
        isPaused = true;
        isSequenceActive = false;

        if (clearText && textObj != null)
        {
            textObj.text = "";
        }
    }
}
