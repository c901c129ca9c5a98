/*
 * Plays a downloaded user video into one shared RenderTexture and keeps playback in step across
 * the bubble. The texture is shown on a flat UI image or on one of four sphere meshes, depending
 * on the projection mode. Play, pause, skip, spatial and sharing buttons send named Peer messages
 * rather than changing the player, and the registered handlers apply the change. A newcomer gets a
 * late_join snapshot, and StreamWrite/StreamRead carry the same six values in the stream. Seeks go
 * through ChangeTime, which parks the target in _newTime until LateUpdate sees the player arrive.
 */
using System;
using System.Threading.Tasks;
using CreatorSpace;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Video;

public class SpawnableUserFileVideo : SpawnableUserFile
{
    /// <summary>
    /// Projection modes. The int value travels in StreamWrite and late_join and is passed to
    /// OnModeSelectButtonPressed, so the numbering must stay 0–4 in this order.
    /// </summary>
    private enum Mode
    {
        FLAT = 0,
        EQUIANGULAR = 1,
        SPHERE_A = 2,
        SPHERE_B = 3,
        CUBEMAP_360 = 4
    }
    
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private RawImage videoScreen;
    /// <summary>
    /// SetMode maps EQUIANGULAR, SPHERE_A, SPHERE_B and CUBEMAP_360 to spheres A, B, C and D, so
    /// the letters are offset by one from the mode names.
    /// </summary>
    [SerializeField] private MeshRenderer videoSphereA;
    [SerializeField] private MeshRenderer videoSphereB;
    [SerializeField] private MeshRenderer videoSphereC;
    [SerializeField] private MeshRenderer videoSphereD;
    [SerializeField] private AudioSource audioSource;
    
    [SerializeField] private TextMeshProUGUI timeTextLeft;
    [SerializeField] private TextMeshProUGUI timeTextRight;
    [SerializeField] private TextMeshProUGUI ownerText;
    [SerializeField] private TextMeshProUGUI modeText;
    [SerializeField] private TextMeshProUGUI noticeText;
    
    [SerializeField] private GameObject controls;
    [SerializeField] private GameObject bufferAnim;
    [SerializeField] private GameObject bufferAnim360;
    [SerializeField] private GameObject timeControls;
    [SerializeField] private GameObject ownerControls;
    [SerializeField] private GameObject minMaxControls;
    
    [SerializeField] private Image playButtonImage;
    [SerializeField] private Image muteButtonImage;
    [SerializeField] private Image spatialButtonImage;
    [SerializeField] private Sprite playSprite;
    [SerializeField] private Sprite pauseSprite;
    [SerializeField] private Sprite replaySprite;
    [SerializeField] private Sprite unmuteSprite;
    [SerializeField] private Sprite muteSprite;
    [SerializeField] private Sprite spatialSprite;
    [SerializeField] private Sprite nonSpatialSprite;
    
    [SerializeField] private Slider timeSlider;
    [SerializeField] private Slider volumeSlider;

    /// <summary>
    /// Canvas sizes chosen by SetCanvasSize. Width shrinks only when minimized in a non-flat mode,
    /// and heights differ between the flat and 360 layouts.
    /// </summary>
    [SerializeField] private float miniWidth;
    [SerializeField] private float normalWidth;
    [SerializeField] private float mini360Height;
    [SerializeField] private float normal360Height;
    [SerializeField] private float mini2DHeight;
    [SerializeField] private float normal2DHeight;

    [SerializeField] private RectTransform videoMaskRect;
    [SerializeField] private RectTransform canvasRect;
    [SerializeField] private RectTransform modeMenuRect;
    [SerializeField] private GameObject minimizedButton;
    [SerializeField] private GameObject maximizedButton;
    [SerializeField] private GameObject stillDownloading;

    /// <summary>
    /// When true, every player gets the time controls, not only the instance creator. It is set by
    /// toggle_controls, late_join and the stream.
    /// </summary>
    private bool _areControlsShared = false;
    private bool _spatialAudio = false;
    private bool _isMinimized = false;
    /// <summary>
    /// Becomes true once the local user presses mute and is never reset. From then on StreamRead
    /// ignores the incoming mute flag, so mute stays a per-client choice.
    /// </summary>
    private bool _muteSetLocally = false;
    /// <summary>
    /// Pending seek target set by ChangeTime. The magnitude is the target in seconds, and a
    /// negative sign means playback must resume when it is reached. While it is null, LateUpdate
    /// resyncs the slider and StreamRead applies remote times freely.
    /// </summary>
    private double? _newTime;

