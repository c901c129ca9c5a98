/*
 * Turns text into spoken audio for AI players and plays it on a given AudioSource, through one
 * persistent manager object. PlaySpeechAsync first tries a live stream through SpeechHandler when
 * streaming is on and the provider is ElevenLabs. If streaming is off, or the stream fails without
 * a user stop, it runs a coroutine that splits the text into chunks, fetches one clip per chunk
 * over HTTP and plays them in order. Each path registers a TaskCompletionSource in shared fields
 * so StopSpeech can end it early. Clip responses are decoded as raw 24 kHz 16-bit PCM or as MP3
 * through a temporary file.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using VXR.AI;
using BrabeMex.Startup;

namespace AIPlayer
{
    /// <summary>
    /// Lightweight singleton that handles TTS for AI players.
    /// Attach to an "AIPlayers" GameObject in an absorbed scene.
    /// </summary>
    public class ExperienceDialogueManager : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake or by the Instance getter, and cleared in OnDestroy only by the object that
        /// owns it.
        /// </summary>
        private static ExperienceDialogueManager _instance;

        [Header("Audio Provider")]
        [SerializeField] private AudioSourceProvider audioSourceProvider = AudioSourceProvider.ElevenLabs;

        [Header("Streaming")]
        [SerializeField] private bool enableTrueStreaming = true;
        /// <summary>
        /// Passed unchanged to SpeechHandler.StartStream on every streaming playback.
        /// </summary>
        [SerializeField] private SpeechStreamOptions streamOptions = new SpeechStreamOptions();

        [Header("Voice Settings")]
        private string voice;
        private string voiceInstructions;
        private AudioSource audioSource;

        /// <summary>
        /// Completion source of the playback in progress, whether streaming or fallback. StopSpeech
        /// completes it with false to release the awaiting PlaySpeechAsync.
        /// </summary>
        private TaskCompletionSource<bool> _activePlaybackTcs;
        private Coroutine _activeFallbackCoroutine;
        private AudioSource _activeFallbackSource;
        /// <summary>
        /// Set by StopSpeech and reset at the start of each PlaySpeechAsync call. It lets a failed
        /// stream tell a user stop apart from an error, so a stop does not trigger the fallback.
        /// </summary>
        private bool _userStopRequested;

        public static bool HasInstance => _instance != null;

        public static ExperienceDialogueManager Instance
        {
            get
            {
                // Lazily creates a persistent GameObject when none exists, so callers never get
                // null. Use HasInstance to check without creating one.
                if (_instance == null)
                {
                    var go = new GameObject("ExperienceDialogueManager");
                    _instance = go.AddComponent<ExperienceDialogueManager>();
                    DontDestroyOnLoad(go);
                }
                return _instance;
            }
        }

        public static AudioSourceProvider AudioSourceProvider =>
            HasInstance ? Instance.audioSourceProvider : AudioSourceProvider.ElevenLabs;

        public void SetAudioSource(AudioSource source)
        {
            audioSource = source;
        }

        public void SetVoice(string newVoice)
        {
            voice = newVoice;
        }

        public void SetVoiceInstructions(string newVoiceInstructions)
        {
            voiceInstructions = newVoiceInstructions;
        }

        void Awake()
        {
            // The first instance claims the singleton and survives scene loads; any later
            // duplicate destroys its whole GameObject.
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Generates and plays spoken dialogue through the AudioSource on the AI player.
        /// Uses the SpeechHandler stream when streaming is enabled, otherwise
        /// falls back to chunked clip generation via GetTTSClipCoroutine.
        /// </summary>
        public async Task<bool> PlaySpeechAsync(string text, string voice, string voiceInstructions, AudioSource audioSource, Action onPlaybackStarted = null)
        {
            if (string.IsNullOrEmpty(text))
            {
                Debug.LogWarning("[ExperienceDialogueManager] PlaySpeechAsync called with empty text.");
                return false;
            }

            // Cleared before playback starts, so a stop from an earlier call cannot suppress the
            // fallback for this one.
            _userStopRequested = false;

            // True streaming goes only through the ElevenLabs path; every other provider goes
            // straight to chunked clip playback.
            bool useStreaming = enableTrueStreaming &&
                                audioSourceProvider == AudioSourceProvider.ElevenLabs;

            if (useStreaming)
            {
                bool streamSucceeded = await PlayStreamingAsync(text, voice, voiceInstructions, audioSource, onPlaybackStarted);
                if (streamSucceeded)
                {
                    return true;
                }

                // A stream ended by StopSpeech also reports false; the flag keeps that case from
                // restarting speech through the fallback.
                if (_userStopRequested)
                {
                    return false;
                }

                Debug.LogWarning("[ExperienceDialogueManager] Streaming playback failed. Falling back to non-streaming TTS.");
            }

            return await PlayConvertFallbackAsync(text, voice, voiceInstructions, audioSource, onPlaybackStarted);
        }

        public void StopSpeech()
        {
            // The flag is set before the completion source is resolved at the end of this method.
            // An awaiting PlaySpeechAsync that resumes then already sees the stop and skips the
            // fallback.
            _userStopRequested = true;

            if (SpeechHandler.HasInstance)
            {
                SpeechHandler.Instance.StopStream();
            }

            if (_activeFallbackCoroutine != null)
            {
                // Stopping the coroutine alone would leave the current clip sounding, so the
                // source it was playing on is stopped as well.
                StopCoroutine(_activeFallbackCoroutine);
                _activeFallbackCoroutine = null;
                if (_activeFallbackSource != null) _activeFallbackSource.Stop();
                _activeFallbackSource = null;
            }

            // TrySetResult does nothing if the playback already finished, so calling StopSpeech
            // with nothing playing is harmless.
            _activePlaybackTcs?.TrySetResult(false);
        }

        /// <summary>
        /// Coroutine wrapper for chunked ensemble playback.
        /// Generates a TTS clip for the given text and delivers it via callback.
        /// </summary>
        public IEnumerator GetTTSClipCoroutine(
            string text,
            string voiceId,
            string voiceInstructions,
            TTSContext context,
            Action<AudioClip> onComplete)
        {
            // Each early exit below still invokes onComplete with null, so a caller waiting on the
            // callback is never left hanging.
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(voiceId))
            {
                Debug.LogWarning("[ExperienceDialogueManager] GetTTSClipCoroutine: text or voiceId is empty.");
                onComplete?.Invoke(null);
                yield break;
            }

            string contextInstructions = context switch
            {
                TTSContext.Start => "This is the beginning of a spoken response. Start with an engaging and introductory tone.",
                TTSContext.Middle => "This is a continuation of a spoken response. Maintain a consistent, conversational tone.",
                TTSContext.End => "This is the final part of a spoken response. End with a concluding and natural-sounding tone.",
                _ => ""
            };

            string combinedInstructions = voiceInstructions ?? "";
            if (!string.IsNullOrEmpty(contextInstructions))
            {
                combinedInstructions = string.IsNullOrEmpty(combinedInstructions)
                    ? contextInstructions
                    : combinedInstructions + "\n" + contextInstructions;
            }

            if (!RestUtility.HasValidQueryToken())
            {
                // When no valid query token is cached, the coroutine polls the refresh task each
                // frame and gives up with a null clip if the refresh reports false.
                var tokenTask = RestUtility.RefreshQueryToken();
                yield return new WaitUntil(() => tokenTask.IsCompleted);
                if (!tokenTask.Result)
                {
                    Debug.LogWarning("[ExperienceDialogueManager] GetTTSClipCoroutine: could not obtain a request token.");
                    onComplete?.Invoke(null);
                    yield break;
                }
            }

            // Requests raw 24 kHz PCM, which matches the sample rate used when the PCM body is
            // turned into a clip below.
            string url = $"{RestUtility.baseURL}ai/proxy/elevenlabs/text-to-speech/{voiceId}/stream?output_format=pcm_24000";

            JObject requestData = new JObject
            {
                ["voice_id"] = voiceId,
                ["text"] = text,
                ["model_id"] = "eleven_multilingual_v2"
            };

            byte[] payload = Encoding.UTF8.GetBytes(requestData.ToString());

            Debug.Log($"[ExperienceDialogueManager] TTS clip request → URL: {url}");

            using (UnityWebRequest request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST))
            {
                request.uploadHandler = new UploadHandlerRaw(payload) { contentType = "application/json" };
                request.downloadHandler = new DownloadHandlerBuffer();
                // Timeout in seconds; a request that runs past it fails and yields a null clip.
                request.timeout = 60;

                request.SetRequestHeader("Content-Type", "application/json");
                request.SetRequestHeader("Referer", "https://webapp.example");
                request.SetRequestHeader("X-Response-Type", RestUtility.ResponseType.audio.ToString());

                var queryToken = RestUtility.CurrentQueryToken;
                if (!string.IsNullOrWhiteSpace(queryToken))
                {
                    request.SetRequestHeader("X-Request-Authorization", queryToken);
                }
                // Authorization prefers NexusToken and falls back to the logged-in account's API
                // key; with neither, the header is omitted.
                if (!string.IsNullOrEmpty(RestUtility.NexusToken))
                {
                    request.SetRequestHeader("Authorization", "Bearer " + RestUtility.NexusToken);
                }
                else if (VXRAccount.Instance != null && VXRAccount.Instance.IsLoggedIn)
                {
                    request.SetRequestHeader("Authorization", "Bearer " + VXRAccount.Instance.apiKey.token);
                }
                string __nexusUserId = VXRAccount.NexusUserId;
                if (!string.IsNullOrWhiteSpace(__nexusUserId))
                {
                    request.SetRequestHeader("X-PelteVo-UserID", __nexusUserId);
                }

                yield return request.SendWebRequest();

                // The error body is logged with the status because a failed call may return text
                // instead of audio.
                if (request.result != UnityWebRequest.Result.Success)
                {
                    var errorText = request.downloadHandler?.text ?? "";
                    Debug.LogWarning($"[ExperienceDialogueManager] TTS request failed: {request.responseCode} {request.error} | {errorText}");
                    onComplete?.Invoke(null);
                    yield break;
                }

                byte[] rawBytes = request.downloadHandler.data;
                // Bodies shorter than 4 bytes are treated as empty rather than decoded as a few
                // samples.
                if (rawBytes == null || rawBytes.Length < 4)
                {
                    Debug.LogWarning("[ExperienceDialogueManager] TTS response was empty.");
                    onComplete?.Invoke(null);
                    yield break;
                }

                // Detect codec from Content-Type. Default is to sniff: the body
                // may be MP3 (ID3 tag or 0xFF sync) or raw PCM.
                string contentType = request.GetResponseHeader("Content-Type") ?? "";
                // If both an MP3 and a PCM hint match, MP3 wins, because isMp3Hint is checked
                // first at the decode branch.
                bool isMp3Hint     = contentType.IndexOf("mpeg",  StringComparison.OrdinalIgnoreCase) >= 0
                                   || contentType.IndexOf("mp3",   StringComparison.OrdinalIgnoreCase) >= 0;
                bool isPcmHint     = contentType.IndexOf("pcm",   StringComparison.OrdinalIgnoreCase) >= 0
                                   || contentType.IndexOf("l16",   StringComparison.OrdinalIgnoreCase) >= 0
                                   || contentType.IndexOf("raw",   StringComparison.OrdinalIgnoreCase) >= 0;

                bool looksLikeMp3  = rawBytes.Length >= 3
                                  && rawBytes[0] == 0x49 && rawBytes[1] == 0x44 && rawBytes[2] == 0x33; // "ID3"
                // Only the three-byte tag prefix is sniffed; an unlabelled body without it is
                // decoded as PCM.
                if (!isMp3Hint && !isPcmHint)
                {
                    isMp3Hint = looksLikeMp3; // sniff only when the server didn't say explicitly
                }

                Debug.Log($"[ExperienceDialogueManager] TTS response → Content-Type: '{contentType}', bytes: {rawBytes.Length}, first-bytes: {BytesToHexPreview(rawBytes, 16)}, decodingAs: {(isMp3Hint ? "MP3" : "PCM_24000")}");

                if (isMp3Hint)
                {
                    AudioClip mp3Clip = null;
                    // Waits for the temp-file decode to finish; mp3Clip stays null if the write or
                    // the load fails.
                    yield return DecodeMp3BytesCoroutine(rawBytes, c => mp3Clip = c);
                    onComplete?.Invoke(mp3Clip);
                    yield break;
                }

                // Each sample is two bytes, so a trailing odd byte is dropped. For example, 48000
                // bytes give 24000 samples, one second at 24 kHz.
                int sampleCount = rawBytes.Length / 2;
                float[] samples = new float[sampleCount];

                for (int i = 0; i < sampleCount; i++)
                {
                    // Little-endian signed 16-bit: bytes 0x00, 0x80 give -32768, which becomes
                    // -1.0f, and bytes 0xFF, 0x7F give 32767, just under 1.0f.
                    short value = (short)(rawBytes[i * 2] | (rawBytes[i * 2 + 1] << 8));
                    samples[i] = value / 32768f;
                }

                // Mono, 24000 Hz, not streamed, so the whole buffer is set on the clip at once.
                AudioClip clip = AudioClip.Create("tts_clip", sampleCount, 1, 24000, false);
                clip.SetData(samples, 0);

                onComplete?.Invoke(clip);
            }
        }

        /// <summary>
        /// Logs the first N bytes of the response as hex — useful when the
        /// server might be returning a JSON error instead of audio.
        /// </summary>
        private static string BytesToHexPreview(byte[] data, int count)
        {
            if (data == null || data.Length == 0)
                return "(empty)";
            // Shows at most count bytes as uppercase two-digit hex joined by spaces; for example,
            // bytes 0x0A and 0xFF give "0A FF".
            int n = Mathf.Min(count, data.Length);
            var sb = new StringBuilder(n * 3);
            for (int i = 0; i < n; i++)
            {
                sb.Append(data[i].ToString("X2"));
                if (i < n - 1) sb.Append(' ');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Decodes MP3 bytes into an AudioClip by writing them to a temp file
        /// and loading via UnityWebRequestMultimedia.GetAudioClip.
        /// </summary>
        private IEnumerator DecodeMp3BytesCoroutine(byte[] mp3Bytes, Action<AudioClip> onComplete)
        {
            // Unique per-request filename, so concurrent TTS calls can't
            // clobber each other or delete a file another call is loading.
            string tempPath = Path.Combine(
                Application.temporaryCachePath,
                $"tts_{Guid.NewGuid():N}.mp3");

            AudioClip result = null;

            try
            {
                // On a write failure the callback gets null and no load is attempted.
                File.WriteAllBytes(tempPath, mp3Bytes);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[ExperienceDialogueManager] Failed to write temp MP3: {e.Message}");
                onComplete?.Invoke(null);
                yield break;
            }

            // Backslashes are turned into forward slashes so a Windows temp path forms a valid
            // file URL.
            string fileUrl = "file://" + tempPath.Replace("\\", "/");
            using (UnityWebRequest req = UnityWebRequestMultimedia.GetAudioClip(fileUrl, AudioType.MPEG))
            {
                yield return req.SendWebRequest();
                if (req.result == UnityWebRequest.Result.Success)
                {
                    result = DownloadHandlerAudioClip.GetContent(req);
                }
                else
                {
                    Debug.LogWarning($"[ExperienceDialogueManager] MP3 decode failed: {req.error}");
                }
            }

            // The temp file is removed whether decoding succeeded or not; a failed delete is
            // ignored so the callback still runs.
            try { File.Delete(tempPath); } catch { }

            onComplete?.Invoke(result);
        }

        private async Task<bool> PlayStreamingAsync(
            string text,
            string voice,
            string voiceInstructions,
            AudioSource audioSource,
            Action onPlaybackStarted)
        {
            var tcs = new TaskCompletionSource<bool>();
            // Registering the source lets StopSpeech complete it with false from outside.
            _activePlaybackTcs = tcs;

            var speechRequest = new SpeechRequest
            {
                Text = text,
                VoiceId = voice,
                VoiceInstructions = voiceInstructions
            };

            // Stream completion and errors both resolve the same source. TrySetResult means
            // whichever comes first, including a stop, decides the result.
            var callbacks = new SpeechHandler.StreamCallbacks
            {
                OnPlaybackStarted = () => onPlaybackStarted?.Invoke(),
                OnStreamCompleted = () => tcs.TrySetResult(true),
                OnError = (error) =>
                {
                    Debug.LogError($"[ExperienceDialogueManager] Stream error: {error}");
                    tcs.TrySetResult(false);
                }
            };

            SpeechSessionHandle playback = SpeechHandler.Instance.StartStream(
                speechRequest,
                audioSource,
                streamOptions,
                callbacks);

            // A stream that cannot start returns false at once, which lets PlaySpeechAsync fall
            // back to chunked playback.
            if (playback == null)
            {
                Debug.LogError("[ExperienceDialogueManager] Failed to start speech stream.");
                _activePlaybackTcs = null;
                return false;
            }

            bool succeeded = await tcs.Task;
            // Cleared only if no newer playback has replaced it in the meantime.
            if (_activePlaybackTcs == tcs) _activePlaybackTcs = null;
            return succeeded;
        }

        private async Task<bool> PlayConvertFallbackAsync(
            string text,
            string voice,
            string voiceInstructions,
            AudioSource audioSource,
            Action onPlaybackStarted)
        {
            var tcs = new TaskCompletionSource<bool>();
            _activePlaybackTcs = tcs;
            // The source and coroutine are stored so StopSpeech can stop both the audio and the
            // chunk loop.
            _activeFallbackSource = audioSource;
            _activeFallbackCoroutine = StartCoroutine(PlayChunkedFallbackCoroutine(
                text, voice, voiceInstructions, audioSource, onPlaybackStarted, tcs));
            bool result = await tcs.Task;
            // The shared fields are cleared only when they still belong to this call, so a newer
            // call's state is left untouched.
            if (_activePlaybackTcs == tcs)
            {
                _activePlaybackTcs = null;
                _activeFallbackCoroutine = null;
                _activeFallbackSource = null;
            }
            return result;
        }

        private IEnumerator PlayChunkedFallbackCoroutine(
            string text,
            string voice,
            string voiceInstructions,
            AudioSource audioSource,
            Action onPlaybackStarted,
            TaskCompletionSource<bool> tcs)
        {
            // An empty chunk list resolves the playback as failed without any request.
            var chunks = StreamingPlaybackManager.Instance.ChunkText(text);
            if (chunks.Count == 0)
            {
                tcs.TrySetResult(false);
                yield break;
            }

            bool hasStartedPlaying = false;

            for (int i = 0; i < chunks.Count; i++)
            {
                // Checked before each chunk so a stop or an earlier failure ends the loop without
                // another request.
                if (tcs.Task.IsCompleted) yield break;

                // Context depends on the chunk's position: one chunk gives Full, and three chunks
                // give Start, Middle, End.
                TTSContext context = chunks.Count == 1 ? TTSContext.Full
                    : i == 0 ? TTSContext.Start
                    : i == chunks.Count - 1 ? TTSContext.End
                    : TTSContext.Middle;

                AudioClip clip = null;
                yield return GetTTSClipCoroutine(
                    chunks[i],
                    voice,
                    voiceInstructions,
                    context,
                    c => clip = c);

                // A chunk whose clip failed is skipped and the next one is still tried; a clip
                // arriving after a stop is discarded.
                if (clip == null || tcs.Task.IsCompleted) continue;

                // onPlaybackStarted fires once, on the first clip that actually plays.
                if (!hasStartedPlaying)
                {
                    hasStartedPlaying = true;
                    onPlaybackStarted?.Invoke();
                }

                if (audioSource == null)
                {
                    Debug.LogError("[ExperienceDialogueManager] AudioSource became null during fallback playback.");
                    tcs.TrySetResult(false);
                    yield break;
                }

                audioSource.clip = clip;
                audioSource.Play();

                // Blocks until the clip ends, the source is destroyed or the playback is completed
                // from outside; a destroyed source is then caught by the null check on the next
                // chunk.
                yield return new WaitUntil(() =>
                    audioSource == null ||
                    !audioSource.isPlaying ||
                    tcs.Task.IsCompleted);
            }

            // After the last chunk the playback is reported as successful; TrySetResult leaves an
            // earlier false from StopSpeech in place.
            tcs.TrySetResult(true);
        }
    }
}
