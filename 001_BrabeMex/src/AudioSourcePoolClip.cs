using BrabeMex.Audio;
using UnityEngine;

/// <summary>
/// A sound asset played on the shared <see cref="AudioSourcePoolImproved"/>: one of its clips,
/// picked at random, at a random pitch within the range, at <see cref="positionToPlaySound"/>.
/// </summary>
[CreateAssetMenu(menuName = "Audio/Audio Source Pool Clip")]
public class AudioSourcePoolClip : ScriptableObject
{
    public AudioClip[] clips = new AudioClip[0];
    [Range(0f, 1f)] public float volume = 1f;
    public Vector2 pitchRange = Vector2.one;
    [Range(0f, 1f)] public float spatialBlend = 1f;

    [HideInInspector] public Vector3 positionToPlaySound;

    public void PlaySound()
    {
        if (clips == null || clips.Length == 0)
            return;

        AudioSourcePoolImproved.Instance.RequestPlaySound(new AudioSourcePoolImproved.AudioData
        {
            clip = clips[Random.Range(0, clips.Length)],
            volume = volume,
            pitch = Random.Range(pitchRange.x, pitchRange.y),
            position = positionToPlaySound,
            spatialBlend = spatialBlend
        });
    }

    public void PlaySound(Transform at)
    {
        positionToPlaySound = at.position;
        PlaySound();
    }
}