    /// <summary>
    /// Video time at the previous buffering poll in Update; an unchanged value while playing means
    /// playback stalled.
    /// </summary>
    private double _lastTimePlayed;
    private Mode _projectionMode;
    private SelectionBubble _bubble;
    
    private VXRLTranslation modeFlat;
    private VXRLTranslation modeEquiangular;
    private VXRLTranslation modeSphereA;
    private VXRLTranslation modeSphereB;
    private VXRLTranslation modeCubemap360;
    
    /// <summary>
    /// Raised from PlayMessage, PauseMessage and, once per arrival at the last frame, from Update.
    /// </summary>
    public Action eventVideoPlay;
    public Action eventVideoPause;
    public Action eventVideoFinished;

    private void Awake()
    {
        // Builds the five "mode label: mode name" translations once, so SetMode can pass them
        // straight to the translation handler.
        var label = new VXRLTranslation("spawnables_video_mode");
        var labelFormat = "{0}: {1}";

        modeFlat = VXRLTranslation.AsFormatting(labelFormat, label, new VXRLTranslation("spawnables_video_mode_flat"));
        modeEquiangular = VXRLTranslation.AsFormatting(labelFormat, label, new VXRLTranslation("spawnables_video_mode_equiangular"));
        modeSphereA = VXRLTranslation.AsFormatting(labelFormat, label, new VXRLTranslation("spawnables_video_mode_sphere_a"));
        modeSphereB = VXRLTranslation.AsFormatting(labelFormat, label, new VXRLTranslation("spawnables_video_mode_sphere_b"));
        modeCubemap360 = VXRLTranslation.AsFormatting(labelFormat, label, new VXRLTranslation("spawnables_video_mode_cubemap_360"));
    }

    protected override void Start()
    {
        base.Start();

        // The spinner stays on until StartDownload has warmed up the first frame.
        SetBufferAnim(true);

        modeMenuRect.gameObject.SetActive(false);

        // The bubble is cached here for the permission checks, and new joiners are sent a
        // late_join snapshot through OnNewPlayer.
        _bubble = Peer.GetBubble();
        _bubble.OnPlayerJoined += OnNewPlayer;
        
    }

    private void Update()
    {
        // These checks only switch panels on, which catches permission changes after download.
        // Hiding them again is left to ToggleControlsMessage and LateJoinMessage.
        if (_areControlsShared && !timeControls.activeSelf)
        {
            timeControls.SetActive(true);
        }

        if (_bubble.IsInstanceCreator() && !ownerControls.activeSelf)
        {
            ownerControls.SetActive(true);
        }
        
        if (_bubble.IsInstanceCreator() && !minMaxControls.activeSelf)
        {
            minMaxControls.SetActive(true);
        }

        // frame is negative before any frame is decoded, so the play icon is shown.
        if (videoPlayer.frame < 0)
        {
            playButtonImage.sprite = playSprite;
        }
        else if (videoPlayer.frame >= (long)(videoPlayer.frameCount - 1))
        {
            // At the last frame the icon becomes replay. Comparing against the current sprite
            // makes eventVideoFinished fire once per arrival rather than every frame.
            if (playButtonImage.sprite != replaySprite)
            {
                playButtonImage.sprite = replaySprite;
                eventVideoFinished?.Invoke();
            }
        }
        else if (videoPlayer.isPaused)
        {
            playButtonImage.sprite = playSprite;
        }
        else
        {
            playButtonImage.sprite = pauseSprite;
        }
        
        

        // slow frame poller for lag gui
        if (videoPlayer.isPlaying && Time.frameCount % (int)(videoPlayer.frameRate+1) == 0)
        {
            // Polled every (int)(frameRate + 1) rendered frames, e.g. every 31st frame for a 30
            // fps clip. If the video time has not moved since the last poll the spinner is shown,
            // otherwise it is hidden.
            SetBufferAnim(Math.Abs(_lastTimePlayed - videoPlayer.time) < double.Epsilon);
            _lastTimePlayed = videoPlayer.time;
        }
    }

