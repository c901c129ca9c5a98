// Stands in for UnityEngine.AudioSettings: the DSP buffer size and the output sample rate.
namespace UnityEngine
{
    public static class AudioSettings
    {
        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers) { bufferLength = 1024; numBuffers = 4; }
        public static int outputSampleRate { get { return 48000; } }
    }
}
