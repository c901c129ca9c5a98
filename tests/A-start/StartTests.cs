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

            Assert.True(VXRAccount.Instance);
            Assert.False(VXRAccount.Instance.IsLoggedIn);
            Assert.True(NexusRemoteSettings.Instance.FetchAttempted);
            Assert.Equal(new[] { "CHEMLAB", "TOUR" }, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(OfficialModuleListHolder.Modules.Keys, k => k)));
            Assert.True(OfficialModuleListHolder.Modules["TOUR"].BundleExists);
            // The persistent object came with the start and stays.
            Assert.True(LabsDontDestroyOnLoad.Instance);
            Assert.Equal("InLobby", VXRLJoinState.CurrentState);
        }

        [Fact]
        public void ARememberedSignInIsRestoredAtTheStart()
        {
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

            Assert.True(OfficialModuleListHolder.Modules["TOUR"].Unlocked);
            Assert.False(OfficialModuleListHolder.Modules["CHEMLAB"].Unlocked);
        }

        // A sign-in of an earlier run, whose token was remembered.
        string SignInThroughServer(string email)
        {
            using var http = new System.Net.Http.HttpClient();
            var form = new System.Net.Http.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string> { { "email", email }, { "password", "pw" } });
            string body = http.PostAsync(Server.BaseUrl + "/api/v1/auth/login", form).Result.Content.ReadAsStringAsync().Result;
            return (string)Newtonsoft.Json.Linq.JObject.Parse(body)["token"];
        }
    }
}
