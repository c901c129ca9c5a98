using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;
using UnityEngine.Networking;
using UMA;
using System;
using Recognissimo.Components;


/// <summary>
/// Drives the voice memo page: entries are used as slots, each new memo taking the first free one,
/// each saved to its own wav file under persistent data.
/// </summary>
public class HVVoiceMemosLogic : MonoBehaviour
{
    public bool amCreator
    {
        get
        {
            return homeVisitTablet.AmCreator;
        }
    }

    #region Refs

    [Header("Refs")]
    [SerializeField] private List<VoiceMemoEntry> voiceMemoEntries;
    [SerializeField] private HomeVisitTablet homeVisitTablet;
    private VoiceMemoEntry currentlySelectedMemo;

    /// <summary>
    /// Count of shown memos; always between 0 and maxMemoCount.
    /// </summary>
    private int memoCurrentIndex;


    #endregion

    #region UI

    [Header("UI")]
    [SerializeField] private Button createNewMemoButton;
    [SerializeField] private RectTransform contentRectTransform;
    [SerializeField] private TextMeshProUGUI totalMemoCountText;
    [SerializeField] private Sprite playSprite, recordSprite, stopSprite;
    
    private const int maxMemoCount = 20;

    #endregion

    #region Record Footer

    [Header("Record Footer")]
    [SerializeField] private GameObject recordFooter;
    [SerializeField] private Button startRecordingButton;
    [SerializeField] private Button recordFooterCloseButton;
    [SerializeField] private Image speakerOnImage;
    [SerializeField] private VoiceMemoRecordSlider recordSlider;
    [SerializeField] private Image recordingRedEye;
    private bool isRecording;

    #endregion

    #region Playback Footer

    [Header("Playback Footer")]
    [SerializeField] private GameObject playbackFooter;
    [SerializeField] private Button startPlaybackButton;
    [SerializeField] private Button playbackFooterCloseButton;

    [SerializeField] private VoiceMemoPlaybackSlider playbackSlider;

    private Image playbackButtonIcon;

    #endregion

    #region Audio

    [Header("Audio")]
    [SerializeField] private AudioSource playbackAudioSource;
    [SerializeField] private AudioSource recordingAudioSource;
    [SerializeField] private AudioClip startRecordingClip;
    [SerializeField] private AudioClip stopRecordingClip;
    [SerializeField] private AudioClip deleteMemoClip;

    public AudioSource audioSource;
    #endregion


    void Start()
    {
        //initialize the entries and append necessary listeners
        int memoIndex = 0;
        foreach (var entry in voiceMemoEntries)
        {
            memoIndex++;
            entry.OnVoiceMemoPlay += HandleMemoSelected;
            entry.OnVoiceMemoDelete += DeleteMemo;
            // Slot numbers start at 1, so the first entry writes voiceMemo_1.wav and the twentieth
            // voiceMemo_20.wav.
            entry.FilePath =  Path.Combine(Application.persistentDataPath, $"voiceMemo_{memoIndex}.wav");
        }

        createNewMemoButton.onClick.AddListener(CreateNewMemo);

        //initialize playback footer custom glassehead logic
        playbackFooterCloseButton.onClick.AddListener(ClosePlaybackFooterAndRemoveEntryFromMemory);
        startPlaybackButton.onClick.AddListener(PlayMemo);

        playbackButtonIcon = startPlaybackButton.GetComponent<Image>();
        // When playback reaches the end, the button goes back to Play; PlayMemo then rewinds
        // because the slider is at max.
        playbackSlider.OnReachEndOfPlayback += PauseMemo;


        //initialize record footer listeners, custom logic and whatnot
        recordFooterCloseButton.onClick.AddListener(CloseRecordFooter);
        startRecordingButton.onClick.AddListener(StartRecording);
        // The slider can end a recording by itself when its time runs out, taking the same path as
        // a manual stop.
        recordSlider.OnRecordingReachedEndDelegate += StopRecording;

        //check to make sure there's a microphone obviously
        if (Microphone.devices.Length > 0)
        {
            // Only the first device is used; with none, microphoneDevice stays null and
            // StartRecording does nothing.
            microphoneDevice = Microphone.devices[0];
        }
        else
        {
            Debug.LogError("No microphone devices found.");
        }
    }

    /// <summary>
    /// Recognized text is added only while recording into a selected memo, one result per line.
    /// </summary>
    void ProcessResultAndSend(Result result)
    {
        Debug.LogError("[Recognissimo] [Result Ready] : " + result.text);

        //while we're actively recording, append lines of text obviously
        if (currentlySelectedMemo && isRecording )
        {
            currentlySelectedMemo.entryText.text = currentlySelectedMemo.entryText.text + result.text + "\n";
        }
    }
    
