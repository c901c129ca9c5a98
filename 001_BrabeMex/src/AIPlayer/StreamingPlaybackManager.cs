using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AIPlayer
{
    /// <summary>
    /// Process-wide singleton that survives scene loads; later copies destroy their whole
    /// GameObject.
    /// </summary>
    public class StreamingPlaybackManager : MonoBehaviour
    {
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
        /// Break text into chunks of about 100 characters, preferring sentence boundaries.
        /// </summary>
        /// <param name="text">Input text to split</param>
        /// <returns>List of text chunks</returns>
        public List<string> ChunkText(string text)
        {
            List<string> chunks = new List<string>();
            if (string.IsNullOrEmpty(text))
            {
                return chunks;
            }

            string remaining = text;
            // Each chunk keeps its breaking character and is trimmed. Example: 250 chars with a
            // full stop at index 79 gives chunk 0..79 (80 chars), then the rest is split again.
            while (remaining.Length > 0)
            {
                if (remaining.Length <= 100)
                {
                    chunks.Add(remaining);
                    break;
                }

                int breakIndex = -1;
                int maxSearchRange = 100;
                
                // Search for sentence endings first (., !, ?)
                int sentenceEnd = remaining.LastIndexOfAny(new char[] { '.', '!', '?' }, maxSearchRange);
                // A stop before index 30 is ignored so chunks are not left tiny; a space is still
                // accepted at any index.
                if (sentenceEnd >= 30) // Ensure reasonable minimum length
                {
                    breakIndex = sentenceEnd;
                }
                else
                {
                    // Look for other break points (commas, semicolons, etc.)
                    int otherBreak = remaining.LastIndexOfAny(new char[] { ',', ';', ':', '—' }, maxSearchRange);
                    if (otherBreak >= 30)
                    {
                        breakIndex = otherBreak;
                    }
                }

                // If no good break point found, fallback to word boundary
                if (breakIndex == -1)
                {
                    int wordBreak = remaining.LastIndexOf(' ', maxSearchRange);
                    if (wordBreak != -1)
                    {
                        breakIndex = wordBreak;
                    }
                }

                // Final fallback - just break at character limit
                if (breakIndex == -1)
                {
                    // Index 99 cuts a 100-character chunk when the first 101 characters hold no
                    // space at all.
                    breakIndex = maxSearchRange - 1;
                }

                string chunk = remaining.Substring(0, breakIndex + 1);
                chunks.Add(chunk.Trim()); // Trim whitespace
                remaining = remaining.Substring(breakIndex + 1).TrimStart(); // Remove leading whitespace
            }

            return chunks;
        }
    }
}
