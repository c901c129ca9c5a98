/*
 * Asset holding a subtitle's full message and a flag recording whether it has entered the
 * transcript.
 */
using Gasimo.Subtitles;
using UnityEngine;

[CreateAssetMenu(fileName = "ScriptableObjects", menuName = "ScriptableObjects/FertilizationSubtitle")]
public class FertilizationSubtitleSO : ScriptableObject
{
    [TextArea(5, 20)] public string subtitleFullMessage;
    public bool hasBeenAddedToTranscript = false;
}
