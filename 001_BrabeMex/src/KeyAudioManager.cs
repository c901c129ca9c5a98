/*
 * Picks a random key-click clip.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeyAudioManager : MonoBehaviour
{
    public List<AudioClip> KeyClicks;

    public AudioClip GetClip()
    {
        // Range gives 0 to 99, and the modulo turns that into an index; with 3 clips, 99 maps to
        // 0.
        int clipNum = Random.Range(0, 100) % KeyClicks.Count;
        return KeyClicks[clipNum];
    }
}
