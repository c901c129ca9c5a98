using UnityEngine;
using RTLTMPro;
using UnityEngine.UI;
using System.Linq;
using System;
using System.Collections.Generic;

/// <summary>
/// Paints a growing colour-tagged prefix over ogText, either chunk by chunk as narration arrives or
/// over the whole clip length as a fallback. It also drives a ScrollRect so the view follows the
/// highlight.
/// </summary>
public class TextHighlighter_V2 : MonoBehaviour
{
    public RTLTextMeshPro textObj;
    public Color highlightColor;
    public AudioSource audioSource;
    public ScrollRect scrollView;

    public AnimationCurve textCurve;

    public AnimationCurve scrollCurve;

    public bool useAlternateClipLength = false;
    public float alternateClipLength = 0f;

    //private fields
    string colorStart;
    string colorEnd = "</color>";
    string ogText;
    bool playSequence = false;

    float currentAudioClipLength;
    float clipTime;

    // Word boundaries for the current chunk for Arabic word-stepped highlight
    List<int> wordBoundaries = new List<int>();

    // Cursor-based highlighting
    int highlightCursor = 0; // number of characters from start of ogText that should be highlighted
    int currentChunkStart = 0; // absolute start index in ogText for current chunk
    int currentChunkLength = 0; // length of the current chunk
    bool chunkInProgress = false; // whether we're currently highlighting a chunk
    float currentChunkElapsedTime = 0f;
    float currentChunkDuration = 0f;
    int fullyHighlightedEndIndex = 0; // ensures highlight never moves backwards
    bool useChunkHighlightMode = false; // use chunk-based highlighting instead of clip time-based
    bool hasFullText = false; // tells incoming updates to be ignored when full text is set
    float lastScrollProgress = 0f; // ensure scroll never moves backwards
    bool isCurrentChunkArabic = false; // tracks if current chunk is Arabic
    bool isOverallArabic = false; // tracks if overall text is Arabic
    int searchCursorIndex = 0; // where to start searching for the next chunk instead of 0 every time
    bool rtlUseSuffixMode = false; // if true, highlight the suffix (end) of the visual string instead of the prefix

    void Awake()
    {
        ogText = textObj.text;
        colorStart = "<color=#" + ColorUtility.ToHtmlStringRGB(highlightColor) + ">";
    }

