using UnityEngine;

/// <summary>
/// This script is used for playing the OSHA Cues on touching the OSHA sign. This cancels out the previous 
/// playing OSHA Alert so that their audios don't overlap with each other.
/// </summary>
public class OSHAAudioManager : MonoBehaviour
{
    private AudioSource CurrentAudio;

    /// <summary>
    /// Only the tracked source is stopped, and replaying the same source leaves it alone. The
    /// caller starts NewAudio.
    /// </summary>
    public void StopPreviousAudio(AudioSource NewAudio)
    {
        if (CurrentAudio != NewAudio)
        {
            if (CurrentAudio != null)
            {
                CurrentAudio.Stop();
            }
            CurrentAudio = NewAudio;
        }
    }
}
