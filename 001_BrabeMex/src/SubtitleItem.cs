/*
 * One subtitle cue: its text and its start and end times.
 */
using UnityEngine;

public class SubtitleItem
{
    public double StartTime { get; set; }
    public double EndTime { get; set; }
    public string text { get; set; }
}
