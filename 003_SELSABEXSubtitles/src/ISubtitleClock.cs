/*
 * Defines the contract a component implements to report subtitle playback state.
 */
namespace SELSABEX.Subtitles
{
    public interface ISubtitleClock { SubtitlePlaybackState GetSubtitlePlaybackState(); }
}
