using System;
using System.Linq;
using GarbeNix;
using GarbeNix.Reporting;
using Newtonsoft.Json.Linq;
using ProgramServer;
using UnityEngine;
using Xunit;

namespace Program.Tests.P004
{
    // A Portico session against the stand-in server on this machine, whose address the launch parameters give.
    public abstract class PorticoRun : EngineRun
    {
        protected const string Token = "session-token";
        protected readonly StandInServer Server;

        protected PorticoRun()
        {
            Server = StandInServer.Start(0, DataRoot);
            LaunchParameters.Reset();
            LaunchParameters.CommandLineArgs = new string[0];
            PorticoReporting.Reset();
            // A start without launch parameters fails, clearing what an earlier test's session left.
            Portico.InitializeInternalAsync();
        }

        public override void Dispose()
        {
            Server.Stop();
            base.Dispose();
        }

        protected void Launch(string token = Token)
        {
            LaunchParameters.Reset();
            LaunchParameters.CommandLineArgs = new[]
            {
                "Program", "-Immerse.Host", Server.BaseUrl, "-Immerse.SessionToken", token, "-com.garbenix.app.Module", "Fire Drill"
            };
        }

        protected void StartSession()
        {
            Launch();
            OnLoop(Portico.Initialize);
            Assert.True(EngineLoop.RunUntil(() => Portico.IsInitialized));
        }

        // Runs the action on the frame loop, as the engine runs scripts.
        protected static void OnLoop(Action action)
        {
            EngineLoop.Post(action);
            EngineLoop.Tick();
        }

        protected JObject[] Received => RoutesPortico.Received(Server).Select(JObject.Parse).ToArray();

        protected string[] ReceivedVerbs => Received.Select(s => (string)s["verb"]["display"]["en-US"]).ToArray();

        protected bool RunUntilReceived(int count) => EngineLoop.RunUntil(() => RoutesPortico.Received(Server).Length >= count);
    }
}