    void Update()
    {
        if (playSequence)
        {
            // Chunk-based animated highlighting path (with curve, scroll, and bound checks)
            if (chunkInProgress && ogText != null)
            {
                currentChunkElapsedTime += Time.deltaTime;
                float effectiveChunkDuration = Mathf.Max(0.0001f, currentChunkDuration);
                float normalizedProgress = Mathf.Clamp01(currentChunkElapsedTime / effectiveChunkDuration);

                // Apply text curve to determine how fast we move through the text
                float curvedProgress = textCurve != null ? textCurve.Evaluate(normalizedProgress) : normalizedProgress;
                // The curve value is multiplied by the linear progress, so the result lags behind
                // the curve alone. For example, at progress 0.5 with a curve value of 0.5, the
                // highlight covers 0.25 of the chunk.
                float clippedCurve = Mathf.Clamp01(normalizedProgress * curvedProgress);

                // Calculate highlight progress within current chunk, respecting curve
                int intraChunkProgress = Mathf.RoundToInt(currentChunkLength * clippedCurve);

                // Clamp all indices to ogText bounds to avoid Substring out-of-range
                int committedClamped = Mathf.Clamp(fullyHighlightedEndIndex, 0, ogText.Length);
                // The chunk may have been located against an earlier, shorter ogText, so start
                // plus progress can run past the current length.
                int currentProgressAbs = Mathf.Clamp(currentChunkStart + intraChunkProgress, 0, ogText.Length);

                if (ogText.Length > 0)
                {
                    // Apply the colored output to text object
                    if (textObj != null)
                    {
                        // Never shrink previously committed highlight bounds
                        int highlightedEndExclusive = Mathf.Max(committedClamped, currentProgressAbs);

                        // A zero-length prefix would emit an empty colour tag pair, so the plain
                        // text is shown instead.
                        if (highlightedEndExclusive > 0)
                        {
                            if (highlightedEndExclusive < ogText.Length)
                            {
                                // The whole prefix from index 0 is coloured, not just the chunk,
                                // so earlier chunks stay highlighted.
                                textObj.text = colorStart + ogText.Substring(0, highlightedEndExclusive) + colorEnd + ogText.Substring(highlightedEndExclusive);
                            }
                            else
                            {
                                textObj.text = colorStart + ogText + colorEnd;
                            }
                        }
                        else
                        {
                            textObj.text = ogText;
                        }
                    }

                    // --- Scroll view under text curve too ---
                    if (scrollView != null)
                    {
                        if (ogText.Length > 0)
                        {
                            // Use the curve both to set the target endpoint and the progress towards it
                            float scrollCurveEval = scrollCurve != null ? scrollCurve.Evaluate(normalizedProgress) : normalizedProgress;
                            // The scroll target is the committed fraction plus the chunk's share
                            // scaled by the scroll curve. For example, with 100 of 400 characters
                            // committed, an 80-character chunk and a curve value of 0.5, the
                            // target is 0.25 + 0.2 × 0.5 = 0.35.
                            float committedFraction = (float)committedClamped / ogText.Length;
                            float chunkFraction = (float)currentChunkLength / ogText.Length;
                            float progressTowardsTarget = committedFraction + chunkFraction * scrollCurveEval;
                            // Ensure scroll is monotonic
                            float maintained = Mathf.Max(lastScrollProgress, progressTowardsTarget);
                            lastScrollProgress = maintained;
                            // verticalNormalizedPosition is 1 at the top, so the progress is
                            // inverted to scroll downward as the text is read.
                            scrollView.verticalNormalizedPosition = 1f - maintained;
                        }
                        else
                        {
                            lastScrollProgress = 0f;
                            scrollView.verticalNormalizedPosition = 1f;
                        }
                    }
                }

                // When the chunk's time has elapsed, the whole chunk is committed, even if
                // rounding left the last characters uncoloured.
                if (normalizedProgress >= 1f)
                {
                    // Finish chunk: commit whole chunk
                    int newClampedEnd = Mathf.Clamp(currentChunkStart + currentChunkLength, 0, ogText.Length);
                    // Max keeps the committed end monotonic if a later chunk was matched earlier
                    // in the text by the from-start fallback search.
                    fullyHighlightedEndIndex = Mathf.Max(fullyHighlightedEndIndex, newClampedEnd);
                    highlightCursor = fullyHighlightedEndIndex;
                    chunkInProgress = false;
                    // Don't stop the sequence, continue waiting for or applying next chunk
                }
            }
            else if (useChunkHighlightMode && !string.IsNullOrEmpty(ogText))
            {
                // Chunk mode but no chunk currently in progress. Apply committed highlight and hold.
                int holdEnd = Mathf.Clamp(fullyHighlightedEndIndex, 0, ogText.Length);
                if (textObj != null)
                {
                    if (holdEnd > 0)
                    {
                        if (holdEnd < ogText.Length)
                        {
                            textObj.text = colorStart + ogText.Substring(0, holdEnd) + colorEnd + ogText.Substring(holdEnd);
                        }
                        else
                        {
                            textObj.text = colorStart + ogText + colorEnd;
                        }
                    }
                    else
                    {
                        textObj.text = ogText;
                    }
                }
                // Keep scroll at last progress (never decreases)
                if (scrollView != null)
                {
                    // With an empty text the hold target is 1, meaning the view counts as fully
                    // scrolled.
                    float hold = ogText.Length > 0 ? Mathf.Clamp01((float)holdEnd / ogText.Length) : 1f;
                    float holdCurve = scrollCurve != null ? scrollCurve.Evaluate(hold) : hold;
                    // The same curve-times-progress shape is used here as in the fallback path, so
                    // the held scroll position matches it.
                    float holdTarget = hold * holdCurve;
                    float maintained = Mathf.Max(lastScrollProgress, holdTarget);
                    lastScrollProgress = maintained;
                    scrollView.verticalNormalizedPosition = 1f - maintained;
                }
            }
            else
            {
                // Fallback: original behavior (full clip based)
                clipTime += Time.deltaTime;
                float ratioDone;
                if (useAlternateClipLength)
                {
                    // A zero or negative length counts as already finished, which avoids dividing
                    // by zero.
                    ratioDone = alternateClipLength <= 0 ? 1f : clipTime / alternateClipLength;
                }
                else
                {
                    ratioDone = currentAudioClipLength <= 0 ? 1f : clipTime / currentAudioClipLength;
                }
                ratioDone = Mathf.Clamp01(ratioDone);
                float curvedRatio = textCurve != null ? textCurve.Evaluate(ratioDone) : ratioDone;
                // In this mode the whole ogText is highlighted over the clip, with no monotonic
                // guard, so rewinding clipTime moves the highlight backwards.
                int highlightLength = Mathf.RoundToInt(ogText.Length * Mathf.Clamp01(ratioDone * curvedRatio));

                if (scrollView != null)
                {
                    float scrollCurvetarget = scrollCurve != null ? scrollCurve.Evaluate(ratioDone) : ratioDone;
                    scrollView.verticalNormalizedPosition = 1f - ratioDone * scrollCurvetarget;
                }

                if (textObj != null)
                {
                    if (highlightLength < ogText.Length)
                    {
                        textObj.text = colorStart + ogText.Substring(0, highlightLength) + colorEnd + ogText.Substring(highlightLength);
                    }
                    else
                    {
                        textObj.text = colorStart + ogText + colorEnd;
                    }
                }
            }
        }
    }

