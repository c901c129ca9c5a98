/*
 * Physical museum button that also carries the AudioSource used for music.
 */
using UnityEngine;

public class MusicMuseumButton : PhysicalMuseumButton
{
    public AudioSource source;
}
