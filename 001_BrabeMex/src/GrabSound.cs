/*
 * Plays a sound whenever the object's Grabbable is grabbed, or when the inspector test button is
 * pressed. The clip and pitch can be picked at random on each play.
 */
using Autohand;
using NaughtyAttributes;
using UnityEngine;

public partial class GrabSound : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField]
    private bool grabbableIsNotOnThisObject;

    /// <summary>
    /// Needed only when the Grabbable is elsewhere; otherwise Start fetches it from this object.
    /// </summary>
    [ShowIf(nameof(grabbableIsNotOnThisObject))]
    [SerializeField]
    private Grabbable grabComponent;

    [SerializeField]
    private bool audioSourceIsNotOnThisObject;

    [ShowIf(nameof(audioSourceIsNotOnThisObject))]
    [SerializeField]
    private AudioSource audioSource;

    [Header("Audio Settings")]
    [SerializeField]
    private bool usesRandomPitch;

    /// <summary>
    /// Random.Range with floats includes both ends, so the pitch falls within pitchMin to pitchMax.
    /// </summary>
    [ShowIf(nameof(usesRandomPitch))]
    [SerializeField]
    [Range(0, 3)]
    private float pitchMin;

    [ShowIf(nameof(usesRandomPitch))]
    [SerializeField]
    [Range(0, 3)]
    private float pitchMax;

    [SerializeField]
    private bool usesRandomAudioClip;

    [ShowIf(nameof(usesRandomAudioClip))]
    [SerializeField]
    private AudioClip[] audioClips;

    [Button("Test Sound")]    
    void TestSound()
    {
        PlayGrabSound();
    }

    private void Start()
    {
        if(!grabbableIsNotOnThisObject)
        {
            grabComponent = GetComponent<Grabbable>();
        }
        // Subscribed once in Start and never removed.
        grabComponent.OnGrabEvent += OnGrab;

        if(!audioSourceIsNotOnThisObject)
        {
            audioSource = GetComponent<AudioSource>();
        }
    }

    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        PlayGrabSound();
    }

    private void PlayGrabSound()
    {

        if(usesRandomPitch)
        {
            float pitch = Random.Range(pitchMin,pitchMax);
            // The random pitch stays on the AudioSource and carries over to later plays.
            audioSource.pitch = pitch;
        }

        if(usesRandomAudioClip)
        {
            // With ints the upper bound is exclusive, so the index stays within the array; the
            // array must not be empty.
            int randomClip = Random.Range(0, audioClips.Length);
            // PlayOneShot layers the clip over any sound already playing, while Play restarts the
            // source's own clip.
            audioSource.PlayOneShot(audioClips[randomClip]);
        }else
        {
            audioSource.Play();
        }
    }
}