    public void StartSequence()
    {
        // The displayed text is re-read here unless chunk highlighting has already coloured it,
        // in which case the untagged ogText is kept.
        if (!useChunkHighlightMode)
        {
            ogText = textObj.text;
        }
        useChunkHighlightMode = false;
        chunkInProgress = false;
        clipTime = 0f;
        playSequence = true;
    }

    public void StopSequence()
    {
        playSequence = false;
    }

    public void ResumeSequence()
    {
        playSequence = true;
    }

    /// <summary>
    /// Sets the internal sequence time to continue from a specific time.
    /// Used when switching from normal speed to super fast speed mid-clip.
    /// </summary>
    /// <param name="time">Time in seconds to continue from</param>
    public void SetSequenceTime(float time)
    {
        clipTime = time;
    }

    /// <summary>
    /// Prepares the highlighter with the complete text for highlighting.
    /// This should be called once when the full text is working on being streamed.
    /// </summary>
    /// <param name="rawText">The complete raw text</param>
    /// <param name="formattedText">The complete formatted text (with "credits part" if applicable)</param>
    public void PrepareForHighlighting(string rawText, string formattedText)
    {
        PrepareForHighlighting(rawText, formattedText, true);
    }

    public void PrepareForHighlighting(string rawText, string formattedText, bool resetScroll)
    {
        // In all later index maths, ogText is the formatted text, not the raw one. Chunks must
        // therefore match the formatted form.
        ogText = formattedText ?? string.Empty;

        // Detect if text is Arabic
        isOverallArabic = IsArabicText(ogText);

        if (textObj != null)
        {
            textObj.text = formattedText ?? string.Empty;
        }
        if (scrollView != null && resetScroll)
        {
            scrollView.verticalNormalizedPosition = 1f;
        }

        // Reset state
        highlightCursor = 0;
        fullyHighlightedEndIndex = 0;
        searchCursorIndex = 0;
        chunkInProgress = false;
        currentChunkElapsedTime = 0f;
        currentChunkDuration = 0f;
        playSequence = false;
        // Any non-empty text switches Update to chunk mode, so the clip-time fallback runs only
        // for empty text or before this call.
        useChunkHighlightMode = !string.IsNullOrEmpty(ogText);
        // Once the full text is known, later streaming updates are dropped so that ogText stays
        // stable for chunk searches.
        hasFullText = useChunkHighlightMode;
        lastScrollProgress = 0f;
    }

