using System;
using System.IO;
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
            EngineLoop.Reset();
            try { Directory.Delete(DataRoot, true); } catch (IOException) { }
        }
    }
}
