// Stands in for UnityEngine.Microphone: one stand-in device that records silence into a clip whose write position follows the frame clock.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Microphone
    {
        const string Device = "Stand-in Microphone";

        class Recording { public AudioClip Clip; public bool Loop; public float StartedAt; }
        static readonly Dictionary<string, Recording> recordings = new Dictionary<string, Recording>();

        static Microphone() { EngineLoop.EngineReset += () => recordings.Clear(); }

        public static string[] devices { get { return new[] { Device }; } }

        static string Key(string deviceName) { return string.IsNullOrEmpty(deviceName) ? Device : deviceName; }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            string key = Key(deviceName);
            if (key != Device) { Debug.LogError("Microphone device " + deviceName + " not found"); return null; }
            var clip = AudioClip.Create("Microphone", Mathf.Max(1, lengthSec * frequency), 1, frequency, false);
            recordings[key] = new Recording { Clip = clip, Loop = loop, StartedAt = Time.time };
            return clip;
        }

        public static void End(string deviceName) { recordings.Remove(Key(deviceName)); }

        public static bool IsRecording(string deviceName)
        {
            if (!recordings.TryGetValue(Key(deviceName), out var r)) return false;
            if (!r.Loop && Written(r) >= r.Clip.samples) { recordings.Remove(Key(deviceName)); return false; }
            return true;
        }

        static long Written(Recording r) { return (long)((Time.time - r.StartedAt) * r.Clip.frequency); }

        // The frame the device writes next: it advances with time and wraps round a looping clip.
        public static int GetPosition(string deviceName)
        {
            if (!recordings.TryGetValue(Key(deviceName), out var r)) return 0;
            long written = Written(r);
            return r.Loop ? (int)(written % r.Clip.samples) : (int)System.Math.Min(written, r.Clip.samples);
        }

        // Any frequency the caller asks for: the engine answers 0 and 0 for such a device.
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = 0; maxFreq = 0; }
    }
}
