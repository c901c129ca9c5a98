/*
 * Plays a random clip from audioClips at a pitch drawn from pitchShiftRange. It plays either
 * automatically after random delays drawn from timeRange, while playAtRandom is set, or on demand
 * through PlaySound. With no clips, the component disables itself on enable and PlaySound does
 * nothing.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class PlayRandomSound : MonoBehaviour
{
    public enum Pitch
    {
        Random,
        Min,
        Max
    }

    #region Variables

    [SerializeField] private bool playAtRandom = true;
    [SerializeField] private AudioClip[] audioClips;
    [SerializeField] private Vector2 pitchShiftRange;
    [SerializeField] private Vector2 timeRange;
    [SerializeField] private AudioSource audioSource;
    private float randomDelay;

    #endregion

    #region Methods

    void OnEnable()
    {
        if (audioClips.Length == 0)
        {
            // Disabling stops FixedUpdate, so the clip index below never draws from an empty
            // array.
            this.enabled = false;
            return;
        }

        SetRandomDelay();
    }

    void FixedUpdate()
    {
        if (!playAtRandom)
        {
            return;
        }

        if (randomDelay > 0)
        {
            // Counts down in fixed steps. A delay of 1.5 s with a 0.02 s step plays after about 75
            // physics steps.
            randomDelay -= Time.fixedDeltaTime;
        }
        else
        {
            audioSource.pitch = UnityEngine.Random.Range(pitchShiftRange.x, pitchShiftRange.y);
            // The int Range excludes its upper bound, so the index stays within the array.
            audioSource.clip = audioClips[UnityEngine.Random.Range(0, audioClips.Length)];

            // The clip and pitch are still assigned, and a new delay is drawn, even when the
            // source is inactive and nothing plays.
            if (audioSource.isActiveAndEnabled)
            {
                audioSource.Play();
            }

            SetRandomDelay();
        }
    }

    void SetRandomDelay()
    {
        randomDelay = UnityEngine.Random.Range(timeRange.x, timeRange.y);
    }

    public void PlaySound(Pitch pitchRange = Pitch.Random)
    {
        if (audioClips.Length == 0)
        {
            return;
        }

        audioSource.clip = audioClips[Random.Range(0, audioClips.Length)];

        // Min uses pitchShiftRange.x, Random draws between x and y, and every other value, Max
        // included, uses y.
        audioSource.pitch = pitchRange switch
        {
            Pitch.Min => pitchShiftRange.x,
            Pitch.Random => Random.Range(pitchShiftRange.x, pitchShiftRange.y),
            _ => pitchShiftRange.y,
        };

        // Outside play mode, PlayOneShot is used with a separately drawn clip, which can differ
        // from the clip just assigned.
        if (!Application.isPlaying)
        {
            audioSource.PlayOneShot(audioClips[Random.Range(0, audioClips.Length)]);
        }
        else if (audioSource.isActiveAndEnabled)
        {
            audioSource.Play();
        }
    }

    public void PlaySound() => PlaySound(Pitch.Random);

    /// <summary>
    /// true selects Pitch.Min (pitchShiftRange.x), and false selects Pitch.Max (pitchShiftRange.y).
    /// </summary>
    public void PlaySoundMaxRange(bool pitchRangeEnd) => PlaySound(pitchRangeEnd ? Pitch.Min : Pitch.Max);

    #endregion
}
