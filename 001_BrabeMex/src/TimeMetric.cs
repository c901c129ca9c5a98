/*
 * Reports the seconds since its GameTask last became available as the metric Value. When
 * TrackAccuracy is set, it also records timestamps from the task's pause-incorrect and
 * resume-incorrect events.
 */
using System.Collections.Generic;
using ExtensionMethods;
using TMPro;
using UnityEngine;


[System.Serializable]
public class TimeMetric : Metric<float>
{
    public bool Protected;
    public bool TrackAccuracy = false;
    public string AccuracyTag;

    private float TaskStartTime;
    private List<float> PauseIncorrectTimeStamps; // Time the task is stopped
    private List<float> PlayIncorrectTimeStamps; // Time the task is resumed after stopping

    public override float Value { get { return TotalTime; } }

    /// <summary>
    /// Example: available at 12 s and read at 30 s gives 18; before the first OnAvailable
    /// TaskStartTime is 0, so it gives the time since startup.
    /// </summary>
    private float TotalTime { get { return Time.time - TaskStartTime; } }
    private float IncorrectTime
    {
        get
        {
            float time = 0.0f;
            // Pairs entries by index over the play list's count, so the pause list must hold at
            // least as many entries.
            for (int i = 0; i < PlayIncorrectTimeStamps.Count; i++)
            {
                time += PauseIncorrectTimeStamps[i] - PlayIncorrectTimeStamps[i];
            }
            return time;
        }
    }

    public override bool Init(GameTask task)
    {
        // Goes on only when base.Init succeeds, and returns true once it has subscribed.
        if (!base.Init(task))
        {
            return false;
        }
        // Each availability event resets the start, so a task made available again restarts the
        // count.
        task.OnAvailable += SetStartTime;
        task.OnComplete += SetEndTime;
        if(TrackAccuracy)
        {
            task.PauseIncorrectTime += PauseTimeIncorrect;
            task.ResumeIncorrectTime += PlayTimeIncorrect;
        }


        PauseIncorrectTimeStamps = new List<float>();
        PlayIncorrectTimeStamps = new List<float>();
        return true;
    }

    private void SetStartTime (GameTask task)
    {
        TaskStartTime = Time.time;
    }

    private void PauseTimeIncorrect(GameTask task)
    {
        PauseIncorrectTimeStamps.Add(Time.time);
    }

    private void PlayTimeIncorrect(GameTask task)
    {
        PlayIncorrectTimeStamps.Add(Time.time);
    }

    private void SetEndTime (GameTask task)
    {
    }


}
