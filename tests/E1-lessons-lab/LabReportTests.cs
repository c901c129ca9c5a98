/*
 * Runs the lab report end to end inside an engine run. Each test builds an account and a LabReport
 * on fresh GameObjects, steps the engine loop so they start, adds entries, calls
 * SaveCachedLabReports, and then waits for the files under ActivityLogs to settle. The constructor
 * resets RoutesStart and starts a server on the data root. It then points UnityWebRequest at that
 * server, so uploads land there and can be read back through RoutesStart.Goals. Dispose undoes
 * these steps in reverse order before the base cleanup runs.
 */
using System.IO;
using System.Linq;
using BrabeMex.Startup;
using Newtonsoft.Json.Linq;
using ProgramServer;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: the per-session lab report, written to the cache on each entry and, when the cached ones are sent,
    // uploaded to the signed-in user's account (the stand-in labs API) or, with no user, moved to the saved reports.
    public class LabReportTests : EngineRun
    {
        readonly StandInServer server;

        public LabReportTests()
        {
            RoutesStart.Reset();
            server = StandInServer.Start(0, DataRoot);
            // The override is static, so it reaches every request in the process, and Dispose must
            // clear it before another test runs.
            UnityWebRequest.ServerOverride = server.BaseUrl;
        }

        public override void Dispose()
        {
            UnityWebRequest.ServerOverride = null;
            server.Stop();
            base.Dispose();
        }

        // A signed-in user's session, with a line a lesson's event writes, is uploaded to the account and leaves the cache;
        // a second session, sent after the server ended the sign-in, is refused and stays cached for later.
        [Fact]
        public void ASignedInUsersSessionIsUploadedToTheAccountAndARefusedOneStaysCached()
        {
            var account = new GameObject("Account").AddComponent<VXRAccount>();
            var report = new GameObject("Lab report").AddComponent<LabReport>();
            EngineLoop.Run(2);
            System.Threading.Tasks.Task<(bool, bool)> login = null;
            // The login is posted onto the engine loop instead of being called directly, and its
            // task is captured so the wait below can check the task as well as IsLoggedIn.
            EngineLoop.Post(() => login = account.Login("ada@example.org", "pw", "", false));
            Assert.True(EngineLoop.RunUntil(() => login != null && login.IsCompleted && account.IsLoggedIn, 3000));
            var cached = Path.Combine(Application.persistentDataPath, "ActivityLogs", "Cached");

            // Starting a session writes "Entered module" as the first entry, as the assert on
            // logEntries[0] shows.
            report.OnModuleJoinedAndEntered(null);
            report.InitialPhotonTimestamp = 1;
            // The entry arrives through LabReportEventUtility, the path a lesson's event uses,
            // rather than through the report directly.
            new GameObject("Step").AddComponent<LabReportEventUtility>().AddToReport("Weighed the salt");
            report.SaveCachedLabReports();
            // An empty Cached folder is taken as the sign that the upload went through.
            Assert.True(EngineLoop.RunUntil(() => Directory.GetFiles(cached).Length == 0, 3000));

            // Single() fails the test unless exactly one report reached the account.
            var sent = JObject.Parse(RoutesStart.Goals("ada@example.org").Single());
            Assert.Equal("brabemex", (string)sent["applicationName"]);
            Assert.Equal("Entered module", (string)sent["logEntries"][0]);
            // Only the prefix is checked, because a bracketed stamp follows the text.
            Assert.StartsWith("Weighed the salt [", (string)sent["logEntries"][1]);

            // The sign-in is ended on the server only, so the client still thinks it is signed in
            // and its next upload is refused.
            RoutesStart.EndSessions("ada@example.org");
            report.OnModuleJoinedAndEntered(null);
            report.InitialPhotonTimestamp = 1;
            report.AddWithTimeStamp("Poured the acid");
            string error = null;
            // Keeps the latest message that starts with "Error:" and leaves the captured value
            // alone for every other message.
            Application.LogCallback onLog = (message, stack, type) => error = message.StartsWith("Error:") ? message : error;
            Application.logMessageReceived += onLog;
            report.SaveCachedLabReports();
            // The result is stored before the handler is removed, so the handler is unsubscribed
            // even when the wait times out.
            bool refused = EngineLoop.RunUntil(() => error != null, 3000);
            Application.logMessageReceived -= onLog;
            Assert.True(refused);
            Assert.Contains("401", error);
            // Single() also proves that the refused session is the only cached file.
            Assert.Contains("Poured the acid", File.ReadAllText(Directory.GetFiles(cached).Single()));
            Assert.Single(RoutesStart.Goals("ada@example.org"));
        }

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

            // With nobody signed in, saving moves the file from Cached to Saved under the same
            // name, and the content is unchanged.
            report.SaveCachedLabReports();
            EngineLoop.Run(3);
            Assert.False(File.Exists(cached));
            Assert.Equal(text, File.ReadAllText(Path.Combine(logs, "Saved", Path.GetFileName(cached))));

            // A later entry writes the session to the cache again; the next pass replaces the saved copy.
            report.AddWithTimeStamp("Weighed the salt");
            report.SaveCachedLabReports();
            EngineLoop.Run(3);
            Assert.False(File.Exists(cached));
            // The later entry is in the saved copy, so the second move overwrote the earlier saved
            // file.
            Assert.Contains("Weighed the salt", File.ReadAllText(Path.Combine(logs, "Saved", Path.GetFileName(cached))));
        }
    
        [Fact]
        public void ASignedInUsersCachedSessionWaitsInTheCacheWhileNobodyIsSignedIn()
        {
            new GameObject("Account").AddComponent<VXRAccount>();
            var report = new GameObject("Lab report").AddComponent<LabReport>();
            EngineLoop.Run(2);
            var cached = Path.Combine(Application.persistentDataPath, "ActivityLogs", "Cached");
            // Both sessions are written by hand: one carries a userID and the other has an empty
            // one.
            File.WriteAllText(Path.Combine(cached, "session_u42.json"), "{\"userID\":\"u42\",\"timestamp\":\"1\",\"logEntries\":[\"Weighed the salt\"]}");
            File.WriteAllText(Path.Combine(cached, "session_user.json"), "{\"userID\":\"\",\"timestamp\":\"2\",\"logEntries\":[\"Poured the acid\"]}");

            report.SaveCachedLabReports();
            EngineLoop.Run(3);

            // Only the session with a userID stays cached while no account is signed in, and the
            // other one moves to Saved.
            Assert.Equal(new[] { "session_u42.json" }, Directory.GetFiles(cached).Select(Path.GetFileName));
            Assert.True(File.Exists(Path.Combine(cached, "..", "Saved", "session_user.json")));
        }
}
}
