using UnityEngine;

namespace SELSABEX.Subtitles
{
    /// <summary>
    /// Base of the playback clock components that a SELSABEXSubtitleManager polls once per frame
    /// for each of its playback sources.
    /// </summary>
    public abstract class SubtitlePlaybackClock : MonoBehaviour, ISubtitleClock
    {
        public abstract SubtitlePlaybackState GetSubtitlePlaybackState();
    }
}
