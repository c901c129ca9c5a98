using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Program.Tests
{
    // Each test starts a fresh run of the stand-in engine, with a data folder of its own and none of the named network
    // messages (telegrams) that an earlier test's objects registered, as after a module exit.
    public abstract class EngineRun : IDisposable
    {
        protected readonly string DataRoot = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));

        protected EngineRun()
        {
            EngineLoop.Reset(DataRoot);
            TelegramSystem.Telegram.ResetTelegram();
        }

        public virtual void Dispose()
        {
            // The local labs user and the lab report are static state of the program; the next run starts without them, as the
            // program does.
            typeof(BrabeMex.AI.LabsAIConversationUser).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(LabReport).GetProperty("Instance").SetValue(null, null);
            EngineLoop.Reset();
            try { Directory.Delete(DataRoot, true); } catch (IOException) { }
        }
    }
}
