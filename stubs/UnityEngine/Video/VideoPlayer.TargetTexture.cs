// Stands in for UnityEngine.Video.VideoPlayer.targetTexture (called by 001's media players): the render texture the video draws into, kept as set.
namespace UnityEngine.Video
{
    public sealed partial class VideoPlayer
    {
        public RenderTexture targetTexture { get; set; }
    }
}