    private void LateUpdate()
    {
        // Without a slider the whole method returns, so the time labels and pending-seek handling
        // are skipped too.
        if (!timeSlider)
            return;

        // Elapsed time comes from the slider, not the player, so it follows the user's drag. For
        // example, slider 0.25 on a 200 s clip floors to 50 s and shows 00:00:50.
        TimeSpan timePlayerSpan =
            TimeSpan.FromSeconds(Mathf.FloorToInt((float)(timeSlider.value * videoPlayer.length)));
        TimeSpan durationSpan = TimeSpan.FromSeconds(Mathf.FloorToInt((float)videoPlayer.length));

        // While no seek is pending the slider follows the player. During a seek it keeps the value
        // ChangeTime set, so it does not jump back.
        if (videoPlayer.length > 0 && !_newTime.HasValue)
            FixTimeSlider();
        
        //if the new time has a value, check whether the video has reached it.
        if (_newTime.HasValue)
        {
            // The seek counts as done once player time is within 1 s of the target magnitude, e.g.
            // _newTime -60 with time 59.4. A negative target then restarts playback.
            if(Math.Abs(Math.Abs(_newTime.Value) - videoPlayer.time) < 1)
            {
                SetBufferAnim(false);
                if (_newTime.Value < 0)
                    videoPlayer.Play();
                _newTime = null;
            }
            else SetBufferAnim(true);
        }
        
        timeTextLeft.text = $"{timePlayerSpan:hh\\:mm\\:ss}";
        timeTextRight.text = $"{durationSpan:hh\\:mm\\:ss}";
    }

    private void OnDestroy()
    {
        _bubble.OnPlayerJoined -= OnNewPlayer;
        // The RenderTexture made in StartDownload is released and detached, and the surfaces that
        // displayed it are cleared.
        if (videoPlayer && videoPlayer.targetTexture)
        {
            videoPlayer.targetTexture.Release();
            videoPlayer.targetTexture = null;
        }

        videoScreen.texture = null;
        videoSphereA.material.mainTexture = null;
        videoSphereB.material.mainTexture = null;
        videoSphereC.material.mainTexture = null;
    }

    /// <summary>
    /// True when the creator has shared the controls, or when this client is the instance creator.
    /// </summary>
    private bool AreControlsEnabled => _areControlsShared || _bubble.IsInstanceCreator();

    protected override async Task StartDownload(string fileURL, string mimeType)
    {
        await base.StartDownload(fileURL, mimeType);
        
        // One 1920x1080 render texture with a 24-bit depth buffer is shared by the flat screen and
        // every sphere; SetMode only re-points materials at it.
        videoPlayer.targetTexture = new RenderTexture(1920, 1080, 24);
        videoScreen.texture = videoPlayer.targetTexture;
        
        // If the file is missing at URL, a backup prefab is spawned as a child and the video
        // canvas hidden. The method returns before the player is prepared, so none of the control
        // setup below runs.
        if (!await VXRLMenuAssetRetriever.FileExistsAsync(URL))
        {
            Instantiate(CreatorRoomObjectSpawner.Instance.backupPrefab, transform);
            canvasRect.gameObject.SetActive(false);
            return;
        }
        
        videoPlayer.url = URL;
        videoPlayer.Prepare();
        
        // Prepare is asynchronous, so the loop yields one frame at a time until isPrepared.
        while (!videoPlayer.isPrepared)
        {
            await Awaitable.NextFrameAsync();
        }

        // Playing until frame 1 plus one more frame, then pausing, leaves a decoded frame in the
        // texture as a still picture at the start. Audio is unmuted only after that pause.
        videoPlayer.Play();

        // give it a frame to buffer the second tick
        while (videoPlayer.frame < 1)
        {
            await Awaitable.NextFrameAsync();
        }

        await Awaitable.NextFrameAsync();
        
        videoPlayer.Pause();

        audioSource.mute = false;
        
        SetBufferAnim(false);
        
        stillDownloading.SetActive(false);
        
        // The notice is shown exactly when the time controls are hidden, since both use
        // AreControlsEnabled.
        noticeText.enabled = !AreControlsEnabled;
        
        timeControls.SetActive(AreControlsEnabled);
        
        ownerControls.SetActive(_bubble.IsInstanceCreator());
        
        minMaxControls.SetActive(_bubble.IsInstanceCreator());
    }

