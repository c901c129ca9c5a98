/*
 * Runs a tablet page for voice memos. Start gives each entry a wav path and hooks its play and
 * delete events, then picks the first microphone. A buffered create telegram shows the first
 * hidden slot on every client. On the creator it also opens the record footer; StartRecording
 * captures up to 15 s, and StopRecording saves the wav and sends the entry's text. Selecting an
 * entry loads its wav into playbackAudioSource, and play and pause swap the button's listener.
 * currentlySelectedMemo is the shared state that recording, playback, text updates and deletion
 * all act on.
 */
using TelegramSystem;
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Networking;

using Photon.Pun;
using Recognissimo.Components;

/// <summary>
/// Tablet page holding a fixed pool of memo entries that are shown, recorded into, played back and
/// hidden again; creating and deleting a memo and its text are sent to every client as buffered
/// telegrams.
/// </summary>
public class VoiceMemoPage : MonoBehaviourPun, ILazyTelegram, ISpawnableTabletPage
{
    /// <summary>
    /// Passed to Microphone.Start: a 15 s clip at 44100 Hz holds 661,500 samples per channel.
    /// </summary>
    private int sampleRate = 44100;

    [Header("Refs")]
    [SerializeField] private List<VoiceMemoEntry> voiceMemoEntries;
    /// <summary>
    /// Set by CreateNewMemo and HandleMemoSelected. StopRecording and
    /// ClosePlaybackFooterAndRemoveEntryFromMemory set it back to null.
    /// </summary>
    private VoiceMemoEntry currentlySelectedMemo = null;

    /// <summary>
    /// A count of visible memos, not a list index: creating 3 and deleting 1 shows "2/20".
    /// </summary>
    private int memoCurrentIndex = 0;

    [Header("UI")]
    [SerializeField] private Button createNewMemoButton;

    [SerializeField] private RectTransform contentRectTransform;

    [SerializeField] private TextMeshProUGUI totalMemoCountText;

    [SerializeField] private Sprite playSprite;
    [SerializeField] private Sprite recordSprite;
    [SerializeField] private Sprite stopSprite;

    private const int maxMemoCount = 20;


    [Header("Record Footer")]
    [SerializeField] private GameObject recordFooter;
    [SerializeField] private Button startRecordingButton;
    [SerializeField] private Button recordFooterCloseButton;
    [SerializeField] private Image speakerOnImage;
    [SerializeField] private VoiceMemoRecordSlider recordSlider;
    [SerializeField] private Image recordingRedEye;
    
    private bool isRecording = false;
    

    [Header("Playback Footer")]
    [SerializeField] private GameObject playbackFooter;
    [SerializeField] private Button startPlaybackButton;
    [SerializeField] private Button playbackFooterCloseButton;
    [SerializeField] private VoiceMemoPlaybackSlider playbackSlider;

    private Image playbackButtonIcon;

    [Header("Audio")]
    [SerializeField] private AudioSource playbackAudioSource;
    [SerializeField] private AudioSource recordingAudioSource;
    [SerializeField] private AudioClip startRecordingClip;
    [SerializeField] private AudioClip stopRecordingClip;
    [SerializeField] private AudioClip deleteMemoClip;
    
    public AudioSource audioSource;

    /// <summary>
    /// Controls whether the record footer opens and whether memo text is sent. OnEnable turns off
    /// controls for clients where it is false.
    /// </summary>
    public bool amCreator
    {
        get;
        set;
    }

    private AudioClip recordedClip;
    private string microphoneDevice;

    private void Start()
    {
        int voiceMemoEntryNumber = 0;
        foreach (var memo in voiceMemoEntries)
        {
            voiceMemoEntryNumber++;
            memo.OnVoiceMemoPlay += HandleMemoSelected;
            memo.OnVoiceMemoDelete += DeleteMemoNetworked;
            // The counter goes up before use, so the third entry gets voiceMemo_3.wav.
            memo.FilePath = System.IO.Path.Combine(Application.persistentDataPath, $"voiceMemo_{voiceMemoEntryNumber}.wav");
        }
        
        createNewMemoButton.onClick.AddListener(CreateNewMemoNetworked);
        playbackFooterCloseButton.onClick.AddListener(ClosePlaybackFooterAndRemoveEntryFromMemory);
        
        startPlaybackButton.onClick.AddListener(PlayMemo);
        playbackButtonIcon = startPlaybackButton.GetComponent<Image>();
        playbackSlider.OnReachEndOfPlayback += PauseMemo;
        
        recordFooterCloseButton.onClick.AddListener(CloseRecordFooter);
        startRecordingButton.onClick.AddListener(StartRecording);
        recordSlider.OnRecordingReachedEndDelegate += StopRecording;

        // With no device, microphoneDevice stays null and StartRecording does nothing.
        if (Microphone.devices.Length > 0)
        {
            microphoneDevice = Microphone.devices[0];
        }
        else
        {
            Debug.LogError("No microphone devices found.");
        }
    }


