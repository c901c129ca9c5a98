/*
 * Turns a fixed text into speech one chunk at a time and plays the chunks in order.
 * StreamAndPlayAudio splits the text and requests speech for the first chunk. In its loop it waits
 * for the current clip, starts the next chunk's request, and plays the current clip, so the next
 * download overlaps with playback. Each request carries a tone instruction from
 * GetContextInstructions: Start for the first chunk, End for the last, and Middle for the rest.
 * PlayResponse plays one clip on this object's AudioSource and finishes when that clip is done.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using NaughtyAttributes;
using UnityEngine;
using BRATAREL;
using Debug = UnityEngine.Debug;

public class TTSTest : MonoBehaviour
{
    private AudioSource audioSource;
    private AudioClip currentAudioClip; // Track current clip for cleanup

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    [Button]
    private void TTSTestPlay()
    {
        StreamAndPlayAudio("Welcome back, trainee! Now that you're comfortable in VR, let's talk about something even more important than technical skills: Safety. As an HVAC technician, you'll work with electricity, refrigerants, heavy equipment, and at heights. Your safety, and the safety of those around you, is paramount.");
    }
    /// <summary>
    /// The optional callback receives each chunk's text and clip just before that clip plays, so a
    /// caller can show the words in step with the audio.
    /// </summary>
    private async Task StreamAndPlayAudio(string text, Action<string, AudioClip> onChunkAboutToPlay = null)
    {
        List<string> chunks = StreamingPlaybackManager.ChunkText(text);
        string friendly_contexts = GetContextInstructions(AIConversationManager.TTSContext.Start) ?? "";

        Task<AudioClip> nextAudioTask = OpenAIAPI.TextToSpeech(chunks[0], "alloy", friendly_contexts, "gpt-4o-mini-tts");

        for (int i = 0; i < chunks.Count; i++)
        {
            // Waits for the clip requested on the previous pass, or before the loop for the first
            // chunk.
            AudioClip clip = await nextAudioTask;

            if (i + 1 < chunks.Count)
            {
                String chunk = chunks[i + 1];
                if (!string.IsNullOrEmpty(chunk))
                {
                    // Chooses End when the chunk being requested is the last one, otherwise
                    // Middle.
                    friendly_contexts = GetContextInstructions(i+1 == chunks.Count - 1 ? AIConversationManager.TTSContext.End : AIConversationManager.TTSContext.Middle) ?? "";

                    nextAudioTask = OpenAIAPI.TextToSpeech(chunk, "alloy", friendly_contexts, "gpt-4o-mini-tts");
                }
            }

            if (clip != null)
            {
                onChunkAboutToPlay?.Invoke(chunks[i], clip);
                // Playback is awaited, so the next chunk does not start until this one finishes,
                // while its request has already been running.
                await PlayResponse(clip);
            }
        }
    }

    /// <summary>
    /// Play audio response from OpenAI TTS with proper memory management
    /// </summary>
    public async Task PlayResponse(AudioClip clip)
    {
        if (clip == null)
        {
            Debug.LogWarning("Cannot play null audio clip");
            return;
        }

        // Clean up previous clip first
        if (currentAudioClip != null)
        {
            currentAudioClip = null;
        }

        currentAudioClip = clip;

        // Ensure we have an audio source

        if (audioSource == null)
        {
            Debug.LogError("AudioSource is null, cannot play response");
            return;
        }

        try
        {
            // Stop any currently playing audio
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }

            // Set up audio source
            audioSource.clip = clip;
            audioSource.playOnAwake = false;
            audioSource.loop = false;
            audioSource.Play();

            // Wait for playback to complete
            float clipLength = clip.length;
            float startTime = Time.time;

            // Waits one frame at a time until the clip's length in game time has passed or the
            // source stops, whichever comes first.
            while (Time.time - startTime < clipLength && audioSource.isPlaying)
            {
                await Awaitable.NextFrameAsync();
            }

            // Clean up after playback
            if (currentAudioClip == clip)
            {
                currentAudioClip = null;
                
                // The clip is destroyed only outside play mode; in play mode the reference is just
                // dropped.
                if (!Application.isPlaying)
                {
                    UnityEngine.Object.DestroyImmediate(clip);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Error playing audio response: {ex.Message}");
        }
    }

    /// <summary>
    /// Unknown contexts get an empty string.
    /// </summary>
    internal static string GetContextInstructions(AIConversationManager.TTSContext context)
    {
        switch (context)
        {
            case AIConversationManager.TTSContext.Start:
                return "This is the beginning of a spoken response. Start with an engaging and introductory tone.";
            case AIConversationManager.TTSContext.Middle:
                return "This is a continuation of a spoken response. Maintain a consistent, conversational tone. Don't add pauses at the beginning or end of the response.";
            case AIConversationManager.TTSContext.End:
                return "This is the final part of a spoken response. End with a concluding and natural-sounding tone.";
            default:
                return "";
        }
    }
}
