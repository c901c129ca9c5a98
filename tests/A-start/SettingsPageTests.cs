/*
 * Starts the program into the lobby while a scene-load hook adds a local player and a settings
 * page. It then changes standing mode, turning type and walk speed on the engine loop, and checks
 * the three texts the page shows afterwards. The hook is registered before StartToLobby and
 * removed right after it, so the objects are built only during this start.
 */
using BrabeMex.Startup;
using Program.Tests.E2Subjects;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests.AStart
{
    // The menu's settings page: its height, turning and walk-speed texts are the translation database's entries.
    public class SettingsPageTests : StartRun
    {
        [Fact]
        public void TheSettingsPageShowsItsHeightTurningAndWalkSpeedTexts()
        {
            // Assigned inside the hook; it stays null if the lobby scene is never loaded.
            LocalSettings settings = null;
            // The lobby scene holds the local player and the page, with each of its controls.
            void AddPage(Scene scene, LoadSceneMode mode)
            {
                // Scenes other than the lobby are skipped, so the objects only ever land in the
                // lobby.
                if (scene.name != VXRLJoinState.LobbySceneName) return;
                var player = new GameObject("Local player");
                // The player is kept inactive until its manager's private fields are filled
                // through Set, so the manager becomes active with them already in place.
                player.SetActive(false);
                var teleportSource = new GameObject("Teleport source");
                teleportSource.SetActive(false);
                var manager = player.AddComponent<LocalPlayerManager>();
                Set(manager, "watchParent", new GameObject("Watch parent").transform);
                Set(manager, "watchSelectionIndicator", new GameObject("Watch indicator").transform);
                Set(manager, "teleportSource", teleportSource.AddComponent<VXRLTeleportSource>());
                player.SetActive(true);
                var page = new GameObject("Settings page");
                // The page is likewise inactive while its controls are wired, so it is enabled
                // with them present.
                page.SetActive(false);
                settings = page.AddComponent<LocalSettings>().Wire();
                page.SetActive(true);
            }
            SceneManager.sceneLoaded += AddPage;
            StartToLobby();
            SceneManager.sceneLoaded -= AddPage;

            // The setting calls are posted to the engine loop, and two frames are run so the
            // page's texts are updated before they are read.
            EngineLoop.Post(() =>
            {
                settings.SetSeatedMode(false);
                settings.SetRotationTypeToSnap(false);
                // Adding 2 to the default speed is what makes the walk-speed text read "Default
                // +2".
                settings.AddToWalkSpeed(2);
            });
            EngineLoop.Run(2);

            Assert.Equal("Standing mode: your view follows your real height.", Text(settings, "heightInfoText"));
            Assert.Equal("Snap turning is recommended for comfort.\nSmooth turning can cause motion sickness.", Text(settings, "rotTypeText"));
            Assert.Equal("Default +2", Text(settings, "walkSpeedText"));
        }

        /// <summary>
        /// Transform.Find with a plain name searches only direct children, so each control must sit
        /// directly under the page.
        /// </summary>
        static string Text(LocalSettings settings, string control) =>
            settings.transform.Find(control).GetComponent<TextMeshProUGUI>().text;
    }
}
