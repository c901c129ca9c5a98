using System;
using System.Reflection;
using BrabeMex.Startup;
using ProgramServer;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests.AStart
{
    // A start as `dotnet run --project player` makes it, against the stand-in server and its data folder (stubs/server/data).
    public abstract class StartRun : EngineRun
    {
        protected readonly StandInServer Server;

        protected StartRun()
        {
            RoutesStart.Reset();
            Server = StandInServer.Start(0, StandInServer.DefaultDataDir());
            UnityWebRequest.ServerOverride = Server.BaseUrl;
        }

        public override void Dispose()
        {
            UnityWebRequest.ServerOverride = null;
            Server.Stop();
            base.Dispose();
        }

        // Boots the engine with the starting scene (the loader, its UI and the persistent object) and runs it to the lobby.
        protected StartingSceneLoader StartToLobby(int maxFrames = 6000)
        {
            Assembly project = typeof(StartingSceneLoader).Assembly;
            Player.StartScene.NameBuildScenes(project);
            StartingSceneLoader loader = null;
            EngineLoop.Boot(() => loader = (StartingSceneLoader)Player.StartScene.Build(project), project);
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == VXRLJoinState.LobbySceneName, maxFrames));
            return loader;
        }

        // Starts a task of the project's code on the frame loop, as the engine runs scripts, and runs frames until it ends.
        protected static T Run<T>(Func<System.Threading.Tasks.Task<T>> start, int maxFrames = 3000)
        {
            System.Threading.Tasks.Task<T> task = null;
            EngineLoop.Post(() => task = start());
            Assert.True(EngineLoop.RunUntil(() => task != null && task.IsCompleted, maxFrames));
            return task.Result;
        }

        protected static void Run(Func<System.Threading.Tasks.Task> start, int maxFrames = 3000)
        {
            Run(async () => { await start(); return true; }, maxFrames);
        }
    }
}
