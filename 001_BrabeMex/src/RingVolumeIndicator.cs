/*
 * Scales and tints a UI ring to follow microphone loudness while recording. Start and stop events
 * from micManager switch the ring between active and idle colours, and microphoneAndroid data
 * chunks set a target scale. Update eases the ring's actual scale toward that target every frame,
 * never below minScale.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays a pulsating ring indicator that scales based on microphone volume when recording.
/// </summary>
public class RingVolumeIndicator : MonoBehaviour
{
    [Header("Ring Settings")]
    [SerializeField] private Image ringImage;

    /// <summary>
    /// The microphoneAndroid data listener is only added in Start when micManager is also assigned.
    /// </summary>
    public MicrophoneManagerBasic micManager;
    public MicrophoneAndroid microphoneAndroid;

    [SerializeField] private float minScale = 1.2917f;
    [SerializeField] private float maxScale = 1.6f;
    [SerializeField] private float lerpSpeed = 10f;


    [SerializeField] private Color idleColor = Color.white;
    [SerializeField] private Color activeColor = Color.green;

    /// <summary>
    /// This starts below minScale, but Update's floor keeps the applied scale at minScale or above.
    /// </summary>
    private float targetScale = 1f;
    private float currentScale = 1.2917f;
    private bool isRecording = false;
    public bool ringActive = false;


    private void Awake()
    {
        if (ringImage == null)
        {
            ringImage = GetComponent<Image>();
        }
    }

    private void Start()
    {
        if (micManager != null)
        {
            micManager.OnRecordingStart.AddListener(OnRecordingStart);
            micManager.OnRecordingStop.AddListener(OnRecordingStop);


            if (microphoneAndroid != null)
            {
                microphoneAndroid.dataEvent.AddListener(OnMicrophoneData);
            }
        }

        // ringActive chooses the starting state before any recording event arrives.
        if (ringActive) OnRecordingStart();
        else OnRecordingStop();
    }

    private void OnDestroy()
    {
        if (micManager != null)
        {
            micManager.OnRecordingStart.RemoveListener(OnRecordingStart);
            micManager.OnRecordingStop.RemoveListener(OnRecordingStop);
        }

        if (microphoneAndroid != null)
        {
            microphoneAndroid.dataEvent.RemoveListener(OnMicrophoneData);
        }
    }


    private void Update()
    {
        // Smoothly interpolate current scale towards target
        currentScale = Mathf.Lerp(currentScale, targetScale, Time.deltaTime * lerpSpeed);
        // Ensure we never go below the minimum scale
        currentScale = Mathf.Max(currentScale, minScale);

        // Apply scale to ring
        if (ringImage != null)
        {
            ringImage.rectTransform.localScale = new Vector3(currentScale, currentScale, 1f);
        }
    }

    public void OnRecordingStart()
    {
        isRecording = true;
        SetRingActive();
    }

    public void OnRecordingStop()
    {
        isRecording = false;
        targetScale = minScale;
        SetRingIdle();
    }

    private void OnMicrophoneData(float[] data)
    {
        // Chunks arriving after a stop are dropped, so the ring stays at minScale.
        if (!isRecording || data == null || data.Length == 0)
            return;

        float sum = 0f;
        for (int i = 0; i < data.Length; i++)
        {
            sum += data[i] * data[i];
        }
        float rms = Mathf.Sqrt(sum / data.Length);
        // RMS is scaled by 10 and clamped, so RMS 0.05 gives 0.5 and a target of 1.2917 + 0.5 ×
        // (1.6 − 1.2917) ≈ 1.446; RMS of 0.1 or more gives maxScale.
        float normalizedValue = Mathf.Clamp01(rms * 10f);

        targetScale = Mathf.Lerp(minScale, maxScale, normalizedValue);
        targetScale = Mathf.Max(targetScale, minScale);
    }

    private void SetRingIdle()
    {
        if (ringImage != null)
        {
            ringImage.color = idleColor;
            targetScale = minScale;
        }

        targetScale = Mathf.Max(targetScale, minScale);
    }

    private void SetRingActive()
    {
        if (ringImage != null)
        {
            ringImage.color = activeColor;
        }
    }


}
