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
        readonly string api = NorveVikLinks.NexusApiUrlInternal;
        readonly DynamicCharacterAvatar preview;

        public AvatarSaveTests()
        {
            RoutesStart.Reset();
            server = StandInServer.Start(0, DataRoot);
            // The account's key-value calls use the system's web request, not the engine's: they are pointed at the server here.
            NorveVikLinks.NexusApiUrlInternal = server.BaseUrl + "/api/v1";
            preview = new GameObject("Preview").AddComponent<DynamicCharacterAvatar>();
            preview.LoadFromRecipeString(AvatarConstants.defaultRecipeJSON);
            customizer.previewAvatar = preview;
            EngineLoop.Run(2);
        }

        public override void Dispose()
        {
            NorveVikLinks.NexusApiUrlInternal = api;
            server.Stop();
            base.Dispose();
        }

        const string RedHair = "\"name\":\"Hair\",\"colors\":[255,0,0,255";

        [Fact]
        public void ASignedInUsersSavedLookIsKeptOnTheAccountAndComesBack()
        {
            System.Threading.Tasks.Task<(bool success, bool need2fa)> login = null;
            EngineLoop.Post(() => login = account.Login("ana@example.org", "secret", null, false));
            Assert.True(EngineLoop.RunUntil(() => login != null && login.IsCompleted, 600));
            Assert.True(login.Result.success);

            customizer.SetSlotColor("Hair", Color.red, false);
            customizer.SaveAvatar();
            EngineLoop.Run(2);

            Assert.True(account.FetchKeyValueInNexus("CustomAvatar3", out string stored));
            string saved = Encoding.UTF8.GetString(Convert.FromBase64String(stored));
            Assert.Contains(RedHair, saved);
            Assert.Equal(saved, account.AvatarCustomization);
            Assert.Contains(RedHair, avatar.umaAvatar.GetCurrentRecipe());
            Assert.False(PlayerPrefs.HasKey("CustomAvatar3"));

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
            Assert.Contains(RedHair, Encoding.UTF8.GetString(Convert.FromBase64String(PlayerPrefs.GetString("CustomAvatar3"))));

            customizer.SetSlotColor("Hair", Color.blue, false);
            customizer.LoadAvatar();
            EngineLoop.Run(2);
            Assert.Contains(RedHair, preview.GetCurrentRecipe());
            Assert.True(account.HasCustomizedBefore);
        }
    }
}
