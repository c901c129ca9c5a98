using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using BRATAREL;

namespace BRATAREL
{
    /// <summary>
    /// Persistent singleton: the first instance survives scene loads and later duplicates destroy
    /// their whole GameObject.
    /// </summary>
    public class StreamingPlaybackManager : MonoBehaviour
    {
        private const int MAX_CHARS_PER_CHUNK = 120;
        private const int MIN_CHUNK_CHARS = 50;

        public static StreamingPlaybackManager Instance { get; private set; }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Chunks a string into smaller pieces not exceeding 120 characters,
        /// attempting to split at sentence endings, punctuation, or spaces.
        /// </summary>
        public static List<string> ChunkText(string text)
        {
            List<string> chunks = new List<string>();
            if (string.IsNullOrEmpty(text))
            {
                return chunks;
            }

            string remainingText = text;
            while (remainingText.Length > 0)
            {
                // Text of 120 characters or fewer becomes the last chunk unchanged, without
                // trimming.
                if (remainingText.Length <= MAX_CHARS_PER_CHUNK)
                {
                    chunks.Add(remainingText);
                    break;
                }

                int splitIndex = -1;
                int searchRange = MAX_CHARS_PER_CHUNK; // Start searching from the 120th char back

                // 1. Prioritize proper sentence endings
                int sentenceEnd = remainingText.LastIndexOfAny(new char[] { '.', '!', '?' }, searchRange);
                // A sentence break is used only if it falls at index 50 or later, so chunks are
                // not too short; otherwise softer punctuation is tried.
                if (sentenceEnd >= MIN_CHUNK_CHARS) // Ensure chunk isn't too short
                {
                    splitIndex = sentenceEnd;
                }
                else
                {
                    // 2. Try splitting at punctuation if progress is off
                    int punctuationSplit = remainingText.LastIndexOfAny(new char[] { ',', ';', ':', '—' }, searchRange);
                    if (punctuationSplit >= MIN_CHUNK_CHARS)
                    {
                        splitIndex = punctuationSplit;
                    }
                }

                // 3. Fallback to spaces if no good sentence/punctuation break
                if (splitIndex == -1)
                {
                    // A space is accepted at any index, so this fallback can produce chunks
                    // shorter than 50 characters.
                    int spaceSplit = remainingText.LastIndexOf(' ', searchRange);
                    if (spaceSplit != -1) // Can be 0 if text starts with space, unlikely but handle
                    {
                        splitIndex = spaceSplit;
                    }
                }

                // 4. Final fallback: Hard split if no suitable break is found
                if (splitIndex == -1)
                {
                    // Hard cut into exactly 120 characters when there is no break at all.
                    splitIndex = MAX_CHARS_PER_CHUNK - 1; // Max index for a 120 char string
                }

                // The split character is kept at the end of the current chunk.
                string currentChunk = remainingText.Substring(0, splitIndex + 1);
                chunks.Add(currentChunk.Trim()); // Add trimmed chunk
                // Leading whitespace is removed so the next chunk does not start with a space;
                // whitespace-only text ends the loop.
                remainingText = remainingText.Substring(splitIndex + 1).TrimStart(); // Trim leading space for next chunk
            }

            return chunks;
        }
    }
}
