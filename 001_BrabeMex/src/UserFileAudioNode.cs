/*
 * Visual-scripting node that connects flow sockets to a SpawnableUserFileAudio. Play and pause
 * inputs reach the audio script only on the client holding bubble ownership. Audio play, pause and
 * loop events fire output flows, and isPlaying answers queries from the script's current state.
 */
using Pelvotia;
using UnityEngine;

public class UserFileAudioNode : AbstractNode
{
    public FlowInputSocket play;
    
    public FlowInputSocket pause;
    
    public FlowOutputSocket onPlayPause;

    public FlowOutputSocket onLoop;
    
    public LogicOutputSocket isPlaying;
    
    [SerializeField]
    private SpawnableUserFileAudio audioScript;

    protected override void Start()
    {
        base.Start();

        // Play and pause events both fire the single onPlayPause output.
        audioScript.eventAudioPlay += AudioPlayPause;
        audioScript.eventAudioPause += AudioPlayPause;
        audioScript.eventAudioLoop += AudioLooped;
        
        play.onFlow.AddListener(() =>
        {
            if (Bubble.HasOwnership())
            {
                audioScript.SetPlaying(true);
            }
        });
        
        pause.onFlow.AddListener(() =>
        {
            if (Bubble.HasOwnership())
            {
                audioScript.SetPlaying(false);
            }
        });

        isPlaying.onAsked.AddListener(() =>
        {
            isPlaying.SetSocketValue(audioScript.IsPlaying());
        });
    }

    private void AudioPlayPause()
    {
        onPlayPause.Flow();
    }

    private void AudioLooped()
    {
        onLoop.Flow();
    }
}