    private void OnEnable()
    {
        // OnEnable runs every time the page is enabled. For non-creators it switches off the
        // Button component itself, not just its interactable flag.
        if (!amCreator)
        {
            createNewMemoButton.enabled = false;

            foreach (var memoEntry in voiceMemoEntries)
            {
                memoEntry.SetButtonsInactive();
            }
        }
    }

    void ProcessResultAndSend(Result result)
    {
        Debug.LogError($"[Recognissimo] [Result Ready] : {result.text}");


        // Recognized text is appended to the selected entry only during a recording, one line per
        // result.
        if (currentlySelectedMemo && isRecording)
        {
            TextMeshProUGUI currentMemoText = currentlySelectedMemo.entryText;
            currentMemoText.text += result.text + "\n";
        }
    }
    private void CreateNewMemoNetworked()
    {
        photonView.SendTelegram("CreateNewMemo", RpcTarget.AllBuffered);

    }

    
    private void CreateNewMemo()
    {
        // The playback footer is closed first, which clears the previous selection before the new
        // slot takes its place.
        if (playbackFooter.activeInHierarchy)
        {
            ClosePlaybackFooterAndRemoveEntryFromMemory();
        }
        
        // Takes the first free slot, so memos may be removed in any order.
        VoiceMemoEntry freeEntry = voiceMemoEntries.Find(e => !e.gameObject.activeSelf);
        freeEntry.gameObject.SetActive(true);
        currentlySelectedMemo = freeEntry;
        
        memoCurrentIndex++;
        totalMemoCountText.text = $"{memoCurrentIndex}/{maxMemoCount}";
        
        if (amCreator)
        {
            recordFooter.SetActive(true);
        }

        

        // At 20 visible memos the create button locks. DeleteMemo and StopRecording unlock it
        // again once the count is below 20.
        if (memoCurrentIndex == maxMemoCount)
        {
            createNewMemoButton.interactable = false;
        }
        
        ScrollToBottomOfContentRect();
    }
    
    private void UpdateMemoTextNetworked(string memoText)
    {
        photonView.SendTelegram("UpdateMemoText", RpcTarget.AllBuffered, memoText);
    }

    
    private void UpdateMemoText(string memoText)
    {
        if (currentlySelectedMemo)
        {
            currentlySelectedMemo.entryText.text = memoText;
            
        }
    }
    
    private void ScrollToBottomOfContentRect()
    {
        float contentHeight = contentRectTransform.rect.height;
        float contentAnchorPosition = contentRectTransform.anchoredPosition.y;
        
        // Adds the content's full height to its anchored y: a height of 800 and a y of 100 give a
        // new y of 900.
        float positionSum = contentHeight + contentAnchorPosition;

        contentRectTransform.anchoredPosition = new Vector2(contentRectTransform.anchoredPosition.x, positionSum);
    }

    private void UpdateMemoCount()
    {
        totalMemoCountText.text = $"{memoCurrentIndex}/{maxMemoCount}";
    }

    /// <summary>
    /// The slot's list index is sent because entries can't be sent as telegram arguments.
    /// LazyRegister maps the index back to an entry from the same list.
    /// </summary>
    private void DeleteMemoNetworked(VoiceMemoEntry entry)
    {
        // Buffered like creating, so every client and late joiner frees the same slot.
        photonView.SendTelegram("DeleteMemo", RpcTarget.AllBuffered, voiceMemoEntries.IndexOf(entry));
    }

