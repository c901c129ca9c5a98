// Stands in for UnityEngine.ScreenCapture: nothing is drawn here, so there is no screenshot to write.
namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) { }
    }
}
