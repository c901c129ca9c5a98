using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BRATAREL;

/// <summary>
/// Grows a UI bar with microphone volume while the local user is in the set conversation, and turns
/// it gray otherwise.
/// </summary>
public class MicVolumeVisualizer : MonoBehaviour {
    [SerializeField] private RectTransform volumeBar;  // The UI bar whose top expands
    private LabsMicrophoneHandler microphoneHandler;
    private VoiceRecordingManagerBase vrm;
    [SerializeField] private Gradient gradient;
    [SerializeField] private float maxHeight = 200f;   // The max height of the bar
    [SerializeField] private float smoothSpeed = 5f;   // The smoothing speed
    [SerializeField] private Image volumeBarImage;
    [SerializeField] private float volumeMultiplier = 1f;
    [SerializeField] private AIConversationManager conversationManager;
    private Color grayColor = new Color(0.5f, 0.5f, 0.5f, 0.5f); // Gray color with alpha
    private float currentVolume;
    
    public UnityEvent onBeginListening;
    public UnityEvent onEndListening;

    public UnityEvent<float> onVolumeChanged;
    /// <summary>
    /// Sets the current volume value directly (useful for external updates)
    /// </summary>
    public void SetVolume(float volume) {
        // Clamped to 0..1; Update overwrites this every frame while in a conversation.
        currentVolume = Mathf.Clamp01(volume);
    }
    private void Awake()
    {
        // Overrides any Image assigned in the inspector with the one on the volume bar.
        volumeBarImage = volumeBar.GetComponent<Image>();
    }
    private void Start()
    {
        microphoneHandler = FindFirstObjectByType<LabsMicrophoneHandler>();

        vrm = VoiceRecordingManagerBase.Instance;
        if(vrm){
            vrm.OnRecordingStarted += RecordStart;
            vrm.OnRecordingReady += RecordStop;
        }

        if(conversationManager){
            conversationManager.OnUserAdded += EnteredConversation;
            conversationManager.OnUserRemoved += ExitedConversation;
        }
    }
    private bool madeGray;
    /// <summary>
    /// Lets an end event fire only after a begin event fired for this conversation, so begin and
    /// end stay paired.
    /// </summary>
    private bool beganThis;
    private bool isCurrentConversation;
    void EnteredConversation(User user){
        if (user == User.LocalUser){
            isCurrentConversation = true;
        }
    }
    void ExitedConversation(User user){
        if (user == User.LocalUser){
            isCurrentConversation = false;
        }
    }

	void RecordStart()
	{
		CallUnityEvents(true);
	}
	void RecordStop(AudioClip clip)
	{
		CallUnityEvents(false);
	}
	void CallUnityEvents(bool began)
	{
		if(began)
		{
			// Recordings that start outside the conversation raise no begin event, and so no end
			// event either.
			if(isCurrentConversation)
			{
				onBeginListening?.Invoke();
				beganThis = true;
			}
		}
		else
		{
			if(beganThis)
			{
				onEndListening?.Invoke();
				beganThis = false;
			}

		}
	}
    void OnDestroy(){
        if(vrm){
            vrm.OnRecordingStarted -= RecordStart;
            vrm.OnRecordingReady -= RecordStop;
        }

        if(conversationManager){
            conversationManager.OnUserAdded -= EnteredConversation;
            conversationManager.OnUserRemoved -= ExitedConversation;
        }
    }
    private void Update()
    {
        // check if we have a conversation, if not, set to gray
        if(microphoneHandler == null) return;
        

        if(!isCurrentConversation)
        {
            // The reset runs once per stretch outside the conversation, not every frame.
            if(!madeGray)
            {
                madeGray = true;
                volumeBarImage.color = grayColor;
                Vector2 sz = volumeBar.sizeDelta;
                sz.y = 0f;
                volumeBar.sizeDelta = sz;
                onVolumeChanged?.Invoke(0f);
            }

            return;
        }
        madeGray = false;

        // Get the current volume from the LabsMicrophoneHandler
        currentVolume = microphoneHandler.GetCurrentVolume();

        // Scale the volume to the bar's max height
        float targetHeight = currentVolume * maxHeight * volumeMultiplier;

        // Smoothly move the volume bar's height
        Vector2 newSizeDelta = volumeBar.sizeDelta;
        // Example: with smoothSpeed 5 at 60 fps, about 8% of the gap closes each frame.
        newSizeDelta.y = Mathf.Lerp(newSizeDelta.y, targetHeight, Time.deltaTime * smoothSpeed);

        // Apply the new height
        volumeBar.sizeDelta = newSizeDelta;

        // Determine the color based on the loudness
        if(!vrm || !vrm.AllowProcessing())
            volumeBarImage.color = grayColor; // disable when microphone is not allowed to process
        else if (!vrm.IsRecording) 
            volumeBarImage.color = Color.red;
        else
            volumeBarImage.color = gradient.Evaluate(currentVolume);

        // Invoke event
        onVolumeChanged?.Invoke(currentVolume);
    }
}
