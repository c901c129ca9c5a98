/*
 * Streams speech audio from an HTTP proxy into a Unity AudioSource, and also offers whole-clip
 * conversion through OpenAIAPI.TextToSpeech. StartStream resolves per-session options, sizes a
 * ring buffer and launches two coroutines that share one ActiveSpeechSession. The request
 * coroutine posts a JSON payload and feeds received bytes to HandlePcmBytes, which holds them
 * until the status and Content-Type pass and then decodes 16-bit little-endian PCM into the ring
 * buffer. The monitor coroutine starts a looping streamed AudioClip once enough samples are
 * buffered; the clip's read callback drains the ring buffer, pads gaps with silence and fades in
 * after them. The monitor also pauses on underflow until a recovery level refills, and after the
 * stream ends it waits out a drain tail before raising completion. Only one session is live at a
 * time, and starting a new one stops the old one without callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using BrabeMex.Startup;
using Debug = UnityEngine.Debug;

namespace AIPlayer {
    /// <summary>
    /// Manages text-to-speech via the Nexus proxy, with two modes:
    /// 1) Fast streaming: chunked PCM playback via AudioSource for low time-to-first-audio.
    /// 2) Full convert: direct TTS conversion for complete clips.
    /// </summary>
    public sealed class SpeechHandler : MonoBehaviour
    {
        /// <summary>
        /// The single live component. Awake sets it, or Instance creates one lazily, and OnDestroy
        /// clears it.
        /// </summary>
        private static SpeechHandler instance;
        [Header("Proxy Routes")]
        [SerializeField] private string streamProxyRoute = "ai/proxy/elevenlabs/text-to-speech/{voice_id}/stream";
        [SerializeField] private string convertProxyRoute = "/proxy/audio/speech";

        [Header("Platform Profiles")]
        [SerializeField] private bool usePlatformProfiles = true;
        /// <summary>
        /// When false, ApplyAdaptiveContentProfile leaves the resolved options as the platform
        /// profile set them.
        /// </summary>
        [SerializeField] private bool useAdaptiveContentProfiles = true;
        [Header("Adaptive Content Profiles")]
        [SerializeField] private float shortSpeechMaxSeconds = 8f;
        [SerializeField] private float longSpeechMinSeconds = 45f;
        [SerializeField] private float veryLongSpeechMinSeconds = 90f;
        [SerializeField] private int shortSpeechStartupBufferMs = 700;
        [SerializeField] private int shortSpeechRecoveryBufferMs = 220;
        [SerializeField] private int longSpeechStartupBufferMs = 900;
        [SerializeField] private int veryLongSpeechStartupBufferMs = 700;
        [SerializeField] private int longSpeechMaxBufferedSeconds = 240;
        [SerializeField] private int veryLongSpeechMaxBufferedSeconds = 360;
        /// <summary>
        /// A platform profile overwrites every field that MergeWithProfile copies. The Windows
        /// player and editor, WebGL and Android each have one, and other platforms keep the
        /// caller's values.
        /// </summary>
        [SerializeField] private SpeechStreamOptions windowsProfile = new SpeechStreamOptions
        {
            SampleRate = 24000,
            Channels = 1,
            OutputFormat = "pcm_24000",
            InitialBufferMilliseconds = 1600,
            UnderflowRecoveryBufferMilliseconds = 320,
            DeClickFadeMilliseconds = 12,
            EndOfStreamTailMilliseconds = 220,
            RingBufferSeconds = 10,
            MaxBufferedSeconds = 120,
            EnableDebugLogs = true
        };
        [SerializeField] private SpeechStreamOptions webGlProfile = new SpeechStreamOptions
        {
            SampleRate = 24000,
            Channels = 1,
            OutputFormat = "pcm_24000",
            InitialBufferMilliseconds = 650,
            UnderflowRecoveryBufferMilliseconds = 220,
            DeClickFadeMilliseconds = 10,
            EndOfStreamTailMilliseconds = 240,
            RingBufferSeconds = 16,
            MaxBufferedSeconds = 120,
            EnableDebugLogs = true
        };
        [SerializeField] private SpeechStreamOptions androidProfile = new SpeechStreamOptions
        {
            SampleRate = 24000,
            Channels = 1,
            OutputFormat = "pcm_24000",
            InitialBufferMilliseconds = 400,
            UnderflowRecoveryBufferMilliseconds = 180,
            DeClickFadeMilliseconds = 10,
            EndOfStreamTailMilliseconds = 220,
            RingBufferSeconds = 12,
            MaxBufferedSeconds = 120,
            EnableDebugLogs = true
        };
        [SerializeField] private bool includeContextXHeaders = false;
        /// <summary>
        /// The session that the public Stop, Pause and Resume calls act on, or null when idle.
        /// Coroutines hold their own reference, so a replaced session only stops doing work once it
        /// sees IsStopped.
        /// </summary>
        private ActiveSpeechSession activeSession;

        /// <summary>
        /// Each callback may be null. OnFirstAudioBuffered fires once, when the first validated
        /// chunk reaches the decoder. OnPlaybackStarted fires from StartPlayback and OnUnderflow
        /// from the monitor after a read came up short. OnStreamCompleted or OnError fires from
        /// StopPlaybackAndFinalize, and OnError is also raised directly where token, status,
        /// content-type or payload-format failures are detected.
        /// </summary>
        public sealed class StreamCallbacks
        {
            public Action OnFirstAudioBuffered;      // At least 1 PCM chunk received
            public Action OnPlaybackStarted;         // AudioSource actually started playing
            public Action OnUnderflow;               // Ring buffer underrun
            public Action OnStreamCompleted;         // Full stream received and finished
            public Action<string> OnError;           // Any error during request or playback
        }

        /// <summary>
        /// Per-stream state shared by StartStream, both coroutines, the download handler callbacks
        /// and the clip read callback. IsStopped is the common exit flag: once it is set, every
        /// handler returns early and the coroutines leave their loops.
        /// </summary>
        private sealed class ActiveSpeechSession
        {
            public SpeechSessionHandle Handle;
            public SpeechStreamOptions Options;
            public AudioSource AudioSource;
            public StreamCallbacks Callbacks;
            public PcmSampleRingBuffer RingBuffer;
            public Coroutine MonitorCoroutine;
            public UnityWebRequest UnityRequest;
            public AudioClip StreamingClip;
            public bool IsStopped;
            public bool IsPaused;
            public bool IsPlaybackStarted;
            public bool IsStreamCompleted;
            public bool IsStreamFailed;
            public bool IsFirstAudioObserved;
            public bool UnderflowObserved;
            public bool IsResponseValidated;
            /// <summary>
            /// The low byte of a 16-bit sample that was split across two network chunks, or -1 when
            /// no byte is pending.
            /// </summary>
            public int PendingPcmByte;
            public Stopwatch Stopwatch;
            /// <summary>
            /// Milliseconds on Stopwatch since StartStream, or -1 until set.
            /// </summary>
            public long FirstByteMs = -1;
            public long PlaybackStartMs = -1;
            public int UnderflowCount;
            /// <summary>
            /// Bytes received before the status and Content-Type were checked. They supply the
            /// error body on a non-2xx status and are flushed into the decoder once the response is
            /// accepted.
            /// </summary>
            public List<byte> PreValidationBytes;
            public bool FirstPayloadFormatChecked;
            public bool IsRecoveringFromUnderflow;
            /// <summary>
            /// Length and countdown of the linear fade applied after an underflow gap.
            /// ScheduleFadeInAfterGap arms it and ApplyFadeInIfNeeded consumes it across read
            /// callbacks.
            /// </summary>
            public int FadeInSamplesTotal;
            public int FadeInSamplesRemaining;
            /// <summary>
            /// The clip read callback writes this and the monitor reads it to decide when the
            /// end-of-stream tail has been heard.
            /// </summary>
            public long LastReadNonZeroAudioMs = 0;
            public int LastReadChunkDurationMs = 0;
            /// <summary>
            /// Start of the wait that begins once the stream is complete and the ring buffer is
            /// empty. It is reset whenever either condition stops holding.
            /// </summary>
            public bool EndDrainWaitStarted;
            public long EndDrainWaitStartMs = -1;
        }

        /// <summary>
        /// Passes each received chunk to the session's byte handler and signals when the body ends.
        /// The array given to ReceiveData is the 4096-byte buffer passed to the base constructor
        /// and is reused across calls, so each chunk is copied before it is handed on.
        /// </summary>
        private sealed class StreamPcmDownloadHandler : DownloadHandlerScript
        {
            private readonly Action<byte[], int> onReceiveData;
            private readonly Action onComplete;

            public StreamPcmDownloadHandler(Action<byte[], int> onReceiveData, Action onComplete) : base(new byte[4096])
            {
                this.onReceiveData = onReceiveData;
                this.onComplete = onComplete;
            }

            protected override bool ReceiveData(byte[] data, int dataLength)
            {
                // Returning true keeps the download going, and an empty call is simply ignored.
                if (data == null || dataLength <= 0) return true;
                byte[] copy = new byte[dataLength];
                Buffer.BlockCopy(data, 0, copy, 0, dataLength);
                onReceiveData?.Invoke(copy, dataLength);
                return true;
            }

            protected override void CompleteContent()
            {
                base.CompleteContent();
                onComplete?.Invoke();
            }
        }

        /// <summary>
        /// A float sample FIFO that starts at the initial capacity and doubles up to maxCapacity.
        /// Once it is full at the cap, each new sample overwrites the oldest and is counted in
        /// DroppedSamples. Every member locks on sync, so the decoding side can write while the
        /// clip read callback reads.
        /// </summary>
        private sealed class PcmSampleRingBuffer
        {
            private float[] buffer;
            private readonly int maxCapacity;
            private int writeIndex;
            private int readIndex;
            private int count;
            private int droppedSamples;
            private readonly object sync = new object();

            public int AvailableSamples
            {
                get
                {
                    lock (sync) return count;
                }
            }

            public int DroppedSamples
            {
                get
                {
                    lock (sync) return droppedSamples;
                }
            }

            public PcmSampleRingBuffer(int initialCapacity, int maxCapacity)
            {
                // Capacity is at least 4096 samples and the cap is never below the starting
                // capacity, so a zero or inverted pair still gives a usable buffer.
                int safeInitial = Mathf.Max(4096, initialCapacity);
                this.maxCapacity = Mathf.Max(safeInitial, maxCapacity);
                buffer = new float[safeInitial];
            }

            public void WriteSample(float sample)
            {
                lock (sync)
                {
                    // The buffer grows first where it can, so the drop branch below only runs when
                    // it is already at maxCapacity.
                    EnsureCapacityForAdditionalSamples(1);
                    buffer[writeIndex] = sample;
                    writeIndex = (writeIndex + 1) % buffer.Length;
                    if (count == buffer.Length)
                    {
                        // Drop oldest sample to prevent unbounded memory growth.
                        readIndex = (readIndex + 1) % buffer.Length;
                        droppedSamples++;
                    }
                    else
                    {
                        count++;
                    }
                }
            }

            public void WriteSamples(float[] samples, int length)
            {
                if (samples == null || length <= 0) return;
                lock (sync)
                {
                    // Never reads past the end of the array, even if length overstates it.
                    int safeLength = Mathf.Min(length, samples.Length);
                    // Growth is sized for the whole batch at once. If the cap is smaller than the
                    // batch, the loop overwrites the oldest samples, including ones written
                    // earlier in the same call. For example, writing 5000 samples into a full
                    // 4096-sample cap leaves the last 4096 of them and adds 5000 to
                    // DroppedSamples.
                    EnsureCapacityForAdditionalSamples(safeLength);
                    for (int i = 0; i < safeLength; i++)
                    {
                        buffer[writeIndex] = samples[i];
                        writeIndex = (writeIndex + 1) % buffer.Length;
                        if (count == buffer.Length)
                        {
                            readIndex = (readIndex + 1) % buffer.Length;
                            droppedSamples++;
                        }
                        else
                        {
                            count++;
                        }
                    }
                }
            }

            /// <summary>
            /// Copies up to length samples in FIFO order and returns how many were copied.
            /// underflow is true whenever fewer were available than requested, including when the
            /// buffer is empty, and the caller pads the rest.
            /// </summary>
            public int ReadSamples(float[] target, int length, out bool underflow)
            {
                underflow = false;
                if (target == null || length <= 0) return 0;

                int read = 0;
                lock (sync)
                {
                    int requested = Mathf.Min(length, target.Length);
                    while (read < requested && count > 0)
                    {
                        target[read] = buffer[readIndex];
                        readIndex = (readIndex + 1) % buffer.Length;
                        count--;
                        read++;
                    }

                    underflow = read < requested;
                }

                return read;
            }

            /// <summary>
            /// Doubles the array until it holds count plus the new samples or reaches maxCapacity,
            /// then unrolls the ring so the oldest sample sits at index 0. For example, 4000 stored
            /// in 4096 plus 5000 more needs 9000, so capacity goes 4096, 8192, 16384.
            /// </summary>
            private void EnsureCapacityForAdditionalSamples(int additionalSamples)
            {
                if (additionalSamples <= 0) return;
                if (count + additionalSamples <= buffer.Length) return;

                if (buffer.Length >= maxCapacity)
                {
                    // At cap; ring write logic will drop oldest samples.
                    return;
                }

                int required = Mathf.Min(maxCapacity, count + additionalSamples);
                int nextCapacity = buffer.Length;
                while (nextCapacity < required && nextCapacity < maxCapacity)
                {
                    nextCapacity = Mathf.Min(maxCapacity, nextCapacity * 2);
                }

                if (nextCapacity <= buffer.Length) return;

                float[] resized = new float[nextCapacity];
                for (int i = 0; i < count; i++)
                {
                    resized[i] = buffer[(readIndex + i) % buffer.Length];
                }

                buffer = resized;
                readIndex = 0;
                // After unrolling, samples occupy indices 0 to count-1 and the next write lands
                // right after them.
                writeIndex = count % buffer.Length;
            }
        }

        /// <summary>
        /// The result of sniffing the first validated chunk. Mp3, JsonText and HtmlText fail the
        /// session, Wav has its header stripped, and PcmRaw and Unknown are decoded as they are.
        /// </summary>
        private enum StreamPayloadFormat
        {
            Unknown = 0,
            PcmRaw = 1,
            Wav = 2,
            Mp3 = 3,
            JsonText = 4,
            HtmlText = 5,
        }

        /// <summary>
        /// Lets callers check for the singleton without triggering the lazy creation that Instance
        /// performs.
        /// </summary>
        public static bool HasInstance => instance != null;

        /// <summary>
        /// On first access with no instance, creates a persistent GameObject carrying this
        /// component. Its Awake runs during AddComponent and registers the new component, so the
        /// assignment here stores the same object.
        /// </summary>
        public static SpeechHandler Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("SpeechHandler");
                    instance = go.AddComponent<SpeechHandler>();
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }

        public bool HasActiveSession => activeSession != null && !activeSession.IsStopped;

        /// <summary>
        /// Keeps a single instance: a second component destroys its own GameObject, and the first
        /// one registered survives scene loads.
        /// </summary>
        private void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                // Aborts the request and frees the streaming clip without raising any callbacks.
                StopStream();
                instance = null;
            }
        }

        /// <summary>
        /// Returns null after reporting through OnError when the request is invalid or the
        /// AudioSource is missing. Otherwise it replaces any running session, which ends without
        /// callbacks, and returns the new handle. Playback starts later from the monitor coroutine,
        /// once InitialBufferMilliseconds of audio has arrived or the stream has ended.
        /// </summary>
        public SpeechSessionHandle StartStream(
            SpeechRequest request,
            AudioSource audioSource,
            SpeechStreamOptions options,
            StreamCallbacks callbacks)
        {
            if (request == null || !request.IsValid())
            {
                callbacks?.OnError?.Invoke("Invalid speech request. Text and voice id are required.");
                return null;
            }

            if (audioSource == null)
            {
                callbacks?.OnError?.Invoke("Missing audio source for speech playback.");
                return null;
            }

            StopStream();

            SpeechSessionHandle handle = new SpeechSessionHandle(Guid.NewGuid(), request);
            SpeechStreamOptions resolved = ResolveRuntimeOptions(request, options);

            ActiveSpeechSession session = new ActiveSpeechSession
            {
                Handle = handle,
                Options = resolved,
                AudioSource = audioSource,
                Callbacks = callbacks ?? new StreamCallbacks(),
                Stopwatch = Stopwatch.StartNew(),
                PendingPcmByte = -1,
                PreValidationBytes = new List<byte>(8192),
            };
            activeSession = session;

            // The ring buffer starts at RingBufferSeconds of samples, at least one second, and may
            // grow to the larger of RingBufferSeconds and MaxBufferedSeconds. With the WebGL
            // profile at 24000 Hz mono that is 24000 × 16 = 384000 samples, growing to 24000 × 120
            // = 2880000, or to 24000 × 360 after a very-long content profile.
            int initialCapacity = Mathf.Max(
                session.Options.SampleRate * session.Options.Channels,
                session.Options.SampleRate * session.Options.Channels * session.Options.RingBufferSeconds);
            int maxCapacity = Mathf.Max(
                initialCapacity,
                session.Options.SampleRate * session.Options.Channels * Mathf.Max(session.Options.RingBufferSeconds, session.Options.MaxBufferedSeconds));
            session.RingBuffer = new PcmSampleRingBuffer(initialCapacity, maxCapacity);

            // Both coroutines run on this component and share the session. Only the monitor is
            // stored, because StopStream stops it directly while the request coroutine ends on
            // seeing IsStopped or on its aborted request.
            StartCoroutine(StreamRequestCoroutine(session));
            session.MonitorCoroutine = StartCoroutine(StreamPlaybackMonitorCoroutine(session));

            return session.Handle;
        }

        /// <summary>
        /// Starts from the caller's options or defaults, lets a matching platform profile overwrite
        /// its fields, clamps, and then applies the word-count adjustments. On platforms other than
        /// WebGL, Android and Windows, the caller's values pass through apart from clamping and
        /// adaptation.
        /// </summary>
        private SpeechStreamOptions ResolveRuntimeOptions(SpeechRequest request, SpeechStreamOptions requestedOptions)
        {
            SpeechStreamOptions resolved = (requestedOptions ?? new SpeechStreamOptions()).Clone();
            if (usePlatformProfiles)
            {
                RuntimePlatform platform = Application.platform;
                if (platform == RuntimePlatform.WebGLPlayer)
                {
                    resolved = MergeWithProfile(resolved, webGlProfile);
                }
                else if (platform == RuntimePlatform.Android)
                {
                    resolved = MergeWithProfile(resolved, androidProfile);
                }
                else if (platform == RuntimePlatform.WindowsPlayer ||
                         platform == RuntimePlatform.WindowsEditor)
                {
                    resolved = MergeWithProfile(resolved, windowsProfile);
                }
            }

            resolved.ClampToSafeMinimums();
            ApplyAdaptiveContentProfile(request, resolved);
            return resolved;
        }

        /// <summary>
        /// Every field assigned below comes from the profile, so for those fields the platform
        /// profile wins over the caller. Fields not listed keep the caller's value.
        /// </summary>
        private static SpeechStreamOptions MergeWithProfile(SpeechStreamOptions baseOptions, SpeechStreamOptions profile)
        {
            if (profile == null) return baseOptions;

            SpeechStreamOptions merged = baseOptions.Clone();
            merged.SampleRate = profile.SampleRate;
            merged.Channels = profile.Channels;
            merged.OutputFormat = profile.OutputFormat;
            merged.InitialBufferMilliseconds = profile.InitialBufferMilliseconds;
            merged.UnderflowRecoveryBufferMilliseconds = profile.UnderflowRecoveryBufferMilliseconds;
            merged.DeClickFadeMilliseconds = profile.DeClickFadeMilliseconds;
            merged.EndOfStreamTailMilliseconds = profile.EndOfStreamTailMilliseconds;
            merged.RingBufferSeconds = profile.RingBufferSeconds;
            merged.MaxBufferedSeconds = profile.MaxBufferedSeconds;
            merged.EnableDebugLogs = profile.EnableDebugLogs;
            return merged;
        }

        /// <summary>
        /// Estimates spoken length at 2.6 words per second. A 300-word text gives about 115
        /// seconds, which reaches the 90-second threshold, so on WebGL InitialBufferMilliseconds
        /// becomes min(650, 700) = 650 and MaxBufferedSeconds becomes max(120, 360) = 360. A
        /// 15-word text gives about 5.8 seconds, so on Windows the startup buffer becomes min(1600,
        /// 700) = 700 and recovery becomes min(320, 220) = 220. Estimates between 8 and 45 seconds
        /// leave the options unchanged.
        /// </summary>
        private void ApplyAdaptiveContentProfile(SpeechRequest request, SpeechStreamOptions resolved)
        {
            if (!useAdaptiveContentProfiles || request == null || string.IsNullOrWhiteSpace(request.Text))
            {
                return;
            }

            int wordCount = CountWords(request.Text);
            if (wordCount <= 0) return;
            float estimatedSeconds = wordCount / 2.6f;

            if (estimatedSeconds >= veryLongSpeechMinSeconds)
            {
                resolved.InitialBufferMilliseconds = Mathf.Min(resolved.InitialBufferMilliseconds, veryLongSpeechStartupBufferMs);
                resolved.MaxBufferedSeconds = Mathf.Max(resolved.MaxBufferedSeconds, veryLongSpeechMaxBufferedSeconds);
            }
            else if (estimatedSeconds >= longSpeechMinSeconds)
            {
                resolved.InitialBufferMilliseconds = Mathf.Min(resolved.InitialBufferMilliseconds, longSpeechStartupBufferMs);
                resolved.MaxBufferedSeconds = Mathf.Max(resolved.MaxBufferedSeconds, longSpeechMaxBufferedSeconds);
            }
            else if (estimatedSeconds <= shortSpeechMaxSeconds)
            {
                resolved.InitialBufferMilliseconds = Mathf.Min(resolved.InitialBufferMilliseconds, shortSpeechStartupBufferMs);
                resolved.UnderflowRecoveryBufferMilliseconds = Mathf.Min(resolved.UnderflowRecoveryBufferMilliseconds, shortSpeechRecoveryBufferMs);
            }

            resolved.ClampToSafeMinimums();
        }

        /// <summary>
        /// Counts maximal runs of non-whitespace characters, so "a  b\tc" counts 3, and punctuation
        /// attached to a word adds nothing.
        /// </summary>
        private static int CountWords(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return 0;

            int count = 0;
            bool inWord = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    inWord = false;
                    continue;
                }

                if (!inWord)
                {
                    count++;
                    inWord = true;
                }
            }

            return count;
        }

        /// <summary>
        /// Tears down the current session without raising OnStreamCompleted or OnError. IsStopped
        /// is set first, so the download callbacks, the read callback and the request coroutine all
        /// return early while the teardown runs.
        /// </summary>
        public void StopStream()
        {
            ActiveSpeechSession session = activeSession;
            if (session == null) return;

            session.IsStopped = true;

            if (session.UnityRequest != null)
            {
                // Any exception from Abort is ignored, because the request may already be finished
                // or disposed by the request coroutine's using block.
                try { session.UnityRequest.Abort(); } catch { }
            }

            if (session.MonitorCoroutine != null)
            {
                StopCoroutine(session.MonitorCoroutine);
                session.MonitorCoroutine = null;
            }

            if (session.AudioSource != null)
            {
                session.AudioSource.Stop();
                session.AudioSource.loop = false;
                // Only the clip this session created is destroyed here; a different clip assigned
                // to the source is left alone.
                if (session.AudioSource.clip != null && session.AudioSource.clip == session.StreamingClip)
                {
                    Destroy(session.AudioSource.clip);
                    session.AudioSource.clip = null;
                }
            }

            if (session.StreamingClip != null)
            {
                Destroy(session.StreamingClip);
                session.StreamingClip = null;
            }

            activeSession = null;
        }

        /// <summary>
        /// Sets IsPaused even before playback starts, which keeps the monitor from starting or
        /// un-pausing playback until ResumeStream runs.
        /// </summary>
        public void PauseStream()
        {
            if (activeSession == null) return;
            activeSession.IsPaused = true;

            if (activeSession.AudioSource != null && activeSession.AudioSource.isPlaying)
            {
                activeSession.AudioSource.Pause();
            }
        }

        public void ResumeStream()
        {
            if (activeSession == null) return;
            activeSession.IsPaused = false;

            // Before playback has started, clearing IsPaused is enough: the monitor starts
            // playback on a later frame once the buffer is ready.
            if (activeSession.AudioSource != null && activeSession.IsPlaybackStarted)
            {
                activeSession.AudioSource.UnPause();
            }
        }

        /// <summary>
        /// Blocks the calling thread in a spin loop until the text-to-speech task finishes, then
        /// returns its clip only if the task completed successfully. An invalid request, a faulted
        /// or cancelled task, or a thrown exception yields null, and exceptions are logged.
        /// </summary>
        public AudioClip TryGetConvertFallbackClip(SpeechRequest request, OpenAIAPI.TTSContext context = OpenAIAPI.TTSContext.Full)
        {
            if (request == null || !request.IsValid()) return null;

            try
            {
                Task<AudioClip> task = OpenAIAPI.TextToSpeech(request.Text, request.VoiceId, request.VoiceInstructions, context);
                while (!task.IsCompleted)
                {
                    // no-op wait
                }

                if (task.IsCompletedSuccessfully)
                {
                    return task.Result;
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[SpeechHandler] Convert fallback failed: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// The frame-by-frame counterpart: waits for the same task across frames, then calls
        /// onComplete with the clip. It passes null instead for an invalid request or a task that
        /// did not complete successfully.
        /// </summary>
        public IEnumerator GetConvertFallbackClipCoroutine(SpeechRequest request, OpenAIAPI.TTSContext context, Action<AudioClip> onComplete)
        {
            if (request == null || !request.IsValid())
            {
                onComplete?.Invoke(null);
                yield break;
            }

            Task<AudioClip> task = OpenAIAPI.TextToSpeech(request.Text, request.VoiceId, request.VoiceInstructions, context);
            yield return new WaitUntil(() => task.IsCompleted);

            if (task.IsCompletedSuccessfully)
            {
                onComplete?.Invoke(task.Result);
            }
            else
            {
                onComplete?.Invoke(null);
            }
        }

        /// <summary>
        /// Runs the stream request for one session. It first makes sure a query token exists, then
        /// posts the JSON payload with the proxy headers and watches the response frame by frame.
        /// Status and Content-Type are checked as soon as a response code appears, and until then
        /// HandlePcmBytes only collects bytes. Every path through the loop body ends in break, so
        /// each session sends one request. The outcome is left on the session as IsStreamFailed or
        /// IsStreamCompleted for the monitor to act on.
        /// </summary>
        private IEnumerator StreamRequestCoroutine(ActiveSpeechSession session)
        {
            if (!RestUtility.HasValidQueryToken())
            {
                Task<bool> tokenTask = RestUtility.RefreshQueryToken();
                yield return new WaitUntil(() => tokenTask.IsCompleted);

                // A failed refresh only marks the session. The monitor then sees IsStreamFailed
                // with playback not started and stops the session.
                if (!tokenTask.Result)
                {
                    session.IsStreamFailed = true;
                    string tokenErr = "Could not obtain a request token for the stream.";
                    session.Callbacks?.OnError?.Invoke(tokenErr);
                    Debug.LogWarning($"[SpeechHandler] {tokenErr}");
                    yield break;
                }
            }

            string url = BuildStreamUrl(session.Handle.Request, session.Options);
            byte[] payloadBytes = BuildStreamPayloadBytes(session.Handle.Request, session.Options);
            Debug.Log($"[SpeechHandler] Stream request → URL: {url}\nPayload: {Encoding.UTF8.GetString(payloadBytes)}");

            bool canRetryAfterUnauthorized = true;
            while (!session.IsStopped)
            {
                // Each request gets a fresh handler whose callbacks are bound to this session
                // object. Data that arrives after a new session replaces this one still goes to
                // the old, stopped session and is dropped there.
                DownloadHandlerScript handler = new StreamPcmDownloadHandler(
                    onReceiveData: (data, dataLength) => HandlePcmBytes(session, data, dataLength),
                    onComplete: () => HandleStreamComplete(session));
                using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
                {
                    session.UnityRequest = request;
                    request.uploadHandler = new UploadHandlerRaw(payloadBytes);
                    request.uploadHandler.contentType = "application/json";
                    request.downloadHandler = handler;
                    // The timeout is in seconds, so the whole streamed response has to finish
                    // within two minutes.
                    request.timeout = 120;
                    ApplyProxyHeaders(request);

                    UnityWebRequestAsyncOperation operation = request.SendWebRequest();
                    bool responseValidationHandled = false;

                    while (!operation.isDone && !session.IsStopped)
                    {
                        // responseCode stays 0 until response headers arrive, so this block runs
                        // once, on the first frame where it is set.
                        if (!responseValidationHandled && request.responseCode != 0)
                        {
                            responseValidationHandled = true;
                            if (request.responseCode < 200 || request.responseCode >= 300)
                            {
                                session.IsStreamFailed = true;
                                // Bytes held so far form the error body, since nothing is decoded
                                // before validation.
                                string responseBodyDetails = string.Empty;
                                try
                                {
                                    List<byte> validationBuffer = session.PreValidationBytes;
                                    if (validationBuffer != null && validationBuffer.Count > 0)
                                    {
                                        byte[] allBytes = validationBuffer.ToArray();
                                        string responseBody = Encoding.UTF8.GetString(allBytes);
                                        responseBodyDetails = $" | Body: {responseBody}";
                                    }
                                }
                                catch
                                {
                                    // Best-effort diagnostics: keep actual stream error even if body decoding fails.
                                }

                                string failed = $"Stream request failed ({request.responseCode}): {request.error}{responseBodyDetails}";
                                session.Callbacks?.OnError?.Invoke(failed);
                                Debug.LogWarning($"[SpeechHandler] {failed}");
                                // Abort ends the transfer, and the break falls through to the
                                // end-of-request checks, which exit on IsStreamFailed.
                                request.Abort();
                                break;
                            }

                            string contentType = request.GetResponseHeader("Content-Type");
                            if (!IsLikelyStreamAudioContentType(contentType))
                            {
                                session.IsStreamFailed = true;
                                string wrongType = $"Stream response content-type '{contentType ?? "(none)"}' is not recognized as audio.";
                                session.Callbacks?.OnError?.Invoke(wrongType);
                                Debug.LogWarning($"[SpeechHandler] {wrongType}");
                                request.Abort();
                                break;
                            }

                            // From here on HandlePcmBytes decodes directly. The flush first pushes
                            // the bytes held so far through the same decoder.
                            session.IsResponseValidated = true;
                            FlushPreValidationBytes(session);
                        }

                        yield return null;
                    }

                    // A failure inside the loop has already been reported.
                    if (session.IsStopped || session.IsStreamFailed)
                    {
                        break;
                    }

                    // A short response can finish between two polls, in which case the loop never
                    // saw the status. The same status and content-type checks are applied here
                    // before the held bytes are flushed.
                    if (!session.IsResponseValidated &&
                        request.responseCode >= 200 &&
                        request.responseCode < 300)
                    {
                        string contentType = request.GetResponseHeader("Content-Type");
                        if (IsLikelyStreamAudioContentType(contentType))
                        {
                            session.IsResponseValidated = true;
                            FlushPreValidationBytes(session);
                        }
                        else
                        {
                            session.IsStreamFailed = true;
                            string wrongType = $"Stream response content-type '{contentType ?? "(none)"}' is not recognized as audio.";
                            session.Callbacks?.OnError?.Invoke(wrongType);
                            Debug.LogWarning($"[SpeechHandler] {wrongType}");
                            break;
                        }
                    }

                    // Network errors, timeouts and HTTP error statuses not already handled inside
                    // the loop end up here.
                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        if (request.responseCode == 401 && canRetryAfterUnauthorized)
                        {
                            Debug.Log("[SpeechHandler] Unauthorized retry");
                        }
                        session.IsStreamFailed = true;

                        string failed = $"Stream request failed ({request.responseCode}): {request.error}";
                        session.Callbacks?.OnError?.Invoke(failed);
                        Debug.LogWarning($"[SpeechHandler] {failed}");
                        break;
                    }

                    // Reached only when Unity reports success with a status outside 200–299.
                    if (request.responseCode < 200 || request.responseCode >= 300)
                    {
                        session.IsStreamFailed = true;
                        session.Callbacks?.OnError?.Invoke($"Stream request returned status code {request.responseCode}.");
                        break;
                    }

                    // Marks completion even if HandleStreamComplete already did, which covers
                    // bodies that were validated only after the request finished.
                    session.IsStreamCompleted = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Drives playback for one session, one iteration per frame. Before playback it waits for
        /// the initial buffer, or for a completed stream with any samples left. During playback it
        /// reports underflows, pauses the source until the recovery level refills, and once the
        /// stream is complete and the buffer empty, waits out a tail before finalizing. It ends
        /// through StopPlaybackAndFinalize, through StopStream on a failure before playback, or
        /// when IsStopped is set.
        /// </summary>
        private IEnumerator StreamPlaybackMonitorCoroutine(ActiveSpeechSession session)
        {
            // Counts are in interleaved samples: 650 ms at 24000 Hz mono is 0.65 × 24000 = 15600
            // samples, and a 220 ms recovery level is 5280. A recovery setting of 0 or less
            // disables the recovery pause.
            int initialBufferSamples = Mathf.Max(
                1,
                Mathf.RoundToInt((session.Options.InitialBufferMilliseconds / 1000f) * session.Options.SampleRate * session.Options.Channels)
            );
            int recoveryBufferSamples = session.Options.UnderflowRecoveryBufferMilliseconds <= 0
                ? 0
                : Mathf.Max(
                    1,
                    Mathf.RoundToInt((session.Options.UnderflowRecoveryBufferMilliseconds / 1000f) * session.Options.SampleRate * session.Options.Channels)
                );
            bool completionRaised = false;

            while (!session.IsStopped)
            {
                if (!session.IsPlaybackStarted)
                {
                    bool initialBufferReady = session.RingBuffer.AvailableSamples >= initialBufferSamples;
                    // Lets a response shorter than the initial buffer still play once the stream
                    // has ended.
                    bool tinyFinalBuffer = session.IsStreamCompleted && session.RingBuffer.AvailableSamples > 0;

                    if ((initialBufferReady || tinyFinalBuffer) && !session.IsPaused)
                    {
                        StartPlayback(session);
                    }
                }
                else
                {
                    // The clip read callback sets UnderflowObserved and this block consumes it, so
                    // OnUnderflow fires at most once per frame even when several reads came up
                    // short.
                    if (session.UnderflowObserved)
                    {
                        session.UnderflowObserved = false;
                        session.Callbacks?.OnUnderflow?.Invoke();

                        // Gate playback until buffer is refilled to the recovery level
                        if (recoveryBufferSamples > 0 &&
                            !session.IsStreamCompleted &&
                            !session.IsStreamFailed &&
                            !session.IsPaused &&
                            !session.IsRecoveringFromUnderflow)
                        {
                            // The recovery pause is skipped once the stream has completed or
                            // failed, while paused, or when already recovering. This lets the
                            // final samples drain without waiting for a level that can no longer
                            // be reached.
                            session.IsRecoveringFromUnderflow = true;
                            if (session.AudioSource != null && session.AudioSource.isPlaying)
                            {
                                session.AudioSource.Pause();
                            }
                        }
                    }

                    // If the stream finishes during recovery, any remaining samples are enough to
                    // resume, since the recovery level may never be reached.
                    if (session.IsRecoveringFromUnderflow && !session.IsPaused)
                    {
                        bool recovered = session.RingBuffer.AvailableSamples >= recoveryBufferSamples;
                        bool finalTail = session.IsStreamCompleted && session.RingBuffer.AvailableSamples > 0;
                        if (recovered || finalTail)
                        {
                            session.IsRecoveringFromUnderflow = false;
                            session.AudioSource?.UnPause();
                        }
                    }

                    // The end wait measures two spans against the same tail: time since the buffer
                    // first emptied, and time since the read callback last delivered audio.
                    // Waiting on both gives samples still queued in the output device time to be
                    // heard. With a 500 ms tail and the last audible read at 1200 ms, completion
                    // fires no earlier than 1700 ms.
                    bool drained = session.RingBuffer.AvailableSamples <= 0;
                    if (session.IsStreamCompleted && drained && !completionRaised)
                    {
                        if (!session.EndDrainWaitStarted)
                        {
                            session.EndDrainWaitStarted = true;
                            session.EndDrainWaitStartMs = session.Stopwatch.ElapsedMilliseconds;
                        }

                        long nowMs = session.Stopwatch.ElapsedMilliseconds;
                        long drainElapsedMs = nowMs - session.EndDrainWaitStartMs;
                        long timeSinceNonZeroReadMs = nowMs - session.LastReadNonZeroAudioMs;
                        int requiredTailMs = Mathf.Max(0, GetRequiredDrainTailMs(session));

                        if (drainElapsedMs >= requiredTailMs && timeSinceNonZeroReadMs >= requiredTailMs)
                        {
                            completionRaised = true;
                            StopPlaybackAndFinalize(session, null);
                            yield break;
                        }
                    }
                    else
                    {
                        // Samples arriving again, or the stream not yet being complete, cancels
                        // any running wait, so the tail is measured from the last time the buffer
                        // emptied.
                        session.EndDrainWaitStarted = false;
                        session.EndDrainWaitStartMs = -1;
                    }

                    // A failure after playback has started lets buffered audio finish first, then
                    // raises OnError with this message.
                    if (session.IsStreamFailed && drained && !completionRaised)
                    {
                        completionRaised = true;
                        StopPlaybackAndFinalize(session, "Streaming session failed before playback finished.");
                        yield break;
                    }
                }

                // Covers failures before any audio played, such as token, status, content-type and
                // format errors. StopStream raises no second callback, and it is called only if
                // this session is still the active one.
                if (session.IsStreamFailed && !session.IsPlaybackStarted)
                {
                    // The failure was already reported where it was detected.
                    if (activeSession == session) StopStream();
                    yield break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Creates a streamed AudioClip whose samples come from OnAudioReadData on demand. The clip
        /// is only 4096 samples long but loops, so Unity keeps calling the reader for as long as
        /// the source plays. The monitor decides when playback actually ends, not the clip length.
        /// </summary>
        private void StartPlayback(ActiveSpeechSession session)
        {
            if (session.AudioSource == null || session.IsStopped) return;

            int estimatedTotalSamples = 4096;

            session.StreamingClip = AudioClip.Create(
                $"speech_stream_{session.Handle.SessionId}",
                lengthSamples: estimatedTotalSamples,
                channels: session.Options.Channels,
                frequency: session.Options.SampleRate,
                stream: true,
                pcmreadercallback: (float[] data) => OnAudioReadData(session, data),
                pcmsetpositioncallback: (int position) =>
                {
                    // No-op: position control is not needed for a live progressive stream.
                }
            );

            session.AudioSource.clip = session.StreamingClip;
            session.AudioSource.loop = true;
            session.AudioSource.Play();

            session.IsPlaybackStarted = true;
            session.PlaybackStartMs = session.Stopwatch.ElapsedMilliseconds;

            session.Callbacks?.OnPlaybackStarted?.Invoke();
        }

        /// <summary>
        /// Ends the session once and raises exactly one of OnError or OnStreamCompleted; a repeated
        /// call returns at once because of the IsStopped check. activeSession is cleared only if no
        /// newer session has replaced it.
        /// </summary>
        private void StopPlaybackAndFinalize(ActiveSpeechSession session, string errorMessage)
        {
            if (session.IsStopped) return;
            session.IsStopped = true;

            if (session.AudioSource != null)
            {
                session.AudioSource.Stop();
                session.AudioSource.loop = false;
                if (session.AudioSource.clip != null)
                {
                    Destroy(session.AudioSource.clip);
                    session.AudioSource.clip = null;
                }
            }

            if (session.StreamingClip != null)
            {
                Destroy(session.StreamingClip);
                session.StreamingClip = null;
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                session.Callbacks?.OnError?.Invoke(errorMessage);
            }
            else
            {
                session.Callbacks?.OnStreamCompleted?.Invoke();
            }

            if (activeSession == session)
            {
                activeSession = null;
            }
        }

        /// <summary>
        /// Fills each buffer Unity requests from the ring buffer, fades in after a gap, pads any
        /// shortfall with silence and flags the underflow for the monitor. The fade is applied
        /// before padding so it touches only real samples. The next fade is scheduled afterwards,
        /// so it starts with the following read.
        /// </summary>
        private void OnAudioReadData(ActiveSpeechSession session, float[] data)
        {
            if (session == null || session.IsStopped || data == null || data.Length == 0)
            {
                return;
            }

            bool underflow;
            int read = session.RingBuffer.ReadSamples(data, data.Length, out underflow);
            if (read > 0)
            {
                session.LastReadNonZeroAudioMs = session.Stopwatch.ElapsedMilliseconds;
                // The duration of the delivered audio, which GetRequiredDrainTailMs uses. 1024
                // samples at 24000 Hz mono gives ceil(1024000 / 24000) = 43 ms. The sample rate is
                // floored at 8000 and channels at 1 to keep the divisor positive.
                int safeSampleRate = Mathf.Max(8000, session.Options?.SampleRate ?? 24000);
                int safeChannels = Mathf.Max(1, session.Options?.Channels ?? 1);
                session.LastReadChunkDurationMs = Mathf.CeilToInt((read * 1000f) / (safeSampleRate * safeChannels));
            }

            ApplyFadeInIfNeeded(session, data, read);

            // Pad with silence if ring buffer didn't have enough samples
            if (read < data.Length)
            {
                for (int i = read; i < data.Length; i++)
                {
                    data[i] = 0f;
                }
            }

            // Count and surface underflow once per callback for telemetry
            if (underflow)
            {
                // An underflow is also reported when the buffer simply runs empty at the end of
                // the stream. In that case the monitor still raises OnUnderflow but skips the
                // recovery pause, and ScheduleFadeInAfterGap arms no fade.
                session.UnderflowCount++;
                session.UnderflowObserved = true;
                ScheduleFadeInAfterGap(session);
            }
        }

        /// <summary>
        /// Arms a fade of DeClickFadeMilliseconds for the samples that follow a gap, so audio
        /// resumes from silence without a click. 10 ms at 24000 Hz mono arms 240 samples.
        /// </summary>
        private static void ScheduleFadeInAfterGap(ActiveSpeechSession session)
        {
            if (session == null || session.Options == null) return;
            if (session.IsStreamCompleted || session.IsStopped) return;

            int desiredFadeSamples = Mathf.RoundToInt((session.Options.DeClickFadeMilliseconds / 1000f) * session.Options.SampleRate * session.Options.Channels);
            if (desiredFadeSamples <= 0) return;

            session.FadeInSamplesTotal = desiredFadeSamples;
            session.FadeInSamplesRemaining = desiredFadeSamples;
        }

        /// <summary>
        /// Ramps gain linearly from 1/total up to 1 over the first samples read after a gap,
        /// continuing across calls. With 240 fade samples and a 100-sample read, gains run from
        /// 1/240 to 100/240. The next read starts at 101/240 and finishes the ramp after 140 more
        /// samples.
        /// </summary>
        private static void ApplyFadeInIfNeeded(ActiveSpeechSession session, float[] data, int readCount)
        {
            if (session == null || data == null) return;
            if (readCount <= 0) return;
            if (session.FadeInSamplesRemaining <= 0 || session.FadeInSamplesTotal <= 0) return;

            int fadeProgress = session.FadeInSamplesTotal - session.FadeInSamplesRemaining;
            int applied = Mathf.Min(readCount, session.FadeInSamplesRemaining);
            for (int i = 0; i < applied; i++)
            {
                float gain = (fadeProgress + i + 1f) / session.FadeInSamplesTotal;
                data[i] *= gain;
            }

            session.FadeInSamplesRemaining -= applied;
        }

        /// <summary>
        /// The time to keep waiting after the last audible read before declaring the stream
        /// finished. It adds the output buffer duration, the last read's duration and a platform
        /// guard, takes the larger of that and the configured tail, then applies a floor. With a
        /// DSP buffer of 1024 × 4 at 24000 Hz (171 ms), a 43 ms last read and the 180 ms guard, the
        /// sum is 394 ms. That beats a 220 ms configured tail but is raised to the 500 ms floor. On
        /// Android the guard is 450 ms and the floor 900 ms.
        /// </summary>
        private static int GetRequiredDrainTailMs(ActiveSpeechSession session)
        {
            if (session == null || session.Options == null)
            {
                return 300;
            }

            int configuredTailMs = Mathf.Max(0, session.Options.EndOfStreamTailMilliseconds);
            int safeSampleRate = Mathf.Max(8000, session.Options.SampleRate);

            AudioSettings.GetDSPBufferSize(out int dspBufferSize, out int numBuffers);
            int outputBufferMs = Mathf.CeilToInt((dspBufferSize * Mathf.Max(1, numBuffers) * 1000f) / safeSampleRate);

            int lastChunkMs = Mathf.Max(0, session.LastReadChunkDurationMs);
            int platformGuardMs = Application.platform == RuntimePlatform.Android ? 450 : 180;
            int minTailMs = Application.platform == RuntimePlatform.Android ? 900 : 500;

            int adaptiveTailMs = Mathf.Max(configuredTailMs, outputBufferMs + lastChunkMs + platformGuardMs);
            return Mathf.Max(minTailMs, adaptiveTailMs);
        }

        /// <summary>
        /// Converts incoming PCM16 little-endian bytes into normalized float samples and pushes them
        /// into the ring buffer. Preserves odd-boundary remainder (e.g., trailing 1 byte) across HTTP
        /// callbacks so no samples are dropped when the network splits mid-sample.
        /// </summary>
        private void HandlePcmBytes(ActiveSpeechSession session, byte[] bytes, int dataLength)
        {
            // Called by the download handler for every chunk. Once the session is stopped, a
            // replaced or finished stream writes nothing more.
            if (session == null || session.IsStopped || bytes == null || dataLength <= 0) return;

            // Buffer all bytes until response headers are validated
            if (!session.IsResponseValidated)
            {
                // Accumulate pre-validated bytes for first-byte diagnostics
                for (int i = 0; i < dataLength; i++)
                {
                    session.PreValidationBytes.Add(bytes[i]);
                }
                return; // Don't process until validated
            }

            HandlePcmBytesAfterValidation(session, bytes, dataLength);
        }

        /// <summary>
        /// Decodes one validated chunk. The first chunk decides the payload format, and later
        /// chunks are treated as raw PCM16 continuing the same stream, so a WAV header is stripped
        /// only from the first.
        /// </summary>
        private static void HandlePcmBytesAfterValidation(ActiveSpeechSession session, byte[] bytes, int dataLength)
        {
            if (session == null || session.IsStopped || bytes == null || dataLength <= 0) return;

            int offset = 0;
            int length = dataLength;

            if (!session.FirstPayloadFormatChecked)
            {
                session.FirstPayloadFormatChecked = true;

                StreamPayloadFormat format = DetectStreamPayloadFormat(bytes);
                if (format == StreamPayloadFormat.Mp3 || format == StreamPayloadFormat.JsonText || format == StreamPayloadFormat.HtmlText)
                {
                    session.IsStreamFailed = true;
                    string formatLabel = format == StreamPayloadFormat.Mp3
                        ? "MP3"
                        : (format == StreamPayloadFormat.JsonText ? "JSON text" : "HTML text");
                    session.Callbacks?.OnError?.Invoke(
                        $"Stream returned {formatLabel} payload while PCM decoding is active. Check proxy output_format mapping.");
                    Debug.LogError($"[SpeechHandler] Unsupported payload format for PCM path: {formatLabel}");
                    return;
                }

                if (format == StreamPayloadFormat.Wav)
                {
                    int dataOffset = FindWavDataChunkOffset(bytes);
                    // Only a data offset that falls inside this chunk is applied; otherwise the
                    // chunk is decoded from its start.
                    if (dataOffset > 0 && dataOffset < bytes.Length)
                    {
                        offset = dataOffset;
                        length = bytes.Length - dataOffset;
                    }
                }
            }

            if (!session.IsFirstAudioObserved)
            {
                // Fires once per session, before this chunk's samples are written.
                session.IsFirstAudioObserved = true;
                session.FirstByteMs = session.Stopwatch.ElapsedMilliseconds;
                session.Callbacks?.OnFirstAudioBuffered?.Invoke();
            }

            int start = 0;

            // Reconstruct the sample whose low byte was left over from the previous chunk
            if (session.PendingPcmByte >= 0)
            {
                if (length <= 0) return; // Wait for complementing byte in the next packet

                // Joins the held low byte with this chunk's first byte as the high byte. A held
                // 0x34 and a new 0x12 give 0x1234 = 4660, which scales to about 0.142.
                short s16_pending = (short)(session.PendingPcmByte | (bytes[offset] << 8));
                session.RingBuffer.WriteSample(s16_pending / 32768f);
                session.PendingPcmByte = -1;
                start = 1; // We consumed the first byte of this new chunk
            }

            int remaining = length - start;
            // Counts the byte pairs that fit after any consumed byte. A 5-byte chunk with nothing
            // pending gives 2 samples and holds its last byte.
            int sampleCount = remaining / 2;

            if (sampleCount > 0)
            {
                float[] outputSamples = new float[sampleCount];
                int j = 0;

                for (int i = 0; i < sampleCount; i++)
                {
                    // Little-endian pairing: bytes 0x00 0x80 combine to 0x8000, read as -32768 and
                    // scaled to -1.0, while 0xFF 0x7F give 32767, just under 1.0.
                    byte lo = bytes[offset + start + j];
                    byte hi = bytes[offset + start + j + 1];

                    // Unsigned combine
                    int u16 = (lo | (hi << 8));

                    // Reinterpret to signed 16-bit without losing sign
                    short s16 = unchecked((short)u16);

                    // Normalize
                    float normalized = s16 / 32768f;
                    outputSamples[i] = normalized;

                    j += 2;
                }

                session.RingBuffer.WriteSamples(outputSamples, outputSamples.Length);
            }

            bool hasOddByteRemainder = (remaining & 1) != 0; // Check if there is 1 leftover byte
            if (hasOddByteRemainder)
            {
                // The held byte is the chunk's last byte; the next chunk's first byte supplies its
                // high byte.
                session.PendingPcmByte = bytes[offset + length - 1];
            }
        }

        /// <summary>
        /// Runs when the body ends. Only a validated response is marked complete here, after which
        /// the monitor plays out whatever is buffered.
        /// </summary>
        private void HandleStreamComplete(ActiveSpeechSession session)
        {
            if (session == null || session.IsStopped) return;

            // If the body ends before headers were accepted, the request coroutine validates the
            // held bytes once the request is done and settles the session.
            if (!session.IsResponseValidated)
            {
                return;
            }

            session.IsStreamCompleted = true;
        }

        private static bool IsLikelyStreamAudioContentType(string contentType)
        {
            if (string.IsNullOrWhiteSpace(contentType)) return false;
            string lowered = contentType.Trim().ToLowerInvariant();
            return lowered.StartsWith("audio/") ||
                   lowered.Contains("octet-stream") ||
                   lowered.Contains("pcm");
        }

        /// <summary>
        /// Replays the bytes held before validation through the normal decoder. It runs the
        /// first-chunk format check itself, removing a WAV header by copying the tail into a new
        /// array. FirstPayloadFormatChecked is then already set, so HandlePcmBytesAfterValidation
        /// decodes the rest as PCM.
        /// </summary>
        private static void FlushPreValidationBytes(ActiveSpeechSession session)
        {
            if (session == null || session.PreValidationBytes == null || session.PreValidationBytes.Count == 0)
            {
                return;
            }

            byte[] buffered = session.PreValidationBytes.ToArray();
            // Cleared before decoding, so a later flush cannot replay the same bytes.
            session.PreValidationBytes.Clear();

            if (!session.FirstPayloadFormatChecked)
            {
                session.FirstPayloadFormatChecked = true;

                StreamPayloadFormat format = DetectStreamPayloadFormat(buffered);
                if (format == StreamPayloadFormat.Mp3 || format == StreamPayloadFormat.JsonText || format == StreamPayloadFormat.HtmlText)
                {
                    session.IsStreamFailed = true;
                    string formatLabel = format == StreamPayloadFormat.Mp3
                        ? "MP3"
                        : (format == StreamPayloadFormat.JsonText ? "JSON text" : "HTML text");
                    session.Callbacks?.OnError?.Invoke(
                        $"Stream returned {formatLabel} payload while PCM decoding is active. Check proxy output_format mapping.");
                    Debug.LogError($"[SpeechHandler] Unsupported payload format for PCM path: {formatLabel}");
                    return;
                }

                if (format == StreamPayloadFormat.Wav)
                {
                    int dataOffset = FindWavDataChunkOffset(buffered);
                    if (dataOffset > 0 && dataOffset < buffered.Length)
                    {
                        int stripped = buffered.Length - dataOffset;
                        byte[] trimmed = new byte[stripped];
                        Buffer.BlockCopy(buffered, dataOffset, trimmed, 0, stripped);
                        buffered = trimmed;
                    }
                }
            }

            HandlePcmBytesAfterValidation(session, buffered, buffered.Length);
        }

        /// <summary>
        /// Sniffs the first bytes of the body. Anything under 4 bytes is Unknown and decoded as
        /// PCM. Otherwise it checks in turn for an ID3 tag or an MPEG Layer III frame header, a
        /// RIFF/WAVE header, and mostly printable text that starts like JSON or HTML. Everything
        /// else is taken as raw PCM.
        /// </summary>
        private static StreamPayloadFormat DetectStreamPayloadFormat(byte[] data)
        {
            if (data == null || data.Length < 4)
            {
                return StreamPayloadFormat.Unknown;
            }

            // ID3 tag
            if (data.Length >= 3 && data[0] == (byte)'I' && data[1] == (byte)'D' && data[2] == (byte)'3')
            {
                return StreamPayloadFormat.Mp3;
            }

            // MP3 frame sync with a Layer III header, valid version, bitrate and sample rate
            if (data[0] == 0xFF && (data[1] & 0xE0) == 0xE0 &&
                (data[1] & 0x18) != 0x08 && (data[1] & 0x06) == 0x02 &&
                (data[2] & 0xF0) != 0xF0 && (data[2] & 0x0C) != 0x0C)
            {
                return StreamPayloadFormat.Mp3;
            }

            // RIFF/WAVE
            if (data.Length >= 12 &&
                data[0] == (byte)'R' && data[1] == (byte)'I' && data[2] == (byte)'F' && data[3] == (byte)'F' &&
                data[8] == (byte)'W' && data[9] == (byte)'A' && data[10] == (byte)'V' && data[11] == (byte)'E')
            {
                return StreamPayloadFormat.Wav;
            }

            if (LooksLikeUtf8Text(data, out string sampleText))
            {
                string trimmed = sampleText.TrimStart();
                if (trimmed.StartsWith("{", StringComparison.Ordinal) || trimmed.StartsWith("[", StringComparison.Ordinal))
                {
                    return StreamPayloadFormat.JsonText;
                }

                if (trimmed.StartsWith("<!doctype", StringComparison.OrdinalIgnoreCase) || trimmed.StartsWith("<html", StringComparison.OrdinalIgnoreCase))
                {
                    return StreamPayloadFormat.HtmlText;
                }
            }

            return StreamPayloadFormat.PcmRaw;
        }

        /// <summary>
        /// Decodes at most the first 256 bytes as UTF-8. It treats them as text when more than 80%
        /// of the decoded characters are letters, digits, whitespace or common JSON and HTML
        /// punctuation, so 100 decoded characters need at least 81 such characters. Any decoding
        /// exception counts as not text.
        /// </summary>
        private static bool LooksLikeUtf8Text(byte[] data, out string text)
        {
            text = null;
            try
            {
                int sampleLength = Mathf.Min(data.Length, 256);
                text = Encoding.UTF8.GetString(data, 0, sampleLength);

                int printable = 0;
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    if (char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || "{}[]<>:;,\"'/-_".IndexOf(c) >= 0)
                    {
                        printable++;
                    }
                }

                return printable > text.Length * 0.8f;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Walks the RIFF chunks from byte 12, each with a 4-byte id and a little-endian 32-bit
        /// size, until it finds the data chunk, and returns the offset of its first audio byte. In
        /// a canonical 44-byte header, the 16-byte fmt chunk at 12 moves the walk to 36, where data
        /// is found, giving 44. A negative size or running off the end returns -1.
        /// </summary>
        private static int FindWavDataChunkOffset(byte[] wav)
        {
            if (wav == null || wav.Length < 44) return -1;

            // Canonical minimal parse: RIFF header then chunks
            int offset = 12; // Skip "RIFF" + size + "WAVE"
            while (offset + 8 <= wav.Length)
            {
                bool isData = wav[offset + 0] == 'd' && wav[offset + 1] == 'a' &&
                              wav[offset + 2] == 't' && wav[offset + 3] == 'a';
                int size = wav[offset + 4] | (wav[offset + 5] << 8) | (wav[offset + 6] << 16) | (wav[offset + 7] << 24);

                if (isData)
                {
                    return offset + 8; // Audio begins after 'data' and its size field
                }

                if (size < 0) return -1; // malformed
                offset += 8 + size;      // Skip this chunk (fmt, LIST, etc.)
            }

            return -1;
        }

        /// <summary>
        /// Fills the headers sent with the stream request. Authorization prefers
        /// RestUtility.NexusToken and falls back to the logged-in account's API token. The
        /// experience id, query token and user id headers are added only when non-blank.
        /// </summary>
        private void PopulateProxyHeaders(Dictionary<string, string> headers)
        {
            headers["Content-Type"] = "application/json";
            headers["Referer"] = "https://portal.example";
            headers["X-Response-Type"] = RestUtility.ResponseType.audio.ToString();
            headers["X-Audio-Source"] = ExperienceDialogueManager.AudioSourceProvider.ToString().ToLowerInvariant();

            string experienceID = RestUtility.GetExperienceID();
            if (!string.IsNullOrWhiteSpace(experienceID))
            {
                headers["X-Experience-Id"] = experienceID;
            }

            string requestToken = RestUtility.CurrentQueryToken;
            if (!string.IsNullOrWhiteSpace(requestToken))
            {
                headers["X-Request-Authorization"] = requestToken;
            }

            if (!string.IsNullOrEmpty(RestUtility.NexusToken))
            {
                headers["Authorization"] = "Bearer " + RestUtility.NexusToken;
            }
            else if (VXRAccount.Instance != null && VXRAccount.Instance.IsLoggedIn)
            {
                headers["Authorization"] = "Bearer " + VXRAccount.Instance.apiKey.token;
            }

            string userId = VXRAccount.NexusUserId;
            if (!string.IsNullOrWhiteSpace(userId))
            {
                headers["X-PelteVo-UserID"] = userId;
            }
        }

        /// <summary>
        /// Serializes the same header set as a JSON object string.
        /// </summary>
        private string BuildProxyHeadersJson()
        {
            Dictionary<string, string> headerDict = new Dictionary<string, string>();
            PopulateProxyHeaders(headerDict);
            return JObject.FromObject(headerDict).ToString();
        }

        /// <summary>
        /// Composes baseURL, route and the output_format query. A route beginning with /proxy/ or
        /// proxy/ gets the ai/ prefix, and {voice_id} is replaced with the URL-escaped voice id.
        /// Trailing slashes are trimmed from the base and leading ones from the route, and the two
        /// are joined by a single slash. output_format is appended with &amp; when the route
        /// already carries a query, otherwise with ?. With the default format this ends in
        /// ?output_format=pcm_24000.
        /// </summary>
        private string BuildStreamUrl(SpeechRequest request, SpeechStreamOptions options)
        {
            // Ensure route includes "ai" segment for consistent proxy behavior.
            string route = streamProxyRoute;
            if (route.StartsWith("/proxy/", StringComparison.OrdinalIgnoreCase))
            {
                route = "ai" + route;
            }
            else if (route.StartsWith("proxy/", StringComparison.OrdinalIgnoreCase))
            {
                route = "ai/" + route;
            }

            // Replace any path placeholders before composing the final URL.
            if (route.Contains("{voice_id}"))
            {
                string escapedVoiceId = UnityWebRequest.EscapeURL(request.VoiceId);
                route = route.Replace("{voice_id}", escapedVoiceId);
            }

            // Only include query parameters that your proxy currently reads.
            string outputFormat = string.IsNullOrWhiteSpace(options?.OutputFormat)
                ? "pcm_24000"
                : options.OutputFormat;

            string baseUrl = (RestUtility.baseURL ?? string.Empty).TrimEnd('/');
            string routeNoLeadingSlash = route.TrimStart('/');
            string separator = routeNoLeadingSlash.Contains("?") ? "&" : "?";

            string streamUrl =
                $"{baseUrl}/{routeNoLeadingSlash}{separator}output_format={UnityWebRequest.EscapeURL(outputFormat)}";
            return streamUrl;
        }
        
        /// <summary>
        /// Builds the JSON body with voice_id, output_format, text and model_id. The model and
        /// format fall back to fixed defaults when blank, and output_format is the same value sent
        /// in the query string.
        /// </summary>
        private byte[] BuildStreamPayloadBytes(SpeechRequest request, SpeechStreamOptions options)
        {
            string modelId = string.IsNullOrWhiteSpace(request.ModelId) ? "eleven_multilingual_v2" : request.ModelId;
            string outputFormat = string.IsNullOrWhiteSpace(options?.OutputFormat)
                ? "pcm_24000"
                : options.OutputFormat;

            JObject payload = new JObject
            {
                ["voice_id"] = request.VoiceId,
                ["output_format"] = outputFormat,
                ["text"] = request.Text,
                ["model_id"] = modelId
            };

            return Encoding.UTF8.GetBytes(payload.ToString());
        }

        /// <summary>
        /// Sets every header from PopulateProxyHeaders on the request, including a Content-Type
        /// that matches the upload handler's.
        /// </summary>
        private void ApplyProxyHeaders(UnityWebRequest request)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            PopulateProxyHeaders(headers);
            foreach (KeyValuePair<string, string> item in headers) request.SetRequestHeader(item.Key, item.Value);
        }
    }
}
