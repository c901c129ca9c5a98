/*
 * Records from a Unity microphone into a looping 10-second AudioClip and, each frame, sends the
 * samples captured since the previous frame through dataEvent. Enabling the component refreshes
 * the device list and fires readyEvent, then starts recording if isAutoStart is set. Disabling it
 * stops recording. Begin picks a device and frequency and resets the read cursor, and End stops
 * the device and clears the clip. Update compares _lastPosition with Microphone.GetPosition to
 * read only new samples, and splits the read when recording wraps to the clip start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using BRATAREL;

/// <summary>
/// Microphone input for Android platforms using Unity's Microphone.Start() API
/// </summary>
public class MicrophoneAndroid : MonoBehaviour
{
    #region Declarations

    public TimingEvent readyEvent = new TimingEvent();
    public TimingEvent startEvent = new TimingEvent();
    public TimingEvent stopEvent = new TimingEvent();
    public DeviceListEvent deviceListEvent = new DeviceListEvent();
    public DataEvent dataEvent = new DataEvent();

    /// <summary>
    /// This is rebuilt by RefreshDeviceList. Entry indexes match Microphone.devices at the time of
    /// that refresh.
    /// </summary>
    public List<Device> devices { get; } = new List<Device>();

    public bool isAutoStart;
    public int micIndex;

    // Private members
    private AudioClip _micClip;
    private string _deviceName;
    private int _sampleRate;
    private int _lastPosition;
    /// <summary>
    /// At 16000 Hz this gives a ring buffer of 160000 samples, which Update must drain before the
    /// write position laps the read cursor.
    /// </summary>
    private const int CLIP_LENGTH_SECONDS = 10;
    private const int DEFAULT_SAMPLE_RATE = 16000;

    #endregion

    /// <summary>
    /// isValid checks micIndex against the cached list, while Begin checks it against
    /// Microphone.devices directly.
    /// </summary>
    public bool isValid => micIndex >= 0 && micIndex < devices.Count;
    public Device selectedDevice => isValid ? devices[micIndex] : Device.invalid;
    public bool isRecording { get; private set; }

    #region Unity Methods

    void OnEnable()
    {
        Initialize();
        if (isAutoStart)
        {
            Begin();
        }
    }

    void OnDisable()
    {
        End();
    }

    void Update()
    {
        if (!isRecording || _micClip == null)
            return;

        // Check microphone position and read new audio data
        int currentMicPosition = Microphone.GetPosition(_deviceName);
        
        // If no new audio, skip processing
        if (currentMicPosition == _lastPosition)
            return;

        int samplesToRead;
        // For a wrap, take a 160000-sample clip with _lastPosition 159000 and position 500: that
        // gives 1000 tail samples plus 500 head samples, 1500 in total.
        if (currentMicPosition > _lastPosition)
        {
            samplesToRead = currentMicPosition - _lastPosition;
        }
        else // Microphone wrapped around
        {
            samplesToRead = (_micClip.samples - _lastPosition) + currentMicPosition;
        }

        if (samplesToRead <= 0)
            return;
        
        // Read new data
        float[] newData = new float[samplesToRead];
        
        if (currentMicPosition > _lastPosition)
        {
            _micClip.GetData(newData, _lastPosition);
        }
        else
        {
            // Handle wraparound
            int firstPartSize = _micClip.samples - _lastPosition;
            // The wrapped read takes the tail from _lastPosition to the clip end, then the head
            // from 0, and copies them back to back so newData stays in recording order.
            float[] firstPart = new float[firstPartSize];
            float[] secondPart = new float[currentMicPosition];
            
            _micClip.GetData(firstPart, _lastPosition);
            // A position of exactly 0 means nothing was written after the wrap, so the head read
            // and copy are skipped.
            if (currentMicPosition > 0)
            {
                _micClip.GetData(secondPart, 0);
            }
            
            System.Array.Copy(firstPart, 0, newData, 0, firstPartSize);
            if (currentMicPosition > 0)
            {
                System.Array.Copy(secondPart, 0, newData, firstPartSize, currentMicPosition);
            }
        }

        // The cursor moves only after the read, so each sample is delivered once. Listeners get a
        // fresh array every frame.
        _lastPosition = currentMicPosition;
        dataEvent.Invoke(newData);
    }

    #endregion

    #region Audio Source

    private void Initialize()
    {
        // Refresh device list
        RefreshDeviceList();
        
        // Invoke ready event
        readyEvent.Invoke();
    }

    public void Begin()
    {
        Debug.Log("MicrophoneAndroid: Begin called");
        
        if (isRecording)
        {
            Debug.LogError("MicrophoneAndroid: Already recording. Currently, only one recording session is permitted at a time.");
            return;
        }

        // A call while recording, or with no devices, returns without firing startEvent.
        if (Microphone.devices.Length == 0)
        {
            Debug.LogError("MicrophoneAndroid: No microphone devices found.");
            return;
        }

        // Select device
        _deviceName = micIndex >= 0 && micIndex < Microphone.devices.Length 
            ? Microphone.devices[micIndex] 
            : Microphone.devices[0];

        // Get device capabilities
        Microphone.GetDeviceCaps(_deviceName, out int minFreq, out int maxFreq);
        // GetDeviceCaps reports 0 when a device supports any frequency; in that case 16000 Hz is
        // used.
        _sampleRate = maxFreq > 0 ? maxFreq : DEFAULT_SAMPLE_RATE;

        // Start recording
        _micClip = Microphone.Start(_deviceName, true, CLIP_LENGTH_SECONDS, _sampleRate);
        
        // On failure isRecording stays false, so Update and End stay inactive.
        if (_micClip == null)
        {
            Debug.LogError("MicrophoneAndroid: Failed to start microphone.");
            return;
        }

        _lastPosition = 0;
        isRecording = true;
        
        startEvent.Invoke();
    }

    public void End()
    {
        if (!isRecording)
            return;

        // End acts only while recording, so stopEvent fires only after a real stop.
        Microphone.End(_deviceName);
        _micClip = null;
        isRecording = false;
        _lastPosition = 0;
        
        stopEvent.Invoke();
    }

    public void RefreshDeviceList()
    {
        devices.Clear();
        
        for (int i = 0; i < Microphone.devices.Length; i++)
        {
            string device = Microphone.devices[i];
            Microphone.GetDeviceCaps(device, out int minFreq, out int maxFreq);
            
            // The sample rate here uses the same rule as Begin, so it matches the rate Begin would
            // record at.
            Device dev = new Device()
            {
                index = i,
                deviceId = device,
                label = device,
                sampleRate = maxFreq > 0 ? maxFreq : DEFAULT_SAMPLE_RATE
            };
            
            devices.Add(dev);
        }
        
        // Listeners receive the live list instance, which the next refresh clears and refills.
        deviceListEvent.Invoke(devices);
    }

    public void SetNewDevice(int index)
    {
        micIndex = index;

        // quickly stop and start the device so new index is used
        StartCoroutine(RecordingRefresh());
    }

    /// <summary>
    /// End is skipped when nothing is recording, so this starts recording on the new device even if
    /// none was running.
    /// </summary>
    IEnumerator RecordingRefresh()
    {
        End();
        yield return new WaitForEndOfFrame();
        Begin();
    }

    /// <summary>
    /// This returns the rate chosen by the last Begin, which is 0 before any recording has started.
    /// </summary>
    public int GetCurrentFrequency()
    {
        return _sampleRate;
    }

    #endregion
}
