/*
 * Checks how launch links are parsed and which source wins at start-up. CheckValidity needs the
 * open-module host and a module ID found in the official list, and it fills in the parsed ID even
 * when it fails. The second test sets both a web URL and a debug link on a freshly built start
 * scene. It then follows the login page's skip through to the linked module's room.
 */
using System.Reflection;
using BrabeMex.Startup;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using LabsDeepLink = StartingSceneLoader.LabsDeepLink;

namespace Program.Tests.AStart
{
    // Launch links: brabemex://openModule?module=ID&noLobby=..., from the debug setting, the command line or the web URL.
    public class DeepLinkTests : StartRun
    {
        [Fact]
        public void ALinkIsValidOnlyForAKnownModuleAtTheOpenModuleHost()
        {
            StartToLobby();

            Assert.True(LabsDeepLink.CheckValidity("brabemex://openModule?module=TOUR&noLobby=1", out LabsDeepLink link));
            Assert.Same(OfficialModuleListHolder.Modules["TOUR"], link.ModuleInfo);
            Assert.True(link.NoLobby);
            // A different scheme and the hyphenated host still pass, and noLobby is read as a
            // boolean, so "False" gives false.
            Assert.True(LabsDeepLink.CheckValidity("other://open-module?module=TOUR&noLobby=False", out link));
            Assert.False(link.NoLobby);
            Assert.False(LabsDeepLink.CheckValidity("brabemex://openModule?module=NOPE", out link));
            // The provided ID is still filled in when the link fails because the module is
            // unknown.
            Assert.Equal("NOPE", link.ProvidedModuleID);
            Assert.False(LabsDeepLink.CheckValidity("brabemex://somewhere?module=TOUR", out link));
            Assert.False(LabsDeepLink.CheckValidity("brabemex://openModule", out link));
        }

        [Fact]
        public void TheDebugLinkComesBeforeTheWebURLAndEntersTheModuleAfterTheSkippedLogin()
        {
            // The web URL names a different module, so ending up in the tour scene shows that the
            // debug link took precedence.
            Application.absoluteURL = LabsDeepLink.CreateUrl("CHEMLAB");
            Assembly project = typeof(StartingSceneLoader).Assembly;
            Player.StartScene.NameBuildScenes(project);
            StartingSceneLoader loader = null;
            EngineLoop.Boot(() =>
            {
                loader = (StartingSceneLoader)Player.StartScene.Build(project);
                // Both are set inside the boot callback, so the loader holds them before its
                // start-up reads them.
                Set(loader, "debugDeepLink", true);
                Set(loader, "deepLinkString", LabsDeepLink.CreateUrl("TOUR", true));
            }, project);

            // The link's module is free, so the login page, shown in place of the loader's screen, offers to skip.
            object login = Get(loader, "login");
            Button skip = (Button)login.GetType().GetField("skipLoginButton").GetValue(login);
            // Both the main screen going away and the skip button appearing are needed before the
            // click, with up to 6000 frames allowed.
            Assert.True(EngineLoop.RunUntil(() => !((GameObject)Get(loader, "mainScreen")).activeSelf && skip.gameObject.activeSelf, 6000));
            skip.onClick.Invoke();

            Assert.True(EngineLoop.RunUntil(() => VXRLJoinState.CurrentState == "InPhotonRoom" && SceneManager.GetActiveScene().name == "Tour", 6000));
            Assert.Equal(LabsDeepLink.DeepLinkSource.Debug, StartingSceneLoader.DeepLink.Source);
            Assert.True(StartingSceneLoader.DeepLink.NoLobby);
        }
    }
}
