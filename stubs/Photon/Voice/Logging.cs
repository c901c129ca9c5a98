// Stands in for Photon.Voice's ILogger and LogLevel, Photon.Voice.Unity.Logger and VoiceComponentImpl.LogAction: Photon Voice's logging, to the console.
using System;
using UnityEngine;

namespace Photon.Voice
{
    public enum LogLevel { Error, Warning, Info, Debug, Trace }

    public interface ILogger
    {
        void Log(LogLevel level, string fmt, params object[] args);
    }
}

namespace Photon.Voice.Unity
{
    public class Logger : ILogger
    {
        readonly LogLevel level;

        public Logger(LogLevel level = LogLevel.Info) { this.level = level; }

        // Messages at this logger's level or more severe reach the console and VoiceComponentImpl.LogAction.
        public void Log(LogLevel level, string fmt, params object[] args)
        {
            if (level > this.level) return;
            string message = args == null || args.Length == 0 ? fmt : string.Format(fmt, args);
            if (level == LogLevel.Error) Debug.LogError(message);
            else if (level == LogLevel.Warning) Debug.LogWarning(message);
            else Debug.Log(message);
            VoiceComponentImpl.RaiseLog(message);
        }
    }

    public static class VoiceComponentImpl
    {
        public static Action<string> LogAction;

        internal static void RaiseLog(string message) { LogAction?.Invoke(message); }
    }
}
