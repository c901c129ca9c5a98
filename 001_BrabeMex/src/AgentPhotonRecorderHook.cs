/*
 * Forwards whatever clip an agent's audio source holds into a Photon Voice recorder so that the
 * clip is transmitted. Awake fetches the source and its recorder. Update then polls each frame for
 * a new non-null clip, and on one it switches the recorder to clip input, enables transmission and
 * raises OnAudioClipChanged. Before the agent destroys a clip, transmission is turned off and the
 * recorder's clip is cleared. Once connected with a known master client, non-master clients
 * disable this component and the recorder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Voice.Unity;
using BRATAREL;
using UnityEngine;

public class AgentPhotonRecorderHook : MonoBehaviour
{
    [SerializeField] protected Agent agent;

    protected AudioSource audioSource;
    protected Recorder recorder;

    protected AudioClip previousClip;

    public event Action<AudioClip> OnAudioClipChanged;

    private void Awake()
    {
        // The handler starts a coroutine, but the recorder is cleared synchronously because that
        // work comes before the coroutine's first yield.
        agent.OnBeforeAudioClipDestroy += () => StartCoroutine(BeforeAudioClipDestroy());
        audioSource = agent.GetAudioSource;
        
        if (audioSource != null)
        {
            recorder = audioSource.GetComponent<Recorder>();
            previousClip = audioSource.clip;
        }
        
        StartCoroutine(InitRoutine());
    }

    private IEnumerator InitRoutine()
    {
        yield return new WaitUntil(() => PhotonNetwork.IsConnectedAndReady);
        yield return new WaitUntil(() => PhotonNetwork.MasterClient != null);

        if (!PhotonNetwork.IsMasterClient && recorder)
        {
            enabled = false;
            recorder.enabled = false;
        }
    }

    public IEnumerator BeforeAudioClipDestroy()
    {
        if (recorder != null)
        {
            recorder.TransmitEnabled = false;
            recorder.AudioClip = null;
        }

        yield return null;
    }

    void Update()
    {
        if (audioSource == null)
        {
            return;
        }

        if (recorder == null)
            return;

        // Check if AudioClip has changed
        if (audioSource.clip != previousClip && audioSource.clip != null)
        {
            previousClip = audioSource.clip;

            if (recorder.SourceType != Recorder.InputSourceType.AudioClip)
            {
                recorder.SourceType = Recorder.InputSourceType.AudioClip;
            }

            recorder.AudioClip = audioSource.clip;

            if (!recorder.TransmitEnabled)
            {
                recorder.TransmitEnabled = true;
            }

            OnAudioClipChanged?.Invoke(audioSource.clip);
        }
    }
}
