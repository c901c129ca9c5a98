/*
 * Plays a start, loop and stop sound trio and switches mixer snapshots to match. Begin moves to
 * the continuous snapshot and starts the begin and loop sources. End stops both, plays the end
 * sound and returns to the mechanical snapshot. The isPlaying flag turns repeated calls into
 * no-ops, so Begin and End only take effect alternately.
 */
using UnityEngine;

public class AudioSequence : MonoBehaviour
{
    public UnityEngine.Audio.AudioMixerSnapshot MechanicalSnapShot;
    public UnityEngine.Audio.AudioMixerSnapshot ContinuousSnapShot;
    [Range(0,1)]
    public float MechanicalTransitionTime = 0.5f;
    [Range(0, 1)]
    public float ContinuousTransitionTime = 0.5f;

    public AudioSource BeginSource;

    public AudioSource ContinuousSource;

    public AudioSource EndSource;

    private bool isPlaying;

    public bool IsPlaying => isPlaying;

    public void Begin()
    {
        if(IsPlaying)
            return;
        ContinuousSnapShot.TransitionTo(ContinuousTransitionTime);
        BeginSource.Play();
        ContinuousSource.Play();
        EndSource.Stop();
        isPlaying = true;
    }

    public void End()
    {
        if (!isPlaying)
            return;
        BeginSource.Stop();
        ContinuousSource.Stop();
        EndSource.Play();
        MechanicalSnapShot.TransitionTo(MechanicalTransitionTime);
        isPlaying = false;
    }

}
