using UnityEngine;

/// <summary>
/// Logs the RMS volume of the latest sampleWindow samples every frame.
/// </summary>
public class MicrophoneTester : MonoBehaviour
{
    public string microphoneDevice;
    public int sampleWindow = 128;

    private AudioClip microphoneClip;
    private int minFreq;
    private int maxFreq;

    void Start()
    {
        // List all available microphones
        Debug.Log("Detected Microphones:");
        foreach (var device in Microphone.devices)
        {
            Debug.Log("Microphone: " + device);
        }

        // If no specific microphone is set, use the default one
        if (microphoneDevice == "")
        {
            // Throws when no microphone is present.
            microphoneDevice = Microphone.devices[0];
            Debug.Log("Microphone Set To: " + microphoneDevice);
        }

        // Get the capabilities of the selected microphone
        Microphone.GetDeviceCaps(microphoneDevice, out minFreq, out maxFreq);
        // Zero for both caps means any frequency is supported; use the output sample rate
        if (minFreq == 0 && maxFreq == 0)
        {
            maxFreq = AudioSettings.outputSampleRate;
        }

        // Start recording from the microphone
        microphoneClip = Microphone.Start(microphoneDevice, true, 10, maxFreq);
    }

    void Update()
    {
        // Check microphone volume level
        float volume = GetAverageVolume();
        Debug.Log("Microphone " + microphoneDevice + " Volume: " + volume);
    }

    float GetAverageVolume()
    {
        float[] data = new float[sampleWindow];
        // Start offset of the last sampleWindow samples that end at the write head; until that
        // many samples exist it is negative and 0 is returned.
        int micPosition = Microphone.GetPosition(microphoneDevice) - sampleWindow + 1;
        if (micPosition < 0) return 0;

        microphoneClip.GetData(data, micPosition);

        float sum = 0;
        for (int i = 0; i < sampleWindow; i++)
        {
            sum += data[i] * data[i];
        }

        // Root mean square of the window, e.g. samples of +0.5 and -0.5 give 0.5.
        return Mathf.Sqrt(sum / sampleWindow);
    }

    void OnDisable()
    {
        Microphone.End(microphoneDevice);
    }
}
