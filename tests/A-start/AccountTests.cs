/*
 * Exercises the signed-in account end to end: each test starts the program at its lobby, drives
 * the account singleton, the sign-in pages or the nickname handler, and checks the state they
 * leave behind in the account, PlayerPrefs and the network nickname. Blocking calls go through
 * Run, while page buttons and posted work are advanced frame by frame with EngineLoop.RunUntil,
 * whose second argument bounds the wait. Server-side conditions such as two-factor codes, ended
 * sessions and licences are set up through RoutesStart before the code under test runs.
 */
using System.Linq;
using System.Threading.Tasks;
using BrabeMex.Startup;
using ProgramServer;
using UnityEngine;
using Xunit;

namespace Program.Tests.AStart
{
    // The account against the stand-in labs API: signing in (menu page, 2FA) and out, the session re-check, purchases, files,
    // assignments, the nickname, and the traveler sign-in's licence check.
    public class AccountTests : StartRun
    {
        /// <summary>
        /// Taken from VXRAccount.Instance once the lobby is reached; every test reads and drives
        /// the account through this field.
        /// </summary>
        VXRAccount Account;

        /// <summary>
        /// xUnit builds a new instance for every Fact, so each test reaches the lobby afresh. The
        /// Login helper below runs Account.Login through Run and returns its (success, need2fa)
        /// pair.
        /// </summary>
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
            // With remember set, the token kept under RememberMeToken must be the account's
            // current API key token.
            Assert.Equal(Account.apiKey.token, PlayerPrefs.GetString("RememberMeToken"));
        }

        [Fact]
        public void SigningOutForgetsTheRememberedToken()
        {
            Login("ada@example.org", "pw", remember: true);

            Run(() => Account.Logout());

            Assert.False(Account.IsLoggedIn);

            // Signing out has to delete the key, not just blank it, and must also clear the
            // purchase list.
            Assert.False(PlayerPrefs.HasKey("RememberMeToken"));
            Assert.Empty(Account.purchases);
        }

        [Fact]
        public void MissingFieldsAreRefusedWithoutAsking()
        {
            // An empty address gives (false, false): no sign-in and no request for a code.
            Assert.Equal((false, false), Login("", "pw"));
            Assert.Equal("vxrlmenu_signin_error_all_fields", Account.LatestLoginErrorKey);
        }

        [Fact]
        public void TheMenusSignInPageAsksATwoFactorAccountForItsCodeAndRefusesAWrongOne()
        {
            // From here on, this address can only sign in with this code.
            RoutesStart.RequireTwoFactor("bo@example.org", "123456");
            var page = new GameObject("Sign in");
            var handler = page.AddComponent<VXRLLoginLogoutHandler>();
            handler.usernameInputField = new GameObject("User").AddComponent<NewVXRLInputField>();
            handler.passwordInputField = new GameObject("Password").AddComponent<NewVXRLInputField>();
            handler.twoFactorInputField = new GameObject("Code").AddComponent<NewVXRLInputField>();
            // Base-class Set gives each named handler member its own new GameObject, so the
            // hourglass and twoFactorWindow checked below are objects the handler switches itself.
            foreach (string part in new[] { "keyboardUI", "signInButton", "twoFactorWindow", "hourglass", "orSection", "ssoButton" })
                Set(handler, part, new GameObject(part));
            // The Remember image is switched off before sign in, which stands for an unticked box.
            handler.rememberMe = new GameObject("Remember").AddComponent<UnityEngine.UI.Image>();
            handler.rememberMe.gameObject.SetActive(false);
            handler.errorText = new GameObject("Error").AddComponent<TMPro.TextMeshProUGUI>();
            // One frame lets the new components start before their fields are filled in.
            EngineLoop.Run(1);
            // The address is typed in mixed case so that the lower-case check at the end proves
            // the conversion.
            handler.usernameInputField.SetText("Bo@Example.org");
            handler.passwordInputField.SetText("pw");

            handler.Login();
            // The hourglass going off marks the end of the first request; the code window must
            // then be open, since a code is required.
            Assert.True(EngineLoop.RunUntil(() => !handler.hourglass.activeSelf, 600));
            Assert.True(handler.twoFactorWindow.activeSelf);
            // A wrong code leaves the code window open, the account signed out, and the error key
            // set to the nexus one.
            handler.twoFactorInputField.SetText("000000");
            handler.LoginWith2FA();
            Assert.True(EngineLoop.RunUntil(() => !handler.hourglass.activeSelf, 600));
            Assert.True(handler.twoFactorWindow.activeSelf);
            Assert.False(Account.IsLoggedIn);
            Assert.Equal("vxrlmenu_signin_error_nexus", Account.LatestLoginErrorKey);

            handler.twoFactorInputField.SetText("123456");
            handler.LoginWith2FA();
            // Only the right code signs in.
            Assert.True(EngineLoop.RunUntil(() => Account.IsLoggedIn, 600));
            // The address is sent in lower case; the unticked box remembers nothing.
            Assert.Equal("bo@example.org", Account.accountInfo.email);
            Assert.False(PlayerPrefs.HasKey("RememberMeToken"));
        }

