/*
 * Captures a spoken recording from MicListener chunk notifications while a coroutine times it.
 * BeginListen starts ListenRoutine, which subscribes AddChunk to MicListener.OnNewChunk. Each
 * frame it adds to the elapsed time, and adds to the silence time while MicListener.IsTalking is
 * false. It stops once silence passes maxSilenceTime or elapsed time passes maxListenTime.
 * AddChunk pops queued byte chunks, trims their tails, converts them to samples and stores each
 * batch as a clip. RecordingFinish then unsubscribes, concatenates those clips into finalClip,
 * raises onFinishRecording and clears the counters.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using NaughtyAttributes;

public class RecordPlayerMicrophone : MonoBehaviour
{
    [SerializeField] private MicListener micListener;
    public UnityEvent onBeginRecording;
    public UnityEvent<AudioClip> onFinishRecording;
    public UnityEvent<AudioClip> onProcessChunk;
    public UnityEvent<float[]> onChunk;
    [SerializeField] private TextMeshProUGUI micStatusText;
    [SerializeField] private Slider silenceTimeSlider, totalTimeLeftSlider;
    [SerializeField] private float maxSilenceTime = 3f, maxListenTime = 15f;
    [SerializeField, DisableIf("true")] private float silenceTime, currentTime;
    [SerializeField] private int beginningChunksToIgnore = 2;
    [SerializeField] private int endSamplesToTrim = 50_000;

    [SerializeField] private AudioClip finalClip;
    [SerializeField] private AudioSource debugAudioSource;

    public float GetListenTimePercentage => currentTime / maxListenTime;
    [SerializeField] private List<AudioClip> chunkClips = new List<AudioClip>();

    private int minFreq, maxFreq;
    private int _ignoreChunks = 0;

    private bool listening;

    private void RecordingFinish()
    {
        MicListener.OnNewChunk -= AddChunk;
        listening = false;

        // Returns null when no chunk got past the skip count, so listeners of onFinishRecording
        // can receive null.
        finalClip = MergeAudioClips(chunkClips);
        onFinishRecording?.Invoke(finalClip);

        currentTime = 0;
        silenceTime = 0;
        _ignoreChunks = 0;
    }

    private void OnDisable()
    {
        // Only undoes an active recording; no clip is merged and onFinishRecording is not raised.
        if (!listening)
            return;
        MicListener.OnNewChunk -= AddChunk;
        listening = false;
        currentTime = 0;
        silenceTime = 0;
        _ignoreChunks = 0;
    }

    /// <summary>
    /// Assumes mono 44,100 Hz clips, as AddChunk creates them; chunks of 10,000 and 12,000 samples
    /// give one 22,000-sample clip of about 0.5 s.
    /// </summary>
    public static AudioClip MergeAudioClips(List<AudioClip> clips)
    {
        if (clips.Count == 0)
            return null;

        List<float> allSamples = new List<float>();

        // Concatenate all samples in order
        foreach (var clip in clips)
        {
            float[] samples = new float[clip.samples];
            clip.GetData(samples, 0);
            allSamples.AddRange(samples);
        }

        // Create merged clip
        AudioClip merged = AudioClip.Create("final result", allSamples.Count, 1, 44_100, false);
        merged.SetData(allSamples.ToArray(), 0);

        return merged;
    }

    private IEnumerator ListenRoutine()
    {
        micStatusText.text = "[Begin Speaking]";
        micStatusText.color = Color.gray;

        Microphone.GetDeviceCaps(Microphone.devices[0], out minFreq, out maxFreq);
        chunkClips.Clear();
        MicListener.OnNewChunk += AddChunk;
        Debug.Log("[Whisper]: Begin Listening");
        while (currentTime <= maxListenTime)
        {
            Debug.Log("IsTalking:" + MicListener.IsTalking);
            // Silence must be continuous: one talking frame resets it, so with maxSilenceTime 3
            // the loop ends only after more than 3 s without talk.
            if (MicListener.IsTalking == false)
            {
                silenceTime += Time.deltaTime;
                if (silenceTime > maxSilenceTime)
                    break;
            }
            else
                silenceTime = 0;

            silenceTimeSlider.value = silenceTime / maxSilenceTime;
            totalTimeLeftSlider.value = currentTime / maxListenTime;
            currentTime += Time.deltaTime;
            yield return null;
        }

        RecordingFinish();
        Debug.Log("[Whisper]: Stopped Listening. Parsing.");
        yield break;
    }

    private void AddChunk(int chunkCount)
    {
        // Ignore the first N chunks
        if (_ignoreChunks++ < beginningChunksToIgnore)
            return;

        Debug.Log("Adding chunk to whisper stream");

        List<float> mergedSamples = new List<float>();

        Debug.Log("chunkCount: " + chunkCount);
        for (int i = 0; i < chunkCount; i++)
        {
            var byteArray = MicListener.PopChunk();
            Debug.Log("chunk length: " + byteArray.Length);

            // Trim ending samples
            int samplesToKeep = byteArray.Length - endSamplesToTrim;
            if (samplesToKeep > 0)
            {
                byte[] trimmedBytes = new byte[samplesToKeep];
                System.Array.Copy(byteArray, trimmedBytes, samplesToKeep);

                float[] samples = AudioUtils.ConvertBytesToSamples(trimmedBytes);
                mergedSamples.AddRange(samples);
            }
        }

        onChunk?.Invoke(mergedSamples.ToArray());

        // Named after its index in chunkClips and stored as mono 44,100 Hz, the format
        // MergeAudioClips expects.
        AudioClip mergedChunk = AudioClip.Create($"{chunkClips.Count}", mergedSamples.Count, 1, 44_100, false);
        mergedChunk.SetData(mergedSamples.ToArray(), 0);

        chunkClips.Add(mergedChunk);
        onProcessChunk?.Invoke(mergedChunk);
    }

    [Button]
    public void BeginListen()
    {
        if (listening)
            return;
        // Blocks a second ListenRoutine while one runs. RecordingFinish or OnDisable clears it.
        listening = true;
        currentTime = 0;
        onBeginRecording?.Invoke();
        StartCoroutine(ListenRoutine());
    }

    public void EndListen()
    {
        // The loop condition is <=, so it runs one more frame, pushes currentTime past the limit
        // and then finishes.
        currentTime = maxListenTime;
    }

    [Button]
    public void DebugPlayClip()
    {
        debugAudioSource.PlayOneShot(finalClip);
    }
}
