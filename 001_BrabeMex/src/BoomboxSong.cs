/*
 * Holds a display name and an audio clip for one boombox song.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BoomboxSong", menuName = "ScriptableObjects/BoomboxSong")]
public class BoomboxSong : ScriptableObject
{
    public string songName;
    public AudioClip song;
}
