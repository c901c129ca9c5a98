/*
 * Asset that turns its stored settings into a fresh AudioData on each PlaySound call and hands it
 * to AudioSourcePoolImproved.Instance. Because it is a shared asset, the remembered position and
 * any pitch set by PlaySoundWithPitch apply to every caller afterwards.
 */
using UnityEngine;
using BrabeMex.Audio;
using NaughtyAttributes;

[CreateAssetMenu(fileName = "Static Source Pool Clip", menuName = "New Source Pool Clip")]
public class StaticAudioSourcePoolClip : ScriptableObject
{
    //PARAMETERS
    //---------------------------------------
    [SerializeField] private bool playSoundAtPosition;

    /// <summary>
    /// Not serialized; the Transform overload stores it, so later plain PlaySound calls reuse the
    /// last position when playSoundAtPosition is set.
    /// </summary>
    private Vector3 positionToPlaySound;
    [SerializeField] private float volume = 1;
    [HideIf("useRandomPitch"), SerializeField] private float pitch = 1;
    [SerializeField] private float spatialBlend = 1;
    [SerializeField] private float minDistance;
    [SerializeField] private float maxDistance = 10.0f;
    [SerializeField] private bool useRandomPitch;
    [ShowIf("useRandomPitch"), SerializeField] private Vector2 randomPitchRange = new Vector2(0.8f, 1.2f);
    [SerializeField] private bool playRandomClip;
    [SerializeField] private AudioClip[] clips;
    //SOURCE COMPONENTS
    //---------------------------------------
    [HideInInspector] public AudioSourcePoolImproved.AudioData clipData;
    //---------------------------------------

    private void Awake()
    {
        positionToPlaySound = Vector3.zero;
    }

    public void PlaySound()
    {
        clipData = new AudioSourcePoolImproved.AudioData();
        clipData.volume = volume;
        clipData.pitch = useRandomPitch ? Random.Range(randomPitchRange.x, randomPitchRange.y) : clipData.pitch = pitch;
        clipData.spatialBlend = spatialBlend;
        if (playSoundAtPosition)
        {
            clipData.position = positionToPlaySound;
        }

        int clipID = 0;
        if (playRandomClip)
        {
            // The integer Random.Range excludes clips.Length, so every index it returns is valid;
            // an empty array throws at the lookup below.
            clipID = Random.Range(0, clips.Length);
        }

        clipData.clip = clips[clipID];
        clipData.minDistance = minDistance;
        clipData.maxDistance = maxDistance;

        AudioSourcePoolImproved.Instance.RequestPlaySound(clipData);
    }

    public void PlaySound(Transform transform)
    {
        positionToPlaySound = transform.position;
        PlaySound();
    }

    public void PlaySoundWithPitch(float value)
    {
        // Overwrites the asset's pitch for all later calls, and has no audible effect while
        // useRandomPitch is on.
        pitch = value;
        PlaySound();
    }
}