    private void CreateNewMemo()
    {
        //if the footer is already moving, close it down first then make a new entry
        if(playbackFooter.activeInHierarchy)
        {
            ClosePlaybackFooterAndRemoveEntryFromMemory();
        }

        //fetch the entry and showcase it, append currently selected entry so we can save its properties while recording
        VoiceMemoEntry freeEntry = voiceMemoEntries.Find(e => !e.gameObject.activeSelf);
        freeEntry.gameObject.SetActive(true);
        // Takes the first free slot, so memos may be removed in any order.
        currentlySelectedMemo = freeEntry;

        //increment all necessary info
        memoCurrentIndex++;
        totalMemoCountText.text = $"{memoCurrentIndex}/{maxMemoCount}";

        //we DO NOT want to open the record footer if we're spawning in late and got the new page event
        if (amCreator)            
        {
            recordFooter.SetActive(true);
        }
                
        //finally if we hit our max of 20 memo's, lock the button so no more can be made
        if (memoCurrentIndex == maxMemoCount)
        {
            createNewMemoButton.interactable = false;
        }


        ScrollToBottomOfContentRect();
    }

    private void UpdateMemoText(string memoText)
    {
        if (currentlySelectedMemo)
        {
            currentlySelectedMemo.entryText.text = memoText;
        }
    }


    void ScrollToBottomOfContentRect()
    {

        // Get the height of the content RectTransform and the current scroll position
        float contentHeight = contentRectTransform.rect.height;
        float currentScrollPosition = contentRectTransform.anchoredPosition.y;

        // Calculate the target scroll position to the bottom
        float targetScrollPosition = contentHeight + currentScrollPosition;

        // Apply the target scroll position
        contentRectTransform.anchoredPosition = new Vector2(contentRectTransform.anchoredPosition.x, targetScrollPosition);


    }

    private void UpdateMemoCount()
    {
        //update TMP UI count
        totalMemoCountText.text = $"{memoCurrentIndex}/{maxMemoCount}";
    }

    private void DeleteMemo(VoiceMemoEntry entry)
    {
        //close playback footer if it's currently active and has a selected memo
        if (currentlySelectedMemo == entry)
        {
            ClosePlaybackFooterAndRemoveEntryFromMemory();

            //also close the record footer if it's active due to update event funky bunkiness
            if(isRecording)
            {
                StopRecording();
            }

            recordFooter.SetActive(false);
        }

        //finally reset and close the memo fully - unload media from memory, deactive, etc
        entry.ResetMemo();
        entry.gameObject.SetActive(false);

        //decrement all necessary things
        memoCurrentIndex--;
        UpdateMemoCount();
        recordingAudioSource.PlayOneShot(deleteMemoClip);

        //finally, if we had hit max memo count and were disabled, activate the button again
        if(memoCurrentIndex < maxMemoCount && !isRecording)
        {
            createNewMemoButton.interactable = true;
        }
    }

    #region Recording

    private int sampleRate = 44100;
    private AudioClip recordedClip;
    private string microphoneDevice;

    /// <summary>
    /// Records into a fixed 15 second clip at 44100 Hz, not looped; only one recording at a time.
    /// </summary>
    private void StartRecording()
    {
        if (microphoneDevice != null && !isRecording)
        {
            // Start recording from the microphone
            recordedClip = Microphone.Start(microphoneDevice, false, 15  , sampleRate);
            isRecording = true;

            //while recording we cannot delete memo for abvious reasons
            if (currentlySelectedMemo)
            {
                currentlySelectedMemo.deleteButton.interactable = false;
            }


            //setup recording icons and UI and start logic
            recordingRedEye.sprite = stopSprite;
            // The record button switches between start and stop by swapping its only listener.
            startRecordingButton.onClick.RemoveAllListeners();
            startRecordingButton.onClick.AddListener(StopRecording);
            recordSlider.StartRecording();


            //enable the speaker icon while recording
            speakerOnImage.enabled = true;

            //memo creation also alters the displayed time for mic progress in logic
            createNewMemoButton.interactable = false;
            recordingAudioSource.PlayOneShot(startRecordingClip);
        }
    }

    private void StopRecording()
    {
        if (isRecording)
        {
            recordSlider.StopRecording();

            //close the speaker icon
            speakerOnImage.enabled = false;

            isRecording = false;
            // Sample frames written so far, used to cut the unused tail of the 15 second buffer.
            // For example, 3 seconds at 44100 Hz mono gives 132300 samples kept.
            int position = Microphone.GetPosition(microphoneDevice);
            if (position > 0 && recordedClip != null)
            {
                float[] samples = new float[recordedClip.samples * recordedClip.channels];
                recordedClip.GetData(samples, 0);

                // The buffer holds channels interleaved, so the kept length is frames times
                // channels.
                float[] trimmedSamples = new float[position * recordedClip.channels];
                Array.Copy(samples, trimmedSamples, trimmedSamples.Length);

                AudioClip trimmedClip = AudioClip.Create("TrimmedClip", position, recordedClip.channels, recordedClip.frequency, false);
                trimmedClip.SetData(trimmedSamples, 0);
                Debug.LogError("set recorded clip");
                recordedClip = trimmedClip;
            }
            else
            {
                Debug.LogWarning("Microphone position was 0, not trimming.");
            }
            
            // The position must be read before ending the microphone.
            Microphone.End(microphoneDevice);
            
            if (currentlySelectedMemo)
            {
                currentlySelectedMemo.deleteButton.interactable = true;
                // Set even when no clip exists, so playback may then try to load a file that was
                // never written.
                currentlySelectedMemo.hasRecording = true;
                if (recordedClip != null)
                {
                    SavWav.Save(currentlySelectedMemo.FilePath, recordedClip, false);
                    currentlySelectedMemo.CompleteEntry();

                }
                else
                {
                    Debug.LogError("CLIP WAS NULL!");
                }


                currentlySelectedMemo.totalEntryDuration = recordSlider.totalClipProgressOnEnd;
            }

            //finally restor the UI and fold in the footer
            recordingRedEye.sprite = recordSprite;
            recordFooter.SetActive(false);
            // Clearing the selection lets the next tap on this memo load it from disk fresh.
            currentlySelectedMemo = null;

            startRecordingButton.onClick.RemoveAllListeners();
            startRecordingButton.onClick.AddListener(StartRecording);

            //memo deletion funkiness is no longer an issue so lets re-enable the button
            createNewMemoButton.interactable = memoCurrentIndex < maxMemoCount;
            recordingAudioSource.PlayOneShot(stopRecordingClip);
        }
        else
        {
            // Closing with no recording active only hides the footer.
            recordFooter.SetActive(false);
        }
    }