    public void UpdateStreamingText(string rawText, string formattedText)
    {
        // Streaming updates arriving after the full text is set are ignored.
        if (hasFullText)
        {
            return;
        }

        ogText = formattedText ?? string.Empty;

        // Detect if text is Arabic
        isOverallArabic = IsArabicText(ogText);

        useChunkHighlightMode = !string.IsNullOrEmpty(ogText);
        if (textObj != null)
        {
            // The text may have shrunk since the last commit, so the committed end is clamped
            // before Substring.
            int committedEnd = Mathf.Clamp(fullyHighlightedEndIndex, 0, ogText.Length);

            // If a chunk is in progress, render progressive highlighting for the current chunk
            if (chunkInProgress)
            {
                float effectiveChunkDuration = Mathf.Max(0.0001f, currentChunkDuration);
                float normalizedProgress = Mathf.Clamp01(currentChunkElapsedTime / effectiveChunkDuration);
                float curvedProgress = textCurve != null ? textCurve.Evaluate(normalizedProgress) : normalizedProgress;
                float clippedCurve = Mathf.Clamp01(normalizedProgress * curvedProgress);

                int intraChunkProgress = Mathf.RoundToInt(currentChunkLength * clippedCurve);
                int currentProgressAbs = Mathf.Clamp(currentChunkStart + intraChunkProgress, 0, ogText.Length);

                // Never shrink previously committed highlight bounds
                int highlightedEndExclusive = Mathf.Max(committedEnd, currentProgressAbs);

                if (highlightedEndExclusive > 0)
                {
                    if (highlightedEndExclusive < ogText.Length)
                    {
                        textObj.text = colorStart + ogText.Substring(0, highlightedEndExclusive) + colorEnd + ogText.Substring(highlightedEndExclusive);
                    }
                    else
                    {
                        textObj.text = colorStart + ogText + colorEnd;
                    }
                }
                else
                {
                    textObj.text = ogText;
                }
            }
            else
            {
                // No chunk in progress: display committed highlight or raw text
                if (committedEnd > 0)
                {
                    if (committedEnd < ogText.Length)
                    {
                        textObj.text = colorStart + ogText.Substring(0, committedEnd) + colorEnd + ogText.Substring(committedEnd);
                    }
                    else
                    {
                        textObj.text = colorStart + ogText + colorEnd;
                    }
                }
                else
                {
                    textObj.text = ogText;
                }
            }
        }

        // Update scroll position as well (avoid going backwards)
        if (scrollView != null && !chunkInProgress)
        {
            int committedEnd = Mathf.Clamp(fullyHighlightedEndIndex, 0, ogText.Length);
            float target = ogText.Length > 0 ? Mathf.Clamp01((float)committedEnd / ogText.Length) : 1f;
            float scrollCurveEval = scrollCurve != null ? scrollCurve.Evaluate(target) : target;
            float scrollTarget = target * scrollCurveEval;
            float maintained = Mathf.Max(lastScrollProgress, scrollTarget);
            lastScrollProgress = maintained;
            scrollView.verticalNormalizedPosition = 1f - maintained;
        }
    }

    /// <summary>
    /// Starts highlighting a chunk starting at a specific initial time.
    /// Used when switching from normal speed to super fast speed mid-clip.
    /// </summary>
    /// <param name="textChunk">The text chunk to highlight</param>
    /// <param name="clipLength">The duration for this chunk</param>
    /// <param name="initialTime">Time in seconds to start highlighting from</param>
    public void StartHighlightingChunkAtTime(string textChunk, float clipLength, float initialTime)
    {
        // Start highlighting the chunk
        StartHighlightingChunk(textChunk, clipLength);
        
        // Override the elapsed time to continue from the specified time
        currentChunkElapsedTime = Mathf.Clamp(initialTime, 0f, Mathf.Max(0.0001f, clipLength));
    }

    /// <summary>
    /// Preserves current highlight bounds while applying the completed full text to the object.
    /// </summary>
    /// <param name="rawText">Full raw text (ignored beyond detection)</param>
    /// <param name="formattedText">Full formatted text that should be shown</param>
    public void SetFullTextPreserveState(string rawText, string formattedText)
    {
        // Unlike PrepareForHighlighting, no counters are reset here, so highlight and search
        // positions carry over into the new text.
        ogText = formattedText ?? string.Empty;
        
        // Detect if text is Arabic
        isOverallArabic = IsArabicText(ogText);

        if (textObj != null)
        {
            int committedEnd = Mathf.Clamp(fullyHighlightedEndIndex, 0, ogText.Length);

            if (chunkInProgress)
            {
                float effectiveChunkDuration = Mathf.Max(0.0001f, currentChunkDuration);
                float normalizedProgress = Mathf.Clamp01(currentChunkElapsedTime / effectiveChunkDuration);
                float curvedProgress = textCurve != null ? textCurve.Evaluate(normalizedProgress) : normalizedProgress;
                float clippedCurve = Mathf.Clamp01(normalizedProgress * curvedProgress);

                int intraChunkProgress = Mathf.RoundToInt(currentChunkLength * clippedCurve);
                int currentProgressAbs = Mathf.Clamp(currentChunkStart + intraChunkProgress, 0, ogText.Length);
                int highlightedEndExclusive = Mathf.Max(committedEnd, currentProgressAbs);

                if (highlightedEndExclusive > 0)
                {
                    if (highlightedEndExclusive < ogText.Length)
                    {
                        textObj.text = colorStart + ogText.Substring(0, highlightedEndExclusive) + colorEnd + ogText.Substring(highlightedEndExclusive);
                    }
                    else
                    {
                        textObj.text = colorStart + ogText + colorEnd;
                    }
                }
                else
                {
                    textObj.text = ogText;
                }
            }
            else
            {
                if (committedEnd > 0)
                {
                    if (committedEnd < ogText.Length)
                    {
                        textObj.text = colorStart + ogText.Substring(0, committedEnd) + colorEnd + ogText.Substring(committedEnd);
                    }
                    else
                    {
                        textObj.text = colorStart + ogText + colorEnd;
                    }
                }
                else
                {
                    textObj.text = ogText;
                }
            }
        }

        useChunkHighlightMode = !string.IsNullOrEmpty(ogText);
        hasFullText = true;
    }

