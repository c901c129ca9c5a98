using UnityEngine;
using UnityEngine.Audio;

public class AudioMixerController : MonoBehaviour
{
    public AudioMixer audioMixer; // Reference to your AudioMixer
    public string activeGroup;    // Name of the AudioMixerGroup to monitor
    public string lowerGroup;     // Name of the AudioMixerGroup to lower
    public string audioParameter; // Parameter suffix checked for the active state

    void Start()
    {
        if (audioMixer == null)
        {
            Debug.LogError("Audio Mixer is not assigned!");
            return;
        }

        // Ensure that the group names are specified
        if (string.IsNullOrEmpty(activeGroup) || string.IsNullOrEmpty(lowerGroup))
        {
            Debug.LogError("Active Group or Lower Group is not specified!");
            return;
        }
    }

    /// <summary>
    /// Runs every frame, so the lowered group's volume is set to either -20 dB or 0 dB on each
    /// frame and never holds any other value.
    /// </summary>
    void Update()
    {
        // Check if the active group is playing
        if (IsGroupPlaying(activeGroup))
        {
            // If the active group is playing, lower the volume of the other group
            LowerVolume(lowerGroup);
        }
        else
        {
            // If the active group is not playing, reset volume of the other group
            ResetVolume(lowerGroup);
        }
    }

    /// <summary>
    /// Looks up the exposed parameter named group name plus audioParameter. With a threshold of
    /// 0.1, a value of 0.2 counts as playing and 0.1 does not.
    /// </summary>
    private bool IsGroupPlaying(string groupName)
    {
        // Read the monitored parameter of the group
        float volume;
        // A missing parameter logs an error and returns false, which resets the lowered group to 0
        // dB.
        if (audioMixer.GetFloat(groupName + audioParameter, out volume))
        {
            // If the value is above a certain threshold, consider the group as "playing"
            float thresholdDb = 0.1f;
            return volume > thresholdDb;
        }
        else
        {
            Debug.LogError("Group or parameter not found: " + groupName + ", " + audioParameter);
            return false;
        }
    }

    /// <summary>
    /// The exposed parameter must be named group name plus "Volume". For example, a group called
    /// "Music" needs "MusicVolume".
    /// </summary>
    private void LowerVolume(string groupName)
    {
        // Lower the volume of the specified group to -20dB
        audioMixer.SetFloat(groupName + "Volume", -20f);
    }

    private void ResetVolume(string groupName)
    {
        // Reset the volume of the specified group to normal (0dB)
        audioMixer.SetFloat(groupName + "Volume", 0f);
    }

    
}
