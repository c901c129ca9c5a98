/*
 * One voice memo row in a list. Its buttons do no work themselves; they raise delegates carrying
 * this entry so an owner can delete or play it. The play button asks for playback to start, while
 * tapping the entry box raises the same delegate without starting playback. The owner sets
 * FilePath, hasRecording and totalEntryDuration, marks the row finished with CompleteEntry and
 * clears it with ResetMemo.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VoiceMemoEntry : MonoBehaviour
{ 
    public delegate void VoiceMemoDeleteDelegate(VoiceMemoEntry entry);
    public delegate void VoiceMemoPlayDelegate(VoiceMemoEntry entry, bool startPlayback);
    public VoiceMemoDeleteDelegate OnVoiceMemoDelete;
    public VoiceMemoPlayDelegate OnVoiceMemoPlay;
    private string filePath;
    public string FilePath
    {
        get => filePath;
        set => filePath = value;
    }

    public bool hasRecording { get; set; }

    public float totalEntryDuration;
    
    public TextMeshProUGUI entryText;
    public Button deleteButton;
    [SerializeField]
    private Button playButton;
    [SerializeField]
    private Button entryBoxButton;
    [SerializeField]
    private Image iconImage;
   

    private void Start()
    {
        deleteButton.onClick.AddListener(DeleteEntry);
        playButton.onClick.AddListener(PlayEntry);
        entryBoxButton.onClick.AddListener(ClickEntry);
    }

    private void DeleteEntry()
    {
        OnVoiceMemoDelete?.Invoke(this);
    }

    private void PlayEntry()
    {
        OnVoiceMemoPlay?.Invoke(this, startPlayback:true);
    }

    public void CompleteEntry()
    {
        if (!iconImage.enabled)
        {
            iconImage.enabled = true;
        }
    }

    private void ClickEntry()
    {
        OnVoiceMemoPlay?.Invoke(this , startPlayback:false);
    }

    public void ResetMemo()
    {
        iconImage.enabled = false;
        if (entryText != null)
        {
            entryText.text = "";
        }

        hasRecording = false;
        
    }
    
    //This is for debugging purposes only, it marks the entry box red.
    public void DebugSetRed()
    {
        entryBoxButton.GetComponent<Image>().color = Color.red;
    }
    
    /// <summary>
    /// Disables the Button components rather than the GameObjects, so the row stays visible but
    /// ignores clicks.
    /// </summary>
    public void SetButtonsInactive()
    {
        playButton.enabled = false;
        deleteButton.enabled = false;
        entryBoxButton.enabled = false;
    }
}
