// Stands in for Photon.Voice.Unity's VoiceComponent, Recorder and Speaker: plain components that keep what they are set to (no microphone is captured and no voice is sent or played here).
using System;
using UnityEngine;

namespace Photon.Voice.Unity
{
    public class VoiceComponent : MonoBehaviour
    {
        ILogger logger;

        public ILogger Logger { get { return logger ?? (logger = new Logger()); } }
    }

    public class Recorder : VoiceComponent
    {
        public enum InputSourceType { Microphone, AudioClip, Factory }

        public bool TransmitEnabled { get; set; }
        public bool RecordingEnabled { get; set; }
        public InputSourceType SourceType { get; set; }
        public AudioClip AudioClip { get; set; }
        public bool LoopAudioClip { get; set; }
        public object UserData { get; set; }
        public Func<IAudioDesc> InputFactory { get; set; }
        // Nothing is captured here, so the level stays at silence.
        public AudioUtil.ILevelMeter LevelMeter { get; } = new SilentLevelMeter();

        public void RestartRecording() { }

        class SilentLevelMeter : AudioUtil.ILevelMeter
        {
            public float CurrentAvgAmp { get { return 0f; } }
        }
    }

    public class Speaker : VoiceComponent
    {
    }
}
