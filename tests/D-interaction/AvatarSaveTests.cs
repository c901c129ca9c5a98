/*
 * Checks saving and loading the customised preview avatar through the AvatarCustomizeController
 * provided by the LocalRig base. Each test gets a fresh local server, with the account's API URL
 * pointed at it, and a preview avatar built from the default recipe. A signed-in save must store
 * the recipe, Base64-encoded, under the CustomAvatar3 key on the account, and must not store it in
 * PlayerPrefs. A signed-out save stores it in PlayerPrefs under the same key. In both cases,
 * loading after a change restores the saved look. The last test builds the wardrobe menu by hand
 * and checks that the worn shirt decides which extra sections show.
 */
using System;
using System.Text;
using BrabeMex.Startup;
using ProgramServer;
using UMA.CharacterSystem;
using UnityEngine;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: customising the avatar on the preview and saving it (AvatarCustomizeController): a signed-in user's
    // look is kept on the account (the stand-in labs server), the player's own avatar takes it, and loading brings it back.
    public class AvatarSaveTests : LocalRig
    {
        readonly StandInServer server;
        /// <summary>
        /// The real URL is captured at construction so Dispose can restore it.
        /// </summary>
        readonly string api = NorveVikLinks.NexusApiUrlInternal;
        readonly DynamicCharacterAvatar preview;

        public AvatarSaveTests()
        {
            // RoutesStart is reset before the server starts, so earlier state does not leak in.
            RoutesStart.Reset();
            server = StandInServer.Start(0, DataRoot);
            // The account's key-value calls use the system's web request, not the engine's: they are pointed at the server here.
            NorveVikLinks.NexusApiUrlInternal = server.BaseUrl + "/api/v1";
            preview = new GameObject("Preview").AddComponent<DynamicCharacterAvatar>();
            preview.LoadFromRecipeString(AvatarConstants.defaultRecipeJSON);
            // The customiser edits and loads this preview avatar, not the player's own avatar.
            customizer.previewAvatar = preview;
            EngineLoop.Run(2);
        }

        public override void Dispose()
        {
            NorveVikLinks.NexusApiUrlInternal = api;
            server.Stop();
            base.Dispose();
        }

        /// <summary>
        /// Color.red scaled to the 0–255 byte range is 255,0,0,255, which is how the hair colour
        /// appears in the recipe JSON.
        /// </summary>
        const string RedHair = "\"name\":\"Hair\",\"colors\":[255,0,0,255";

        [Fact]
        public void ASignedInUsersSavedLookIsKeptOnTheAccountAndComesBack()
        {
            System.Threading.Tasks.Task<(bool success, bool need2fa)> login = null;
            // Login is started inside the loop and then awaited there, until its task completes.
            EngineLoop.Post(() => login = account.Login("ana@example.org", "secret", null, false));
            Assert.True(EngineLoop.RunUntil(() => login != null && login.IsCompleted, 600));
            Assert.True(login.Result.success);

            customizer.SetSlotColor("Hair", Color.red, false);
            customizer.SaveAvatar();
            EngineLoop.Run(2);

            Assert.True(account.FetchKeyValueInNexus("CustomAvatar3", out string stored));
            // The value on the account is Base64 of the recipe's UTF-8 text.
            string saved = Encoding.UTF8.GetString(Convert.FromBase64String(stored));
            Assert.Contains(RedHair, saved);
            // The decoded account value also matches the customisation cached on the account, and
            // the player's own avatar now wears red hair.
            Assert.Equal(saved, account.AvatarCustomization);
            Assert.Contains(RedHair, avatar.umaAvatar.GetCurrentRecipe());
            // While signed in, nothing is written to the device's PlayerPrefs.
            Assert.False(PlayerPrefs.HasKey("CustomAvatar3"));

            // The preview is changed to blue without saving, so the red recipe that reloads is the
            // stored one.
            customizer.SetSlotColor("Hair", Color.blue, false);
            customizer.LoadAvatar();
            EngineLoop.Run(2);
            Assert.Contains(RedHair, preview.GetCurrentRecipe());
            Assert.True(account.HasCustomizedBefore);
        }

        // Signed out, the look is kept on the device instead, and loading takes it from there.
        [Fact]
        public void ASignedOutUsersLookIsKeptOnTheDevice()
        {
            customizer.SetSlotColor("Hair", Color.red, false);
            customizer.SaveAvatar();
            // Signed out, the same key in PlayerPrefs holds the Base64-encoded recipe.
            Assert.Contains(RedHair, Encoding.UTF8.GetString(Convert.FromBase64String(PlayerPrefs.GetString("CustomAvatar3"))));

            customizer.SetSlotColor("Hair", Color.blue, false);
            customizer.LoadAvatar();
            EngineLoop.Run(2);
            Assert.Contains(RedHair, preview.GetCurrentRecipe());
            Assert.True(account.HasCustomizedBefore);
        }

        // The wardrobe menu opens on the worn item: its colour and logo sections stay when the worn item takes them,
        // whatever the items listed before it take.
        [Fact]
        public void TheWornItemDecidesWhetherTheColourAndLogoSectionsShow()
        {
            var menu = new GameObject("Menu").AddComponent<VXRLMenu>();
            var manager = new GameObject("Menu contents");
            manager.SetActive(false);
            var references = new GameObject("References").AddComponent<VXRLMenuExternalReferences>();
            references.avatarCustomizeController = customizer;
            var template = new GameObject("Button template").AddComponent<AvatarCustButton>();
            template.displayImage = template.gameObject.AddComponent<UnityEngine.UI.Image>();
            var contents = manager.AddComponent<CustomizationsMenuManager>();
            contents.buttonTemplate = template;
            // The menu's private profile and other holders are set to reach the contents manager
            // and the external references.
            menu.With("m_profile", new VXRLMenu.ProfileHolder { AvatarMenuContentManager = contents })
                .With("m_other", new VXRLMenu.OtherHolder { ExternalReferences = references });

            var tab = new GameObject("Tab").AddComponent<PlayerCustTab>();
            tab.selectedArrow = new GameObject("Arrow");
            AvatarCustSection Section(string name, params AvatarCustSection.AvatarCustButtonCreator[] buttons)
            {
                var go = new GameObject(name, typeof(RectTransform));
                go.transform.SetParent(tab.transform, false);
                var section = go.AddComponent<AvatarCustSection>().With("selected", new GameObject("Arrow"))
                    .With("content", new GameObject("Content").AddComponent<RectTransform>())
                    .With("grid", new GameObject("Grid").transform).With("buttonsToCreate", buttons);
                section.menuContentManager = contents;
                return section;
            }
            var colours = Section("Shirt colour");
            var logos = Section("Shirt logo");
            // PlainTee takes neither colour nor logo, and TeamPolo takes both. TeamPolo is listed
            // second, so the worn item, not the first one, has to decide.
            var shirts = Section("Shirt",
                new AvatarCustSection.AvatarCustButtonCreator { value = "PlainTee", isColorable = false, isLogoable = false },
                new AvatarCustSection.AvatarCustButtonCreator { value = "TeamPolo", isColorable = true, isLogoable = true });
            shirts.customization = AvatarConstants.Customization.WardrobeItem;
            shirts.wardrobeSlot = AvatarConstants.Slot.Chest;
            shirts.colorSection = colours;
            shirts.logoSection = logos;
            tab.With("sections", new[] { shirts, colours, logos });
            // Each section is initialised against the tab before the shirt is worn.
            foreach (var section in tab.GetSections) section.Init(tab);
            // TeamPolo is worn in the Chest slot that the Shirt section edits.
            customizer.umaAvatar.SetSlot("Chest", "TeamPolo");
            EngineLoop.Run(2);

            // Both sections stay active because the worn TeamPolo takes colour and logo, even
            // though PlainTee, listed before it, takes neither.
            Assert.True(colours.gameObject.activeSelf);
            Assert.True(logos.gameObject.activeSelf);
        }
    }
}
