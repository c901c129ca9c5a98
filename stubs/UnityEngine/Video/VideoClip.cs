// Stands in for UnityEngine.Video.VideoClip: an imported video's length and frame rate (set here by whoever makes the clip).
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public double length { get; set; }
        public double frameRate { get; set; } = 30d;
    }
}
