using BrabeMex.Startup;
using ProgramServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests.AStart
{
    public class StartTests : StartRun
    {
        [Fact]
        public void TheStartLoadsTheCatalogueAndEntersTheLobby()
        {
            StartToLobby();

            // VXRAccount.Instance is a Unity object, so Assert.True uses its bool conversion and
            // passes only when the object exists and is not destroyed; the checks on
            // LabsDontDestroyOnLoad.Instance and the cached texture work the same way.
            Assert.True(VXRAccount.Instance);
            Assert.False(VXRAccount.Instance.IsLoggedIn);
            Assert.True(NexusRemoteSettings.Instance.FetchAttempted);
            // The keys are sorted before comparing, so the check does not depend on dictionary
            // order; it passes only if the catalogue holds exactly these two modules.
            Assert.Equal(new[] { "CHEMLAB", "TOUR" }, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(OfficialModuleListHolder.Modules.Keys, k => k)));
            Assert.True(OfficialModuleListHolder.Modules["TOUR"].BundleExists);
            // The spawnables come by collection; a deprecated one is left out, an alias names its spawnable.
            Assert.True(OfficialSpawnableListHolder.Collections["LABKIT"].IsFree);
            Assert.Contains("LABKIT:BEAKER", OfficialSpawnableListHolder.Spawnables.Keys);
            Assert.DoesNotContain("LABKIT:OLDLAMP", OfficialSpawnableListHolder.Spawnables.Keys);
            Assert.Equal("LABKIT:BEAKER", OfficialSpawnableListHolder.Aliases["GLASS"]);
            // The persistent object came with the start and stays.
            Assert.True(LabsDontDestroyOnLoad.Instance);
            Assert.Equal("InLobby", VXRLJoinState.CurrentState);
        }

        [Fact]
        public void ARememberedSignInIsRestoredAtTheStart()
        {
            // The token comes from a login made straight against the server before the engine
            // starts, so the start alone must turn it back into a signed-in account.
            string token = SignInThroughServer("ada@example.org");
            PlayerPrefs.SetString("RememberMeToken", token);

            StartToLobby();

            Assert.True(VXRAccount.Instance.IsLoggedIn);
            Assert.Equal("ada@example.org", VXRAccount.Instance.accountInfo.email);
        }

        [Fact]
        public void AFreeModuleIsOpenAndAPaidOneLockedForAnUnpaidAccount()
        {
            StartToLobby();

            // No one has signed in during this test, so the lock can come only from whether a
            // module is free.
            Assert.True(OfficialModuleListHolder.Modules["TOUR"].Unlocked);
            Assert.False(OfficialModuleListHolder.Modules["CHEMLAB"].Unlocked);
        }

        [Fact]
        public void ModuleThumbnailsAreFetchedIntoTheLocalCacheOnceTheCatalogueIsLoaded()
        {
            StartToLobby();
            string cached = System.IO.Path.Combine(Application.persistentDataPath, "CachedModuleImages", "TOUR.png");

            // The waits run in order: the file within 600 frames, then 60 more frames for the
            // in-memory list, so a cached file alone does not pass.
            Assert.True(EngineLoop.RunUntil(() => System.IO.File.Exists(cached), 600));
            Assert.True(EngineLoop.RunUntil(() => VXRLMenuModuleImages.DownloadedImages.Contains("TOUR"), 60));
            Assert.True(VXRLMenuModuleImages.Instance.CacheImage("TOUR"));
            Assert.True(VXRLMenuModuleImages.CachedTextures["TOUR"]);
            // A module with no image on the server isn't cached.
            Assert.False(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "CachedModuleImages", "CHEMLAB.png")));
        }

        [Fact]
        public void ThumbnailsQueuedAfterTheTravelerMenuIsShownAgainAreStillFetched()
        {
            // No start is run here: the component stands alone on a fresh object and fetches from
            // the server that the StartRun constructor pointed web requests at.
            var menu = new GameObject("Traveler menu");
            var images = menu.AddComponent<VXRLGTTImages>();
            images.AddToQueue("2D-Video-Thumbnails-Low/gallery");
            // Hidden and shown again while the first thumbnail is being fetched.
            menu.SetActive(false);
            EngineLoop.Tick();
            menu.SetActive(true);

            images.AddToQueue("2D-Video-Thumbnails-Low/museum");

            // Both are asked of the server (which has neither).
            Assert.True(EngineLoop.RunUntil(() => images.failLength == 2, 600));
            // failLength reaching 2 means both thumbnails were requested, including the one queued
            // after the menu came back; an empty queue means neither is still waiting.
            Assert.Equal(0, images.queueLength);
        }

        [Fact]
        public void SettingsSavedOnThisMachineComeBackAtTheNextStart()
        {
            StartToLobby();
            VXRSettingsManager.Instance.SeatedSetting = true;
            VXRSettingsManager.Instance.MasterVolume = 30f;
            VXRSettingsManager.Instance.SaveSettings();

            // Resetting the engine with the same DataRoot and starting again stands for the next
            // launch, so the values read below must come from what SaveSettings stored.
            EngineLoop.Reset(DataRoot);
            StartToLobby();

            Assert.Equal(30f, VXRSettingsManager.Instance.MasterVolume);
            // The user's own settings come with the menu's reload.
            VXRSettingsManager.Instance.LoadSettings();
            Assert.True(VXRSettingsManager.Instance.SeatedSetting);
        }

        [Fact]
        public void SettingsChangedWhileSignedInComeBackAtTheNextStartFromTheAccount()
        {
            // The account's key-value calls use the system's web request, not the engine's: they are pointed at the server here.
            string api = NorveVikLinks.NexusApiUrlInternal;
            // The original URL is restored in the finally block, so a failing assertion does not
            // leave later tests pointed at this test's server.
            NorveVikLinks.NexusApiUrlInternal = Server.BaseUrl + "/api/v1";
            try
            {
                StartToLobby();
                Assert.True(Run(() => VXRAccount.Instance.Login("ada@example.org", "pw", "", true)).success);
                VXRSettingsManager.Instance.PrimaryHandRight = false;
                VXRSettingsManager.Instance.SaveSettings();
                // While signed in, the save writes no UserSettings key, so the value that returns
                // after the reset must come from the account.
                Assert.False(PlayerPrefs.HasKey("UserSettings"));

                EngineLoop.Reset(DataRoot);
                StartToLobby();

                Assert.True(VXRAccount.Instance.IsLoggedIn);
                VXRSettingsManager.Instance.LoadSettings();
                Assert.False(VXRSettingsManager.Instance.PrimaryHandRight);
            }
            finally { NorveVikLinks.NexusApiUrlInternal = api; }
        }

        // A sign-in of an earlier run, whose token was remembered.
        string SignInThroughServer(string email)
        {
            using var http = new System.Net.Http.HttpClient();
            var form = new System.Net.Http.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string> { { "email", email }, { "password", "pw" } });
            // This blocks on Result on the test thread, before the engine starts, using the system
            // HttpClient rather than the engine's web request; the token is read from the reply's
            // JSON token field.
            string body = http.PostAsync(Server.BaseUrl + "/api/v1/auth/login", form).Result.Content.ReadAsStringAsync().Result;
            return (string)Newtonsoft.Json.Linq.JObject.Parse(body)["token"];
        }
    }
}
