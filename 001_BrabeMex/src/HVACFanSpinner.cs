/*
 * Spins a fan about its local Z axis and plays a looping clip that matches whether it is clogged;
 * SetCloggedState switches both the speed and the sound.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class HVACFanSpinner : MonoBehaviour
{
    [SerializeField] private bool isClogged = false;
    [SerializeField] private float normalSpeed = 360f;
    [SerializeField] private float cloggedSpeed = 45f;

    [Header("Audio Clips")]
    [SerializeField] private AudioClip cloggedSound;
    [SerializeField] private AudioClip fanSound;

    private AudioSource audioSource;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();

        audioSource.loop = true;
        ApplyAudioState();
    }

    void Update()
    {
        float currentSpeed = isClogged ? cloggedSpeed : normalSpeed;
        // Speeds are in degrees per second: 360 gives one turn per second, and 45 gives one turn
        // every eight seconds.
        transform.Rotate(0f, 0f, currentSpeed * Time.deltaTime);
    }

    public void SetCloggedState(bool state)
    {
        // An unchanged state returns early so the clip does not restart.
        if (isClogged == state) return;

        isClogged = state;
        ApplyAudioState();
    }


    private void ApplyAudioState()
    {
        // Before Start has cached the source this does nothing, and Start then applies the current
        // state itself.
        if (audioSource == null) return;

        audioSource.Stop();

        // When the clip for the new state is unassigned, the previous clip is kept and restarted.
        if (isClogged && cloggedSound != null)
        {
            audioSource.clip = cloggedSound;
        }
        else if (!isClogged && fanSound != null)
        {
            audioSource.clip = fanSound;
        }

        audioSource.Play();
    }
}
