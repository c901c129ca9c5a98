/*
 * Declares the device record, the event wrappers and an abstract MonoBehaviour base for microphone
 * capture that runs on Unity's lifecycle. Start calls Initialize, OnEnable starts monitoring, and
 * OnDisable and OnDestroy stop any recording, stop monitoring and clear state, in that order.
 * Derived classes supply the monitoring buffer through the abstract members. The base uses the
 * buffer's position and length to place a recording start inside that circular buffer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BRATAREL
{
    [System.Serializable]
    public class DeviceListEvent : UnityEvent<List<Device>> { }
    [System.Serializable]
    public class TimingEvent : UnityEvent { }
    [System.Serializable]
    public class DataEvent : UnityEvent<float[]> { }

    /// <summary>
    /// Device information structure used across the SDK
    /// </summary>
    public struct Device
    {
        public int index;
        public string deviceId;
        public string label;
        public int sampleRate;

        /// <summary>
        /// Sentinel returned by selectedDevice when deviceIndex does not point into devices; index
        /// -1 and sampleRate 0 mark it as unusable.
        /// </summary>
        public static Device invalid = new Device()
        {
            index = -1,
            deviceId = "",
            label = "",
            sampleRate = 0
        };
    }

    /// <summary>
    /// Abstract base class for microphone handling implementations
    /// </summary>
    public abstract class MicrophoneHandlerBase : MonoBehaviour
    {
        public TimingEvent OnReady { get; } = new TimingEvent();
        public TimingEvent OnStarted { get; } = new TimingEvent();
        public TimingEvent OnStopped { get; } = new TimingEvent();
        public DeviceListEvent OnDeviceListUpdated { get; } = new DeviceListEvent();
        public DataEvent OnDataReceived { get; } = new DataEvent();

        protected List<Device> devices = new List<Device>();
        protected int deviceIndex = 0;
        
        protected bool isRecording = false;
        protected int recordingStartPosition;
        protected int recordingEndPosition;
        protected float[] audioData;
        
        /// <summary>
        /// Only reset to zero in ClearBuffersAndState; nothing in the base increments it.
        /// </summary>
        protected int microphoneWrapCount = 0;
        protected float[] recordingBuffer;
        protected int bufferSeconds = DEFAULT_BUFFER_SECONDS;
        protected List<float> monitoringWrapInclusiveCache = new List<float>();

        /// <summary>
        /// Used both to size recordingBuffer in SetBufferSeconds and as the default
        /// MonitoringSampleRate. A subclass that overrides MonitoringSampleRate changes the padding
        /// math in StartRecording but not the buffer size.
        /// </summary>
        public const int SAMPLE_RATE = 8000;
        protected const int CHANNELS = 1;
        protected const int DEFAULT_BUFFER_SECONDS = 30;

        /// <summary>
        /// Bounds-checked on every read, so a cleared or refreshed device list yields
        /// Device.invalid instead of throwing.
        /// </summary>
        protected Device selectedDevice => 
            (deviceIndex < 0 || deviceIndex >= devices.Count) ? Device.invalid : devices[deviceIndex];

        protected virtual void Start()
        {
            Initialize();
        }

        protected virtual void OnEnable()
        {
            StartMonitoring();
        }

        protected virtual void OnDisable()
        {
            // The recording is stopped first so OnStopped listeners run before monitoring ends and
            // the buffers are zeroed.
            if (isRecording)
            {
                StopRecording();
            }
            StopMonitoring();
            ClearBuffersAndState();
        }

        protected virtual void OnDestroy()
        {
            if (isRecording)
            {
                StopRecording();
            }
            StopMonitoring();
            ClearBuffersAndState();
        }

        // Abstract methods that need to be implemented by derived classes
        protected abstract void Initialize();
        protected abstract void StartMonitoring();
        protected abstract void StopMonitoring();
        protected abstract float[] GetMonitoringData();
        public abstract float[] GetMonitoringDataFinal(int startPos, int endPos);
        public abstract void ClearWrapCache();
        
        protected abstract int GetMonitoringPosition();
        protected abstract int GetMonitoringSamples();
        
        // Public status methods
        public abstract bool IsMonitoring();
        public abstract int GetMicrophoneWrapCount();
        public abstract float GetCurrentVolume();
        public abstract string GetDeviceName();

        // Common public methods
        public virtual List<Device> GetDevices()
        {
            return devices;
        }

        public virtual Device GetSelectedDevice()
        {
            return selectedDevice;
        }

        public virtual void SetDevice(int index)
        {
            if (index < 0 || index >= devices.Count)
            {
                Debug.LogError($"Invalid device index: {index}");
                return;
            }

            if (isRecording)
            {
                Debug.LogWarning("Cannot change device while recording");
                return;
            }

            // RefreshDeviceList empties devices right after the index is stored. The index is
            // kept, but selectedDevice returns Device.invalid until the list is filled again.
            deviceIndex = index;
            RefreshDeviceList();
        }

        public virtual void RefreshDeviceList()
        {
            devices.Clear();
            // Platform-specific device listing must be implemented by derived classes
        }

        public virtual void SetBufferSeconds(int seconds)
        {
            if (seconds <= 0)
            {
                Debug.LogError("Buffer seconds must be greater than 0");
                return;
            }

            bufferSeconds = seconds;
            // With the default 30 seconds this is 30 * 8000 = 240000 floats. The buffer only
            // grows: a smaller request keeps the existing larger array.
            int newSize = seconds * SAMPLE_RATE;
            
            if (recordingBuffer == null || recordingBuffer.Length < newSize)
            {
                recordingBuffer = new float[newSize];
            }
        }

        public virtual void StartRecording(float startPaddingSeconds = 0f)
        {
            if (!IsMonitoring())
            {
                Debug.LogWarning("Cannot start recording: Not monitoring");
                return;
            }

            if (isRecording)
            {
                Debug.LogWarning("Recording is already in progress");
                return;
            }

            isRecording = true;

            // Calculate the start position for recording based on current position and padding
            int currentPos = GetMonitoringPosition();
            // Converts padding seconds to samples at the monitoring rate, truncating toward zero.
            // For example, 0.5 s at 8000 Hz gives 4000.
            int paddingInSamples = (int)(startPaddingSeconds * MonitoringSampleRate);
            int totalSamples = GetMonitoringSamples();
            
            // Adding totalSamples before the modulo keeps the index non-negative when the padding
            // reaches back past position 0. For example, currentPos 1000, padding 4000 and
            // totalSamples 240000 give 237000. totalSamples must be positive.
            recordingStartPosition = (currentPos - paddingInSamples + totalSamples) % totalSamples;

            OnStarted?.Invoke();
        }

        /// <summary>
        /// In the base, stopping only clears the flag and raises OnStopped; recordingEndPosition
        /// and audioData are left as they are.
        /// </summary>
        public virtual void StopRecording(int recordingLength = 0)
        {
            isRecording = false;
            
            OnStopped?.Invoke();
        }

        public virtual bool IsRecording()
        {
            return isRecording;
        }

        public virtual float[] GetAudioData()
        {
            // Returns the field's array itself, so ClearBuffersAndState zeroing it in place is
            // visible to any caller still holding it.
            return audioData;
        }

        public virtual int GetCurrentPosition()
        {
            return GetMonitoringPosition();
        }

        public virtual int GetClipSamples()
        {
            return GetMonitoringSamples();
        }

        public int GetSampleRate()
        {
            return MonitoringSampleRate;
        }

        protected virtual int MonitoringSampleRate => SAMPLE_RATE;

        /// <summary>
        /// Zeroes the arrays' contents but keeps the arrays, so buffer sizes survive a
        /// disable/enable cycle.
        /// </summary>
        protected virtual void ClearBuffersAndState()
        {
            isRecording = false;
            recordingStartPosition = 0;
            recordingEndPosition = 0;
            microphoneWrapCount = 0;

            if (audioData != null)
            {
                Array.Clear(audioData, 0, audioData.Length);
            }

            if (recordingBuffer != null)
            {
                Array.Clear(recordingBuffer, 0, recordingBuffer.Length);
            }

            monitoringWrapInclusiveCache?.Clear();

            Debug.Log("MicrophoneHandlerBase: Buffers and state cleared");
        }
    }
}
