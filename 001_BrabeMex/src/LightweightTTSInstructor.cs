/*
 * Speaks a text by splitting it with StreamingPlaybackManager.ChunkText, requesting audio for each
 * chunk through BRATAREL.OpenAIAPI.TextToSpeech and playing the clips one after another on the
 * attached AudioSource. The request for the next chunk starts before the current clip plays, so
 * network time overlaps playback. Each chunk is sent with a tone instruction chosen by its
 * position. PlayResponse is shared by the streaming loop and outside callers, and it returns only
 * once its clip stops or has run its length.
 */
using System.Threading.Tasks;
using UnityEngine;
using BRATAREL;

public class LightweightTTSInstructor : MonoBehaviour
{
    private AudioSource audioSource;
    private AudioClip currentAudioClip; // Track current response audio

    public bool isFinishedPlayingAudioClip;

    void Start() {
        audioSource = GetComponent<AudioSource>();
    }

    public void TTSPlay(string currentText) {
        StreamAndPlayAudio(currentText);
        PlayResponse(currentAudioClip);
    }

    private async Task StreamAndPlayAudio(string text, System.Action<string, AudioClip> onChunkAboutToPlay = null) {
        var chunks = BRATAREL.StreamingPlaybackManager.ChunkText(text);
        string ttsInstructions = GetTTSInstructions(BRATAREL.AIConversationManager.TTSContext.Start) ?? "";
        // chunks[0] is read before the loop, so ChunkText must return at least one chunk. The
        // first request uses the Start instruction.
        var nextAudioTask = BRATAREL.OpenAIAPI.TextToSpeech(chunks[0], "alloy", ttsInstructions, "gpt-4o-mini-tts", null);

        for (int i = 0; i < chunks.Count; i++) {
            var audioClip = await nextAudioTask;
            if (i + 1 < chunks.Count) {
                var nextChunk = chunks[i + 1];
                if (!string.IsNullOrEmpty(nextChunk)) {
                    // Example: with three chunks, chunk 1 (i+1 = 1, not last) gets Middle and
                    // chunk 2 (i+1 = 2 = Count-1) gets End. With two chunks, the second chunk gets
                    // End.
                    var context = (i + 1 == chunks.Count - 1) ? BRATAREL.AIConversationManager.TTSContext.End : BRATAREL.AIConversationManager.TTSContext.Middle;
                    string chunkInstructions = GetTTSInstructions(context) ?? "";
                    nextAudioTask = BRATAREL.OpenAIAPI.TextToSpeech(nextChunk, "alloy", chunkInstructions, "gpt-4o-mini-tts", null);
                }
            }
            // A request that yields no clip skips playback for that chunk, and the loop moves on
            // to the next one.
            if (audioClip != null) {
                onChunkAboutToPlay?.Invoke(chunks[i], audioClip);
                await PlayResponse(audioClip);
            }
        }
    }

    /// <summary>
    /// Plays an audio clip response from the TTS system
    /// </summary>
    /// <param name="clip">The audio clip to play</param>
    public async Task PlayResponse(AudioClip clip)
    {
        if (clip == null)
        {
            Debug.LogWarning("Cannot play null audio clip");
            return;
        }

        if (currentAudioClip != null)
        {
            currentAudioClip = null;
        }

        currentAudioClip = clip;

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

            audioSource.clip = clip;
            audioSource.playOnAwake = false;
            audioSource.loop = false;
            audioSource.Play();

            // Wait for clip to finish playing
            float clipLength = clip.length;
            float startTime = Time.time;
            // Waits frame by frame until either the clip length has passed in scaled game time or
            // the source has stopped, whichever comes first. The source can stop early when
            // another PlayResponse call stops it.
            while (Time.time - startTime < clipLength && audioSource.isPlaying)
            {
                await Awaitable.NextFrameAsync();
            }
            
            // Clean up when done
            if (currentAudioClip == clip)
            {
                // Tracking is cleared only if no newer clip replaced this one during the wait.
                currentAudioClip = null;
                // Destroy the audio clip if it's not persistent
                if (!Application.isPlaying)
                {
                    DestroyImmediate(clip);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error playing audio response: {e.Message}");
        }
    }

    /// <summary>
    /// Maps a chunk's position to the tone instruction sent with its request; any other value gives
    /// an empty string.
    /// </summary>
    internal static string GetTTSInstructions(BRATAREL.AIConversationManager.TTSContext context) {
        switch (context) {
            case AIConversationManager.TTSContext.Start:
                // Instructions for the first chunk of the response.
                return "This is the beginning of a spoken response. Start with an engaging and introductory tone.";
            case AIConversationManager.TTSContext.Middle:
                // Instructions for chunks in the middle of the response.
                return "This is a continuation of a spoken response. Maintain a consistent, conversational tone. Don't add pauses at the beginning or end of the response.";
            case AIConversationManager.TTSContext.End:
                // Instructions for the final chunk of the response.
                return "This is the final part of a spoken response. End with a concluding and natural-sounding tone.";
            default:
                return "";
        }
    }
}
