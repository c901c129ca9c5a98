// Stands in for Photon.Voice's audio input interfaces (IAudioDesc, IAudioReader) and AudioUtil.ILevelMeter: what a Recorder reads samples from, and how loud they are.
using System;

namespace Photon.Voice
{
    public interface IAudioDesc : IDisposable
    {
        int SamplingRate { get; }
        int Channels { get; }
        string Error { get; }
    }

    public interface IAudioReader<T> : IAudioDesc
    {
        bool Read(T[] buffer);
    }

    public static class AudioUtil
    {
        public interface ILevelMeter
        {
            float CurrentAvgAmp { get; }
        }
    }
}
