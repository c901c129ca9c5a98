/*
 * Tests the Portico launch and reporting layer against the server at Server.BaseUrl. The
 * PorticoRun base supplies launch parameters, sessions, the Received statement list and
 * ReceivedVerbs. PorticoHelper starts a session and raises success or failure. PorticoReporting
 * sends completion and result statements and reads them back, and LaunchParameters parses the
 * command line the session depends on. Most tests follow one order: launch or start a session,
 * step the engine until a given number of statements has arrived, then inspect those statements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GarbeNix;
using GarbeNix.Reporting;
using GarbeNix.Reporting.Statements;
using Newtonsoft.Json.Linq;
using ProgramServer;
using UnityEngine;
using Xunit;

namespace Program.Tests.P004
{
    public class PorticoTests : PorticoRun
    {
        [Fact]
        public void PorticoHelperStartsTheSessionAndSendsLaunchedAndInitialized()
        {
            Launch();
            int successes = 0, failures = 0;
            OnLoop(() =>
            {
                var helper = new GameObject("Portico").AddComponent<PorticoHelper>();
                helper.OnSuccess.AddListener(() => successes++);
                helper.OnFailure.AddListener(() => failures++);
            });
            // Created before the helper has run, so it must still be waiting. It stops waiting
            // once the session succeeds.
            var wait = new WaitForPortico();
            Assert.True(wait.keepWaiting);

            Assert.True(EngineLoop.RunUntil(() => successes > 0));

            Assert.False(wait.keepWaiting);
            Assert.Equal(0, failures);
            Assert.Equal("Fire Drill", Portico.ModuleName);
            // Starting the session must send exactly Launched, then Initialized.
            Assert.True(RunUntilReceived(2));
            Assert.Equal(new[] { "Launched", "Initialized" }, ReceivedVerbs);
        }

        [Fact]
        public void WithoutLaunchParametersInitializationFailsAndNothingIsSent()
        {
            var results = new List<bool>();
            Portico.InitializeResultHandler handler = results.Add;
            // A named handler is kept so that it can be removed after the run, leaving the static
            // event as it was.
            Portico.OnInitialized += handler;
            int failures = 0;
            OnLoop(() => new GameObject("Portico").AddComponent<PorticoHelper>().OnFailure.AddListener(() => failures++));

            EngineLoop.Run(30);
            Portico.OnInitialized -= handler;

            // Without Launch there are no parameters. The event reports false once, the helper
            // fails once, and the server receives nothing.
            Assert.False(Portico.IsAvailable);
            Assert.Equal(new[] { false }, results);
            Assert.Equal(1, failures);
            Assert.Empty(Received);
        }

        [Fact]
        public void CompletionAndResultsAreSentAndReadBack()
        {
            StartSession();
            // Sixty frames let session time accumulate so that the reported duration is positive.
            EngineLoop.Run(60);
            Assert.True(PorticoReporting.SessionDuration > 0);

            // The helper's completion is the third statement. The result sent below is the fourth.
            OnLoop(() => new GameObject("Portico").AddComponent<PorticoHelper>().SendCompletion(false));
            Assert.True(RunUntilReceived(3));
            Task<bool> sent = null;
            OnLoop(() => sent = PorticoReporting.SendCompletionAsync(new Result { Completion = true, Response = "Exit found", Score = new Score { Raw = 7, Max = 10 } }));
            Assert.True(EngineLoop.RunUntil(() => sent.IsCompleted));
            Assert.True(sent.Result);

            Task<IReadOnlyCollection<Statement>> read = null;
            OnLoop(() => read = PorticoReporting.GetStatements());
            Assert.True(EngineLoop.RunUntil(() => read.IsCompleted));

            var statements = read.Result.ToArray();
            Assert.Equal(4, statements.Length);
            // The helper's completion carries completion true, success false and a positive
            // duration.
            var helperCompletion = statements[2].Result;
            Assert.Equal(true, helperCompletion.Completion);
            Assert.Equal(false, helperCompletion.Success);
            Assert.True(helperCompletion.Duration > 0);
            var result = statements[3].Result;
            // The explicit Result is sent as given: the unset Success stays null, and no scaled
            // score is derived from raw 7 of max 10.
            Assert.Null(result.Success);
            Assert.Equal("Exit found", result.Response);
            Assert.Equal(7f, result.Score.Raw);
            Assert.Equal(10f, result.Score.Max);
            Assert.Null(result.Score.Scaled);
        }

        [Fact]
        public void AReportAnsweredWithAnEmptyTimeoutFailsWithoutThrowing()
        {
            StartSession();
            // Inserted at index 0, this route answers statement posts with an empty body and
            // status 408 ahead of the normal routes. The finally block removes it again so that
            // later tests see the usual routes.
            var timeout = new Route("POST", "/v3/session/xapi/1.0.0/statements", (request, match) => Response.Text("", 408));
            Routes.Table.Insert(0, timeout);
            Task<bool> sent = null;
            try
            {
                OnLoop(() => sent = PorticoReporting.SendCompletionAsync(true, true));
                Assert.True(EngineLoop.RunUntil(() => sent.IsCompleted));
            }
            finally { Routes.Table.Remove(timeout); }
            // The failure arrives as a false result, not a faulted task. A faulted task would make
            // Result throw.
            Assert.False(sent.Result);
        }

        [Fact]
        public void AStatementsJsonAsTheServerReceivesIt()
        {
            StartSession();
            Assert.True(RunUntilReceived(2));
            // Ninety frames before sending give the statement a nonzero duration to check.
            EngineLoop.Run(90);

            OnLoop(() => PorticoReporting.SendCompletion(true, true, 1.4f));
            Assert.True(RunUntilReceived(3));

            var statement = Received[2];
            Assert.Equal("https://xapi.vendor.example/verbs/completed", (string)statement["verb"]["id"]);
            Assert.Equal("https://xapi.vendor.example/activity/program/fire-drill", (string)statement["object"]["id"]);
            Assert.Equal("https://xapi.vendor.example/activities/session", (string)statement["object"]["definition"]["type"]);
            Assert.Equal("Fire Drill", (string)statement["object"]["definition"]["description"]["en-US"]);
            var result = (JObject)statement["result"];
            // Duration uses the ISO 8601 seconds form, such as PT1.5S. It varies from run to run,
            // so it is checked by pattern and removed before the rest is compared.
            Assert.Matches(@"^PT\d+(\.\d+)?S$", (string)result["duration"]);
            result.Remove("duration");
            // A score of 1.4 goes out as scaled 1.0, so the scaled value is capped at 1.
            Assert.Equal(JObject.Parse("{\"completion\":true,\"success\":true,\"score\":{\"scaled\":1.0}}"), result, JToken.EqualityComparer);
            // The reported platform is the host the tests run on, and no contextActivities are
            // attached.
            Assert.Equal("LinuxPlayer", (string)statement["context"]["platform"]);
            Assert.Null(statement["context"]["contextActivities"]);

            // The session's statements are read back with its token only.
            using (var client = new HttpClient())
            {
                var response = client.GetAsync(Server.BaseUrl + "/v3/session/xapi/1.0.0/statements").Result;
                Assert.Equal(401, (int)response.StatusCode);
            }
        }

        [Fact]
        public void PauseResumeAndQuitAreReported()
        {
            StartSession();
            Assert.True(RunUntilReceived(2));

            // Pausing and unpausing each add one statement, and quitting adds a final one. The
            // extra frames after the quit confirm that nothing else follows.
            EngineLoop.SetPaused(true);
            Assert.True(RunUntilReceived(3));
            EngineLoop.SetPaused(false);
            Assert.True(RunUntilReceived(4));
            OnLoop(Application.Quit);
            Assert.True(RunUntilReceived(5));
            EngineLoop.Run(30);

            Assert.Equal(new[] { "Launched", "Initialized", "Suspended", "Resumed", "Terminated" }, ReceivedVerbs);
        }

        [Fact]
        public void ReturnToLauncherReportsTerminationAndQuits()
        {
            Launch();
            EngineLoop.Boot(null, typeof(Portico).Assembly);
            OnLoop(Portico.Initialize);
            Assert.True(EngineLoop.RunUntil(() => Portico.IsInitialized));

            bool returned = true;
            OnLoop(() => returned = Portico.ReturnToLauncher());
            Assert.True(EngineLoop.RunUntil(() => EngineLoop.QuitRequested));
            EngineLoop.Run(30);

            // This host is no platform the launcher runs on.
            Assert.False(returned);
            Assert.Equal(new[] { "Launched", "Initialized", "Terminated" }, ReceivedVerbs);
            // Returning still reports Terminated and requests a quit, but leaves no relaunch
            // pending.
            Assert.False(LaunchParameters.RelaunchRequired);
        }

        [Fact]
        public void AChangedTokenOnFocusForcesARelaunch()
        {
            Launch("first-token");
            EngineLoop.Boot(null, typeof(Portico).Assembly);
            Assert.True(Portico.IsAvailable);

            // A focus cycle with the unchanged token leaves no relaunch pending.
            EngineLoop.SetFocus(false);
            EngineLoop.SetFocus(true);
            Assert.False(LaunchParameters.RelaunchRequired);

            // Only the token argument is swapped. The next focus cycle must then flag a relaunch
            // and request a quit.
            LaunchParameters.CommandLineArgs = LaunchParameters.CommandLineArgs.Select(arg => arg == "first-token" ? "second-token" : arg).ToArray();
            EngineLoop.SetFocus(false);
            EngineLoop.SetFocus(true);

            Assert.True(LaunchParameters.RelaunchRequired);
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void ARelaunchCarriesTheParametersAsOneJson()
        {
            var relaunch = new JObject { ["host"] = Server.BaseUrl, ["token"] = Token, ["bundleId"] = Application.identifier, ["module"] = "Triage" };
            // Cleared first so that only the relaunch arguments below take effect.
            LaunchParameters.Reset();
            // In relaunch form the command names Relaunch, and all parameters arrive as one JSON
            // argument. The module in that JSON replaces the module name the other tests see.
            LaunchParameters.CommandLineArgs = new[] { "Program", "-com.garbenix.app.Command", "Relaunch", "-com.garbenix.app.LaunchParams", relaunch.ToString() };

            Assert.True(Portico.IsAvailable);
            Assert.Equal("Triage", Portico.ModuleName);
        }
    }
}