        [Fact]
        public void ASessionEndedByTheServerForcesALogoutAtTheNextCheck()
        {
            Login("ada@example.org", "pw");
            bool forced = false;
            // The listener flips a local flag, so the test sees the callback itself and not just
            // the account's forcedLogout field.
            var listener = new GameObject("Listener").AddComponent<ForcedLogoutListener>();
            listener.Forced = () => forced = true;
            VXRLCallbackDispatch.RegisterListener(listener);

            RoutesStart.EndSessions("ada@example.org");
            // The session is checked again 180 s after the last check.
            Assert.True(EngineLoop.RunUntil(() => !Account.IsLoggedIn, 60 * 200));

            // The logout must be marked as forced and must reach registered listeners through
            // VXRLCallbackDispatch.
            Assert.True(Account.forcedLogout);
            Assert.True(forced);
        }

        [Fact]
        public void AnUnpaidAccountHasNoPurchases()
        {
            Login("ada@example.org", "pw");
            // The request still succeeds (true) when the account owns nothing; the list then stays
            // empty.
            Assert.True(Run(() => Account.GetInventory()));
            Assert.Empty(Account.purchases);
        }

        [Fact]
        public void TheUsersFilesAreLoadedFolderByFolderLeavingDotFoldersOut()
        {
            Login("ada@example.org", "pw");

            Assert.True(Run(() => Account.FetchFilesFromNexus()));

            // Names are sorted before comparing so that load order does not matter; only these two
            // files may appear.
            Assert.Equal(new[] { "notes.txt", "week1.test" }, Account.UserFiles.Select(f => f.name).OrderBy(n => n));
            // Each file keeps the folder it came from.
            Assert.Equal("quizzes", Account.UserFiles.Single(f => f.name == "week1.test").sourceFolder);
        }

        [Fact]
        public void AssignmentsLoadWithTheirPlansAndAFinishedModuleMarksItsItem()
        {
            Login("ada@example.org", "pw");

            Assert.True(Run(() => Account.GetAssignments()));

            // Ordering by id fixes a1 at index 0 and a2 at index 1 whatever order they arrive in.
            var assignments = NexusAssignmentManager.Instance.Assignments.OrderBy(a => a.id).ToList();
            Assert.Equal(new[] { "a1", "a2" }, assignments.Select(a => a.id));
            // Assert.Single fails unless the plan has exactly one item and returns it, so the
            // first assignment's plan is just this tour.
            var tour = Assert.Single(assignments[0].lessonPlan.items);
            Assert.Equal("TOUR", tour.assetInfo.reference);
            Assert.Empty(assignments[0].CompleteIndices);
            // A user file assignment becomes a one-item plan; a quiz file by its name.
            Assert.Equal("user_files_quiz", Assert.Single(assignments[1].lessonPlan.items).assetInfo.type);
            // The second assignment arrives with its only item, index 0, already complete.
            Assert.Equal(new[] { 0 }, assignments[1].CompleteIndices);

            // On the frame loop, as the module's end runs it, so that the post's reply comes back there.
            EngineLoop.Post(() => NexusAssignmentManager.MarkModuleComplete("TOUR"));
            // Marking the TOUR module complete must add index 0 to the first assignment and record
            // it under "a1" among the recently marked items.
            Assert.True(EngineLoop.RunUntil(() => assignments[0].CompleteIndices.Contains(0), 600));
            Assert.Equal(new[] { 0 }, NexusAssignmentManager.Instance.RecentlyMarkedItems["a1"]);
        }