    public override void RegisterMessages()
    {
        base.RegisterMessages();
        
        // Each name is bound to a handler whose parameter types must match what senders pass.
        // play, pause, fast_forward and rewind carry the sender's double time, time_change a float
        // fraction, and late_join the six snapshot values.
        Peer.RegisterMessage("play", new Action<double>(PlayMessage));
        Peer.RegisterMessage("pause", new Action<double>(PauseMessage));
        Peer.RegisterMessage("toggle_audio", new Action(SpatialAudioMessage));
        Peer.RegisterMessage("fast_forward", new Action<double>(FastForwardMessage));
        Peer.RegisterMessage("rewind", new Action<double>(RewindMessage));
        Peer.RegisterMessage("toggle_controls", new Action<bool>(ToggleControlsMessage));
        Peer.RegisterMessage("late_join", new Action<bool, int, double, bool, bool, bool>(LateJoinMessage));
        Peer.RegisterMessage("time_change", new Action<float>(TimeChangeMessage));
    }

    private void OnNewPlayer(int playerNumber)
    {
        // Sent only to the new player. The argument order must match LateJoinMessage's parameters
        // and StreamWrite's six values.
        Peer.Send(playerNumber, "late_join", _areControlsShared, (int)_projectionMode, videoPlayer.time, videoPlayer.isPlaying, audioSource.mute, _isMinimized);
    }

    public override object[] StreamWrite()
    {
        var baseData = base.StreamWrite();
        // Six entries are appended after the base data, in the order StreamRead reads them back by
        // index.
        var dataArray = new object[baseData.Length + 6];
        baseData.CopyTo(dataArray, 0);
        var i = baseData.Length;
        dataArray[i++] = _areControlsShared;
        dataArray[i++] = (int)_projectionMode;
        dataArray[i++] = videoPlayer.time;
        dataArray[i++] = videoPlayer.isPlaying;
        dataArray[i++] = audioSource.mute;
        dataArray[i++] = _isMinimized;
        
        return dataArray;
    }

    public override void StreamRead(object[] data)
    {
        base.StreamRead(data);
        
        // Reading starts at index 2, so this relies on the base data filling exactly the first two
        // slots. With two or fewer entries none of this class's state is applied.
        if (data == null || data.Length <= 2)
            return;

        var i = 2;
        // Time and play state are collected first and applied after SetMode, so the mode switch
        // happens before the player is moved or started.
        var hasNewPlayingState = false;
        var newPlayingState = false;
        var hadTimeChange = false;
        var newTimeStamp = 0.0;

        _areControlsShared = (bool) data[i++];
        var incomingMode = (Mode) data[i++];
        
        // A remote time is used only if it differs from local time by more than 1 s and the player
        // can seek. With a seek pending it must also lie within 1 s of that target, e.g. pending
        // -60 accepts 60.8 but ignores 30.
        if (data[i++] is double newData && videoPlayer.canSetTime && Mathf.Abs((float)(newData - videoPlayer.time)) > 1)
        {
            //Only do a direct time set if it is not already calculated by _newTime
            if(!_newTime.HasValue || Math.Abs(Math.Abs(_newTime.Value) - newData) <= 1)
            {
                hadTimeChange = true;
                newTimeStamp = newData;
            }
        }
        // Play state is ignored until the player is prepared.
        if (data[i++] is bool isPlaying && videoPlayer.isPrepared)
        {
            hasNewPlayingState = true;
            if (isPlaying)
                newPlayingState = true;
            else
                newPlayingState = false;
        }
        if (data[i++] is bool isMuted && !_muteSetLocally)
        {
            audioSource.mute = isMuted;
            muteButtonImage.sprite = audioSource.mute ? muteSprite : unmuteSprite;
        }
        // The minimized flag takes effect through SetMode, which always calls SetCanvasSize.
        if (data[i++] is bool isMinimized)
            _isMinimized = isMinimized;
        
        SetMode(incomingMode);
        if (hadTimeChange)
        {
            videoPlayer.time = newTimeStamp;
            FixTimeSlider();
        }
        if (hasNewPlayingState)
        {
            if (newPlayingState)
                videoPlayer.Play();
            else
                videoPlayer.Pause();
        }
    }

