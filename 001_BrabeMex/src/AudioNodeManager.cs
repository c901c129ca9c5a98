/*
 * Drives one audio node's panel: playback, pause, seeking, muting, open/close and the time
 * display, all on its own AudioSource. Each public Handle method is a UI entry point; on the
 * master client with NetworkPlay set, it sends a telegram carrying NodeID through
 * GlobalAudioNodeManager to all clients. Each client then finds this node again through
 * AudioNodeRegistry and runs the matching Internal method. Otherwise the Internal method runs
 * locally. Update polls the source every frame to catch a clip ending and to refresh the slider
 * and time text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using ExitGames.Client.Photon;
using TelegramSystem;
using NaughtyAttributes;
using BrabeMex.Core;
using BrabeMex.Startup;

public class AudioNodeManager : MonoBehaviour
{
    [SerializeField] private GameObject startButton;
    [SerializeField] private GameObject audioControls;
    [SerializeField] private GameObject playButton;
    [SerializeField] private GameObject pauseButton;
    [SerializeField] private GameObject volumeButton;
    [SerializeField] private GameObject muteButton;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private GameObject[] relatedNodes;
    [SerializeField] private GameObject[] objectsToShow;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI currentTimeText;
    [SerializeField] private TextMeshProUGUI totalTimeText;
    [SerializeField] private Slider timeSlider;
    /// <summary>
    /// When false, every Handle method acts only on this client, even on the master.
    /// </summary>
    [SerializeField] private bool NetworkPlay = true;

    [ShowNativeProperty]
    public int NodeID { get; internal set; }

    /// <summary>
    /// Tracks that playback was started here; unlike audioSource.isPlaying it stays true after the
    /// clip runs out, which is how Update detects the end.
    /// </summary>
    private bool isPlaying;
    /// <summary>
    /// Set by a skip so Update refreshes the slider and text once even while paused.
    /// </summary>
    private bool _changedTime;

    void Awake()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
        // Without a clip the slider range collapses to zero and the total time stays "0"; the
        // Internal methods return early or clamp against this.
        timeSlider.minValue = 0f;
        if (!audioSource || !audioSource.clip)
        {
            timeSlider.maxValue = 0;
            totalTimeText.text = "0";
            return;
        }
        timeSlider.maxValue = audioSource.clip.length;
        System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(audioSource.clip.length);
        // Example: a clip of 125.7 s gives Minutes 2 and Seconds 5, shown as "02:05".
        totalTimeText.text = string.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);
    }

    private void Start()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
    }

    void Update()
    {
        // Reached when the clip has finished on its own, because pausing clears isPlaying first;
        // the node rewinds to the start and shows the play button again.
        if (isPlaying && !audioSource.isPlaying)
        {
            audioSource.time = 0f;
            isPlaying = false;
            audioSource.Stop();
            pauseButton.SetActive(false);
            playButton.SetActive(true);
        }

        if (isPlaying || _changedTime)
        {
            // Runs every frame during playback, but only once after a skip while paused, because
            // the flag is cleared here.
            timeSlider.Set(audioSource.time);
            System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(audioSource.time);
            currentTimeText.text = string.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);
            _changedTime = false;
        }
    }

    public void HandlePlayAudio()
    {
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            // RpcTarget.All includes the sender, so the master also runs PlayAudioInternal through
            // the telegram and must not call it again here.
            GlobalAudioNodeManager.SendTelegram("play", RpcTarget.All, NodeID);
            return;
        }
        PlayAudioInternal();
    }

    public void PlayAudioInternal()
    {
        // A missing clip leaves the buttons, isPlaying and the reports untouched.
        if (audioSource.clip == null)
        {
            return;
        }
        isPlaying = true;
        audioSource.Play();
        pauseButton.SetActive(true);
        playButton.SetActive(false);

        // The title text labels both the lab report entry and the metrics event; with no title the
        // report reads just "Played Audio Node".
        string nodeName = title ? title.text : "";
        if (LabReport.Instance)
        {
            string labReportString = "Played Audio Node";
            if (!string.IsNullOrEmpty(nodeName))
            {
                labReportString += ": " + nodeName;
            }
            LabReport.Instance.AddWithTimeStamp(labReportString);
        }

        var data = new SerializableDictionary<string, object>
        {
            { "nodeTitle", nodeName }
        };
        // The module ID is added only when a current module is known.
        if (VXRLDownloadState.Instance != null && VXRLDownloadState.Instance.CurrentModule != null)
        {   data.Add("moduleID", VXRLDownloadState.Instance.CurrentModule.ModuleID);
        }

        VXRLInternalMetricsTracker.Send("play_audio_node", data);
    }

    public void HandlePauseAudio()
    {
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            GlobalAudioNodeManager.SendTelegram("pause", RpcTarget.All, NodeID);
            return;
        }
        PauseAudioInternal();
    }

    public void PauseAudioInternal()
    {
        if (audioSource.clip == null)
        {
            return;
        }
        isPlaying = false;
        audioSource.Pause();
        pauseButton.SetActive(false);
        playButton.SetActive(true);
    }

    public void HandleCloseAudioPanel()
    {
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            GlobalAudioNodeManager.SendTelegram("open_close", RpcTarget.All, NodeID, false);
            return;
        }
        OpenCloseInternal(false);
    }

    public void HandleOpenAudio()
    {
        // The previously opened node is closed first, and on the master that close goes out as its
        // own telegram before the open telegram.
        GlobalAudioNodeManager.StopCurrentAudio();
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            GlobalAudioNodeManager.SendTelegram("open_close", RpcTarget.All, NodeID, true);
            return;
        }
        OpenCloseInternal(true);
    }

    public void OpenCloseInternal(bool open)
    {
        audioControls.SetActive(open);
        startButton.SetActive(!open);
        // Related nodes are hidden while this panel is open, and objectsToShow get the opposite
        // state.
        ShowHideRelatedNodes(!open);
        if (open)
        {
            // Recorded so the next HandleOpenAudio on any node can close this one.
            GlobalAudioNodeManager.SetCurrentAudioNode(NodeID);
            PlayAudioInternal();
        }
        else
        {
            PauseAudioInternal();
            // Closing rewinds to zero after the pause, so reopening starts the clip from the
            // beginning.
            audioSource.time = 0f;
            audioSource.Stop();
        }
    }

    public void HandleSkipForward(int seconds)
    {
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            GlobalAudioNodeManager.SendTelegram("skip", RpcTarget.All, NodeID, seconds);
            return;
        }
        SkipInternal(seconds);
    }

    public void HandleSkipBackward(int seconds)
    {
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            // Backward skips reuse the "skip" telegram with a negated count.
            GlobalAudioNodeManager.SendTelegram("skip", RpcTarget.All, NodeID, -seconds);
            return;
        }
        SkipInternal(-seconds);
    }

    public void SkipInternal(int seconds)
    {
        // Example: at 8 s, skipping back 10 gives -2, clamped to 0; skipping forward past the end
        // stops at the clip length.
        audioSource.time = Mathf.Clamp(audioSource.time + seconds, 0f, audioSource.clip.length);
        _changedTime = true;
    }

    public void HandleTimeChanged(float value)
    {
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            GlobalAudioNodeManager.SendTelegram("time_change", RpcTarget.All, NodeID, value);
            return;
        }
        TimeChangeInternal(value);
    }

    public void TimeChangeInternal(float value)
    {
        audioSource.time = Mathf.Clamp(value, 0f, audioSource.clip.length);
        // Moving the slider always resumes playback from the new position, even if the node was
        // paused.
        PlayAudioInternal();
    }

    public void HandleMuteAudio()
    {
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            GlobalAudioNodeManager.SendTelegram("mute_unmute", RpcTarget.All, NodeID, true);
            return;
        }
        MuteUnmuteInternal(true);
    }

    public void HandleUnmuteAudio()
    {
        if (PhotonNetwork.IsMasterClient && NetworkPlay)
        {
            GlobalAudioNodeManager.SendTelegram("mute_unmute", RpcTarget.All, NodeID, false);
            return;
        }
        MuteUnmuteInternal(false);
    }

    public void MuteUnmuteInternal(bool mute)
    {
        audioSource.mute = mute;
        // Only one of the two buttons is visible: the volume button while sound is on, the mute
        // button while muted.
        volumeButton.SetActive(!mute);
        muteButton.SetActive(mute);
    }

    private void ShowHideRelatedNodes(bool show)
    {
        // Null arrays and null entries are skipped.
        if (relatedNodes != null)
        {
            foreach (GameObject relatedNode in relatedNodes)
            {
                if (relatedNode != null)
                {
                    relatedNode.SetActive(show);
                }
            }
        }
        if (objectsToShow != null)
        {
            foreach (GameObject obj in objectsToShow)
            {
                if (obj != null)
                {
                    obj.SetActive(!show);
                }
            }
        }
    }
}