    // Method to detect if text contains Arabic characters
    private bool IsArabicText(string text)
    {
        if (string.IsNullOrEmpty(text))
            return false;
            
        // Check for Arabic Unicode ranges 
        // Main Arabic range (0x0600-0x06FF) and Arabic Supplement (0x0750-0x077F)
        return text.Any(c => (c >= 0x0600 && c <= 0x06FF) || (c >= 0x0750 && c <= 0x077F));
    }

    // Method to format a single text chunk
    private string FormatChunk(string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;

        string output = "";
        bool isFirst = false;

        for (int i = 0; i < input.Length; i++)
        {
            if (i + 1 < input.Length && input[i] == '*' && input[i + 1] == '*')
            {
                // Both branches give a space, so each "**" pair becomes one space. This keeps the
                // chunk the same length as the text it must match.
                output += isFirst ? " " : " ";
                isFirst = !isFirst;
                i++;
            }
            else
            {
                output += input[i].ToString();
            }
        }

        // Curly apostrophes are changed to straight ones so that chunks match ogText. This holds
        // only if ogText was normalized the same way.
        output = output.Replace("’", "'");     // Fix apostrophes

        return output;
    }

    public void StartHighlightingChunk(string textChunk, float _clipTime = 0)
    {
        
        Debug.Log("StartHighlightingChunk: "+textChunk+", "+_clipTime);
        
        // Chunk-mode: use chunk start/end instead of relying on clip time
        currentAudioClipLength = _clipTime;
        
        // A chunk can only be placed once ogText exists, so calls made before the text is prepared
        // are dropped. currentAudioClipLength is still set first.
        if (string.IsNullOrEmpty(ogText))
            return;

        useChunkHighlightMode = true;

        

        // Format the input chunk
        string formattedChunk = FormatChunk(textChunk);
        
        // Detect if current chunk is Arabic
        isCurrentChunkArabic = IsArabicText(formattedChunk);

        // The search starts after the previous chunk so that repeated phrases match in narration
        // order.
        int index = ogText.IndexOf(formattedChunk, Mathf.Clamp(searchCursorIndex, 0, ogText.Length), StringComparison.Ordinal);
        if (index == -1)
        {
            // Try searching from the beginning if not found (fallback)
            index = ogText.IndexOf(formattedChunk, StringComparison.Ordinal);
            if (index == -1)
            {
                Debug.LogError("TextHighlighter: Could not find text chunk '" + formattedChunk + "' anywhere in the text.");
                return;
            }
        }

        currentChunkStart = index;
        currentChunkLength = formattedChunk.Length;

        // If Arabic, compute word boundaries for 1-word steps inside the chunk (even size thin lines using token indices)
        if (isCurrentChunkArabic)
        {
            CalculateWordBoundaries(formattedChunk, index);
        }

        // Update search cursor for the next chunk
        searchCursorIndex = index + currentChunkLength;

        // Prepare animation for this chunk
        currentChunkElapsedTime = 0f;
        // The minimum duration prevents dividing by zero for a zero-length clip, so such a chunk
        // completes on the next frame.
        currentChunkDuration = Mathf.Max(0.0001f, _clipTime);
        chunkInProgress = true;
        playSequence = true;
    }

    

    /// <summary>
    /// The boundaries are absolute ogText indices. They start with the chunk start, add each word
    /// start after a run of spaces or punctuation, and end with the chunk end.
    /// </summary>
    private void CalculateWordBoundaries(string textChunk, int startIndex)
    {
        wordBoundaries.Clear();
        wordBoundaries.Add(startIndex);

        for (int i = 0; i < textChunk.Length; i++)
        {
            char currentChar = textChunk[i];
            // Mark word boundaries at whitespace and punctuation
            if (Char.IsWhiteSpace(currentChar) || Char.IsPunctuation(currentChar))
            {
                // Skip consecutive whitespace/punctuation
                int j = i + 1;
                while (j < textChunk.Length && (Char.IsWhiteSpace(textChunk[j]) || Char.IsPunctuation(textChunk[j])))
                {
                    j++;
                }
                // A trailing run of separators adds no boundary, because the final end index
                // already covers it.
                if (j < textChunk.Length)
                {
                    wordBoundaries.Add(startIndex + j);
                }
            }
        }
        wordBoundaries.Add(startIndex + textChunk.Length);
    }


    
}