    private void DeleteMemo(VoiceMemoEntry entry)
    {
        // ClosePlaybackFooterAndRemoveEntryFromMemory clears currentlySelectedMemo first.
        // StopRecording then finds no selected entry, so a recording in progress is not saved.
        if (currentlySelectedMemo == entry)
        {
            ClosePlaybackFooterAndRemoveEntryFromMemory();

            if (isRecording)
            {
                StopRecording();
            }
            
            recordFooter.SetActive(false);
        }
        
        entry.ResetMemo();
        entry.gameObject.SetActive(false);
        
        memoCurrentIndex--;
        UpdateMemoCount();
        
        recordingAudioSource.PlayOneShot(deleteMemoClip);

        // Creating stays locked while another recording is still running.
        if (memoCurrentIndex < maxMemoCount && !isRecording)
        {
            createNewMemoButton.interactable = true;
        }
    }    

    private void StartRecording()
    {
        // Check if the microphone device is available
        if (microphoneDevice != null && !isRecording)
        {
            Debug.LogError("START RECORDING!");
            // Not looped, 15 seconds long, so the clip has a fixed length and capture stops at 15
            // s.
            recordedClip = Microphone.Start(microphoneDevice, false, 15, sampleRate);
            isRecording = true;

            if(currentlySelectedMemo)
            {
                currentlySelectedMemo.deleteButton.interactable = false;
            }
            
            recordingRedEye.sprite = stopSprite;
            
            // The same button now stops the recording. RemoveAllListeners only drops listeners
            // added at runtime.
            startRecordingButton.onClick.RemoveAllListeners();
            startRecordingButton.onClick.AddListener(StopRecording);
            
            recordSlider.StartRecording();
            speakerOnImage.enabled = true;
            createNewMemoButton.interactable = false;
            
            recordingAudioSource.PlayOneShot(startRecordingClip);
        }
    }

    private void StopRecording()
    {
        if (isRecording)
        {
            recordSlider.StopRecording();
            speakerOnImage.enabled = false;
            isRecording = false;
            Microphone.End(microphoneDevice);

            if (currentlySelectedMemo)
            {
                currentlySelectedMemo.deleteButton.interactable = true;
                currentlySelectedMemo.hasRecording = true; 
            
                if (recordedClip != null)
                {
                    const bool stream = false;
                    // Writes the wav to the entry's FilePath, where LoadAudioFromStorageIntoMemory
                    // later reads it.
                    SavWav.Save(currentlySelectedMemo.FilePath, recordedClip, stream);
                    currentlySelectedMemo.CompleteEntry();
                }
                else
                {
                    Debug.LogError("CLIP WAS NULL!");
                }

                // Microphone.Start allocates the full 15 s clip, so the length actually recorded
                // comes from the slider's progress.
                currentlySelectedMemo.totalEntryDuration = recordSlider.totalClipProgressOnEnd;

                if (amCreator)
                {
                    // Only the creator sends the text. Receivers write it into their own
                    // currentlySelectedMemo, which on other clients is the slot their last
                    // CreateNewMemo picked.
                    UpdateMemoTextNetworked(currentlySelectedMemo.entryText.text);
                }
            }

            recordingRedEye.sprite = recordSprite;
            recordFooter.SetActive(false);
            currentlySelectedMemo = null;
            
            startRecordingButton.onClick.RemoveAllListeners();
            startRecordingButton.onClick.AddListener(StartRecording);
            
            // With 20 memos visible, the button stays non-interactable.
            createNewMemoButton.interactable = memoCurrentIndex < maxMemoCount;
            
            recordingAudioSource.PlayOneShot(stopRecordingClip);
        }
        else
        {
            // Without a recording in progress, this path only hides the footer, as when
            // CloseRecordFooter or OnPageClose is called.
            recordFooter.SetActive(false);
        }
    }

    private void PlayMemo()
    {
        if (currentlySelectedMemo && currentlySelectedMemo.hasRecording)
        {
            // A slider left at its end by PauseMemo is rewound so the replay starts from the
            // beginning.
            if (playbackSlider.IsAtMaxProgress())
            {
                playbackSlider.ResetSlider();
            }
            
            playbackAudioSource.Play();
            playbackButtonIcon.sprite = stopSprite;
            
            startPlaybackButton.onClick.RemoveAllListeners();
            startPlaybackButton.onClick.AddListener(PauseMemo);
            
            playbackSlider.StartSliderSync();
        }
        else
        {
            Debug.LogError("Tried to play memo with no memo selected!");   
        }
    }

