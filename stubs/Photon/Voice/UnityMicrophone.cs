// Stands in for Photon.Voice.Unity.UnityMicrophone: Photon Voice's checks and start of an engine microphone device.
using System;
using UnityEngine;

namespace Photon.Voice.Unity
{
    public static class UnityMicrophone
    {
        // Null when the device can record; else why not. frequency is the suggested one, kept within what the device takes.
        public static string CheckDevice(ILogger logger, string logPrefix, string device, int suggestedFrequency, out int frequency)
        {
            frequency = suggestedFrequency;
            if (Array.IndexOf(Microphone.devices, device) < 0) return logPrefix + "no microphone device \"" + device + "\"";
            Microphone.GetDeviceCaps(device, out int minFrequency, out int maxFrequency);
            if (minFrequency != 0 || maxFrequency != 0) frequency = Mathf.Clamp(suggestedFrequency, minFrequency, maxFrequency);
            if (frequency != suggestedFrequency) logger.Log(LogLevel.Info, logPrefix + "frequency {0} Hz instead of {1} Hz", frequency, suggestedFrequency);
            return null;
        }

        public static AudioClip Start(string device, bool loop, int lengthSec, int frequency)
        {
            return Microphone.Start(device, loop, lengthSec, frequency);
        }
    }
}
