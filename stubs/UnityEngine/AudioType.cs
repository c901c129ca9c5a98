// Stands in for UnityEngine.AudioType: the audio formats that UnityWebRequestMultimedia and DownloadHandlerAudioClip are given.
namespace UnityEngine
{
    public enum AudioType
    {
        MPEG,
        WAV
    }
}