        [Fact]
        public void ANewNicknameIsSavedToTheAccountAndNamesThePlayer()
        {
            Login("ada@example.org", "pw");
            var nickname = new GameObject("Nickname").AddComponent<BrabeMex.Network.NicknameHandler>();
            EngineLoop.Run(1);
            // After one frame the handler names the player after the signed-in account.
            Assert.Equal("ada", Photon.Pun.PhotonNetwork.NickName);
            var field = new GameObject("Name field");
            // The field's object is inactive while its input is added and filled; SaveDisplayName
            // must still take the text from it.
            field.SetActive(false);
            var input = field.AddComponent<NewVXRLInputField>();
            input.SetText("Ada L.");

            nickname.SaveDisplayName(input);

            Assert.True(EngineLoop.RunUntil(() => Photon.Pun.PhotonNetwork.NickName == "Ada L.", 600));
            // Fetching the account again with the same token shows that the new name was saved on
            // the server, not only locally.
            Assert.True(Run(() => Account.GetAccountInfo(Account.apiKey.token)));
            Assert.Equal("Ada L.", Account.accountInfo.name);
        }

        [Fact]
        public void AGuestWithoutASavedNameGetsAGuestNameKeptOnThisMachine()
        {
            // No one has signed in, so the handler has no account name to use.
            new GameObject("Nickname").AddComponent<BrabeMex.Network.NicknameHandler>();
            EngineLoop.Run(1);

            // "Guest" followed by exactly four digits: Guest0427 matches, Guest42 and Guest12345
            // do not.
            Assert.Matches("^Guest[0-9]{4}$", Photon.Pun.PhotonNetwork.NickName);
            // The guest name is stored under DisplayName so that later runs on this machine can
            // reuse it.
            Assert.Equal(Photon.Pun.PhotonNetwork.NickName, PlayerPrefs.GetString("DisplayName"));
        }

        [Fact]
        public void TheTravelerSignInRefusesAnAccountWithoutALicence()
        {
            var login = new GameObject("Login").AddComponent<LoginManager>();
            // LoginManager's page parts are given their own objects through Set, as in the menu
            // page test.
            foreach (string part in new[] { "loginCanvas", "loginErrorMsg", "noSubErrorMsg", "networkErrorMsg", "userInfoCanvas", "keyboardUI", "loadingUI" })
                Set(login, part, new GameObject(part));
            // The message starts hidden so that the wait below can see it come on.
            login.noSubErrorMsg.SetActive(false);

            login.AttemptLogin("ada@example.org", "pw");

            // Signed out again at once: the server's answer to a logout without a session counts as done.
            Assert.True(EngineLoop.RunUntil(() => login.noSubErrorMsg.activeSelf && !PlayerPrefs.HasKey("userToken"), 600));
            // The sign-in page stays up and the account page stays hidden.
            Assert.True(login.loginCanvas.activeSelf);
            Assert.False(login.userInfoCanvas.activeSelf);
            // A refused sign-in must not store an expiry date.
            Assert.False(PlayerPrefs.HasKey("expirationDate"));
        }

        [Fact]
        public void AFailedTravelerSignInGivesTheKeyboardBackForAnotherTry()
        {
            var login = new GameObject("Login").AddComponent<LoginManager>();
            foreach (string part in new[] { "loginCanvas", "loginErrorMsg", "noSubErrorMsg", "networkErrorMsg", "userInfoCanvas", "keyboardUI", "loadingUI" })
                Set(login, part, new GameObject(part));
            login.networkErrorMsg.SetActive(false);

            // An empty password makes the sign-in fail.
            login.AttemptLogin("ada@example.org", "");

            Assert.True(EngineLoop.RunUntil(() => login.networkErrorMsg.activeSelf, 600));
            // After the failure the loading view is hidden and the keyboard is shown again.
            Assert.False(login.loadingUI.activeSelf);
            Assert.True(login.keyboardUI.activeSelf);
        }