    /// <summary>
    /// Also runs when the playback slider reaches its end, which restores the play icon and leaves
    /// the slider at its maximum.
    /// </summary>
    private void PauseMemo()
    {
        playbackAudioSource.Pause();
        playbackSlider.PauseSlider();
        playbackButtonIcon.sprite = playSprite;
        startPlaybackButton.onClick.RemoveAllListeners();
        startPlaybackButton.onClick.AddListener(PlayMemo);
        
    }
    
    /// <summary>
    /// Unlike PauseMemo, this rewinds the slider. It is used when the playback footer closes.
    /// </summary>
    private void StopMemo()
    {
        playbackAudioSource.Stop();
        playbackSlider.ResetSlider();
        playbackSlider.PauseSlider();
        playbackButtonIcon.sprite = playSprite;
        startPlaybackButton.onClick.RemoveAllListeners();
        startPlaybackButton.onClick.AddListener(PlayMemo);
    }


    private void ClosePlaybackFooterAndRemoveEntryFromMemory()
    {
        if (currentlySelectedMemo != null)
        {
            StopMemo();
            UnloadMemoAudioFromMemory();
            currentlySelectedMemo = null;
        }

        playbackFooter.SetActive(false);
    }
    
    private void CloseRecordFooter()
    {
        StopRecording();
    }

    private void HandleMemoSelected(VoiceMemoEntry selectedEntry, bool startPlayback)
    {
        // Selecting the entry that is already selected does nothing, even when startPlayback is
        // true.
        if (currentlySelectedMemo != selectedEntry)
        {
            if (isRecording)
            {
                StopRecording();
            }
            
            if (currentlySelectedMemo != null)
            {
                UnloadMemoAudioFromMemory();
            }
            
            currentlySelectedMemo = selectedEntry;

            recordFooter.SetActive(false);
            playbackFooter.SetActive(true);
            // The play button stays disabled until the load succeeds. For entries without a
            // recording, it stays disabled.
            startPlaybackButton.interactable = false;
            
            if (currentlySelectedMemo.hasRecording)
            {
                StartCoroutine(LoadAudioFromStorageIntoMemory(startPlayback));
            }
        
        }
    }

    private void UnloadMemoAudioFromMemory()
    {
        if (playbackAudioSource.clip)
        {
            // Clips are Unity objects, so the loaded clip is freed with Destroy rather than left
            // for garbage collection.
            Destroy(playbackAudioSource.clip);
            playbackAudioSource.clip = null;
        }
    }
    
    private IEnumerator LoadAudioFromStorageIntoMemory(bool startPlaybackImmediate)
    {
        string urlPath = "file://" + currentlySelectedMemo.FilePath;
        
        
        using (var www = UnityWebRequestMultimedia.GetAudioClip(urlPath, AudioType.WAV))
        {
            yield return www.SendWebRequest();
            // On error nothing else changes, so the play button stays disabled.
            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError(www.error);
            }
            else
            {
                playbackAudioSource.clip = DownloadHandlerAudioClip.GetContent(www);
                // The slider's length is the duration stored by StopRecording, not the loaded
                // clip's length.
                playbackSlider.InitializeSliderForNewMemo(currentlySelectedMemo.totalEntryDuration);
                startPlaybackButton.interactable = true;
                if (startPlaybackImmediate)
                {
                    PlayMemo();
                }
            }
        }
    }


    public void InitializeOnSpawn()
    {
        
    }

    public void LazyRegister()
    {
        Telegram.Register("CreateNewMemo", photonView, new System.Action(CreateNewMemo));
        Telegram.Register("UpdateMemoText", photonView, new System.Action<string>(UpdateMemoText));
        // Every client holds the entries in the same list order, so the index resolves to the same
        // slot everywhere.
        Telegram.Register("DeleteMemo", photonView, new System.Action<int>(index => DeleteMemo(voiceMemoEntries[index])));
    }

    /// <summary>
    /// Stops the recording before closing playback. Unlike in DeleteMemo, the selected entry is
    /// still set, so the recording is saved.
    /// </summary>
    public void OnPageClose() // when tablet is closed
    {
        StopRecording();
        ClosePlaybackFooterAndRemoveEntryFromMemory();
    }

    public void OnPageOpen()
    {
       
    }
}