    #endregion


    #region Playback

    private void PlayMemo()
    {
        if (currentlySelectedMemo && currentlySelectedMemo.hasRecording)
        {
            //if max progress, reset to 0 to replay the entire thing, otherwise just continue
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

    private void PauseMemo()
    {
        playbackAudioSource.Pause();
        playbackSlider.PauseSlider();
        playbackButtonIcon.sprite = playSprite;

        startPlaybackButton.onClick.RemoveAllListeners();
        startPlaybackButton.onClick.AddListener(PlayMemo);

    }
    
    private void StopMemo()
    {
        //we need to stop playback, reset the slider back to 0, and pause the slider in general
        playbackAudioSource.Stop();
        playbackSlider.ResetSlider();
        playbackSlider.PauseSlider();        
        playbackButtonIcon.sprite = playSprite;

        startPlaybackButton.onClick.RemoveAllListeners();
        startPlaybackButton.onClick.AddListener(PlayMemo);

    }

    /// <summary>
    /// Safe to call with nothing selected; then it only hides the footer.
    /// </summary>
    private void ClosePlaybackFooterAndRemoveEntryFromMemory()
    {
        //stop the audio, unload the clip, clear our memo reference
        if (currentlySelectedMemo != null)
        {
            StopMemo();
            UnloadMemoAudioFromMemory();
            currentlySelectedMemo = null;
        }

        playbackFooter.SetActive(false);
    }

    #endregion

    private void CloseRecordFooter()
    {
        StopRecording();
    }

    private void HandleMemoSelected(VoiceMemoEntry selectedEntry, bool startPlayback)
    {
        //only load responses and log them if we haven't already picked this memo
        if (currentlySelectedMemo != selectedEntry)
        {
            if (isRecording)
            {
                StopRecording();
            }

            //if we have a memo selected currently, unload it first before moving on
            if(currentlySelectedMemo != null)
            {
                UnloadMemoAudioFromMemory();
            }


            //store the current memo
            currentlySelectedMemo = selectedEntry;

            //hide the record footer and show the playback one
            recordFooter.SetActive(false);
            playbackFooter.SetActive(true);

            //pre-lock the play button while the audio file loads into memory from android
            startPlaybackButton.interactable = false;

            //load the audio file
            if (currentlySelectedMemo.hasRecording)
            {
                StartCoroutine(LoadAudioFromStorageIntoMemory(startPlayback));
            }
        }
    }

    #region Helpers

    /// <summary>
    /// Destroys the loaded clip so the memos do not stay in memory one after another.
    /// </summary>
    private void UnloadMemoAudioFromMemory()
    {
        if (playbackAudioSource.clip)
        {
            Destroy(playbackAudioSource.clip);
            playbackAudioSource.clip = null;
        }
    }

    private IEnumerator LoadAudioFromStorageIntoMemory(bool startPlaybackImmediate)
    {
        // Reads the saved wav back through a file URI instead of reusing the recorded clip.
        string uri = "file://" + currentlySelectedMemo.FilePath;
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.WAV))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError(www.error);
            }
            else
            {
                playbackAudioSource.clip = DownloadHandlerAudioClip.GetContent(www);
                // The slider length comes from the stored recording time, not from the loaded
                // clip.
                playbackSlider.InitializeSliderForNewMemo(currentlySelectedMemo.totalEntryDuration);
                startPlaybackButton.interactable = true;

                if(startPlaybackImmediate)
                {
                    PlayMemo();
                }
            }
        }
    }

    #endregion

    #region Interface Functions

    public void InitializeOnSpawn()
    {
    }

    /// <summary>
    /// Stops any recording first, so a half-made memo is saved before the footer closes.
    /// </summary>
    public void OnPageClose()
    {
        //stop recording
        StopRecording();

        //close playback footer and remove data for the selected memo
        ClosePlaybackFooterAndRemoveEntryFromMemory();
    }

    public void OnPageOpen()
    {   
    }

    #endregion

}