        [Fact]
        public void TheTravelerSignInWithALicenceShowsTheAccountPageAndGeneratesTheMenu()
        {
            // Grants the account a licence with an expiry date that is read back from
            // expirationDate at the end.
            RoutesStart.Grant("ada@example.org", "vxrglobaltraveler.license.annual", "2099-01-01");
            // The traveler menu as its scene holds it; its catalogues load (empty) from the stand-in media store.
            var menu = new GameObject("Traveler menu").AddComponent<MenuManager_FieldTripsVTT>();
            menu.Images = menu.gameObject.AddComponent<VXRLGTTImages>();
            menu.loadScreen = new GameObject("Load screen");
            menu.videoDatabaseManager = menu.gameObject.AddComponent<VideoDatabaseManagerVTT>();
            menu.videoDatabaseManager.menuManager = menu;
            menu.rowPrefab = new GameObject("Row");
            menu.rowPrefab.SetActive(false);
            var row = menu.rowPrefab.AddComponent<MenuRow>();
            row.rowTitle = menu.rowPrefab.AddComponent<TMPro.TextMeshProUGUI>();
            row.mover = menu.rowPrefab.AddComponent<HorizontalMover>();
            // Each of the three browsers needs a scroll rect, a content transform and a banner
            // thumbnail with a raw image.
            foreach (var browser in new[] { menu.gtBrowser, menu.jsBrowser, menu.tdBrowser })
            {
                browser.scrollRect = new GameObject("Browser").AddComponent<UnityEngine.UI.ScrollRect>();
                browser.content = new GameObject("Content").AddComponent<RectTransform>();
                browser.topBannerReferences.thumbnailRef = new GameObject("Banner").AddComponent<VideoThumbnailVTT>();
                browser.topBannerReferences.thumbnailRef.thumbnail = browser.topBannerReferences.thumbnailRef.gameObject.AddComponent<UnityEngine.UI.RawImage>();
            }
            // The catalogue must finish loading before sign in, which then builds the menu from
            // it.
            Assert.True(EngineLoop.RunUntil(() => menu.videoDatabaseManager.fullVideoDatabase != null, 600));
            var login = new GameObject("Login").AddComponent<LoginManager>();
            foreach (string part in new[] { "loginCanvas", "loginErrorMsg", "noSubErrorMsg", "networkErrorMsg", "userInfoCanvas", "keyboardUI", "loadingUI" })
                Set(login, part, new GameObject(part));
            login.userInfoCanvas.SetActive(false);
            login.usernameText = new GameObject("Name").AddComponent<TMPro.TextMeshProUGUI>();
            // The login page needs a menuManager link to reach the menu it builds.
            login.menuManager = menu;

            login.AttemptLogin("ada@example.org", "pw");

            // The menu hides its load screen once it is built: one row (the featured one) per browser.
            Assert.True(EngineLoop.RunUntil(() => !menu.loadScreen.activeSelf, 600));
            Assert.True(login.userInfoCanvas.activeSelf);
            Assert.False(login.loginCanvas.activeSelf);
            // The account page shows the account's name.
            Assert.Equal("ada", login.usernameText.text);
            // One child in the content means one row: the featured one.
            Assert.Equal(1, menu.gtBrowser.content.childCount);
            Assert.Equal("2099-01-01", PlayerPrefs.GetString("expirationDate"));
        }

        /// <summary>
        /// Listener registered with VXRLCallbackDispatch; OnForcedLogout calls Forced, and does
        /// nothing when Forced is not set.
        /// </summary>
        class ForcedLogoutListener : VXRLCallbacks
        {
            public System.Action Forced;
            public override void OnForcedLogout() { Forced?.Invoke(); }
        }
    }
}
