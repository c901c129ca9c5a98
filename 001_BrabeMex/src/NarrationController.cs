/*
 * Highlights subtitle words in step with narration by watching the audio output level. Start
 * splits fullSubtitle on spaces and starts a coroutine that waits until the AudioSource plays.
 * Every 0.05 seconds the coroutine reads 1024 output samples and takes the peak absolute value. A
 * drop below amplitudeThreshold at least minSilenceDuration after the previous word end counts as
 * the end of a word, and the yellow highlight moves to the next word. The text is cleared once
 * playback stops or every word is passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class NarrationController : MonoBehaviour
{
    public AudioSource narrationAudio;
    public float amplitudeThreshold = 0.05f; // Threshold to detect silence
    public float minSilenceDuration = 0.2f; // Minimum silence duration to consider a word end

    public TMP_Text subtitleText;
    public string fullSubtitle;

    private string[] words;
    /// <summary>
    /// Playback times at which sound resumed after silence, at most one for each word.
    /// </summary>
    private List<float> wordTimestamps;
    private Coroutine subtitleCoroutine;

    [NaughtyAttributes.Button("Play Narration")]
    void PlayTest()
    {
        narrationAudio.Play();
    }

    void Start()
    {
        // Splitting on single spaces means a double space yields an empty word, which still needs
        // its own silence to pass.
        words = fullSubtitle.Split(' ');
        wordTimestamps = new List<float>();
        StartCoroutine(AnalyzeAudioAndShowSubtitles());
    }

    IEnumerator AnalyzeAudioAndShowSubtitles()
    {
        while (narrationAudio.isPlaying == false)
        {
            yield return null;
        }
        float[] samples = new float[1024];
        float lastTimestamp = 0f;
        bool isSilent = true;

        int currentWordIndex = 0;
        subtitleText.text = FormatWithHighlight(words, currentWordIndex);

        while (narrationAudio.isPlaying && currentWordIndex < words.Length)
        {
            // Reads channel 0 only, from the samples most recently played.
            narrationAudio.GetOutputData(samples, 0);

            float maxAmplitude = 0f;
            foreach (var sample in samples)
            {
                maxAmplitude = Mathf.Max(maxAmplitude, Mathf.Abs(sample));
            }

            // Detect silence
            if (maxAmplitude > amplitudeThreshold && isSilent)
            {
                // End of silence, start of sound
                if (wordTimestamps.Count < words.Length)
                {
                    wordTimestamps.Add(narrationAudio.time);
                }
                isSilent = false;
            }
            else if (maxAmplitude <= amplitudeThreshold && !isSilent && narrationAudio.time - lastTimestamp > minSilenceDuration)
            {
                // Silence detected for a sufficient duration
                isSilent = true;
                lastTimestamp = narrationAudio.time;

                // Move to the next word
                currentWordIndex++;
                if (currentWordIndex < words.Length)
                {
                    subtitleText.text = FormatWithHighlight(words, currentWordIndex);
                }
            }

            yield return new WaitForSeconds(0.05f); // Slight delay to smooth processing
        }
        subtitleText.text = "";
    }

    string FormatWithHighlight(string[] words, int currentWordIndex)
    {
        string formattedText = "";
        for (int i = 0; i < words.Length; i++)
        {
            if (i == currentWordIndex)
            {
                // A TextMeshPro rich-text tag colors only the current word. The trailing space is
                // trimmed on return.
                formattedText += $"<color=yellow>{words[i]}</color> ";
            }
            else
            {
                formattedText += $"{words[i]} ";
            }
        }
        return formattedText.TrimEnd();
    }
}
