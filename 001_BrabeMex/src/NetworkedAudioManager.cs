/*
 * Holds one audio player and closes its panel on request, doing nothing when none is set.
 */
using UnityEngine;

public class NetworkedAudioManager : MonoBehaviour
{
    public AudioPlayerManager currentlyPlayedAudioPlayer {  get; set; }

    public void StopCurrentAudio()
    {
        currentlyPlayedAudioPlayer?.HandleCloseAudioPanel();
    }
}