    private void SpatialAudioMessage()
    {
        // Toggles rather than sets, so each client flips its own flag on every toggle_audio.
        // spatialBlend 1 with max distance 10 makes the sound positional; 0 with 500 makes it
        // flat.
        _spatialAudio = !_spatialAudio;
        audioSource.spatialBlend = _spatialAudio ? 1 : 0;
        audioSource.maxDistance = _spatialAudio ? 10 : 500;
        spatialButtonImage.sprite = _spatialAudio ? spatialSprite : nonSpatialSprite;
    }

    /// <summary>
    /// Applies OnNewPlayer's snapshot directly. Unlike StreamRead, it sets time, play state and
    /// mute without any threshold or local-mute check.
    /// </summary>
    private void LateJoinMessage(bool areControlsShared, int mode, double time, bool isPlaying, bool isMuted, bool isMinimized)
    {
        _areControlsShared = areControlsShared;
        _isMinimized = isMinimized;
        SetMode((Mode) mode);
        videoPlayer.time = time;
        if (isPlaying)
            videoPlayer.Play();
        else
            videoPlayer.Pause();
        audioSource.mute = isMuted;
        // Here the time controls also appear when this client owns the object, checked through the
        // owner id rather than instance creator.
        timeControls.SetActive(_areControlsShared || Peer.GetOwnerId() == Peer.GetLocalPlayerId());
        ownerControls.SetActive(Peer.GetBubble().IsInstanceCreator());
        minMaxControls.SetActive(Peer.GetBubble().IsInstanceCreator());
        FixTimeSlider();
        FixVolumeSlider();
    }

    private void PlayMessage(double time)
    {
        // Every client jumps to the sender's time before playing, so all start from the same
        // point.
        videoPlayer.time = time;
        videoPlayer.Play();
        eventVideoPlay?.Invoke();
        FixTimeSlider();
    }

    private void PauseMessage(double time)
    {
        // Pausing before setting the time leaves every client stopped on the sender's frame.
        videoPlayer.Pause();
        videoPlayer.time = time;
        eventVideoPause?.Invoke();
        FixTimeSlider();
    }

    private void FastForwardMessage(double time)
    {
        // Starting from the sender's time keeps the 5 s skip aligned, e.g. 42.3 becomes 47.3 on
        // every client.
        videoPlayer.time = time;
        videoPlayer.time += 5;
        FixTimeSlider();
    }

    private void RewindMessage(double time)
    {
        // Same as fast forward, but 5 s back from the sender's time.
        videoPlayer.time = time;
        videoPlayer.time -= 5;
        FixTimeSlider();
    }

    private void ToggleControlsMessage(bool value)
    {
        _areControlsShared = value;
        timeControls.SetActive(AreControlsEnabled);
        noticeText.enabled = !AreControlsEnabled;
    }

    private void TimeChangeMessage(float value)
    {
        ChangeTime(value);
    }

    public void OnMinMaxButtonPressed()
    {
        // Changes only the local flag; other clients pick it up through the stream or late_join.
        _isMinimized = !_isMinimized;
        SetCanvasSize(_projectionMode);
    }

    public void OnModeMenuButtonPressed()
    {
        modeMenuRect.gameObject.SetActive(!modeMenuRect.gameObject.activeSelf);
    }

    public void OnModeSelectButtonPressed(int choice)
    {
        modeMenuRect.gameObject.SetActive(false);
        // The mode is set locally and spread through the stream. A choice outside 0–4 is stored in
        // _projectionMode and then throws in SetMode's default branch.
        SetMode((Mode) choice);
    }

    public void OnPlayButtonPressed()
    {
        // Picks pause or play from the local state and sends the local time, which every receiver
        // jumps to.
        Peer.Send(BubbleTarget.ALL, videoPlayer.isPlaying ? "pause" : "play", videoPlayer.time);
    }
    
    public void DoPlaySpecifically()
    {
        Peer.Send(BubbleTarget.ALL, "play", videoPlayer.time);
    }

