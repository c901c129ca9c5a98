/*
 * Plays field-trip videos, either streamed from the media host or from files saved under the
 * persistent data folder, and loads WebVTT subtitles for the current menu language first.
 * PlayVideo resets watch tracking and reports the start, then goes through DownloadVTT or
 * LoadCachedVTT. Both of those end in InitiateVideoPlayback, which opens the media and swaps the
 * menus for the 2D or 360 renderer; CloseVideo undoes that swap. DownloadFieldTrip saves a video
 * with its five subtitle files and thumbnail for offline use, and keeps its requests in fields so
 * CancelCurrentVideoDownload can abort them. Update measures time actually watched, ignoring
 * seeks, and reports each watch-percentage milestone once per video.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using UnityEngine.Events;
using RenderHeads.Media.AVProVideo;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.Animations;
using BrabeMex.Startup;

public class VideoManagerVTT : MonoBehaviour
{
    //VARIABLES
    private static VideoManagerVTT instance;
    public MediaPlayer videoPlayer;
    public GameObject loadScreen;
    public GameObject renderer2D;
    public GameObject renderer360;
    public VideoControllerVTT videoController;
    /// <summary>
    /// Its weight is 0 for 2D videos and 1 for 360 videos, and its object is shown only while a
    /// video is open.
    /// </summary>
    public ParentConstraint subtitlePivot;
    public GlobalTravelerExternalReferences ext;
    public Material mainSkybox;
    public Material videoSkybox;
    public GameObject menusObject;
    public Image progressBar;
    public TextMeshProUGUI progressText;
    public UnityEvent eventsOnVideoStart;
    public UnityEvent eventsOnVideoEnd;
    /// <summary>
    /// Invoked only when DownloadFieldTrip's video file finishes successfully, just before the
    /// caller's callback.
    /// </summary>
    public UnityEvent eventsOnVideoDownloaded;

    /// <summary>
    /// Set at the start of DownloadFieldTrip; CancelCurrentVideoDownload deletes the files saved
    /// under this ID.
    /// </summary>
    private string currentDownloadID;

    // Analytics: ID of video currently in playback/cached with subtitle files
    // These can be downloaded at any time, so they need to be tracked separately
    private string currentPlaybackID;
    /// <summary>
    /// The seven requests of the most recent DownloadFieldTrip, kept in fields so
    /// CancelCurrentVideoDownload can abort them.
    /// </summary>
    private UnityWebRequest videoDownloadWWW;
    private UnityWebRequest englishSubWWW;
    private UnityWebRequest arabicSubWWW;
    private UnityWebRequest germanSubWWW;
    private UnityWebRequest spanishSubWWW;
    private UnityWebRequest frenchSubWWW;
    private UnityWebRequest thumbnailWWW;

    // Analytics: Track playback time to report watch percentage milestones
    private readonly float[] watchPercentageThresholds = new float[] { 0.10f, 0.25f, 0.50f, 0.75f, 0.99f };
    /// <summary>
    /// Thresholds already reported for the current video; PlayVideo clears it so each milestone
    /// fires once per playback.
    /// </summary>
    private readonly HashSet<float> reachedPercentages = new();
    /// <summary>
    /// Playhead position seen in the previous Update, compared with the current one to spot jumps
    /// that mean a seek.
    /// </summary>
    private double lastPlaybackTime = 0;
    /// <summary>
    /// Real seconds counted by Update while playing, not the media position, divided by the
    /// duration to get the watched fraction.
    /// </summary>
    private double totalPlaybackTime = 0;
    /// <summary>
    /// Playhead position where the last seek, or the start, landed; playback within SEEK_THRESHOLD
    /// of it is not counted.
    /// </summary>
    private double lastSeekTime = 0;
    /// <summary>
    /// A playhead jump of more than one second between two frames is treated as a seek.
    /// </summary>
    private const double SEEK_THRESHOLD = 1.0;

    //Event for teacher companion to show when player plays video
    public static event Action<string, int, bool> playVideoEvent;
    /// <summary>
    /// Raised first in CloseVideo, before the player stops and the menus return.
    /// </summary>
    public static event Action closeVideoEvent;
    /// <summary>
    /// Receives the video ID and a fraction of 0.10, 0.25, 0.50, 0.75 or 1.0.
    /// </summary>
    public static event Action<string, float> watchPercentageEvent;
    public static VideoManagerVTT Instance
    {
        get { return instance; }
    }

    //INITIAL METHODS
    private void Awake()
    {
        // A second instance destroys its whole GameObject, so only the first one to wake stays as
        // Instance.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
    }

    /// <summary>
    /// Creates the three folders that DownloadFieldTrip's file handlers write into and that
    /// LoadCachedVTT and InitiateVideoPlayback read from.
    /// </summary>
    private void Start()
    {
        string folder = Path.Combine(Application.persistentDataPath, "FieldTrips");
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        folder = Path.Combine(Application.persistentDataPath, "Subtitles");
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
        folder = Path.Combine(Application.persistentDataPath, "Thumbnails");
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
    }

    /// <summary>
    /// Started at the end of InitiateVideoPlayback, so the load screen stays up for half a second
    /// after the media is opened.
    /// </summary>
    private IEnumerator DisableLoadScreen()
    {
        yield return new WaitForSeconds(0.5f);
        loadScreen.SetActive(false);
    }

    //PLAY VIDEO METHODS
    public void PlayVideo(string id, bool is2D, int browserCode, bool isCached)
    {
        // Analytics: Reset playback tracking for new video
        lastPlaybackTime = 0;
        totalPlaybackTime = 0;
        reachedPercentages.Clear();
        lastSeekTime = 0;

        playVideoEvent.Invoke(id, browserCode, is2D);
        // Stored before subtitles load so that Update reports milestones under this ID.
        currentPlaybackID = id;

        // Analytics: Track assignment video completion
        NexusAssignmentManager.MarkVideoComplete(MenuManager_FieldTripsVTT.Instance.GetSpecificLanguageVideoTitle(id, "English"));

        // Track Analytics
        var properties = new SerializableDictionary<string, object>
        {
            { "videoID", id },
            { "videoName", MenuManager_FieldTripsVTT.Instance.GetSpecificLanguageVideoTitle(id, "English") },
            { "videoType" , ((VideoDatabaseManagerVTT.GTTBrowser)browserCode).ToString() },
        };
        
        // Add moduleID if it exists
        if (VXRLDownloadState.Instance && VXRLDownloadState.Instance.CurrentModule != null)
        {
            properties.Add("moduleID", VXRLDownloadState.Instance.CurrentModule.ModuleID);
        }
            
        // The reported video name always uses the English title, whatever menu language is chosen.
        VXRLInternalMetricsTracker.Send("start_gt_video", properties);
        loadScreen.SetActive(true);

        // Cached videos read subtitles from disk synchronously, while others fetch them in a
        // coroutine; both paths then open the video.
        if (isCached)
            LoadCachedVTT(id, browserCode, is2D);
        else
            StartCoroutine(DownloadVTT(id, browserCode, is2D));
    }

    public void DownloadVideo(string id, Action callback)
    {
        StartCoroutine(DownloadFieldTrip(id, callback));
    }

    /// <summary>
    /// Reverses InitiateVideoPlayback: stops the player, brings back the menus and the scene, and
    /// hides the subtitle pivot and both renderers.
    /// </summary>
    public void CloseVideo()
    {
        closeVideoEvent.Invoke();
        videoPlayer.Stop();
        menusObject.SetActive(true);
        subtitlePivot.gameObject.SetActive(false);
        renderer2D.SetActive(false);
        renderer360.SetActive(false);
        ext.SetSceneActive(true);
        eventsOnVideoEnd.Invoke();
    }

    //VIDEO PLAY SUPPORT METHODS
    IEnumerator DownloadVTT(string id, int browserCode, bool is2D)
    {
        // An empty language code means there is no subtitle suffix for this language, so playback
        // starts at once with subtitles off.
        if (GetLanguageCode() != "")
        {
            var www = UnityWebRequest.Get($"{NorveVikLinks.MediaBlob}/360-Video-Subtitles/{id}.{GetLanguageCode()}.vtt");
            yield return www.SendWebRequest();

            // A failed subtitle request never blocks the video; it only turns subtitles off.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
                InitiateVideoPlayback(id, is2D, browserCode, false);
                videoController.SetSubtitlesOff();
            }
            else
            {
                // Subtitles are parsed and handed to the controller before the video is opened.
                GetSubtitleText(www.downloadHandler.text);
                InitiateVideoPlayback(id, is2D, browserCode, false);
            }
        }

        else
        {
            InitiateVideoPlayback(id, is2D, browserCode, false);
            videoController.SetSubtitlesOff();
        }
    }

    void LoadCachedVTT(string id, int browserCode, bool is2D)
    {
        // Reads the file DownloadFieldTrip saved for the current language code.
        var subPath = Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.{GetLanguageCode()}.vtt");
        if (File.Exists(subPath))
        {
            Debug.Log("subPath: " + subPath);
            var vttText = File.ReadAllText(subPath);
            Debug.Log("vttText: " + vttText);
            GetSubtitleText(vttText);
            InitiateVideoPlayback(id, is2D, browserCode, true);
        }
        else
        {
            InitiateVideoPlayback(id, is2D, browserCode, true);
            videoController.SetSubtitlesOff();
        }
    }

    /// <summary>
    /// Maps the menu language to the suffix used in subtitle file names; any other language gives
    /// an empty string.
    /// </summary>
    string GetLanguageCode()
    {
        switch (MenuManager_FieldTripsVTT.Instance.Language)
        {
            case "English":
                return "en";
            case "Arabic":
                return "ar";
            case "French":
                return "fr";
            case "German":
                return "de";
            case "Spanish":
                return "es";
            default:
                return "";
        }
    }

    void InitiateVideoPlayback(string id, bool is2D, int browserCode, bool isCached)
    {
        // Cached media is opened from FieldTrips/{id}.mp4 under the persistent data folder, the
        // path DownloadFieldTrip writes to; otherwise the video is streamed.
        if (isCached)
        {
            // open Video
            videoPlayer.OpenMedia(new MediaPath(
                $"FieldTrips/{id}.mp4",
                MediaPathType.RelativeToPersistentDataFolder
            ));
        }
        else
        {
            // When streaming, 2D browser videos come from the 2D folder and every other browser
            // code comes from the high-quality 360 folder.
            var folder = browserCode == (int)VideoDatabaseManagerVTT.GTTBrowser.TwoDVideo
                ? "2D-Videos-New" : "360-Videos-High";

            // open Video
            videoPlayer.OpenMedia(new MediaPath(
                $"https://media-cdn.example/media/{folder}/{id}.mp4",
                MediaPathType.AbsolutePathOrURL
            ));
        }

        // set Panels
        menusObject.SetActive(false);

        // set Pivot Weight
        subtitlePivot.weight = is2D ? 0 : 1;
        subtitlePivot.gameObject.SetActive(true);

        // set Renderers

        renderer2D.SetActive(is2D);
        // Exactly one renderer is active: the 2D one for 2D videos, the 360 one otherwise. The
        // scene below stays active only for 2D videos, and CloseVideo turns it back on.
        renderer360.SetActive(!is2D);

        // Set Skybox

        ext.SetSceneActive(is2D);


        eventsOnVideoStart.Invoke();

        // The load screen is hidden half a second later by DisableLoadScreen.
        StartCoroutine(DisableLoadScreen());
    }

    /// <summary>
    /// Parses WebVTT text into Subtitle cues and passes them to the video controller, which turns
    /// subtitles on.
    /// </summary>
    public void GetSubtitleText(string vttText)
    {
        var subtitles = new List<Subtitle>();
        // Splitting on '\n' leaves any '\r' at line ends; the Trim calls and the whitespace check
        // below absorb it.
        string[] lines = vttText.Split('\n');

        for (int i = 0; i < lines.Length; i++)
        {
            // Lines without the arrow, such as the header, cue identifiers and blank lines, are
            // skipped.
            if (lines[i].Contains("-->"))
            {
                //already confirmed it contains "-->"
                string[] times = lines[i].Split(new string[] { "-->" }, StringSplitOptions.RemoveEmptyEntries);
                // Each side may include or omit the hours, so "00:01:02.500" and "01:02.500" both
                // parse.
                double startTime = ConvertTimeFormat(times[0].Trim());
                double endTime = ConvertTimeFormat(times[1].Trim());

                // Assuming the subtitle text is the next line
                List<string> subtitleText = new List<string>();
                // Consumes the cue's text lines up to the next blank line; the outer loop's
                // increment then steps past that blank line.
                while (++i < lines.Length && !string.IsNullOrWhiteSpace(lines[i]))
                {
                    // Each text line is trimmed and loses its first two characters, so "- Hello"
                    // becomes "Hello".
                    subtitleText.Add(lines[i].Trim().Substring(2));
                }
                // A cue spread over several lines becomes one line joined by spaces.
                string concatenatedText = string.Join(" ", subtitleText);

                subtitles.Add(new Subtitle { StartTime = startTime, EndTime = endTime, Text = concatenatedText });
            }
        }

        Debug.Log(string.Format("Subtitle Count: {0}", subtitles.Count));

        videoController.SetSubtitlesOn(subtitles);
    }

    /// <summary>
    /// Converts "hh:mm:ss.mmm" or "hh:mm:ss,mmm" (hours optional) to seconds, e.g. "01:02:03.500"
    /// gives 3600 + 120 + 3 + 0.5 = 3723.5. Cue settings after the time are ignored.
    /// </summary>
    public static double ConvertTimeFormat(string timeString)
    {
        // Keeps only the first whitespace-separated token, so cue settings such as "line:90%"
        // after the end time are dropped.
        string timeToken = timeString.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[0];
        string[] parts = timeToken.Split(new char[] { ':', '.', ',' }); // Split on colon, period, or comma
        // Four parts means hours are present. With three parts, an offset of -1 shifts each index
        // down: "01:02.500" gives minutes 1, seconds 2 and milliseconds 500, or 62.5 seconds.
        int offset = parts.Length >= 4 ? 0 : -1;
        int hours = offset == 0 ? int.Parse(parts[0]) : 0;
        int minutes = int.Parse(parts[1 + offset]);
        int seconds = int.Parse(parts[2 + offset]);
        int milliseconds = int.Parse(parts[3 + offset]);

        double totalSeconds = (hours * 3600) + (minutes * 60) + seconds + (milliseconds / 1000.0);
        return totalSeconds;
    }

    /// <summary>
    /// Aborts all seven requests of the last DownloadFieldTrip and deletes that ID's video and
    /// subtitle files; it relies on DownloadFieldTrip having created the requests.
    /// </summary>
    public void CancelCurrentVideoDownload()
    {
        videoDownloadWWW.Abort();
        englishSubWWW.Abort();
        arabicSubWWW.Abort();
        germanSubWWW.Abort();
        spanishSubWWW.Abort();
        frenchSubWWW.Abort();
        thumbnailWWW.Abort();
        DeleteVideo(currentDownloadID);
    }

    public void DeleteVideo(string id)
    {
        // Each file is removed only if it exists, so a partial download loses just the files that
        // were written.
        if (File.Exists(Path.Combine(Application.persistentDataPath, $"FieldTrips/{id}.mp4")))
            File.Delete(Path.Combine(Application.persistentDataPath, $"FieldTrips/{id}.mp4"));
        if (File.Exists(Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.en.vtt")))
            File.Delete(Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.en.vtt"));
        if (File.Exists(Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.ar.vtt")))
            File.Delete(Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.ar.vtt"));
        if (File.Exists(Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.de.vtt")))
            File.Delete(Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.de.vtt"));
        if (File.Exists(Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.es.vtt")))
            File.Delete(Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.es.vtt"));
        if (File.Exists(Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.fr.vtt")))
            File.Delete(Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.fr.vtt"));
    }

    IEnumerator DownloadFieldTrip(string id, Action callback)
    {
        // Recorded first so that a cancel during the download targets this ID.
        currentDownloadID = id;

        // Prepare all downloads
        videoDownloadWWW = UnityWebRequest.Get($"{NorveVikLinks.MediaBlob}/360-Videos-High/{id}.mp4");
        englishSubWWW = UnityWebRequest.Get($"{NorveVikLinks.MediaBlob}/360-Video-Subtitles/{id}.en.vtt");
        arabicSubWWW = UnityWebRequest.Get($"{NorveVikLinks.MediaBlob}/360-Video-Subtitles/{id}.ar.vtt");
        germanSubWWW = UnityWebRequest.Get($"{NorveVikLinks.MediaBlob}/360-Video-Subtitles/{id}.de.vtt");
        spanishSubWWW = UnityWebRequest.Get($"{NorveVikLinks.MediaBlob}/360-Video-Subtitles/{id}.es.vtt");
        frenchSubWWW = UnityWebRequest.Get($"{NorveVikLinks.MediaBlob}/360-Video-Subtitles/{id}.fr.vtt");
        thumbnailWWW = UnityWebRequest.Get($"{NorveVikLinks.MediaBlob}/360-Video-Thumbnails-Low/{id}.png");

        // Each handler writes its response straight into the folders Start created, rather than
        // keeping it in memory.
        videoDownloadWWW.downloadHandler = new DownloadHandlerFile(Path.Combine(Application.persistentDataPath, $"FieldTrips/{id}.mp4"));
        englishSubWWW.downloadHandler = new DownloadHandlerFile(Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.en.vtt"));
        arabicSubWWW.downloadHandler = new DownloadHandlerFile(Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.ar.vtt"));
        germanSubWWW.downloadHandler = new DownloadHandlerFile(Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.de.vtt"));
        spanishSubWWW.downloadHandler = new DownloadHandlerFile(Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.es.vtt"));
        frenchSubWWW.downloadHandler = new DownloadHandlerFile(Path.Combine(Application.persistentDataPath, $"Subtitles/{id}.fr.vtt"));
        thumbnailWWW.downloadHandler = new DownloadHandlerFile(Path.Combine(Application.persistentDataPath, $"Thumbnails/{id}.png"));

        // Send all requests
        videoDownloadWWW.SendWebRequest();
        // All requests run in parallel. Only the video request is awaited below, so subtitles and
        // thumbnail may still be downloading when the callback fires.
        thumbnailWWW.SendWebRequest();
        englishSubWWW.SendWebRequest();
        arabicSubWWW.SendWebRequest();
        germanSubWWW.SendWebRequest();
        spanishSubWWW.SendWebRequest();
        frenchSubWWW.SendWebRequest();

        // Show progress bar and text
        while (!videoDownloadWWW.isDone)
        {
            // Progress covers the video file only; for example, 0.456 sets a 0.456 fill and shows
            // "46%".
            var progress = videoDownloadWWW.downloadProgress;
            progressBar.fillAmount = progress;
            progressText.text = $"{Mathf.Round(progress * 100)}%";
            yield return null;
        }

        // A failed video download is only logged, and the callback is not called.
        if (videoDownloadWWW.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(videoDownloadWWW.error);
        }
        else
        {
            eventsOnVideoDownloaded.Invoke();
            callback.Invoke();
        }
    }

    /// <summary>
    /// Runs every frame to estimate how much of the video was actually watched, and reports each
    /// threshold once.
    /// </summary>
    private void Update()
    {
        // Skipped until the player exposes its control and info interfaces.
        if (videoPlayer == null || videoPlayer.Control == null || videoPlayer.Info == null)
        {
            return;
        }

        var currentTime = videoPlayer.Control.GetCurrentTime();
        var duration = videoPlayer.Info.GetDuration();

        // A jump larger than SEEK_THRESHOLD since the last frame marks a seek and moves the seek
        // anchor to the new position.
        if (Math.Abs(currentTime - lastPlaybackTime) > SEEK_THRESHOLD)
        {
            lastSeekTime = currentTime;
        }

        var isPlayingSequentially = videoPlayer.Control.IsPlaying();
        // Time counts only once the playhead is more than a second past the last seek point. This
        // includes the first second after PlayVideo reset the anchor to 0.
        var playedSinceLastSeek = Math.Abs(currentTime - lastSeekTime) > SEEK_THRESHOLD;

        if (isPlayingSequentially && playedSinceLastSeek)
        {
            // Adds real frame time, not the change in playhead position.
            totalPlaybackTime += Time.deltaTime;
        }

        if (duration > 0)
        {
            // For example, with a 200-second video, 50 counted seconds give 0.25; any of the 0.10
            // and 0.25 milestones not yet reported both fire in this same frame.
            var watchedPercentage = totalPlaybackTime / duration;
            foreach (var threshold in watchPercentageThresholds)
            {
                if (reachedPercentages.Contains(threshold) || watchedPercentage < threshold) continue;

                reachedPercentages.Add(threshold);
                // The last threshold is reported as 1.0, so reaching 99% counts as a full watch.
                var percentage = threshold >= 0.99f ? 1.0f : threshold;
                watchPercentageEvent?.Invoke(currentPlaybackID, percentage);

                var properties = new SerializableDictionary<string, object>
                {
                    { "videoID", currentPlaybackID },
                    { "watchPercentage", percentage },
                };
                VXRLInternalMetricsTracker.Send("watch_gt_video", properties);
            }
        }

        // Saved so the next frame can compare positions for seek detection.
        lastPlaybackTime = currentTime;
    }
}
