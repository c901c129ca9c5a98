/*
 * Singleton component that owns a single looping Unity microphone recording shared by any number
 * of readers. EnsureExists adds it to a host with a chosen sample rate and buffer length;
 * EnsureStarted picks a device, checks it through Photon's UnityMicrophone.CheckDevice, starts the
 * looping clip and briefly waits for its position to move. Start is attempted again when the
 * account's microphone permission callback fires, and the recording ends when the component is
 * destroyed or the application quits. Readers use Clip, GetPosition and IsMicrophoneRecording to
 * follow the recording.
 */
using Photon.Voice;
using Photon.Voice.Unity;
using UnityEngine;

public class SharedUnityMicrophoneCapture : MonoBehaviour
{
    public static SharedUnityMicrophoneCapture Instance { get; private set; }

    /// <summary>
    /// An index outside the device list is reset to 0 in EnsureStarted.
    /// </summary>
    [SerializeField] int deviceIndex;
    [SerializeField] int sampleRate = 24000;
    [SerializeField] int bufferSeconds = 30;

    AudioClip clip;
    string deviceName;
    int frequency;
    bool isCapturing;

    public bool IsActive => isCapturing && clip != null;
    public AudioClip Clip => clip;
    public string DeviceName => deviceName;
    public int Frequency => frequency;
    public int BufferSamples => clip != null ? clip.samples : 0;

    /// <summary>
    /// With an existing instance the arguments are ignored; a new component gets its values after
    /// Awake has already run, which is fine since they are read only in EnsureStarted.
    /// </summary>
    public static SharedUnityMicrophoneCapture EnsureExists(GameObject host, int captureSampleRate, int captureBufferSeconds)
    {
        if (Instance != null)
            return Instance;

        var capture = host.AddComponent<SharedUnityMicrophoneCapture>();
        capture.sampleRate = captureSampleRate;
        capture.bufferSeconds = captureBufferSeconds;
        return capture;
    }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // Only the duplicate component is removed, not its GameObject.
            Destroy(this);
            return;
        }

        Instance = this;
        // Keeps the host GameObject, along with every other component on it, alive across scene
        // loads.
        DontDestroyOnLoad(gameObject);

        // The permission handler is attached only if the account object already exists when this
        // wakes.
        if (BrabeMex.Startup.VXRAccount.Instance != null)
        {
            BrabeMex.Startup.VXRAccount.Instance.MicCallback.PermissionGranted += OnMicPermissionGranted;
        }
    }

    void OnDestroy()
    {
        if (BrabeMex.Startup.VXRAccount.Instance != null)
        {
            BrabeMex.Startup.VXRAccount.Instance.MicCallback.PermissionGranted -= OnMicPermissionGranted;
        }

        StopCapture();

        if (Instance == this)
            Instance = null;
    }

    void OnApplicationQuit()
    {
        StopCapture();
    }

    void OnMicPermissionGranted(string deviceName)
    {
        EnsureStarted();
    }

    /// <summary>
    /// Returns true at once when already capturing, so callers can invoke it repeatedly.
    /// </summary>
    public bool EnsureStarted()
    {
        if (IsActive)
            return true;

        if (Microphone.devices.Length == 0)
        {
            Debug.LogError("[SharedUnityMic] No microphone devices found.");
            return false;
        }

        if (deviceIndex < 0 || deviceIndex >= Microphone.devices.Length)
        {
            Debug.LogWarning($"[SharedUnityMic] Invalid startDeviceIndex {deviceIndex}. Using device 0.");
            deviceIndex = 0;
        }

        deviceName = Microphone.devices[deviceIndex];

        try
        {
            // CheckDevice writes the rate to use into frequency, which is then passed to Start and
            // exposed through Frequency.
            var checkError = UnityMicrophone.CheckDevice(new Photon.Voice.Unity.Logger(LogLevel.Info), "[SharedUnityMic] ", deviceName, sampleRate, out frequency);
            if (checkError != null)
            {
                Debug.LogError($"[SharedUnityMic] {checkError}");
                return false;
            }

            // Loops over a buffer of bufferSeconds; 30 s at 24000 Hz gives 720000 samples per
            // channel.
            clip = UnityMicrophone.Start(deviceName, true, bufferSeconds, frequency);
            if (clip == null)
            {
                Debug.LogError("[SharedUnityMic] Microphone.Start returned null.");
                return false;
            }

            // Blocks the calling thread for up to 1000 one-millisecond sleeps; a timeout only
            // warns and capture is still marked active.
            if (!WaitForMicReady(deviceName))
            {
                Debug.LogWarning("[SharedUnityMic] Mic position slow to start; capture may be delayed.");
            }

            isCapturing = true;
            Debug.LogWarning($"[SharedUnityMic] Started device '{deviceName}' at {frequency} Hz, buffer {bufferSeconds}s.");
            return true;
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[SharedUnityMic] Failed to start: {e.Message}");
            return false;
        }
    }

    static bool WaitForMicReady(string device)
    {
        for (int i = 0; i < 1000; i++)
        {
            if (Microphone.GetPosition(device) > 0)
                return true;

            System.Threading.Thread.Sleep(1);
        }

        return false;
    }

    /// <summary>
    /// Returns 0 when inactive or if the query throws, which a reader sees as no new samples.
    /// </summary>
    public int GetPosition()
    {
        if (!IsActive)
            return 0;

        try
        {
            return Microphone.GetPosition(deviceName);
        }
        catch (System.Exception e)
        {
            Debug.LogError("[SharedUnityMic] GetPosition failed: " + e.Message);
            return 0;
        }
    }

    public bool IsMicrophoneRecording()
    {
        return IsActive && Microphone.IsRecording(deviceName);
    }

    /// <summary>
    /// Clears all capture state so a later EnsureStarted can start again from scratch.
    /// </summary>
    void StopCapture()
    {
        if (!isCapturing)
            return;

        if (!string.IsNullOrEmpty(deviceName))
            Microphone.End(deviceName);

        clip = null;
        deviceName = null;
        frequency = 0;
        isCapturing = false;
    }
}