    public void DoPauseSpecifically()
    {
        Peer.Send(BubbleTarget.ALL, "pause", videoPlayer.time);
    }

    public void OnFastForwardButtonPressed()
    {
        Peer.Send(BubbleTarget.ALL, "fast_forward", videoPlayer.time);
    }

    public void OnRewindButtonPressed()
    {
        Peer.Send(BubbleTarget.ALL, "rewind", videoPlayer.time);
    }

    public void OnMuteButtonPressed()
    {
        // Local only; the flag stops StreamRead from overriding this client's mute.
        _muteSetLocally = true;
        audioSource.mute = !audioSource.mute;
        muteButtonImage.sprite = audioSource.mute ? muteSprite : unmuteSprite;
    }

    public void OnSpatialButtonPressed()
    {
        Peer.Send(BubbleTarget.ALL, "toggle_audio");
    }

    public void OnVolumeChanged(float value)
    {
        // Volume is local and not networked; the slider is resynced without raising its change
        // event.
        audioSource.volume = value;
        FixVolumeSlider();
    }

    public void OnTimeChanged(float value)
    {
        // Ownership is taken before sending. The seek is then applied locally through the same
        // ChangeTime that receivers use.
        _bubble.MakeMeOwner();
        Peer.Send("time_change", value);
        ChangeTime(value);
    }

    private void ChangeTime(float value)
    {
        // value is a 0–1 fraction of length. For 0.5 on a 120 s clip the target is 60, stored as
        // -60 if the player still reports playing after StepForward, so LateUpdate resumes it. The
        // slider is set without notify so its listeners are not triggered again.
        bool prev = videoPlayer.isPlaying;
        videoPlayer.StepForward();
        _newTime = value * videoPlayer.length * (videoPlayer.isPlaying ? -1 : 1);
        videoPlayer.time = Math.Abs(_newTime.Value);
        if(prev) videoPlayer.Play();
        SetBufferAnim(true);
        if(timeSlider)
            timeSlider.SetValueWithoutNotify(value);
    }

    public void TryChangeTimeSeconds(float seconds)
    {
        // Converts seconds to the clamped fraction OnTimeChanged expects: 90 s of 120 gives 0.75,
        // and 200 s gives 1. It also takes ownership and broadcasts.
        OnTimeChanged(Mathf.Clamp01(seconds / (float)(videoPlayer.length)));
    }
    
    public double GetTimeInSeconds()
    {
        return videoPlayer.time;
    }
    
    public float GetTime01()
    {
        // Returns exactly 1 once the last frame is reached, so the end reads as complete even if
        // time/length is slightly under 1.
        if(videoPlayer.frame < (long)(videoPlayer.frameCount - 1))
            return Mathf.Clamp01((float)(videoPlayer.time / videoPlayer.length));
        return 1;
    }

    public void OnOwnerToggleControls(bool value)
    {

        // Only the instance creator may change sharing. The owner label changes locally, while
        // every client applies the sharing through toggle_controls.
        if (!_bubble.IsInstanceCreator())
            return;

        Peer.Send(BubbleTarget.ALL, "toggle_controls", value);

        VXRLTranslationHandler.TranslateImmediate(ownerText, value ? "spawnables_video_controls_shared" : "spawnables_video_controls_owner");
    }

    public bool IsPlaying()
    {
        return videoPlayer.isPlaying;
    }

    private void SetBufferAnim(bool on)
    {
        // The flat spinner is used in FLAT mode and the 360 one otherwise. The activeSelf checks
        // skip redundant SetActive calls, since Update and LateUpdate call this repeatedly.
        var is2D = _projectionMode == Mode.FLAT;

        if (on)
        {
            if(bufferAnim.activeSelf != is2D)
                bufferAnim.SetActive(is2D);
            if (bufferAnim360.activeSelf != !is2D) 
                bufferAnim360.SetActive(!is2D);
        }
        else
        {
            if (bufferAnim.activeSelf) 
                bufferAnim.SetActive(false);
            if (bufferAnim360.activeSelf) 
                bufferAnim360.SetActive(false);
        }  
    }

