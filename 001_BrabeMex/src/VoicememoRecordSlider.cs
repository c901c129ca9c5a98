/*
 * Drives a slider and elapsed-time label while a memo records, capped at fifteen seconds.
 * StartRecording begins a per-frame sum of Time.deltaTime. At the cap it stops counting and raises
 * OnRecordingReachedEndDelegate, leaving progress set. StopRecording stores the whole seconds
 * recorded and resets the slider.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VoiceMemoRecordSlider : MonoBehaviour
{
    public delegate void OnRecordingEndedDelegate();
    public OnRecordingEndedDelegate OnRecordingReachedEndDelegate;

    [SerializeField]
    protected TextMeshProUGUI currentTimeText;
    [SerializeField]
    protected TextMeshProUGUI totalTimeText;
    
    protected Slider slider;
    private bool isRecording = false;
    protected float progress;
        
    [HideInInspector]
    public float totalClipProgressOnEnd;

    private const int maxMemoDuration = 15;
    private void Start()
    {
        slider = GetComponent<Slider>();
    }

    protected void Update()
    {
        if (isRecording)
        {
            ProgressSlider();
            UpdateTimeText();
        }
    }
    public void StartRecording()
    {
        isRecording = true;
    }

    public void StopRecording()
    {
        isRecording = false;
        // Only whole seconds are kept, so 7.8 seconds of progress gives 7. This must run before
        // progress is cleared below.
        totalClipProgressOnEnd = Mathf.FloorToInt(progress);
        progress = 0;
        slider.Set(0, false);
    }

    protected virtual void ProgressSlider()
    {
        if (progress >= maxMemoDuration)
        {
            isRecording = false;
            OnRecordingReachedEndDelegate?.Invoke();
        }
        else
        {
            progress += Time.deltaTime;
            // Unlike the playback slider, this value is a fraction of the cap: 6 seconds gives
            // 0.4.
            slider.Set(progress/maxMemoDuration, false);
        }
    }
   
    protected virtual void UpdateTimeText()
    {
        // Calculate minutes and seconds
        System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(progress);

        // Format the time as a string in the format MM:SS
        string formattedTime = string.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);

        // Update the Text component with the formatted time
        currentTimeText.text = formattedTime;
    }
}
