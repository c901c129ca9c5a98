/*
 * Plays a list of subtitle sequences and their narration through a SubtitleContainer and an
 * AudioSource, lowering the current music while narration plays. subtitleIndex points one past the
 * sequence last started by PlayNextSubtitle, so replay and previous use subtitleIndex minus one,
 * and each completed teleport advances to the next sequence. Every start stops what is playing and
 * adds the text to the transcript the first time the sequence is heard. It then fades the music
 * down, and a coroutine fades it back when the narration audio ends. The subtitles and subtitleSOs
 * arrays are read with the same index.
 */
using System;
using System.Collections;
using Gasimo.Subtitles;
using UnityEngine;
using UnityEngine.UI;

/**
 * Director class that controls the lesson's narration.
 * 
 * @see Gasimo.Subtitles.SubtitleContainer
 */
public class SubtitleController : MonoBehaviour
{
    #region Private Fields
    [SerializeField]
    private SubtitleSequenceData[] subtitles;
    [SerializeField]
    private FertilizationSubtitleSO[] subtitleSOs;
    [SerializeField]
    private SubtitleContainer subtitleContainer;
    [SerializeField]
    private FertilizationTranscript transcript;
    [SerializeField]
    private bool playFirstSubtitleAfterDelay = true;

    [Header("Others")]
    [SerializeField]
    private FertilizationLocationManager locationManager;
    [SerializeField]
    private AudioSource subtitleAudioSource;
    [SerializeField]
    private RawImage subtitlesRawImage;

    [Header("Music Audio")]
    [SerializeField]
    private AudioSource[] musicAudioSources;
    [SerializeField]
    private float fadeDuration = 1f;
    [SerializeField]
    [Range(0f, 1f)]
    private float musicVolumeReductionFactor = 0.3f; 

    private AudioSource currentMusicSource;
    private int musicIndex;
    /// <summary>
    /// Advanced after playing, so it is 1 while sequence 0 plays.
    /// </summary>
    public int subtitleIndex;
    private Coroutine currentSubtitleCoroutine;
    private float[] originalMusicVolumes;
    #endregion

    #region Unity Life Cycle Functions
    /**
     * Sets up a listener for the <c>FertilizationLocationManager::OnTeleportCompleteDelegate</c>.
     * This listener allows for subtitles to play only when the teleportation is finished.
     * 
     * @see FertilizationLocationManager
     */
    void Start()
    {
        foreach (FertilizationSubtitleSO SO in subtitleSOs)
        {
            // Flags are cleared so each sequence is added to the transcript again during this run.
            SO.hasBeenAddedToTranscript = false;
        }

        locationManager.OnTeleportComplete += PlayNextSubtitle;
        SetCurrentMusicSource(musicAudioSources[0]); // Default starting music
        musicIndex = 0;
        // Volumes are captured here, before any fade, and are the levels restored after narration.
        originalMusicVolumes = new float[musicAudioSources.Length];
        // The starting volume of every music source is stored.
        for (int i = 0; i < musicAudioSources.Length; i++)
            originalMusicVolumes[i] = musicAudioSources[i].volume;

        if (playFirstSubtitleAfterDelay)
            StartCoroutine(PlayFirstSubtitleWhenReady());
    }

    private IEnumerator PlayFirstSubtitleWhenReady()
    {
        // Fixed wait of 5 seconds before the first sequence, apart from any teleport.
        yield return new WaitForSeconds(5);
        PlayNextSubtitle();
    }
    #endregion

    #region Test Functions for NaughtyAttributes
    [NaughtyAttributes.Button("Play Current Narration")]
    private void PlayTest()
    {
        if (subtitles.Length == 0)
            return;

        PlayCurrentSubtitle();
    }

    [NaughtyAttributes.Button("Play Next Narration")]
    private void PlayNext()
    {
        PlayNextSubtitle();
    }

    [NaughtyAttributes.Button("Play Previous Narration")]
    private void PlayPrevious()
    {
        PlayPreviousSubtitle();
    }

    [NaughtyAttributes.Button("Stop Subtitle")]
    private void StopTest()
    {
        StopCurrentSubtitle();
    }
    #endregion

    #region Subtitle Logic
    public void PlayNextSubtitle()
    {
        PlayCurrentSubtitle();

        // Stops rising at subtitles.Length. Example: with 3 sequences and index 3, a call only
        // stops playback, since PlayCurrentSubtitle rejects the index.
        if (subtitleIndex < subtitles.Length)
            subtitleIndex++;
    }
    public void PlayPreviousSubtitle()
    {
        // Needs at least two sequences started. At index 2 the index becomes 1 and sequence 0
        // plays again. At 1 nothing happens.
        if (subtitleIndex > 1)
        {
            subtitleIndex--;
            PlaySubtitle(subtitleIndex - 1);
        }
    }

    public void ReplayCurrentSubtitle()
    {
        // At index 0 the value −1 is rejected by PlaySubtitle's range check, after it has stopped
        // playback.
        PlaySubtitle(subtitleIndex - 1);
    }

