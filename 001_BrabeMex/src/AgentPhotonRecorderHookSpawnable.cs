/*
 * Variant for spawned objects. It waits until the selection bubble of the parent spawnable is
 * ready, then takes the bubble's recorder and that recorder's audio source. It hands the source to
 * the agent and resets previousClip, so Update reacts only to later clip changes.
 */
using CreatorSpace;
using Photon.Pun;
using Photon.Voice.Unity;
using UnityEngine;

public class AgentPhotonRecorderHookSpawnable : AgentPhotonRecorderHook
{
    private void Start()
    {
        SelectionBubble.OnBubbleReady(transform.GetComponentInParent<SpawnableData>().gameObject, bubble =>
        {
            recorder = bubble.GetComponent<Recorder>();
            
            if (!PhotonNetwork.IsMasterClient && recorder)
            {
                enabled = false;
                recorder.enabled = false;
            }
            
            AudioSource src = recorder ? recorder.GetComponent<AudioSource>() : null;
            
            if (src)
            {
                audioSource = src;
                agent.audio_source = audioSource;
                previousClip = audioSource.clip;
            }
        });
    }
}
