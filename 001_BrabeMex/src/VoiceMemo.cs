using System.Collections;
using System.IO;
using Recognissimo.Components;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class VoiceMemo : MonoBehaviour
{
    public Button recordButton;
    public Button stopButton;
    public Button playButton;
    
    public AudioSource audioSource;
    public SpeechRecognizer speechRecognizer;
    public MicrophoneSpeechSource speechSource;
    public TextMeshProUGUI testText;
    
   
    private AudioClip recordedClip;
    private bool isRecording = false;
    private string microphoneName; // Microphone used for recording
    private string filePath; // Path where the recorded WAV file will be saved
    private int index;
    private Coroutine unloadRoutine; // Pending unload for the clip that is currently playing

    /// <summary>
    /// Runs in Awake so the cap is already set before Start or any recording can begin.
    /// </summary>
    void Awake()
    {
        //This assures that voiceMemos never go longer than 15 seconds. 
        speechSource.DefaultMaxRecordingTime = 15;
    }
    void Start()
    {
        recordButton.onClick.AddListener(StartRecording);
        stopButton.onClick.AddListener(StopRecording);
        playButton.onClick.AddListener(PlayRecording);

        stopButton.interactable = false;
        playButton.interactable = false;

        // Use the first microphone in the system, or the default one if none is listed
        microphoneName = Microphone.devices.Length > 0 ? Microphone.devices[0] : null;
        
        // Set the file path where the recording will be saved
        filePath = Path.Combine(Application.persistentDataPath, "voiceMemo.wav");
        
        // Subscribe to the speech recognizer results
        speechRecognizer.ResultReady.AddListener(ProcessResultAndSend);
    }
    
    
    private void ProcessResultAndSend(Recognissimo.Components.Result result) {
        Debug.LogError("[Recognissimo] [Result Ready] : " + result.text);
        // Each recognizer result is appended on its own line. Earlier transcripts stay in the
        // text.
        testText.text +=  result.text + "\n";
    }

    void StartRecording()
    {
        // The flag keeps a second press from restarting the microphone and recognizer
        // mid-recording.
        if (!isRecording)
        {
            isRecording = true;
            // Start recording with max 15 seconds duration
            recordedClip = Microphone.Start(microphoneName, false, 15, 11025);
            speechRecognizer.StartProcessing();
            
            recordButton.interactable = false;
            stopButton.interactable = true;
        }
    }

    void StopRecording()
    {
        if (isRecording)
        {
            isRecording = false;
            speechRecognizer.StopProcessing();
            
            // Save the recorded clip to a WAV file
            SavWav.Save(filePath, speechSource._clip, false);

            stopButton.interactable = false;
            playButton.interactable = true;
            
            //This allows player to record more than once.
            recordButton.interactable = true;
        }
    }
    
    void PlayRecording()
    {
        Debug.LogError("Started Play Recording");
        // Play does nothing until a memo has been saved at least once.
        if (File.Exists(filePath))
        {
            Debug.LogError("Path exists Play Recording");
            // Load the WAV file and play it
            StartCoroutine(LoadAndPlayAudio());
        }
    }

    IEnumerator LoadAndPlayAudio()
    {
        string url = "file://" + filePath;
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.WAV))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError(www.error);
            }
            else
            {
                AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                audioSource.clip = clip;
                audioSource.Play();
                
                // Unload the audio clip to save memory after playback
                if (unloadRoutine != null)
                {
                    StopCoroutine(unloadRoutine);
                }
                unloadRoutine = StartCoroutine(UnloadAudioAfterPlay(clip.length));
            }
        }
    }

    IEnumerator UnloadAudioAfterPlay(float clipLength)
    {
        yield return new WaitForSeconds(clipLength);
        audioSource.clip = null; // Remove reference to the clip
        Resources.UnloadUnusedAssets(); // Clean up any unused assets in memory
    }
}
