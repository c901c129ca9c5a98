/*
 * Builds the labs scene under an inactive root with an account, loading screen, catalogue and
 * ExperienceDeserializer, then checks two paths. RestartExperience hides the catalogue and leaves
 * an ExperienceRestarter holding the experience id. After Labs is reloaded, the new deserializer
 * takes that id, shows the loading message and removes the restarter. A request the server cannot
 * serve shows the error; the loading screen then closes, the id is cleared, and a new request is
 * accepted.
 */
using AIPlayer;
using BrabeMex.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests.B_ai
{
    // Restarting an experience leaves a marker through the scene reload that the next scene reads to open the same experience;
    // an experience the server can't give shows the error on the loading screen, and after three seconds the catalogue is back
    // and takes a new request.
    public class ExperienceRestartTests : AiRun
    {
        LoadingScreenManager loading;
        ExperienceDeserializer experience;

        static T Add<T>(GameObject root, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform);
            return go.AddComponent<T>();
        }

        // The labs scene: the account, the loading screen, the catalogue and the experience loader.
        void Scene(string heldExperience = null)
        {
            var root = new GameObject("Labs");
            root.SetActive(false);
            var account = Add<VXRAccount>(root, "Account");
            // The account is kept disabled, with its API key set directly.
            account.enabled = false;
            account.apiKey = new ApiKey { token = "tok" };
            loading = Add<LoadingScreenManager>(root, "Loading");
            loading.loadingScreen = new GameObject("Screen");
            loading.loadingScreen.SetActive(false);
            loading.loadingMessage = Add<TextMeshProUGUI>(root, "Message");
            Add<CatalogManager>(root, "Catalog");
            experience = Add<ExperienceDeserializer>(root, "Experience");
            experience.catalogParent = new GameObject("Catalog UI");
            Set(experience, "inRoomPilotingRef", Add<InRoomPiloting>(root, "Piloting"));
            // Only the first scene is given an id; the reloaded scene gets none, so its id can
            // only come from the restarter.
            if (heldExperience != null) Set(experience, "_experienceId", heldExperience);
            root.SetActive(true);
            EngineLoop.Run(1);
        }

        [Fact]
        public void RestartReopensTheSameExperienceInTheReloadedScene()
        {
            var download = new GameObject("Downloads").AddComponent<VXRLDownloadState>();
            typeof(VXRLDownloadState).GetProperty("CurrentModule").SetValue(download, new VXRLModuleInfo());
            Scene("L1");

            // OnLoop runs the restart on the engine loop, so its effects are visible right after.
            OnLoop(experience.RestartExperience);
            Assert.False(experience.catalogParent.activeSelf);
            // The restarter is looked up by object name, so it must be named ExperienceRestarter.
            Assert.Equal("L1", GameObject.Find("ExperienceRestarter").GetComponent<ExperienceRestarter>().experienceId);

            SceneManager.LoadScene("Labs");
            EngineLoop.Run(1);
            // It survives the scene load and is still present before the new scene's objects are
            // built.
            Assert.NotNull(GameObject.Find("ExperienceRestarter"));
            Scene();
            Assert.Equal("L1", experience.ExperienceId);
            Assert.Equal("Loading experience data...", loading.loadingMessage.text);
            // Once the new deserializer has taken the id, the restarter is gone.
            Assert.Null(GameObject.Find("ExperienceRestarter"));
        }

        [Fact]
        public void AFailedFetchShowsTheErrorThenReturnsToTheCatalogue()
        {
            Scene();
            OnLoop(() => experience.StartRequestExperienceData("L9"));
            // The error text names the id that failed.
            Assert.True(Until(() => loading.loadingMessage.text.StartsWith("Error")));
            Assert.Equal("Error: failed fetching experience data: L9", loading.loadingMessage.text);

            // The screen closes on its own later; the message is cleared and the id reset, so the
            // next request is accepted and sets its id at once.
            Assert.True(Until(() => !loading.loadingScreen.activeSelf));
            Assert.Equal("", loading.loadingMessage.text);
            Assert.Null(experience.ExperienceId);
            OnLoop(() => experience.StartRequestExperienceData("L8"));
            Assert.Equal("L8", experience.ExperienceId);
        }
    }
}
