/*
 * Enumerates audio codecs, video formats and adaptive stream kinds, each with explicit values;
 * Unknown is 4 in both codec enums and None is 0.
 */
namespace YoutubeLight
{
    public enum AudioType
    {
        Aac = 0,
        Mp3 = 1,
        Opus = 2,
        Vorbis = 3,
        Unknown = 4
    }

    public enum VideoType
    {
        Mobile = 0,
        Flash = 1,
        Mp4 = 2,
        WebM = 3,
        Unknown = 4
    }

    public enum AdaptiveType
    {
        None = 0,
        Audio = 1,
        Video = 2,
        Audio_Video = 3
    }
}
