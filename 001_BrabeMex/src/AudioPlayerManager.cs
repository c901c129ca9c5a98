/*
 * Drives an audio node panel: opening it shows controls, hides related nodes and starts playback,
 * and closing it rewinds and stops. On the master client with NetworkPlay set, each public Handle
 * method broadcasts a telegram so every client runs the matching Internal method; otherwise it
 * runs that method locally. LazyRegister binds the telegram names to those methods and must run
 * before telegrams arrive. A shared NetworkedAudioManager tracks the open player, so opening one
 * closes another.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TelegramSystem;
using Photon.Pun;

public class AudioPlayerManager : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField] private GameObject startButton;
    [SerializeField] private GameObject audioControls;
    public GameObject playButton;
    public GameObject pauseButton;
    public GameObject volumeButton;
    public GameObject muteButton;

    public AudioSource audioSource;
    [SerializeField] private GameObject[] relatedNodes;

    [SerializeField] bool NetworkPlay = true;

    [SerializeField] private TextMeshProUGUI title;

    private bool isPlaying = false;
    NetworkedAudioManager _networkedAudioManager;
    /// <summary>
    /// Finds the scene's NetworkedAudioManager on first use, creates one on a new GameObject if
    /// none exists, and caches it.
    /// </summary>
    NetworkedAudioManager NetworkedAudioManager
    {
        get
        {
            if (_networkedAudioManager == null)
            {
                _networkedAudioManager = FindFirstObjectByType<NetworkedAudioManager>();
            }
            if (_networkedAudioManager == null)
            {
                // create a new instance of NetworkedAudioManager if it doesn't exist
                _networkedAudioManager = new GameObject("NetworkedAudioManager").AddComponent<NetworkedAudioManager>();
            }
            return _networkedAudioManager;
        }
    }

    public void LazyRegister()
    {
        // These names must match the ones sent by the Handle methods; the casts pick the delegate
        // type for handlers that take an argument.
        Telegram.Register("play", photonView, PlayAudioInternal);
        Telegram.Register("pause", photonView, PauseAudioInternal);
        Telegram.Register("open_close", photonView, (System.Action<bool>)OpenCloseInternal);
        Telegram.Register("skip", photonView, (System.Action<int>)SkipInternal);
        Telegram.Register("mute_unmute", photonView, (System.Action<bool>)MuteUnmuteInternal);
    }

    private void Start()
    {
        if (audioSource == null)
            audioSource = GetComponent<AudioSource>();
    }

    private void Update()
    {
        // Check if the audio has finished playing
        if (isPlaying && !audioSource.isPlaying)
        {
            audioSource.time = 0;
            isPlaying = false;
            audioSource.Stop();
            pauseButton.SetActive(false);
            playButton.SetActive(true);
        }
    }

    public void HandlePlayAudio()
    {
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            // The telegram goes to all clients, including this one, so the master runs
            // PlayAudioInternal through the telegram rather than calling it directly.
            photonView.SendTelegram("play", RpcTarget.All);
            return;
        }
        PlayAudioInternal();
    }

    public void PlayAudioInternal()
    {
        // Without a clip nothing happens: no UI change, no report entry and no metrics.
        if (audioSource.clip == null) return;
        isPlaying = true;
        audioSource.Play();
        pauseButton.SetActive(true);
        playButton.SetActive(false);
        // An unassigned title label gives an empty title, which leaves the lab report entry
        // without a suffix.
        string title = this.title ? this.title.text : "";
        if (LabReport.Instance)
        {
            LabReport.Instance.AddWithTimeStamp("Played Audio Node" + (!string.IsNullOrEmpty(title) ? $": {title}" : ""));
        }
        // send metrics to the internal metrics tracker
        var metricsData = new SerializableDictionary<string, object>
        {
            { "nodeTitle", title },
        };
        // The module ID is added only when a download state with a current module exists.
        if (BrabeMex.Startup.VXRLDownloadState.Instance && BrabeMex.Startup.VXRLDownloadState.Instance.CurrentModule != null)
        {
            metricsData.Add("moduleID", BrabeMex.Startup.VXRLDownloadState.Instance.CurrentModule.ModuleID);
        }
        VXRLInternalMetricsTracker.Send("play_audio_node", metricsData);
    }

    public void HandlePauseAudio()
    {
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            photonView.SendTelegram("pause", RpcTarget.All);
            return;
        }
        PauseAudioInternal();
    }

    public void PauseAudioInternal()
    {
        if (audioSource.clip == null) return;
        isPlaying = false;
        audioSource.Pause();
        pauseButton.SetActive(false);
        playButton.SetActive(true);
    }

    public void HandleCloseAudioPanel()
    {
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            photonView.SendTelegram("open_close", RpcTarget.All, false);
            return;
        }
        OpenCloseInternal(false);
    }

    public void HandleOpenAudio()
    {
        // if another audio player is currently playing, close it
        if (NetworkedAudioManager.currentlyPlayedAudioPlayer != null)
        {
            NetworkedAudioManager.currentlyPlayedAudioPlayer.HandleCloseAudioPanel();
        }
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            photonView.SendTelegram("open_close", RpcTarget.All, true);
            return;
        }
        OpenCloseInternal(true);
    }

    private void OpenCloseInternal(bool open)
    {
        audioControls.SetActive(open);
        startButton.SetActive(!open);
        ShowHideRelatedNodes(!open);
        if (open)
        {
            // Registers this player as the open one, which the next HandleOpenAudio will close.
            NetworkedAudioManager.currentlyPlayedAudioPlayer = this;
            PlayAudioInternal(); // Start playing the audio when the controls are opened
        }
        else
        {
            PauseAudioInternal(); // Pause the audio when the controls are closed
            audioSource.time = 0f; // Reset the audio time to the beginning
            audioSource.Stop(); // Stop the audio if it was playing
        }
    }

    public void HandleSkipForward(int seconds)
    {
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            photonView.SendTelegram("skip", RpcTarget.All, seconds);
            return;
        }
        SkipInternal(seconds);
    }

    public void HandleSkipBackward(int seconds)
    {
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            photonView.SendTelegram("skip", RpcTarget.All, -seconds);
            return;
        }
        SkipInternal(-seconds);
    }
    private void SkipInternal(int seconds)
    {
        if (audioSource.clip == null) return;
        // Converts seconds to samples using the clip frequency and clamps to the clip; for
        // example, at 44100 Hz, skipping 10 s from sample 100000 moves to 541000, capped at
        // samples - 1.
        audioSource.timeSamples = Mathf.Clamp(audioSource.timeSamples + seconds * audioSource.clip.frequency, 0, audioSource.clip.samples - 1);
    }

    public void HandleMuteAudio()
    {
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            photonView.SendTelegram("mute_unmute", RpcTarget.All, true);
            return;
        }
        MuteUnmuteInternal(true);
    }

    public void HandleUnmuteAudio()
    {
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            photonView.SendTelegram("mute_unmute", RpcTarget.All, false);
            return;
        }
        MuteUnmuteInternal(false);
    }

    private void MuteUnmuteInternal(bool mute)
    {
        audioSource.mute = mute;
        // The mute state decides which button is visible: the volume button when audible, the mute
        // button when muted.
        volumeButton.SetActive(!mute);
        muteButton.SetActive(mute);
    }

    private void ShowHideRelatedNodes(bool show)
    {
        // A null array or null entries are skipped.
        if (relatedNodes == null) return;
        foreach (GameObject relatedNode in relatedNodes)
        {
            if (relatedNode != null)
            {
                relatedNode.SetActive(show);
            }
        }
    }
}
