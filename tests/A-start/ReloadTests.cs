using System;
using System.IO;
using BrabeMex.Startup;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.AStart
{
    // The menu's reload (VXRLReload) in the lobby: settings, purchases, catalogue and files loaded behind the loading screen.
    public class ReloadTests : StartRun
    {
        [Fact]
        public void TheLobbyMenusReloadLoadsBehindTheLoadingScreenAndLiftsIt()
        {
            StartToLobby();
            HoldMenuPages();
            Func<bool> complete = ReloadCompletion();

            VXRLReload reload = Plain<VXRLReload>();
            var screen = (Image)Get(reload, "loadingScreen");
            Assert.True(EngineLoop.RunUntil(() => screen.gameObject.activeSelf, 600));
            Assert.True(EngineLoop.RunUntil(complete, 3000));

            Assert.False(screen.gameObject.activeSelf);
            Assert.Equal(1f, ((Slider)Get(reload, "loadBar")).value);
            Assert.True(((Button)Get(reload, "reloadButton")).interactable);
            Assert.False(((GameObject)Get(reload, "organizationButton")).activeSelf);
        }

        [Fact]
        public void AModuleEnteredBeforeTheLobbyMenusReloadIsEnteredAgainAfterIt()
        {
            StartToLobby();
            VXRLModuleInfo before = OfficialModuleListHolder.Modules["TOUR"];
            EnterTour();
            VXRLJoinState.Instance.EnterI_Leaving("", "test");
            Assert.True(EngineLoop.RunUntil(() => VXRLJoinState.CurrentState == "InLobby" && SceneManager.GetActiveScene().name == "Lobby"));

            HoldMenuPages();
            Func<bool> complete = ReloadCompletion();
            Plain<VXRLReload>();
            Assert.True(EngineLoop.RunUntil(complete, 3000));
            Assert.NotSame(before, OfficialModuleListHolder.Modules["TOUR"]);

            EnterTour();
        }

        // The module is asked for and an offline room of it made, as the lobby's buttons do; its bundle comes in and its scene is reached.
        static void EnterTour()
        {
            OfficialModuleListHolder.Modules["TOUR"].Download();
            new GameObject("Rooms").AddComponent<BrabeMex.Network.RoomManager>().SetupAndCreateOfflineRoom();
            Assert.True(EngineLoop.RunUntil(() => VXRLDownloadState.CurrentState == "DownloadsComplete" || VXRLDownloadState.CurrentState == "DownloadsFailed"));
            Assert.Equal("DownloadsComplete", VXRLDownloadState.CurrentState);
            Assert.True(EngineLoop.RunUntil(() => VXRLJoinState.CurrentState == "InPhotonRoom" && SceneManager.GetActiveScene().name == "Tour"));
        }
    }

    // A reload that fails part-way (the server's module list arrives cut short) leaves the next reload free to run.
    public class ReloadFailureTests : StartRun
    {
        public ReloadFailureTests() : base(CopyOfServerData()) { }

        [Fact]
        public void AReloadThatFailsLeavesTheNextReloadFreeToRun()
        {
            StartToLobby();
            HoldMenuPages();
            Func<bool> complete = ReloadCompletion();
            string modules = Path.Combine(Server.DataDir, "brabemex", "BrabeMexModuleData.json"), whole = File.ReadAllText(modules);
            File.WriteAllText(modules, whole.Substring(0, whole.Length / 2));
            VXRLReload reload = Plain<VXRLReload>();
            // The failed reload shows its error: the bar turns red.
            Assert.True(EngineLoop.RunUntil(() => ((Image)Get(reload, "loadBarBG")).color == Color.red, 3000));

            File.WriteAllText(modules, whole);
            EngineLoop.Post(reload.Reload);
            Assert.True(EngineLoop.RunUntil(complete, 3000));
        }

        public override void Dispose()
        {
            base.Dispose();
            try { Directory.Delete(Server.DataDir, true); } catch (IOException) { }
        }
    }
}
