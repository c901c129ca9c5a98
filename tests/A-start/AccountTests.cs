using System.Linq;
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

        [Fact]
        public void TheUsersFilesAreLoadedFolderByFolderLeavingDotFoldersOut()
        {
            Login("ada@example.org", "pw");

            Assert.True(Run(() => Account.FetchFilesFromNexus()));

            Assert.Equal(new[] { "notes.txt", "week1.test" }, Account.UserFiles.Select(f => f.name).OrderBy(n => n));
            Assert.Equal("quizzes", Account.UserFiles.Single(f => f.name == "week1.test").sourceFolder);
        }

        [Fact]
        public void AssignmentsLoadWithTheirPlansAndAFinishedModuleMarksItsItem()
        {
            Login("ada@example.org", "pw");

            Assert.True(Run(() => Account.GetAssignments()));

            var assignments = NexusAssignmentManager.Instance.Assignments.OrderBy(a => a.id).ToList();
            Assert.Equal(new[] { "a1", "a2" }, assignments.Select(a => a.id));
            var tour = Assert.Single(assignments[0].lessonPlan.items);
            Assert.Equal("TOUR", tour.assetInfo.reference);
            Assert.Empty(assignments[0].CompleteIndices);
            // A user file assignment becomes a one-item plan; a quiz file by its name.
            Assert.Equal("user_files_quiz", Assert.Single(assignments[1].lessonPlan.items).assetInfo.type);
            Assert.Equal(new[] { 0 }, assignments[1].CompleteIndices);

            NexusAssignmentManager.MarkModuleComplete("TOUR");
            Assert.True(EngineLoop.RunUntil(() => assignments[0].CompleteIndices.Contains(0), 600));
            Assert.Equal(new[] { 0 }, NexusAssignmentManager.Instance.RecentlyMarkedItems["a1"]);
        }

        class ForcedLogoutListener : VXRLCallbacks
        {
            public System.Action Forced;
            public override void OnForcedLogout() { Forced?.Invoke(); }
        }
    }
}
