// Stands in for the Gasimo Subtitles package (Gasimo.Subtitles): a subtitle sequence asset and the container that plays it; plain, it shows nothing.
using UnityEngine;

namespace Gasimo.Subtitles
{
    public class SubtitleSequenceData : ScriptableObject
    {
    }

    public class SubtitleContainer : MonoBehaviour
    {
        public SubtitleSequenceData subtitleData;

        public void Play() { }

        public void Stop() { }
    }
}
