/*
 * Builds offline video buttons for the current module and plays the chosen clip with scrubbing,
 * play/pause and volume controls. Start hides the whole object when settings say to connect to the
 * internet or no stored module exists, and uses a fixed room ID in test mode. SetCurrentVideo
 * loads a clip behind a loading screen, and Update keeps the slider and time labels in step with
 * playback unless the slider is being dragged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using BrabeMex.Misc;
using BrabeMex.Startup;

public class CYSAVOLocalizationPlayer : MonoBehaviour
{
    [SerializeField] private GameObject loadingScreen;
    [SerializeField] private GameObject videoPlayerScreen;
    [SerializeField] private GameObject volumeButtons;
    [SerializeField] private GameObject pauseButton;
    [SerializeField] private GameObject playButton;

    [SerializeField] private TextMeshProUGUI currentTimeText;
    [SerializeField] private TextMeshProUGUI totalTimeText;

    [SerializeField] private VideoPlayer player;
    [SerializeField] private Slider scrubSlider;

    [SerializeField] private CYSAVOVideoButton templateVideoButton;

    public bool testMode;
    private bool draggingTime;

    public static CYSAVOLocalizationPlayer Instance;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        if (VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            gameObject.SetActive(false);
            return;
        }

        // Starting from a lobby or starting scene always overrides an Inspector-set test mode.
        if (VXRLJoinState.Instance && VXRLJoinState.Instance.BeganInLobbyOrStartingScene) testMode = false;
        if (testMode)
        {
            StartCoroutine(Generate("INTERNAL-DEV-ROOM"));
            return;
        }

        if (!VXRLDownloadState.Instance || VXRLDownloadState.Instance.CurrentStoredModule == null)
        {
            gameObject.SetActive(false);
            return;
        }

        StartCoroutine(Generate(VXRLDownloadState.Instance.CurrentStoredModule.ModuleID));
    }

    private IEnumerator Generate(string moduleID)
    {
        // Picks the pack whose bundle matches the module; a pack without videos hides the player.
        var videos = VXRLOfflineLabsSettings.Instance.OfflineVideoPacks.FirstOrDefault(p=>p.CorrespondingBundle == moduleID);
        if (videos.Videos == null || videos.Videos.Length == 0)
        {
            gameObject.SetActive(false);
            yield break;
        }
        
        foreach (var clip in videos.Videos)
        {
            // Clones sit beside the template, one per frame.
            Instantiate(templateVideoButton, templateVideoButton.transform.parent).Init(clip);
            yield return null;
        }
    }

    private void Update()
    {
        if (player.isPlaying && !draggingTime)
        {
            // Slider position from 0 to 1, e.g. 30 s into a 120 s clip gives 0.25.
            var v = (float)(player.time / player.length);
            scrubSlider.value = v;
            currentTimeText.text = FormatTime(player.time);
        }

        // Keeps exactly one of pause or play visible, pause while playing, toggling only when out
        // of step.
        if (pauseButton.activeSelf != player.isPlaying)
        {
            pauseButton.SetActive(!pauseButton.activeSelf);
            playButton.SetActive(!pauseButton.activeSelf);
        }
    }

    public void SetCurrentVideo(VideoClip v)
    {
        player.Stop();
        player.clip = null;
        loadingScreen.SetActive(true);
        StartCoroutine(LoadVideoAndPlay(v));
    }

    IEnumerator LoadVideoAndPlay(VideoClip video)
    {
        // If video is not null, prepare and play the video
        if (video != null)
        {
            player.clip = video;
            player.Prepare();

            // Wait until video is prepared then play the video
            yield return new WaitUntil((() => player.isPrepared));
            // If the screen was closed during preparation, the clip is left ready but not started.
            if (videoPlayerScreen.activeSelf)
                player.Play();
        }

        // Reached for a null clip too, so the loading screen always closes.
        loadingScreen.SetActive(false);

        totalTimeText.text = FormatTime(player.length);
    }

    public void ToggleVolumeButtonsMenu()
    {
        volumeButtons.SetActive(!volumeButtons.activeInHierarchy);
    }

    public void ChangeVolume(float newVolume)
    {
        // Non-Direct modes set the attached AudioSource; the last line also sets direct track 0 in
        // every mode.
        if (player.audioOutputMode == VideoAudioOutputMode.AudioSource)
        {
            var audioSource = player.GetComponent<AudioSource>();
            audioSource.volume = newVolume;
        }
        else if (player.audioOutputMode == VideoAudioOutputMode.Direct)
        {
            player.SetDirectAudioVolume(0, newVolume);
        }
        else
        {
            var audioSource = player.GetComponent<AudioSource>();
            audioSource.volume = newVolume;
        }
        player.SetDirectAudioVolume(0, newVolume);
    }

    public void StartedChangingVideoTime()
    {
        // Blocks Update from moving the slider during a drag; ChangeVideoTime clears it.
        draggingTime = true;
    }

    public void ChangeVideoTime(float value)
    {
        // Maps the slider back to seconds, e.g. 0.5 of a 90 s clip seeks to 45 s.
        var targetTime = value * player.length;
        player.time = targetTime;
        draggingTime = false;
    }

    public void PlayOrPause()
    {
        if (player.isPlaying) player.Pause();
        else player.Play();
    }

    private string FormatTime(double timeInSeconds)
    {
        // Whole minutes and seconds, two digits each, e.g. 125.7 s gives 02:05.
        var minutes = Mathf.FloorToInt((float)timeInSeconds / 60);
        var seconds = Mathf.FloorToInt((float)timeInSeconds % 60);
        return $"{minutes:00}:{seconds:00}";
    }

    public void UpdateLocation(Transform newLocation)
    {
        // Scale is copied too, so the target sets size as well as placement.
        transform.SetPositionAndRotation(newLocation.position, newLocation.rotation);
        transform.localScale = newLocation.localScale;
    }
}
