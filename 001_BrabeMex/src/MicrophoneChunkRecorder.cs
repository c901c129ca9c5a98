/*
 * Records speech into AudioClips while a static SpeechListener reports chunks, then joins them
 * into one clip. BeginListen starts ListenRoutine, which subscribes AddChunk to
 * SpeechListener.OnNewChunk and ticks each frame until silence outlasts maxSilenceTime or total
 * time passes maxListenTime. AddChunk turns popped byte chunks into mono 44100 Hz clips.
 * RecordingFinish unsubscribes, merges the clips and raises onFinishRecording. The listening flag
 * blocks overlapping sessions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

public class MicrophoneChunkRecorder : MonoBehaviour
{
    [SerializeField] private float maxSilenceTime = 3f;
    [SerializeField] private float maxListenTime = 15f;
    [SerializeField] int beginningChunksToIgnore = 2;
    [SerializeField] int endSamplesToTrim = 50000;

    [SerializeField] SpeechListener speechListener;
    [SerializeField][DisableIf("true")] float silenceTime;
    [SerializeField][DisableIf("true")] float currentTime;

    public UnityEvent onBeginRecording;
    public UnityEvent<AudioClip> onFinishRecording;
    public UnityEvent<AudioClip> onProcessChunk;
    public UnityEvent<float[]> onChunk;

    [SerializeField] List<AudioClip> chunkClips = new List<AudioClip>();
    [SerializeField] AudioClip finalClip;

    [SerializeField] AudioSource debugAudioSource;

    private int minFreq;
    private int maxFreq;

    /// <summary>
    /// Fraction of the listen budget used: 7.5 s of 15 s gives 0.5.
    /// </summary>
    public float GetListenTimePercentage => currentTime / maxListenTime;

    /// <summary>
    /// Counts OnNewChunk events in the session so the first beginningChunksToIgnore can be dropped.
    /// </summary>
    int _ignoreChunks;
    bool listening = false;

    void RecordingFinish()
    {
        SpeechListener.OnNewChunk -= AddChunk;

        listening = false;

        finalClip = MergeAudioClips(chunkClips);

        onFinishRecording?.Invoke(finalClip);

        // Counters reset here and in OnDisable, so a new session starts clean.
        currentTime=0;
        silenceTime=0;
        _ignoreChunks = 0;
    }

    void OnDisable(){
        // Acts only mid-session: it unsubscribes and resets the counters, but neither merges
        // chunks nor raises onFinishRecording.
        if(!listening) return;
        SpeechListener.OnNewChunk -= AddChunk;
        listening = false;
        currentTime=0;
        silenceTime=0;
        _ignoreChunks = 0;
    }

    public static AudioClip MergeAudioClips(List<AudioClip> clips){
        // An empty list yields null rather than a zero-length clip.
        if(clips.Count == 0) return null;

        List<float> allSamples = new List<float>();

        foreach(AudioClip c in clips){
            float[] samples = new float[c.samples];

            c.GetData(samples, 0);

            allSamples.AddRange(samples);
        }

        // Written as one channel at 44100 Hz, the same format AddChunk gives each chunk clip, so
        // the chunks join in list order.
        AudioClip finalClip = AudioClip.Create("final result", allSamples.Count, 1, 44100, false);
        finalClip.SetData(allSamples.ToArray(), 0);

        return finalClip;
    }

    IEnumerator ListenRoutine()
    {
        Debug.Log("Microphone.devices[0]: " + Microphone.devices[0]);
        Microphone.GetDeviceCaps(Microphone.devices[0], out minFreq, out maxFreq);

        // Chunk clips from the previous session are kept until this point.
        chunkClips.Clear();
        
        SpeechListener.OnNewChunk+=AddChunk;

        Debug.Log("Begin Listening");

         // After EndListen sets currentTime to maxListenTime, 15 <= 15 still passes once. That
         // frame's deltaTime pushes the time over, and the loop exits on the next check.
         while(currentTime <= maxListenTime){
            Debug.Log("IsTalking:" + SpeechListener.IsTalking);

            if(SpeechListener.IsTalking) silenceTime = 0;
            else silenceTime += Time.deltaTime;

            // Silence is checked before time advances. Any frame of talking resets the silence
            // count to zero.
            if(silenceTime > maxSilenceTime) break;
            
            currentTime += Time.deltaTime;

            yield return null;

        }

        Debug.Log("End Listening");
        
        RecordingFinish();

    }

    void AddChunk(int chunkCount){
       // Post-increment: with beginningChunksToIgnore at 2, the events seen with counter values 0
       // and 1 return early, and the third event is the first one processed.
       if(_ignoreChunks++ < beginningChunksToIgnore) return;

        Debug.Log("Adding chunk to whisper stream");

        List<float> floatsAll = new List<float>();

        Debug.Log("chunkCount: " + chunkCount);

        for(int i = 0; i < chunkCount; ++i){
            
            var chunk = SpeechListener.PopChunk();
            
            Debug.Log("chunk length: " + chunk.Length);

            
            // Drops the last endSamplesToTrim bytes of each chunk: a 60000-byte chunk with 50000
            // keeps 10000, and a chunk of 50000 or fewer adds nothing.
            int endIndex = chunk.Length - endSamplesToTrim;

            if(endIndex > 0){
                byte[] chunkArr = new byte[endIndex];

                Array.Copy(chunk, 0, chunkArr, 0, endIndex);

                var floats = AudioUtils.ConvertBytesToSamples(chunkArr);

                floatsAll.AddRange(floats);
            }

        }

        // Raised even when every chunk was too short, with an empty array; no clip is made in that
        // case.
        onChunk?.Invoke(floatsAll.ToArray());

        if(floatsAll.Count == 0) return;
        
        AudioClip clip = AudioClip.Create(string.Format("{0}",chunkClips.Count), floatsAll.Count, 1,44100,false);

        clip.SetData(floatsAll.ToArray(), 0);

        chunkClips.Add(clip);

        onProcessChunk?.Invoke(clip);
        
    }

    [Button]
    public void BeginListen(){
        if(listening) return;

        listening = true;
        
        currentTime=0;

        onBeginRecording?.Invoke();
        
        StartCoroutine(ListenRoutine());


    }

    public void EndListen(){
        currentTime = maxListenTime;
    }

    [Button]
    public void DebugPlayClip(){
        debugAudioSource.PlayOneShot(finalClip);
    }


}
