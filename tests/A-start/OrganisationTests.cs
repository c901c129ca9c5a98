/*
 * Runs the lobby against a catalogue edited for this class. It adds three organisation-bound
 * modules, a bundle entry for the free one, and a group file for a second organisation. Each test
 * signs accounts in and out and waits for the lobby's reload after every step before reading the
 * rebuilt module list and menu objects. A member gets the organisation's free module unlocked and
 * its hidden one shown under its name. Staff get test options that can reveal another
 * organisation's private module, and sign-out removes all of it.
 */
using System;
using System.IO;
using System.Linq;
using BrabeMex.Startup;
using Newtonsoft.Json.Linq;
using ProgramServer;
using Program.Tests.E2Subjects;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.AStart
{
    // An organisation's content in the catalogue, and the staff's test options, as the lobby's sign-in and reload bring them: the
    // server's catalogue holds a module free for Acadia High's members, one hidden but for them, and one private to Northwind Academy.
    public class OrganisationTests : StartRun
    {
        /// <summary>
        /// This is the lobby's reload component, found when the lobby scene loads; its pending task
        /// is polled to tell when a reload has settled.
        /// </summary>
        VXRLReload reload;
        /// <summary>
        /// Counts completed reloads and is incremented by the listener added in
        /// StartToLobbyWithReload.
        /// </summary>
        int reloads;

        /// <summary>
        /// The base is given the edited data directory, so the server starts with this catalogue.
        /// </summary>
        public OrganisationTests() : base(Catalogue()) { }

        static string Catalogue()
        {
            // The accounts have no assignments: the plain menu has no assignment pages to fill.
            string data = CopyOfServerData(f => !f.Contains("assignments"));
            // The catalogue is a JSON array of modules, parsed, extended and written back in
            // place.
            string modules = Path.Combine(data, "brabemex", "BrabeMexModuleData.json");
            JArray catalogue = JArray.Parse(File.ReadAllText(modules));
            catalogue.Add(Module("ACADIAFREE", new JObject { ["unlockOrganization"] = "ACADIA" }));
            catalogue.Add(Module("ACADIAONLY", new JObject { ["hide"] = true, ["unhideOrganization"] = "ACADIA" }));
            catalogue.Add(Module("NORTHWINDONLY", new JObject { ["hide"] = true, ["unhideOrganization"] = "NORTHWIND" }));
            File.WriteAllText(modules, catalogue.ToString());
            // Gives the free module a bundle entry, holding a scene path, under the Linux
            // standalone target.
            File.WriteAllText(Path.Combine(data, "brabemex", "Bundles", "StandaloneLinux64", "Modules", "ACADIAFREE"), "Assets/Scenes/Acadia.unity");
            Directory.CreateDirectory(Path.Combine(data, "labs", "groups"));
            // Only the second organisation gets a group file here; the member's organisation comes
            // from JoinGroup in the test.
            File.WriteAllText(Path.Combine(data, "labs", "groups", "NORTHWIND.json"), "{\"id\":\"NORTHWIND\",\"name\":\"Northwind Academy\"}");
            return data;
        }

        static JObject Module(string id, JObject fields)
        {
            // Each added module also gets the "other" subject ID alongside its unlock or unhide
            // fields.
            fields["subjectIDs"] = "other";
            return new JObject { ["moduleID"] = id, ["moduleName"] = id, ["fields"] = fields };
        }

        [Fact]
        public void AMemberSeesTheOrganisationsModulesFreeAndShownUnderItsNameAndAnAccountInNoneDoesNot()
        {
            // Only this account joins the organisation, so the second account signed in later has
            // no group.
            RoutesStart.JoinGroup("ada@example.org", "ACADIA", "Acadia High");
            StartToLobbyWithReload();

            // Signing in sets off a reload, so the module list is read only after Reloaded has
            // waited for it.
            Reloaded(() => Run(() => VXRAccount.Instance.Login("ada@example.org", "pw", "", false)));
            Assert.True(OfficialModuleListHolder.Modules["ACADIAFREE"].Unlocked);
            VXRLModuleInfo shown = OfficialModuleListHolder.Modules["ACADIAONLY"];
            Assert.False(shown.IsHidden);
            Assert.Equal("Acadia High", shown.OrgPrettyName);
            // The organisation also appears as an internal_org subject category carrying its
            // display name.
            Assert.Contains(("internal_org", "Acadia High"), shown.SubjectCategories);
            Assert.True(((GameObject)Get(reload, "organizationButton")).activeSelf);

            // Signing out also reloads, so the next sign-in starts from the signed-out list.
            Reloaded(() => Run(() => VXRAccount.Instance.Logout()));
            Reloaded(() => Run(() => VXRAccount.Instance.Login("bo@example.org", "pw", "", false)));
            Assert.False(OfficialModuleListHolder.Modules["ACADIAFREE"].Unlocked);
            Assert.True(OfficialModuleListHolder.Modules["ACADIAONLY"].IsHidden);
            Assert.False(((GameObject)Get(reload, "organizationButton")).activeSelf);
        }

        [Fact]
        public void StaffSeeTheTestOptionsPickAnOrganisationsPrivateModulesAndLoseTheOptionsAtSignOut()
        {
            RoutesStart.JoinGroup("staff@example.org", "VXREmployees", "Staff");
            LocalDevCheatSettings panel = null;
            // The menu's settings page holds the test options, with the organisation list's button prefab; the page is open.
            void WirePanel(Scene scene, LoadSceneMode mode)
            {
                // This runs for every loaded scene, but only the lobby holds the menu.
                if (scene.name != VXRLJoinState.LobbySceneName) return;
                // The true argument finds the settings component even on an inactive child.
                panel = UnityEngine.Object.FindObjectOfType<VXRLMenu>().GetComponentInChildren<LocalDevCheatSettings>(true).Wire();
                var prefab = (GameObject)Get(panel, "orgPrefab");
                prefab.SetActive(false);
                // The prefab is given a button with a label child, and the lookup below finds an
                // organisation's button by that label's text.
                new GameObject("Label").AddComponent<TextMeshProUGUI>().transform.SetParent(prefab.AddComponent<Button>().transform, false);
                panel.gameObject.SetActive(true);
            }
            SceneManager.sceneLoaded += WirePanel;
            StartToLobbyWithReload();
            // The handler is unhooked once the lobby is reached, so later scene loads leave the
            // panel alone.
            SceneManager.sceneLoaded -= WirePanel;
            var options = (GameObject)Get(panel, "debugSettings");
            // The options stay hidden until a staff account signs in.
            Assert.False(options.activeSelf);

            Reloaded(() => Run(() => VXRAccount.Instance.Login("staff@example.org", "pw", "", false)));
            Assert.True(options.activeSelf);
            Assert.True(OfficialModuleListHolder.Modules["NORTHWINDONLY"].IsHidden);
            Button northwind = null;
            // Buttons are made from the prefab as the organisation list arrives, so frames run
            // until the one labelled with the second organisation exists.
            Assert.True(EngineLoop.RunUntil(() => (northwind = ((RectTransform)Get(panel, "orgContainer")).GetComponentsInChildren<Button>()
                .FirstOrDefault(b => b.GetComponentInChildren<TextMeshProUGUI>().text == "Northwind Academy")) != null, 600));

            // Picking an organisation sets off a reload, and the asserts below show that reload
            // reveals the private module.
            Reloaded(() => northwind.onClick.Invoke());
            VXRLModuleInfo module = OfficialModuleListHolder.Modules["NORTHWINDONLY"];
            Assert.False(module.IsHidden);
            Assert.True(module.IsPrivateDev);
            Assert.Equal("Northwind Academy", module.OrgPrettyName);

            var signOut = new GameObject("Sign out").AddComponent<VXRLLoginLogoutHandler>();
            // The sign-out is posted to run inside the loop's frames, and Reloaded waits for the
            // reload it triggers.
            Reloaded(() => EngineLoop.Post(signOut.Logout));
            Assert.False(VXRAccount.Instance.OneOfTheDevThingsEnabled);
            Assert.False(options.activeSelf);
            // After sign-out the dev flags are off and the picked organisation's module is hidden
            // again.
            Assert.True(OfficialModuleListHolder.Modules["NORTHWINDONLY"].IsHidden);
        }

        // The lobby, whose scene holds the menu's pages and its reload, once the reload of the lobby's start is done.
        void StartToLobbyWithReload()
        {
            // This runs as the lobby scene loads, before StartToLobby returns, so the counter and
            // reload are ready for the lobby's first reload.
            void AddReload(Scene scene, LoadSceneMode mode)
            {
                if (scene.name != VXRLJoinState.LobbySceneName) return;
                HoldMenuPages();
                new GameObject("Listener").AddComponent<ReloadListener>().Complete = () => reloads++;
                reload = Plain<VXRLReload>();
            }
            SceneManager.sceneLoaded += AddReload;
            StartToLobby();
            SceneManager.sceneLoaded -= AddReload;
            // An empty step simply waits for the reload that entering the lobby sets off.
            Reloaded(() => { });
        }

        // Runs the step, then frames until the reload it sets off is complete and no other runs.
        void Reloaded(Action step)
        {
            // Taking the count before the step means only a reload finishing afterwards is
            // counted.
            int before = reloads;
            step();
            // Up to 3000 frames are allowed, and a task still held means the reload has not
            // settled even after a completion was counted.
            Assert.True(EngineLoop.RunUntil(() => reloads > before && Get(reload, "mainReloadTask") == null, 3000));
        }

        public override void Dispose()
        {
            base.Dispose();
            // The edited data copy is deleted after the base has shut the run down, and an IO
            // failure during the delete is ignored.
            try { Directory.Delete(Server.DataDir, true); } catch (IOException) { }
        }
    }
}
