/*
 * Keeps a slider and its time labels in step with a memo's AudioSource and lets the user scrub by
 * dragging. Each frame, unless it is paused or held, the slider follows the source's time until
 * progress reaches the total set by InitializeSliderForNewMemo. At that point it pauses itself and
 * raises OnReachEndOfPlayback. Pressing the slider pauses the audio, and releasing it seeks there.
 * A new memo starts paused, so StartSliderSync must be called before the slider follows playback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Diagnostics;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VoiceMemoPlaybackSlider : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public delegate void HasReachedEndOfPlaybackDelegate();
    public HasReachedEndOfPlaybackDelegate OnReachEndOfPlayback;
    [SerializeField]
    private AudioSource memoAudioSource;
    [SerializeField]
    protected TextMeshProUGUI currentTimeText;
    [SerializeField]
    protected TextMeshProUGUI totalTimeText;
    protected Slider slider;
    protected bool isBeingInteractedWith = false;
    private bool isPaused = false;
    protected float progress;
    protected float totalAudioTime;
    
    
    protected void Awake()
    {
        slider = GetComponent<Slider>();
        slider.direction = Slider.Direction.LeftToRight;
        slider.minValue = 0;
    }

    protected void Update()
    {
        if (!isBeingInteractedWith && !isPaused)
        {
            ProgressSlider();
            UpdateTimeText();
        }
    }

    public void InitializeSliderForNewMemo(float totalAudioClipTime)
    {
        isBeingInteractedWith = false;
        isPaused = true;
        slider.maxValue = totalAudioClipTime;
        totalAudioTime = totalAudioClipTime; 
        currentTimeText.text = "0:00";

        // The total is printed as seconds after "0:", with one digit padded by a zero. For
        // example, 7 gives 0:07 and 12 gives 0:12, while a fractional 7.5 prints as 0:07.5.
        if (totalAudioClipTime >= 10)
        {
            totalTimeText.text = $"0:{totalAudioClipTime}";
        }
        else
        {
            totalTimeText.text = $"0:0{totalAudioClipTime}";
        }
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        HandlePointerDown();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        SetSliderValue(slider.value);
        HandlePointerUp();
    }
    protected void SetSliderValue(float sliderValue)
    {
        slider.Set(sliderValue, false);
    }

    protected virtual void HandlePointerDown()
    {
        isBeingInteractedWith = true;
        memoAudioSource.Pause();
    }

    protected virtual void HandlePointerUp()
    {
        isBeingInteractedWith = false;
        // Audio and progress jump to where the slider was released. Playback resumes only while
        // sync is running, so scrubbing while paused stays paused.
        memoAudioSource.time = slider.value;
        progress = slider.value;
        if (!isPaused)
        {
           memoAudioSource.Play(); 
        }
    }
    
    protected virtual void ProgressSlider()
    {
        // progress holds the audio time read on an earlier frame, so the end is acted on one frame
        // late. After that the slider stops updating until StartSliderSync is called.
        if (IsAtMaxProgress())
        {
            PauseSlider();
            OnReachEndOfPlayback?.Invoke();
        }
        else
        {
            progress = memoAudioSource.time;
            slider.Set(progress, false);
        }
    }
   
    protected virtual void UpdateTimeText()
    {
        // Once at the end, the label keeps its last value instead of showing the source's time.
        if (IsAtMaxProgress()) return;
        // Calculate minutes and seconds
        System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(memoAudioSource.time);

        // Format the time as a string in the format MM:SS
        string formattedTime = string.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);

        // Update the Text component with the formatted time
        currentTimeText.text = formattedTime;
    }

    public void PauseSlider()
    {
       isPaused = true;
    }

    public void ResetSlider()
    {
        if (!slider)
        {
            slider = GetComponent<Slider>();
        }
        
        memoAudioSource.time = 0;
        progress = 0;
        slider.Set(0, false);
    }
    
    public void StartSliderSync()
    {
        isPaused = false;
    }

    public float GetCurrentProgress()
    {
        return progress;
    }
    
    public bool IsAtMaxProgress()
    {
        if (progress >= totalAudioTime)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
