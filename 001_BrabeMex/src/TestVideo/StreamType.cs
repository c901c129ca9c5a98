/*
 * Media stream sources: microphone, camera at two qualities, screen or window share, and WebGL
 * screen share.
 */
namespace TestVideo
{
    public enum StreamType
    {
        Mic,
        Camera,
        CameraLow,
        ScreenShare,
        WindowShare,
        WebGLScreenShare
    }
}
