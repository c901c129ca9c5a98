using System.IO;
using System.Linq;
using BrabeMex.Startup;
using UnityEngine;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: the per-session lab report, written to the cache on each entry and, with no signed-in
    // user, moved to the saved reports when the cached ones are sent.
    public class LabReportTests : EngineRun
    {
        [Fact]
        public void SessionEntriesAreCachedAndAnUnsignedSessionIsMovedToSaved()
        {
            new GameObject("Account").AddComponent<VXRAccount>();
            var report = new GameObject("Lab report").AddComponent<LabReport>();
            EngineLoop.Run(2);
            report.OnModuleJoinedAndEntered(null);
            report.InitialPhotonTimestamp = 1;
            report.AddWithTimeStamp("Poured the acid");

            var logs = Path.Combine(Application.persistentDataPath, "ActivityLogs");
            var cached = Directory.GetFiles(Path.Combine(logs, "Cached"), "session_*.json").Single();
            var text = File.ReadAllText(cached);
            Assert.Contains("Entered module", text);
            Assert.Contains("Poured the acid", text);

            report.SaveCachedLabReports();
            EngineLoop.Run(3);
            Assert.False(File.Exists(cached));
            Assert.Equal(text, File.ReadAllText(Path.Combine(logs, "Saved", Path.GetFileName(cached))));
        }
    
        [Fact]
        public void ASignedInUsersCachedSessionWaitsInTheCacheWhileNobodyIsSignedIn()
        {
            new GameObject("Account").AddComponent<VXRAccount>();
            var report = new GameObject("Lab report").AddComponent<LabReport>();
            EngineLoop.Run(2);
            var cached = Path.Combine(Application.persistentDataPath, "ActivityLogs", "Cached");
            File.WriteAllText(Path.Combine(cached, "session_u42.json"), "{\"userID\":\"u42\",\"timestamp\":\"1\",\"logEntries\":[\"Weighed the salt\"]}");
            File.WriteAllText(Path.Combine(cached, "session_user.json"), "{\"userID\":\"\",\"timestamp\":\"2\",\"logEntries\":[\"Poured the acid\"]}");

            report.SaveCachedLabReports();
            EngineLoop.Run(3);

            Assert.Equal(new[] { "session_u42.json" }, Directory.GetFiles(cached).Select(Path.GetFileName));
            Assert.True(File.Exists(Path.Combine(cached, "..", "Saved", "session_user.json")));
        }
}
}
