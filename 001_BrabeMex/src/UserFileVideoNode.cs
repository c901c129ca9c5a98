/*
 * Exposes a video's controls to a node graph as two operations, "time" and "percent". Both share
 * play, pause, restart and the play/pause, finish and playing outputs, and differ only in their
 * seek input and position output. Input flows act only on the instance whose bubble has ownership.
 * The video's play, pause and finish events are forwarded as output flows.
 */
using Pelvotia;
using UnityEngine;

public class UserFileVideoNode : AbstractMultiOpNode
{
    [SerializeField] private SpawnableUserFileVideo video;

    public FlowInputSocket play;
    public FlowInputSocket pause;
    public FlowInputSocket restart;
    public FlowInputSocket goToTime;
    public FlowInputSocket goToPercentage;
    
    public FlowOutputSocket onPlayPause;
    public FlowOutputSocket onFinish;
    
    public NumberInputSocket timeSocket;
    public NumberInputSocket percentSocket;
    public NumberOutputSocket currTime;
    public NumberOutputSocket currPercent;
    public LogicOutputSocket isPlaying;

    protected override void Start()
    {
        base.Start();
        video.eventVideoFinished += VideoFinished;
        // Play and pause both fire onPlayPause; the isPlaying output tells which one happened.
        video.eventVideoPlay += VideoPlayPause;
        video.eventVideoPause += VideoPlayPause;
    }

    protected override void RegisterOperations()
    {
        AddOperation("pelvotia_op_internal_files_video_time", "time", null, 1, new IReceiver[]
        {
            play, pause, restart, goToTime, timeSocket
        }, new ISender[]
        {
            onPlayPause, onFinish, currTime, isPlaying
        });
        
        AddOperation("pelvotia_op_internal_files_video_percent", "percent", null, 1, new IReceiver[]
        {
            play, pause, restart, goToPercentage, percentSocket
        }, new ISender[]
        {
            onPlayPause, onFinish, currPercent, isPlaying
        });
        
        play.onFlow.AddListener(() =>
        {
            if (Bubble.HasOwnership())
            {
                video.DoPlaySpecifically();
            }
        });
        pause.onFlow.AddListener(() =>
        {
            if (Bubble.HasOwnership())
            {
                video.DoPauseSpecifically();
            }
        });
        restart.onFlow.AddListener(() =>
        {
            if (Bubble.HasOwnership())
            {
                // OnTimeChanged takes a 0..1 fraction of the video, as the percentage input shows,
                // so 0 seeks to the start.
                video.OnTimeChanged(0);
            }
        });
        goToTime.onFlow.AddListener(() =>
        {
            if (Bubble.HasOwnership())
            {
                // timeSocket is read at the moment the flow arrives, and its value is passed on as
                // seconds.
                video.TryChangeTimeSeconds((float)timeSocket.GetSocketValue());
            }
        });
        goToPercentage.onFlow.AddListener(() =>
        {
            if (Bubble.HasOwnership())
            {
                // The percentage is divided by 100 and clamped, e.g. 50 becomes 0.5 and 150
                // becomes 1.
                video.OnTimeChanged(Mathf.Clamp01((float)percentSocket.GetSocketValue() / 100f));
            }
        });
        currTime.onAsked.AddListener(() =>
        {
            currTime.SetSocketValue(video.GetTimeInSeconds());
        });
        currPercent.onAsked.AddListener(() =>
        {
            // GetTime01 is scaled back to a percentage, e.g. 0.25 reports 25.
            currPercent.SetSocketValue(video.GetTime01() * 100f);
        });
        isPlaying.onAsked.AddListener(() =>
        {
            isPlaying.SetSocketValue(video.IsPlaying());
        });
    }

    private void VideoPlayPause()
    {
        onPlayPause.Flow();
    }
    private void VideoFinished()
    {
        onFinish.Flow();
    }

}