    public void StopCurrentSubtitle()
    {
        subtitleContainer.Stop();
        subtitleAudioSource.Stop();
        // Fades the music back to its stored volume, even if nothing was playing.
        StartCoroutine(FadeMusicVolume(currentMusicSource, originalMusicVolumes[musicIndex], fadeDuration));
    }

    /**
     * Plays the subtitle based on <c>subtitleIndex</c>.
     * 
     * Audio sources are first stopped with <c>StopCurrentSubtitle</c>.
     */
    private void PlayCurrentSubtitle()
    {
        StopCurrentSubtitle();

        // Playback is stopped before this check, so an out-of-range index still silences the
        // current narration.
        if (subtitleIndex < 0 || subtitleIndex >= subtitles.Length)
            return;

        subtitleContainer.subtitleData = subtitles[subtitleIndex];

        if (subtitleSOs[subtitleIndex].hasBeenAddedToTranscript == false)
        {
            transcript.AddEntryToTranscript(subtitleSOs[subtitleIndex].subtitleFullMessage);
            subtitleSOs[subtitleIndex].hasBeenAddedToTranscript = true;
        }

        subtitleContainer.Play();
        subtitleAudioSource.Play();
        // Lowers the music to (1 − factor) of its stored original volume, not of its current
        // level.
        StartCoroutine(FadeMusicVolume(currentMusicSource, originalMusicVolumes[musicIndex] * (1 - musicVolumeReductionFactor), fadeDuration));
        StartCoroutine(WaitForNarrationToFinish());
    }
    /// <summary>
    /// Same steps as PlayCurrentSubtitle for a given index, leaving the subtitleIndex field
    /// unchanged. The parameter hides the field.
    /// </summary>
    private void PlaySubtitle(int subtitleIndex)
    {
        StopCurrentSubtitle();

        if (subtitleIndex < 0 || subtitleIndex >= subtitles.Length)
            return;

        subtitleContainer.subtitleData = subtitles[subtitleIndex];

        if (subtitleSOs[subtitleIndex].hasBeenAddedToTranscript == false)
        {
            transcript.AddEntryToTranscript(subtitleSOs[subtitleIndex].subtitleFullMessage);
            subtitleSOs[subtitleIndex].hasBeenAddedToTranscript = true;
        }

        subtitleContainer.Play();
        subtitleAudioSource.Play();
        StartCoroutine(FadeMusicVolume(currentMusicSource, originalMusicVolumes[musicIndex] * (1 - musicVolumeReductionFactor), fadeDuration));
        StartCoroutine(WaitForNarrationToFinish());
    }
    private IEnumerator WaitForNarrationToFinish()
    {   
        // Wait until narration starts playing
        yield return new WaitWhile(() => !subtitleAudioSource.isPlaying);

        // Allow one frame for stable playing state
        yield return null;

        // Now wait until narration stops playing
        yield return new WaitWhile(() => subtitleAudioSource.isPlaying);

        // Restores whichever music source is current when the narration ends.
        StartCoroutine(FadeMusicVolume(currentMusicSource, originalMusicVolumes[musicIndex], fadeDuration));
    }

    /**
     * Wrong subtitle logic:
     * - stops all subtitles
     * - plays the wrong answer audio.
     * 
     * @param subtitle is the assigned incorrect subtitle audio to play.
     */
    public void PlayIncorrectAnswerSubtitle(SubtitleSequenceData subtitle, FertilizationSubtitleSO subtitleSO)
    {
        // Stopping also fades the music back up. The narration AudioSource is not played, and the
        // transcript entry is added on every call, with no added-once flag.
        StopCurrentSubtitle();
        subtitleContainer.subtitleData = subtitle;
        transcript.AddEntryToTranscript(subtitleSO.subtitleFullMessage);
        subtitleContainer.Play();
    }

    private IEnumerator FadeMusicVolume(AudioSource musicSource, float targetVolume, float duration)
    {
        if (musicSource == null) yield break;

        float startVolume = musicSource.volume;
        float elapsedTime = 0f;

        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            // Example: fading from 0.8 to 0.56 over 1 s gives 0.68 after 0.5 s. Mathf.Lerp clamps
            // its fraction, so the last step cannot overshoot.
            musicSource.volume = Mathf.Lerp(startVolume, targetVolume, elapsedTime / duration);
            yield return null;
        }

        // Also covers a duration of 0 or less, where the loop never runs.
        musicSource.volume = targetVolume; // Ensure the final volume is exact
    }
    #endregion

    #region External Functionalities
    public void SetCurrentMusicSource(AudioSource newMusicSource)
    {
        currentMusicSource = newMusicSource;
        // IndexOf returns −1 for a source that is not in musicAudioSources, and
        // originalMusicVolumes is later read with musicIndex.
        musicIndex = Array.IndexOf(musicAudioSources, newMusicSource);
    }

    public void SetSubtitlesActive(bool active)
    {
        // Shows or hides only the RawImage; subtitle and audio playback go on.
        subtitlesRawImage.enabled = active;
    }
    #endregion


    #region Debugging
    public void PlayMusicSource()
    {
        if (currentMusicSource)
            currentMusicSource.Play();
    }

    public void StopMusicSource()
    {
        if (currentMusicSource)
            currentMusicSource.Stop();
    }
    #endregion
}