    private void SetMode(Mode incomingMode)
    {
        // Canvas size is refreshed before the early return, so minimize changes apply even when
        // the mode is unchanged. _projectionMode starts as FLAT, so a first SetMode(FLAT) returns
        // here; StartDownload already gives the flat screen its texture.
        SetCanvasSize(incomingMode);

        if (incomingMode == _projectionMode)
            return;

        _projectionMode = incomingMode;

        // Each case shows exactly one surface, hides the other four, points the shown one at the
        // shared render texture and updates the mode label.
        switch (_projectionMode)
        {
            case Mode.FLAT:
            {
                videoSphereA.gameObject.SetActive(false);
                videoSphereB.gameObject.SetActive(false);
                videoSphereC.gameObject.SetActive(false);
                videoSphereD.gameObject.SetActive(false);
                videoScreen.gameObject.SetActive(true);
                videoScreen.texture = videoPlayer.targetTexture;
                VXRLTranslationHandler.TranslateImmediate(modeText, modeFlat);
                break;
            }
            case Mode.EQUIANGULAR:
            {
                videoScreen.gameObject.SetActive(false);
                videoSphereB.gameObject.SetActive(false);
                videoSphereC.gameObject.SetActive(false);
                videoSphereD.gameObject.SetActive(false);
                videoSphereA.gameObject.SetActive(true);
                videoSphereA.material.mainTexture = videoPlayer.targetTexture;
                VXRLTranslationHandler.TranslateImmediate(modeText, modeEquiangular);
                break;
            }
            case Mode.SPHERE_A:
            {
                videoScreen.gameObject.SetActive(false);
                videoSphereA.gameObject.SetActive(false);
                videoSphereC.gameObject.SetActive(false);
                videoSphereD.gameObject.SetActive(false);
                videoSphereB.gameObject.SetActive(true);
                videoSphereB.material.mainTexture = videoPlayer.targetTexture;
                VXRLTranslationHandler.TranslateImmediate(modeText, modeSphereA);
                break;
            }
            case Mode.SPHERE_B:
            {
                videoScreen.gameObject.SetActive(false);
                videoSphereA.gameObject.SetActive(false);
                videoSphereB.gameObject.SetActive(false);
                videoSphereD.gameObject.SetActive(false);
                videoSphereC.gameObject.SetActive(true);
                videoSphereC.material.mainTexture = videoPlayer.targetTexture;
                VXRLTranslationHandler.TranslateImmediate(modeText, modeSphereB);
                break;
            }
            case Mode.CUBEMAP_360:
            {
                videoScreen.gameObject.SetActive(false);
                videoSphereA.gameObject.SetActive(false);
                videoSphereB.gameObject.SetActive(false);
                videoSphereC.gameObject.SetActive(false);
                videoSphereD.gameObject.SetActive(true);
                videoSphereD.material.mainTexture = videoPlayer.targetTexture;
                VXRLTranslationHandler.TranslateImmediate(modeText, modeCubemap360);
                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    
    private void SetCanvasSize(Mode incomingMode)
    {
        // Flat mode always uses normalWidth. For example, minimized flat gives normalWidth x
        // mini2DHeight, while minimized 360 gives miniWidth x mini360Height.
        bool flat = incomingMode == Mode.FLAT;
        videoMaskRect.gameObject.SetActive(flat);
        controls.SetActive(!_isMinimized);
        var width = !flat && _isMinimized ? miniWidth : normalWidth;
        var height = flat ? (_isMinimized ? mini2DHeight : normal2DHeight) : (_isMinimized ? mini360Height : normal360Height);
        canvasRect.sizeDelta = new Vector2(width, height);
        minimizedButton.SetActive(!_isMinimized);
        maximizedButton.SetActive(_isMinimized);
    }

    private void FixTimeSlider()
    {
        if(!timeSlider)
            return;
        
        // Before the video has a length, 0/0 yields NaN, which is replaced by 0.
        // SetValueWithoutNotify keeps slider listeners from firing.
        var newValue = (float) (videoPlayer.time / videoPlayer.length);

        if (float.IsNaN(newValue))
            newValue = 0;

        timeSlider.SetValueWithoutNotify(newValue);
    }
    
    private void FixVolumeSlider()
    {
        if(volumeSlider)
            volumeSlider.SetValueWithoutNotify(audioSource.volume);
    }
}
