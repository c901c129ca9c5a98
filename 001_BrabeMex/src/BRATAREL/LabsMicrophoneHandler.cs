/*
 * Records microphone audio in Unity, either by attaching to SharedUnityMicrophoneCapture when
 * PhotonVoiceFixer.UsesSharedUnityMic is set or by starting its own looping 8000 Hz clip on the
 * selected device. Monitoring starts only once VXRAccount reports microphone permission, and it is
 * retried when permission is granted or the application regains focus. While isRecording is set,
 * each Update copies the samples written since the last frame into monitoringWrapInclusiveCache,
 * reading across the loop point and counting wraps. GetMonitoringDataFinal returns that cache,
 * TESTSTOPRECORDING saves it as WAV, and GetCurrentVolume reads the ring buffer directly.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

namespace BRATAREL
{
    public class LabsMicrophoneHandler : MicrophoneHandlerBase
    {
        private string deviceName;
        private bool isMonitoring = false;
        private bool usesSharedCapture = false;
	    private int microphoneIndex = 0;
        private AudioClip monitoringClip;
        /// <summary>
        /// Uses the shared capture's frequency while attached to it, and otherwise the fixed 8000
        /// Hz this class starts its own clip with.
        /// </summary>
        protected override int MonitoringSampleRate => usesSharedCapture && SharedUnityMicrophoneCapture.Instance != null
            ? SharedUnityMicrophoneCapture.Instance.Frequency
            : 8000;
        private int maxSamples;
        private float[] monitoringBuffer;
        private int lastPos = 0;

        protected override void Initialize()
        {
            RefreshDeviceList();
            OnReady?.Invoke();
            // If no shared capture is attached yet this is 8000; TryAttachSharedCapture later
            // overwrites it with the shared frequency.
            AudioFileHandler.sampleRate = MonitoringSampleRate;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The matching unsubscribe in OnDisable keeps handlers from stacking across enable and
            // disable cycles.
            if (BrabeMex.Startup.VXRAccount.Instance != null)
            {
                BrabeMex.Startup.VXRAccount.Instance.MicCallback.PermissionGranted += OnMicPermissionGranted;
            }
        }

        protected override void OnDisable()
        {
            if (BrabeMex.Startup.VXRAccount.Instance != null)
            {
                BrabeMex.Startup.VXRAccount.Instance.MicCallback.PermissionGranted -= OnMicPermissionGranted;
            }
            base.OnDisable();
            ClearBuffersAndState();
        }

        private void OnMicPermissionGranted(string permissionName)
        {
            TryRecoverMonitoring();
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus)
            {
                TryRecoverMonitoring();
            }
        }

        /// <summary>
        /// Starts monitoring only if the component is active, not already monitoring and permission
        /// is held, so repeated focus or permission events cannot start it twice.
        /// </summary>
        private void TryRecoverMonitoring()
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                return;
            }
            if (isMonitoring)
            {
                return;
            }
            if (!BrabeMex.Startup.VXRAccount.Instance || !BrabeMex.Startup.VXRAccount.Instance.HasMicPermission)
            {
                return;
            }
            StartMonitoring();
        }

        private void Update()
        {
            if (!isMonitoring || monitoringClip == null)
            {
                return;
            }

            if (!BrabeMex.Startup.VXRAccount.Instance || !BrabeMex.Startup.VXRAccount.Instance.HasMicPermission)
            {
                return;
            }

            // Reads the position from the same source the clip belongs to, so it indexes
            // monitoringClip correctly.
            int currentPos = usesSharedCapture && SharedUnityMicrophoneCapture.Instance != null
                ? SharedUnityMicrophoneCapture.Instance.GetPosition()
                : Microphone.GetPosition(deviceName);
            // Samples are appended only while recording, but lastPos still advances every frame,
            // so a new recording starts from the current position instead of replaying older
            // audio.
            if (isRecording && monitoringClip != null)
            {
                // A smaller position means the looping clip passed its end. Example: maxSamples
                // 80000, lastPos 79000, currentPos 500 reads 1000 tail samples from 79000, then
                // 500 head samples, keeping the 1500 in order.
                if (currentPos < lastPos)
                {
                    // If the microphone has wrapped around, process the remaining samples
                    float[] wrappedSamples = new float[maxSamples - lastPos];
                    monitoringClip.GetData(wrappedSamples, lastPos);
                    monitoringWrapInclusiveCache.AddRange(wrappedSamples);
                    if (currentPos > 0)
                    {
                        float[] headSamples = new float[currentPos];
                        monitoringClip.GetData(headSamples, 0);
                        monitoringWrapInclusiveCache.AddRange(headSamples);
                    }
                    // TESTSTOPRECORDING saves only after at least one wrap has been counted.
                    microphoneWrapCount++;
                }
                else if (currentPos > lastPos)
                {
                    // Process new samples if we haven't wrapped
                    float[] regularSamples = new float[currentPos - lastPos];
                    monitoringClip.GetData(regularSamples, lastPos);
                    monitoringWrapInclusiveCache.AddRange(regularSamples);
                }
            }
            lastPos = currentPos;
        }

        protected override void StartMonitoring()
        {
            // Checked before touching Microphone so an unpermitted start never reaches the device.
            if (!BrabeMex.Startup.VXRAccount.Instance || !BrabeMex.Startup.VXRAccount.Instance.HasMicPermission)
            {
                Debug.LogWarning(
                    "Microphone permission not granted. Skipping StartMonitoring to avoid permission prompt spam.");
                return;
            }

            // The shared capture is preferred; when it attaches, no clip of this class is started.
            if (TryAttachSharedCapture())
            {
                return;
            }

            if (Microphone.devices.Length == 0)
            {
                Debug.LogError("No microphone devices found!");
                return;
            }
            
            deviceName = Microphone.devices[microphoneIndex]; // Store the device name
            Debug.Log($"Starting monitoring with device: {deviceName}");
            
            // Must equal the clip length, because Update reads the tail up to maxSamples; for
            // example 10 seconds gives 80000.
            maxSamples = bufferSeconds * 8000;

            // Allocate buffer only if needed
            if (monitoringBuffer == null || monitoringBuffer.Length != maxSamples)
            {
                monitoringBuffer = new float[maxSamples];
            }
            
            try
            {
                // Release any existing clip first
                Destroy(monitoringClip);
                
                // With loop set to true the clip becomes a ring buffer, which the wrap handling in
                // Update and the modulo indexing in GetCurrentVolume both rely on.
                monitoringClip = Microphone.Start(deviceName, true, bufferSeconds, 8000);
                if (monitoringClip == null)
                {
                    Debug.LogError("Failed to create monitoring clip");
                    return;
                }

                isMonitoring = true;
            }
            catch (System.Exception e)
            {
	            Debug.LogError($"Error starting microphone monitoring: {e.Message}");
	            isMonitoring = false;
            }
        }

        /// <summary>
        /// Builds a one-channel 8000 Hz clip from the cache and saves it, only when at least one
        /// wrap has been counted, so a recording shorter than one lap is not saved.
        /// </summary>
        public void TESTSTOPRECORDING()
        {
	        AudioClip holdClip = null;
	        
	        if (microphoneWrapCount > 0)
	        {
		        holdClip = AudioClip.Create("Recording", (monitoringWrapInclusiveCache).Count, 1, 8000, false);
		        holdClip.SetData(monitoringWrapInclusiveCache.ToArray(), 0);
		        
		        StartCoroutine(SaveAudioFileAsync(holdClip));
	        }
        }
        
        /// <summary>
        /// Waits one frame before writing, and logs a failed save instead of letting it end the
        /// coroutine with an exception.
        /// </summary>
        protected IEnumerator SaveAudioFileAsync(AudioClip clip)
        {
	        yield return null;
	        try
	        {
		        AudioFileHandler.SaveAudioClipToWav(clip);
	        }
	        catch (System.Exception e)
	        {
		        Debug.LogError($"Failed to save audio file: {e.Message}");
	        }
        }
        
        /// <summary>
        /// Returns false when sharing is off or the shared capture cannot start, and
        /// StartMonitoring then falls back to its own clip. On success maxSamples comes from the
        /// shared clip's length rather than bufferSeconds.
        /// </summary>
        private bool TryAttachSharedCapture()
        {
            if (!PhotonVoiceFixer.UsesSharedUnityMic)
            {
                return false;
            }

            SharedUnityMicrophoneCapture sharedCapture = SharedUnityMicrophoneCapture.Instance;
            if (sharedCapture == null || !sharedCapture.EnsureStarted())
            {
                return false;
            }

            deviceName = sharedCapture.DeviceName;
            monitoringClip = sharedCapture.Clip;
            maxSamples = monitoringClip.samples;
            if (monitoringBuffer == null || monitoringBuffer.Length != maxSamples)
            {
                monitoringBuffer = new float[maxSamples];
            }

            usesSharedCapture = true;
            isMonitoring = true;
            AudioFileHandler.sampleRate = sharedCapture.Frequency;

            Debug.Log($"LabsMicrophoneHandler: Using shared Unity mic '{deviceName}' at {sharedCapture.Frequency} Hz.");
            return true;
        }

        protected override void StopMonitoring()
        {
            if (!isMonitoring)
            {
                return;
            }

            // Only drops the reference and leaves the device running, since the recording belongs
            // to SharedUnityMicrophoneCapture.
            if (usesSharedCapture)
            {
                monitoringClip = null;
                usesSharedCapture = false;
                isMonitoring = false;
                return;
            }

            Microphone.End(deviceName);
            monitoringClip = null;
            isMonitoring = false;
        }

        /// <summary>
        /// Copies the whole ring buffer from index 0 into one reused array, so each call overwrites
        /// what a previous caller received. It returns an empty array when not monitoring, when the
        /// device is not recording, or when GetData throws.
        /// </summary>
        protected override float[] GetMonitoringData()
        {
            if (!isMonitoring || monitoringClip == null)
            {
                return new float[0];
            }
            
            if (!IsMicrophoneActive())
            {
                Debug.LogWarning("Microphone is not recording, returning empty buffer");
                return new float[0];
            }
            
            try
            {
                monitoringClip.GetData(monitoringBuffer, 0);
                return monitoringBuffer;
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Error getting monitoring data: {e.Message}");
                return new float[0];
            }
        }

        /// <summary>
        /// startPos and endPos are not read; the result is a copy of the entire wrap cache.
        /// </summary>
        public override float[] GetMonitoringDataFinal(int startPos, int endPos)
        {
            if (!isMonitoring || monitoringClip == null)
            {
                return new float[0];
            }
            
            if (!IsMicrophoneActive())
            {
                Debug.LogWarning("Microphone is not recording, returning empty buffer");
                return new float[0];
            }
            
            try
            {
                return monitoringWrapInclusiveCache.ToArray();
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Error getting monitoring data: {e.Message}");
                return new float[0];
            }
        }

        /// <summary>
        /// Returns 0 when not monitoring or when reading the position throws.
        /// </summary>
        protected override int GetMonitoringPosition()
        {
            if (!isMonitoring || monitoringClip == null)
            {
                return 0;
            }
            try
            {
                return usesSharedCapture && SharedUnityMicrophoneCapture.Instance != null
                    ? SharedUnityMicrophoneCapture.Instance.GetPosition()
                    : Microphone.GetPosition(deviceName);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Error getting microphone position: {e.Message}");
                return 0;
            }
        }

        protected override int GetMonitoringSamples()
        {
            return maxSamples;
        }

        public override bool IsMonitoring()
        {
            return isMonitoring;
        }

        public override int GetMicrophoneWrapCount()
        {
            return microphoneWrapCount;
        }

        /// <summary>
        /// Rebuilds the list from scratch on each call. A reported maximum of 0 means Unity accepts
        /// any frequency, and such a device is listed at 8000.
        /// </summary>
        public override void RefreshDeviceList()
        {
            devices.Clear();
            for (int i = 0; i < Microphone.devices.Length; i++)
            {
                string deviceName = Microphone.devices[i];
                Microphone.GetDeviceCaps(deviceName, out int minFreq, out int maxFreq);
                Device device = new Device
                {
                    index = i,
                    deviceId = deviceName,
                    label = deviceName,
                    sampleRate = (maxFreq > 0) ? maxFreq : 8000
                };
                devices.Add(device);
            }
            OnDeviceListUpdated?.Invoke(devices);
        }

        public override float GetCurrentVolume()
        {
            if (BrabeMex.AI.LabsAIMicrophoneManager.Instance.IsMuted)
            {
                return 0f;
            }
            if (!isMonitoring || monitoringClip == null)
            {
                return 0f;
            }

            // Sets the window to a tenth of a second, capped at the buffer length: 800 samples at
            // 8000 Hz.
            int num = Mathf.Min(MonitoringSampleRate / 10, maxSamples);
            float total = 0f;
            int currentPos = GetMonitoringPosition();
            float[] monitoringData = GetMonitoringData();

            if (monitoringData == null || monitoringData.Length == 0)
            {
                return 0f;
            }
            
            // Samples at most 200 points across the window, so at 8000 Hz the step is 4, and at
            // 48000 Hz the window is 4800 with a step of 24.
            int step = Mathf.Max(1, num / 200);
            int sampleCount = 0;
            for (int i = 0; i < num && sampleCount < 200; i += step)
            {
                // Adding Length before the modulo wraps backwards past zero: currentPos 2, i 4,
                // Length 80000 gives index 79998.
                int index = (currentPos - i + monitoringData.Length) % monitoringData.Length;
                float smp = monitoringData[index];
                total += smp * smp;
                sampleCount++;
            }

            if (sampleCount <= 0)
            {
                return 0f;
            }
            
            // Returns the RMS of the sampled points.
            return Mathf.Sqrt(total / sampleCount);
        }

        public override string GetDeviceName()
        {
            return deviceName;
        }

        public override void SetDevice(int index)
        {
            if (index < 0 || index >= Microphone.devices.Length)
            {
                Debug.LogError($"Invalid device index: {index}");
                return;
            }

            // Blocks a device change mid-recording. Once this passes, monitoring is restarted on
            // the new index, unless a shared capture attaches first and ignores it.
            if (isRecording)
            {
                Debug.LogWarning("Cannot change device while recording");
                return;
            }
            microphoneIndex = index;

            // Stop current monitoring
            StopMonitoring();

            // Start monitoring with new device
            StartMonitoring();
            RefreshDeviceList();
        }

        public override void ClearWrapCache()
        {
            monitoringWrapInclusiveCache.Clear();
        }

        // Returns raw audio samples directly from the microphone buffer
        public float[] GetRawSamples()
        {
            return GetMonitoringData();
        }
        
        // Returns the raw microphone position
        public int GetCurrentRawPosition()
        {
            return GetMonitoringPosition();
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            ClearBuffersAndState();
        }

        /// <summary>
        /// Resets counters, caches and flags but keeps monitoringClip. The next StartMonitoring
        /// that starts its own clip destroys it first.
        /// </summary>
        protected override void ClearBuffersAndState()
        {
            // Clear position tracking
            lastPos = 0;
            microphoneWrapCount = 0;
            
            // Clear monitoring buffers
            monitoringWrapInclusiveCache?.Clear();
            if (monitoringBuffer != null)
            {
                System.Array.Clear(monitoringBuffer, 0, monitoringBuffer.Length);
            }
            
            // Reset state flags
            isMonitoring = false;
            usesSharedCapture = false;
            maxSamples = 0;
            
            Debug.Log("LabsMicrophoneHandler: Buffers and state cleared");
        }

        /// <summary>
        /// Asks whichever source owns the clip whether it is still recording.
        /// </summary>
        private bool IsMicrophoneActive()
        {
            if (usesSharedCapture && SharedUnityMicrophoneCapture.Instance != null)
            {
                return SharedUnityMicrophoneCapture.Instance.IsMicrophoneRecording();
            }
            return Microphone.IsRecording(deviceName);
        }
    }
}
