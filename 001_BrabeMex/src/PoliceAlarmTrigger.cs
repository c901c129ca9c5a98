/*
 * Runs the police alarm. StartAlarm starts a coroutine that alternates two pairs of spotlights,
 * plays the siren, shows the player UI, police audio and police objects, and mutes the music.
 * StopAlarm halts the flashing coroutine and the siren but leaves the lights and shown objects as
 * they are.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PoliceAlarmTrigger : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioSource musicAudioSource;

    [SerializeField] private GameObject PlayerUI;
    [SerializeField] private GameObject PoliceAudio;
    [SerializeField] private GameObject police;

    public Light spotlight1;
    public Light spotlight2;

    public Light spotlight3;
    public Light spotlight4;

    public float flashSpeed = 1f;

    private bool isFlashing = false;
    private Coroutine flashRoutine;

    /// <summary>
    /// The spotlights stay off until the alarm coroutine begins switching them.
    /// </summary>
    void Start()
    {
        spotlight1.enabled = false;
        spotlight2.enabled = false;

        spotlight3.enabled = false;
        spotlight4.enabled = false;
    }

    public void StartAlarm()
    {
        flashRoutine = StartCoroutine(FlashSpotlights());
        isFlashing = true;
        audioSource.Play();
        PlayerUI.SetActive(true);
        PoliceAudio.SetActive(true);
        musicAudioSource.volume = 0f;
        police.SetActive(true);
    }

    /// <summary>
    /// The null check lets StopAlarm run before any alarm or twice in a row without calling
    /// StopCoroutine on nothing.
    /// </summary>
    public void StopAlarm()
    {
        if (flashRoutine != null)
        {
            StopCoroutine(flashRoutine);
            flashRoutine = null;
        }
        isFlashing = false;
        audioSource.Stop();
    }

    IEnumerator FlashSpotlights()
    {
        while (true)
        {
            // Toggle the spotlights' states.
            isFlashing = !isFlashing;
            spotlight1.enabled = isFlashing;
            spotlight2.enabled = !isFlashing;

            spotlight3.enabled = isFlashing;
            spotlight4.enabled = !isFlashing;

            // The swap after this wait and the next iteration's toggle give the same state, so the
            // pairs alternate once per wait: lights 1 and 3 lit, then 2 and 4, each for 1 /
            // flashSpeed seconds, one second at the default.
            yield return new WaitForSeconds(1f / flashSpeed);

            // Toggle the spotlights back.
            spotlight1.enabled = !isFlashing;
            spotlight2.enabled = isFlashing;

            spotlight3.enabled = !isFlashing;
            spotlight4.enabled = isFlashing;
        }
    }
}
