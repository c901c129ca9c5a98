using System.Threading.Tasks;
using BrabeMex.Startup;
using ProgramServer;
using UnityEngine;
using Xunit;

namespace Program.Tests.AStart
{
    // Signing in and out through VXRAccount against the stand-in labs API.
    public class AccountTests : StartRun
    {
        VXRAccount Account;

        public AccountTests()
        {
            StartToLobby();
            Account = VXRAccount.Instance;
        }

        (bool success, bool need2fa) Login(string email, string password, string code = "", bool remember = false) =>
            Run(() => Account.Login(email, password, code, remember));

        [Fact]
        public void SigningInFetchesTheAccountAndRemembersItsToken()
        {
            var (success, need2fa) = Login("ada@example.org", "pw", remember: true);

            Assert.True(success);
            Assert.False(need2fa);
            Assert.True(Account.IsLoggedIn);
            Assert.Equal("ada", Account.accountInfo.name);
            Assert.Equal(Account.apiKey.token, PlayerPrefs.GetString("RememberMeToken"));
        }

        [Fact]
        public void SigningOutForgetsTheRememberedToken()
        {
            Login("ada@example.org", "pw", remember: true);

            Run(() => Account.Logout());

            Assert.False(Account.IsLoggedIn);

            Assert.False(PlayerPrefs.HasKey("RememberMeToken"));
            Assert.Empty(Account.purchases);
        }

        [Fact]
        public void MissingFieldsAreRefusedWithoutAsking()
        {
            Assert.Equal((false, false), Login("", "pw"));
            Assert.Equal("vxrlmenu_signin_error_all_fields", Account.LatestLoginErrorKey);
        }

        [Fact]
        public void AnAccountWithTwoFactorAsksForTheCodeAndRefusesAWrongOne()
        {
            RoutesStart.RequireTwoFactor("bo@example.org", "123456");

            Assert.Equal((false, true), Login("bo@example.org", "pw"));
            Assert.Equal((false, true), Login("bo@example.org", "pw", "000000"));
            Assert.Equal("vxrlmenu_signin_error_nexus", Account.LatestLoginErrorKey);
            Assert.Equal((true, false), Login("bo@example.org", "pw", "123456"));
        }

        [Fact]
        public void ASessionEndedByTheServerForcesALogoutAtTheNextCheck()
        {
            Login("ada@example.org", "pw");
            bool forced = false;
            var listener = new GameObject("Listener").AddComponent<ForcedLogoutListener>();
            listener.Forced = () => forced = true;
            VXRLCallbackDispatch.RegisterListener(listener);

            RoutesStart.EndSessions("ada@example.org");
            // The session is checked again 180 s after the last check.
            Assert.True(EngineLoop.RunUntil(() => !Account.IsLoggedIn, 60 * 200));

            Assert.True(Account.forcedLogout);
            Assert.True(forced);
        }

        [Fact]
        public void AnUnpaidAccountHasNoPurchases()
        {
            Login("ada@example.org", "pw");
            Assert.True(Run(() => Account.GetInventory()));
            Assert.Empty(Account.purchases);
        }

        class ForcedLogoutListener : VXRLCallbacks
        {
            public System.Action Forced;
            public override void OnForcedLogout() { Forced?.Invoke(); }
        }
    }
}
