/*
 * Loads and shows one shared piece of media (an image, GIF, PDF, video or audio clip) on a
 * networked tablet screen, taking the link from MediaTablet.SelectedMediaLink. MediaTabletInit
 * registers MediaTablet telegrams on Awake and again on every later scene load, and has the master
 * client call MediaTablet.LateJoin for players who join. MediaTabletPlayer is a singleton whose
 * static loaders poll their request once per frame and quit through ShouldAbort when the selection
 * changes, an error is flagged or the room is left. While loading or not casting, incoming play
 * state, scrub time and PDF page are parked in ReceivedUpdates, and the loaders read them back to
 * resume at the right point. Update keeps mute and play/pause in step with MediaTablet every
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MG.GIF;
using Paroxe.PdfRenderer;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using BrabeMex.GIF;
using BrabeMex.Startup;


namespace MediaScreens
{
    /// <summary>
    /// Ties MediaTablet telegram registration to scene loads and passes newly joined players to
    /// MediaTablet.LateJoin.
    /// </summary>
    public class MediaTabletInit : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Static, so the sceneLoaded handler is added once per process no matter how many
        /// instances wake.
        /// </summary>
        private static bool _init;

        private void Awake()
        {
            if (!_init)
            {
                // The handler ignores the scene and load mode and is never removed, so it runs on
                // every later scene load.
                SceneManager.sceneLoaded += (_, _) =>
                {
                    MediaTablet.RegisterTelegrams();
                };
                
                _init = true;
            }
            
            // Runs on every Awake, whether or not the handler was just added, so each instance
            // registers once by itself.
            MediaTablet.RegisterTelegrams();
        }

        public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
        {
            base.OnPlayerEnteredRoom(newPlayer);
            // Only the master client calls LateJoin, so one joining player triggers it once in the
            // room rather than once per client.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            
            MediaTablet.LateJoin(newPlayer.ActorNumber);
        }
    }
    
    /// <summary>
    /// Singleton host for the video, GIF and audio components; its public members are static and
    /// reach them through _instance.
    /// </summary>
    public class MediaTabletPlayer : VXRLCallbacksPun
    {
        /// <summary>
        /// Width-to-height ratio of the shown media, e.g. a 1024x768 image gives 1.333; ClearCache
        /// resets it to 1, and only the image, GIF and PDF paths set it again.
        /// </summary>
        public static float Ratio = 1.0f;

        [SerializeField] private VideoPlayer videoPlayer;
        [SerializeField] private GIFPlayer gifPlayer;
        [SerializeField] private AudioVisualizer audioVisualizer;

        /// <summary>
        /// Both are owned here: ClearCache disposes the document and destroys the texture.
        /// </summary>
        private PDFDocument _pdfDocument;
        private Texture2D _imageCache;

        /// <summary>
        /// First instance to wake; the static accessors below read it without a null check and
        /// throw if none exists.
        /// </summary>
        private static MediaTabletPlayer _instance;

        /// <summary>
        /// True from just after the file-exists check until a loader finishes or ShouldAbort resets
        /// it; while true, updates are parked in ReceivedUpdates and Update mutes playback.
        /// </summary>
        public static bool IsLoading { get; private set; }

        /// <summary>
        /// Set by a missing file, a failed request or VideoError; ShouldAbort treats it as an abort
        /// and clears it.
        /// </summary>
        private static bool _error;

        /// <summary>
        /// Rendered PDF pages keyed by page index; PdfPageHistory keeps render order so UpdatePdf
        /// can evict the oldest once more than MaxPdfPages are held.
        /// </summary>
        private static readonly Dictionary<int, Texture2D> PdfPageCache = new Dictionary<int, Texture2D>();
        private static readonly Queue<int> PdfPageHistory = new Queue<int>();

        public override void OnModuleExited()
        {
            base.OnModuleExited();
            ClearCache();
        }

        /// <summary>
        /// Length in seconds; only video and the two audio types report one, and a missing instance
        /// or component yields 0.
        /// </summary>
        public static double GetMediaLength
        {
            get
            {
                if (!_instance)
                {
                    return 0;
                }

                if (MediaTablet.SelectedMediaType == MediaTablet.MediaType.Video)
                {
                    if (!_instance.videoPlayer)
                    {
                        return 0;
                    }

                    return _instance.videoPlayer.length;
                }
                
                if (MediaTablet.SelectedMediaType is MediaTablet.MediaType.Audio or MediaTablet.MediaType.AudioMPEG)
                {
                    if (!_instance.audioVisualizer)
                    {
                        return 0;
                    }
                    
                    return _instance.audioVisualizer.Duration;
                }

                return 0;
            }
        }

        public static double GetMediaTime
        {
            get
            {
                if (!_instance)
                {
                    return 0;
                }

                if (MediaTablet.SelectedMediaType == MediaTablet.MediaType.Video)
                {
                    if (!_instance.videoPlayer)
                    {
                        return 0;
                    }
                    
                    return _instance.videoPlayer.time;
                }

                if (MediaTablet.SelectedMediaType is MediaTablet.MediaType.Audio or MediaTablet.MediaType.AudioMPEG)
                {
                    // Returns 0 when no clip is assigned, as after ClearCache passes a null clip
                    // to the visualizer.
                    if (!_instance.audioVisualizer || !_instance.audioVisualizer.audioSource || !_instance.audioVisualizer.audioSource.clip)
                    {
                        return 0;
                    }
                    
                    return _instance.audioVisualizer.audioSource.time;
                }

                return 0;
            }
        }

        /// <summary>
        /// Current GIF frame, read whatever media type is selected.
        /// </summary>
        public static int GetMediaIndex
        {
            get
            {
                if (!_instance || !_instance.gifPlayer)
                {
                    return 0;
                }

                return _instance.gifPlayer.CurrentFrame;
            }
        }

        /// <summary>
        /// Set only when PrepareVideo completes and cleared by ClearCache; ScrubMediaTime skips
        /// video seeks while it is false.
        /// </summary>
        public static bool IsVideoReady { get; private set; }

        public static VideoPlayer VideoPlayer
        {
            get
            {
                return _instance.videoPlayer;
            }
        }
        
        public static PDFDocument PdfDocument
        {
            get
            {
                return _instance._pdfDocument;
            }
        }

        public static Texture2D ImageCache
        {
            get
            {
                return _instance._imageCache;
            }
        }

        public static GIFPlayer GifPlayer
        {
            get
            {
                return _instance.gifPlayer;
            }
        }

        public static AudioVisualizer AudioVisualizer
        {
            get
            {
                return _instance.audioVisualizer;
            }
        }

        /// <summary>
        /// Latest remote state that could not be applied yet; created lazily, read by the loaders,
        /// and set to null by ClearCache.
        /// </summary>
        public static ReceivedUpdatesWhileBusy ReceivedUpdates { get; set; }

        private static int _currentPdfPage;

        /// <summary>
        /// With 5 pages held, rendering a sixth evicts the first one rendered.
        /// </summary>
        private const int MaxPdfPages = 5;
        
        /// <summary>
        /// The setter always stores the page, and also parks it in ReceivedUpdates while loading or
        /// not casting so DownloadPdf can reopen on that page.
        /// </summary>
        public static int CurrentPdfPage
        {
            get
            {
                return _currentPdfPage;
            }
            set
            {
                if (IsLoading || !MediaTablet.IsCasting)
                {
                    ReceivedUpdates ??= new ReceivedUpdatesWhileBusy();
                    
                    ReceivedUpdates.LastPdfPage = value;
                }

                _currentPdfPage = value;
            }
        }

        /// <summary>
        /// TimeOfPlay is the PhotonInterpolationClock value taken when LastPlayState was recorded;
        /// the video and audio loaders add the time elapsed since then to LastScrubTime.
        /// </summary>
        public class ReceivedUpdatesWhileBusy
        {
            public bool LastPlayState;
            public double LastScrubTime;
            public int LastPdfPage;
            public double TimeOfPlay;
        }

        /// <summary>
        /// Later instances remove only this component with DestroyImmediate, not their GameObject.
        /// </summary>
        private void Awake()
        {
            if (!_instance)
            {
                _instance = this;
            }
            else
            {
                DestroyImmediate(this);
            }
        }

        /// <summary>
        /// Both start muted; Update lifts the mute once MediaTablet is casting, unmuted and not
        /// loading.
        /// </summary>
        private void Start()
        {
            if (videoPlayer)
            {
                videoPlayer.SetDirectAudioMute(0, true);
            }

            if (audioVisualizer)
            {
                audioVisualizer.Mute = true;
            }
        }
        
        /// <summary>
        /// A loader may go on only while the instance exists, the client either lacks the baton or
        /// a MediaTablet instance exists, it is in a room, the link is still selected, no error is
        /// flagged and the app is playing; otherwise this resets _error and IsLoading, unhooks
        /// VideoError and returns true.
        /// </summary>
        private static bool ShouldAbort(string file)
        {
            if (_instance && (!MediaTablet.HasBaton || MediaTablet.Instance) && PhotonNetwork.InRoom && MediaTablet.SelectedMediaLink == file && !_error && Application.isPlaying)
            {
                return false;
            }
            
            _error = false;
            IsLoading = false;
            
            if (_instance && _instance.videoPlayer)
            {
                _instance.videoPlayer.errorReceived -= VideoError;
            }
                
            return true;
        }

        public static async Task<bool> DownloadImage()
        {
            string imageLink = MediaTablet.SelectedMediaLink;
            // A missing file only sets _error; the ShouldAbort just after turns it into an abort.
            if (!await VXRLMenuAssetRetriever.FileExistsAsync(imageLink))
            {
                Debug.LogError($"Image file does not exist at {imageLink}");
                _error = true;
            }
            
            if (ShouldAbort(imageLink)) return false;

            IsLoading = true;
            
            // Start a download of the given URL
            using UnityWebRequest www = UnityWebRequestTexture.GetTexture(imageLink);
            // Wait until the download is done
            UnityWebRequestAsyncOperation asyncOperation = www.SendWebRequest();
            // Polled once per frame so a new selection abandons the download; the using
            // declaration disposes the request on every return.
            while (!asyncOperation.isDone)
            {
                if (ShouldAbort(imageLink)) return false;

                await Awaitable.NextFrameAsync();
            }
            
            if (ShouldAbort(imageLink)) return false;

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Failed to load image from {imageLink}, reason: {www.error}");
                _error = true;
            }

            // Catches the _error set by a failed request just above.
            if (ShouldAbort(imageLink)) return false;

            Texture2D tex = DownloadHandlerTexture.GetContent(www);
            tex.name = imageLink;

            IsLoading = false;

            // An unreadable texture is rejected without calling ClearCache, so the media already
            // shown stays.
            if (tex != null && !tex.isReadable)
            {
                Debug.LogError($"Failed to get texture from download handler for {imageLink}");
                return false;
            }
                
            // Trilinear filtering with anisotropy and a negative mip bias keeps the image sharper
            // when the screen is seen at an angle.
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 8;
            tex.mipMapBias = -0.5f;
                    
            // Clearing only after a good download keeps the previous media visible until its
            // replacement is ready.
            ClearCache();

            _instance._imageCache = tex;

            Ratio = (float)_instance._imageCache.width / _instance._imageCache.height;

            return true;
        }

        public static async Task<bool> DownloadGif()
        {
            string gifLink = MediaTablet.SelectedMediaLink;
            if (!await VXRLMenuAssetRetriever.FileExistsAsync(gifLink))
            {
                Debug.LogError($"Gif file does not exist at {gifLink}");
                _error = true;
            }
            
            if (ShouldAbort(gifLink)) return false;
            
            IsLoading = true;
            bool autoPause = false;

            // Read before ClearCache, which sets ReceivedUpdates to null; a parked paused state
            // makes the GIF start paused.
            if (ReceivedUpdates != null)
            {
                autoPause = !ReceivedUpdates.LastPlayState;
            }

            // Start a download of the given URL
            using UnityWebRequest www = UnityWebRequest.Get(gifLink);
            // Wait until the download is done
            UnityWebRequestAsyncOperation asyncOperation = www.SendWebRequest();
            while (!asyncOperation.isDone)
            {
                if (ShouldAbort(gifLink)) return false;
                
                await Awaitable.NextFrameAsync();
            }
            
            if (ShouldAbort(gifLink)) return false;

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Failed to load image from {gifLink}, reason: {www.error}");
                _error = true;
            }
            
            if (ShouldAbort(gifLink)) return false;

            byte[] data = www.downloadHandler.data;

            List<Texture2D> textures = new List<Texture2D>();
            List<float> times = new List<float>();

            try
            {
                // Decodes every frame up front into its own texture, with its delay.
                using var decoder = new Decoder(data);
                Image image = decoder.NextImage();
                while (image != null)
                {
                    textures.Add(image.CreateTexture());
                    // Delay is in milliseconds, e.g. 100 becomes 0.1 seconds.
                    times.Add(image.Delay / 1000f);
                    image = decoder.NextImage();
                }
            }
            catch
            {
                // Any decoder exception drops the frames already decoded, so a damaged GIF counts
                // as a failure.
                textures.Clear();
                times.Clear();
            }

            IsLoading = false;          

            if (textures.Count > 0)
            {
                ClearCache();
                _instance.gifPlayer.SetGIF(new GIF(textures, times));
                // Taken from the first frame, e.g. 480x270 gives 1.778.
                Ratio = (float)_instance.gifPlayer.LoadedGif.Frames[0].width / _instance.gifPlayer.LoadedGif.Frames[0].height;
                if (autoPause)
                {
                    _instance.gifPlayer.SetPaused(true);
                }

                return true;
            }

            Debug.LogError($"Failed to get gif from download handler for {gifLink}");
            return false;
        }

        /// <summary>
        /// Uses the page size, e.g. 612x792 gives about 0.773.
        /// </summary>
        private static void SetPdfRatio(int page)
        {
            Vector2 pdfPage = PdfDocument.GetPageSize(page);
            Ratio = pdfPage.x / pdfPage.y;
        }

        /// <summary>
        /// Downloads the whole PDF into a PDFDocument; pages are rendered later, one at a time, by
        /// UpdatePdf.
        /// </summary>
        public static async Task<bool> DownloadPdf()
        {
            string pdfLink = MediaTablet.SelectedMediaLink;

            if (!await VXRLMenuAssetRetriever.FileExistsAsync(pdfLink))
            {
                Debug.LogError($"Pdf file does not exist at {pdfLink}");
                _error = true;
            }
            
            if (ShouldAbort(pdfLink)) return false;
            
            IsLoading = true;
            
            // Start a download of the given URL
            using PDFWebRequest www = new PDFWebRequest(pdfLink);
            // Wait until the download is done
            UnityWebRequestAsyncOperation asyncOperation = www.SendWebRequest();
            while (!asyncOperation.isDone)
            {
                if (ShouldAbort(pdfLink)) return false;
                
                await Awaitable.NextFrameAsync();
            }
            
            if (ShouldAbort(pdfLink)) return false;
            
            // IsLoading drops before the result check, so a failed request only logs and returns
            // false.
            IsLoading = false;
            if (www.result == UnityWebRequest.Result.Success)
            {
                // Read before ClearCache, which resets the page to 0 and sets ReceivedUpdates to
                // null.
                int startPage = 0;
                if (ReceivedUpdates != null)
                {
                    startPage = ReceivedUpdates.LastPdfPage;
                }
                
                ClearCache();
                _instance._pdfDocument = new PDFDocument(www.bytes);
                // Page 0 sets the first ratio; UpdatePdf sets it again for each page it renders.
                SetPdfRatio(0);
                // when the pdf shows up later, this needs to be loaded
                CurrentPdfPage = startPage;

                return true;
            }

            Debug.LogError("Error loading pdf: " + www.error);
            return false;
        }
        
        /// <summary>
        /// Renders CurrentPdfPage at its size scaled by qualityMultiplier unless it is cached, and
        /// must run before GetPdfTexture asks for that page; a cache hit returns before
        /// SetPdfRatio.
        /// </summary>
        public static void UpdatePdf(float qualityMultiplier)
        {
            // Use cache if possible
            if (PdfPageCache.ContainsKey(CurrentPdfPage))
            {
                return;
            }
            
            // Render the new page into a new Texture2D and swap it in
            PDFPage page = PdfDocument.GetPage(CurrentPdfPage);
            Vector2 size = page.GetPageSize(qualityMultiplier);
            int width = (int)size.x, height = (int)size.y;
            Texture2D pageTexture = PdfDocument.Renderer.RenderPageToTexture(page, width, height);
            // Copied into an RGBA32 texture with mipmaps so trilinear filtering has levels to use;
            // the renderer's texture is then destroyed.
            Texture2D converted = new Texture2D(pageTexture.width, pageTexture.height, TextureFormat.RGBA32, true);
            Graphics.ConvertTexture(pageTexture, converted);

            Destroy(pageTexture);

            converted.filterMode = FilterMode.Trilinear;
            converted.anisoLevel = 8;
            converted.mipMapBias = -0.5f;

            PdfPageCache[CurrentPdfPage] = converted;
            PdfPageHistory.Enqueue(CurrentPdfPage);
                    
            // Fix ratio
            SetPdfRatio(CurrentPdfPage);

            // Eviction follows render order, not use: a cached page that is viewed again is not
            // queued again, so it can still be the next to go.
            if (PdfPageHistory.Count <= MaxPdfPages) return;
            
            int oldestPage = PdfPageHistory.Dequeue();
            if (!PdfPageCache.TryGetValue(oldestPage, out Texture2D texture)) return;
            
            // Evicted from cache
            Destroy(texture);
            PdfPageCache.Remove(oldestPage);
        }
        
        /// <summary>
        /// Indexes the cache directly, so a page UpdatePdf has not rendered throws
        /// KeyNotFoundException.
        /// </summary>
        public static Texture GetPdfTexture()
        {
            return PdfPageCache[CurrentPdfPage];
        }

        /// <summary>
        /// Hooked up only during PrepareVideo; the flag makes the next ShouldAbort stop
        /// preparation.
        /// </summary>
        private static void VideoError(VideoPlayer p, string e)
        {
            _error = true;
            Debug.LogError($"VIDEO PLAYER ERROR: {e}");
        }

        /// <summary>
        /// Streams from the URL rather than downloading; after preparing it shows one frame, then
        /// sets a 1920x1080 mipmapped RenderTexture as target.
        /// </summary>
        public static async Task<bool> PrepareVideo()
        {
            string videoLink = MediaTablet.SelectedMediaLink;
            if (!await VXRLMenuAssetRetriever.FileExistsAsync(videoLink))
            {
                Debug.LogError($"Video file does not exist at {videoLink}");
                _error = true;
            }
            
            if (ShouldAbort(videoLink)) return false;
            
            IsLoading = true;

            bool autoPlay = false;
            double startTime = 0;
            double timeOfPlay = 0;
            if (ReceivedUpdates != null)
            {
                startTime = ReceivedUpdates.LastScrubTime;
                autoPlay = ReceivedUpdates.LastPlayState;
                timeOfPlay = ReceivedUpdates.TimeOfPlay;
            }

            // Unlike the image, GIF and PDF paths, this clears before preparing, so the old media
            // goes at once; it also nulls ReceivedUpdates, hence the copies above.
            ClearCache();
            
            _instance.videoPlayer.url = videoLink;
            _instance.videoPlayer.errorReceived += VideoError;          
            _instance.videoPlayer.Prepare();

            // Force Unity to decode a video frame for VideoPlayer._targetAspectRatio, and give play/pause controls something to toggle for update accuracy
            while (!_instance.videoPlayer.isPrepared)
            {
                if (ShouldAbort(videoLink)) return false;
                await Awaitable.NextFrameAsync();
            }
            
            if (ShouldAbort(videoLink)) return false;
            
            _instance.videoPlayer.Play();
            await Awaitable.NextFrameAsync();
            _instance.videoPlayer.Pause();

            RenderTexture tex = new RenderTexture(1920, 1080, 24)
            {
                useMipMap = true,
                autoGenerateMips = true,
                filterMode = FilterMode.Trilinear,
                anisoLevel = 8,
                mipMapBias = -0.5f
            };
            _instance.videoPlayer.targetTexture = tex;
            // Unhooked once prepared, so later player errors no longer set _error.
            _instance.videoPlayer.errorReceived -= VideoError;    
            
            if (ShouldAbort(videoLink)) return false;
            
            // When playing, waits for a nonzero Photon clock, adds the time since TimeOfPlay and
            // wraps by length: scrub 10, recorded at 100, now 130, length 25 gives 40 % 25 = 15.
            if (autoPlay || startTime > 0)
            {
                if (autoPlay)
                {
                    // The wait only runs in a room; outside one the clock is used as it is.
                    while (PhotonNetwork.InRoom && PhotonInterpolationClock.Time == 0)
                    {
                        if (ShouldAbort(videoLink)) return false;
                        await Awaitable.NextFrameAsync();
                    }
                    startTime += PhotonInterpolationClock.Time - timeOfPlay;
                    startTime %= GetMediaLength;
                }
                
                _instance.videoPlayer.time = startTime;
            }

            if (autoPlay)
            {
                _instance.videoPlayer.Play();
            }

            IsLoading = false;
            IsVideoReady = true;
            return true;
        }

        /// <summary>
        /// Fully downloads the clip, as WAV unless AudioMPEG is selected, then plays from the
        /// parked position much like PrepareVideo.
        /// </summary>
        public static async Task<bool> DownloadAudio()
        {
            string audioLink = MediaTablet.SelectedMediaLink;
            AudioType audioType = MediaTablet.SelectedMediaType == MediaTablet.MediaType.AudioMPEG ? AudioType.MPEG : AudioType.WAV;

            if (!await VXRLMenuAssetRetriever.FileExistsAsync(audioLink))
            {
                Debug.LogError($"Audio file does not exist at {audioLink}");
                _error = true;
            }
            
            if (ShouldAbort(audioLink)) return false;

            IsLoading = true;

            bool autoPlay = false;
            double startTime = 0;
            double timeOfPlay = 0;
            if (ReceivedUpdates != null)
            {
                startTime = ReceivedUpdates.LastScrubTime;
                autoPlay = ReceivedUpdates.LastPlayState;
                timeOfPlay = ReceivedUpdates.TimeOfPlay;
            }
            
            // Start a download of the given URL
            using UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(audioLink, audioType);
            // Wait until the download is done
            ((DownloadHandlerAudioClip)www.downloadHandler).streamAudio = false;
            // With streaming off, the clip loads completely; the loop below waits until its
            // loadState is Loaded.
            UnityWebRequestAsyncOperation request = www.SendWebRequest();
            while (!request.isDone)
            {
                if (ShouldAbort(audioLink)) return false;
                await Awaitable.NextFrameAsync();
            }
            
            if (ShouldAbort(audioLink)) return false;

            // A failed request only sets _error. It is caught by the ShouldAbort check that
            // follows.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Failed to load audio from {audioLink}, reason: {www.error}");
                _error = true;
            }
            
            if (ShouldAbort(audioLink)) return false;
            
            // Wait for the clip to be loaded
            AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
            while (clip.loadState != AudioDataLoadState.Loaded)
            {
                if (ShouldAbort(audioLink)) return false;
                await Awaitable.NextFrameAsync();
            }

            // Samples over frequency, e.g. 441000 samples at 44100 Hz give 10 seconds.
            double clipLength = (double)clip.samples / clip.frequency;
            // Unity's MP3 length is approximate; parse the actual duration from the file
            if (audioType == AudioType.MPEG)
            {
                try
                {
                    clipLength = await Mp3Duration.GetDurationSecondsAsync(www.downloadHandler.data);
                    // Checked again because the parse awaits and the selection may have changed
                    // meanwhile.
                    if (ShouldAbort(audioLink)) return false;
                }
                catch (Exception e)
                {
                    // Fall back to Unity's value if our parser fails
                    Debug.LogWarning($"MP3 duration parse failed, using Unity's value: {e.Message}");
                }
            }

            ClearCache();
            _instance.audioVisualizer.SetAudioClip(clip, clipLength);
            // Plays for one frame and pauses, as PrepareVideo does with the video player.
            _instance.audioVisualizer.audioSource.Play();
            await Awaitable.NextFrameAsync();
            _instance.audioVisualizer.audioSource.Pause();
    
            if (autoPlay || startTime > 0)
            {
                if (autoPlay)
                {
                    while (PhotonNetwork.InRoom && PhotonInterpolationClock.Time == 0)
                    {
                        if (ShouldAbort(audioLink)) return false;
                        await Awaitable.NextFrameAsync();
                    }
                    startTime += PhotonInterpolationClock.Time - timeOfPlay;
                    // Wrapped by the clip length, e.g. 15 seconds into a 10-second clip resumes at
                    // 5.
                    startTime %= clipLength;
                }
                
                _instance.audioVisualizer.audioSource.time = (float)startTime;
            }

            if (autoPlay)
            {
                _instance.audioVisualizer.audioSource.Play();
            }
            
            IsLoading = false;
            return true;
        }

        /// <summary>
        /// Parks the time while busy; video seeks apply only once IsVideoReady, while audio seeks
        /// apply whenever an audio type is selected.
        /// </summary>
        public static void ScrubMediaTime(double newTime)
        {
            if (IsLoading || !MediaTablet.IsCasting)
            {
                ReceivedUpdates ??= new ReceivedUpdatesWhileBusy();
                
                ReceivedUpdates.LastScrubTime = newTime;
            }

            if (MediaTablet.SelectedMediaType == MediaTablet.MediaType.Video && IsVideoReady)
            {
                _instance.videoPlayer.time = newTime;
                _instance.videoPlayer.Play();
                _instance.videoPlayer.Pause();
            }
            else if (MediaTablet.SelectedMediaType is MediaTablet.MediaType.Audio or MediaTablet.MediaType.AudioMPEG)
            {
                _instance.audioVisualizer.audioSource.time = (float)newTime;
            }
        }

        /// <summary>
        /// Frees every kind of media and resets shared state; needs _instance. CurrentPdfPage is
        /// set before ReceivedUpdates is nulled, so whatever the setter parks is thrown away.
        /// </summary>
        public static void ClearCache()
        {
            if (_instance.videoPlayer)
            {
                _instance.videoPlayer.Stop();
                if (_instance.videoPlayer.targetTexture)
                {
                    DestroyImmediate(_instance.videoPlayer.targetTexture);
                }
                _instance.videoPlayer.targetTexture = null;
            }

            if (_instance._imageCache)
            {
                DestroyImmediate(_instance._imageCache);
            }
                
            _instance._imageCache = null;

            if (_instance.gifPlayer)
            {
                _instance.gifPlayer.SetGIF(null);
            }

            if (_instance.audioVisualizer && _instance.audioVisualizer.audioSource)
            {
                _instance.audioVisualizer.audioSource.Stop();
                _instance.audioVisualizer.SetAudioClip(null, 0);
            }

            _instance._pdfDocument?.Dispose();
            _instance._pdfDocument = null;
            CurrentPdfPage = 0;
            ReceivedUpdates = null;
            PdfPageCache.Clear();
            PdfPageHistory.Clear();

            IsVideoReady = false;
            _error = false;
            Ratio = 1.0f;
        }

        /// <summary>
        /// Each frame compares every component with MediaTablet and writes only where they differ.
        /// </summary>
        private void Update()
        {
            if (videoPlayer)
            {
                // Video stays muted when the tablet is muted, not casting, not prepared or still
                // loading.
                bool shouldForceMute = MediaTablet.IsMuted || !MediaTablet.IsCasting || !videoPlayer.isPrepared || IsLoading;
                bool isMuted = videoPlayer.GetDirectAudioMute(0);
                if (shouldForceMute != isMuted)
                {
                    videoPlayer.SetDirectAudioMute(0, shouldForceMute);
                }

                if (videoPlayer.isPrepared && videoPlayer.isPlaying != MediaTablet.IsPlayingMedia)
                {
                    if (MediaTablet.IsPlayingMedia)
                    {
                        videoPlayer.Play();
                    }
                    else
                    {
                        videoPlayer.Pause();
                    }
                }
            }

            // Equal values mean a mismatch: playing media with the GIF unpaused is the correct
            // state.
            if (gifPlayer && gifPlayer.IsPaused == MediaTablet.IsPlayingMedia)
            {
                gifPlayer.SetPaused(!MediaTablet.IsPlayingMedia);
            }

            if (audioVisualizer && audioVisualizer.audioSource)
            {
                bool shouldForceMute = MediaTablet.IsMuted || !MediaTablet.IsCasting || IsLoading;
                if (shouldForceMute != audioVisualizer.Mute)
                {
                    audioVisualizer.Mute = shouldForceMute;
                }

                if (audioVisualizer.audioSource.isPlaying != MediaTablet.IsPlayingMedia)
                {
                    if (MediaTablet.IsPlayingMedia)
                    {
                        audioVisualizer.audioSource.Play();
                    }
                    else
                    {
                        audioVisualizer.audioSource.Pause();
                    }
                }
            }

            // While busy, a change in play state is parked with the current Photon clock time so
            // the loaders can catch up.
            if (IsLoading || !MediaTablet.IsCasting)
            {
                if (ReceivedUpdates == null || MediaTablet.IsPlayingMedia != ReceivedUpdates.LastPlayState)
                {
                    ReceivedUpdates ??= new ReceivedUpdatesWhileBusy();
                    
                    ReceivedUpdates.LastPlayState = MediaTablet.IsPlayingMedia;
                    ReceivedUpdates.TimeOfPlay = PhotonInterpolationClock.Time;

                }
            }
        }
        
        public override void OnLocalSettingsUpdated()
        {
            base.OnLocalSettingsUpdated();

            if (videoPlayer)
            {
                // Volume is the product of both settings as fractions, e.g. media 80 and master 50
                // give 0.4; the audio visualizer is not set here.
                videoPlayer.SetDirectAudioVolume(0, VXRSettingsManager.Instance.MediaVolume / 100f * VXRSettingsManager.Instance.MasterVolume / 100f);
            }
        }
    }
}
