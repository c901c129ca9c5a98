/*
 * Checks a lesson's question flow against a usage file that allows one query. A lesson root is
 * built inactive with a logged-in VXRAccount, a usage-limit display, an agent manager, a playback
 * manager, a transcript and a LessonInterface holding its six buttons and loading icon. Activating
 * the root lets all of them start together. After AgentManager creates the teacher agent, the test
 * listens to OnStartSpeaking, sends one question and then a second, and checks the buttons, the
 * limit message and the transcript after each.
 */
using AIPlayer;
using BrabeMex.Startup;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.B_ai
{
    // Asking the AI teacher during a lesson: a typed question is written into the transcript, a query token is drawn, the
    // teacher's answer comes through the AI proxy, is written down and spoken; when the usage check then says no questions
    // are left, input is switched off (the lesson's resume and restart stay usable) and a further question is not taken.
    public class LessonQuestionTests : AiRun
    {
        /// <summary>
        /// Creates a child object under root with one component of type T, so each lesson part has
        /// its own GameObject.
        /// </summary>
        static T Add<T>(GameObject root, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform);
            return go.AddComponent<T>();
        }

        [Fact]
        public void QuestionIsAnsweredAloudAndTheUsedUpAccountSwitchesInputOff()
        {
            // queries is 1, so the first question is taken; after it the usage check finds none
            // left, which the test sees as the free-limit message opening.
            DataFile("ai/usage.json", "{ \"queries\": 1 }");
            var root = new GameObject("Lesson");
            root.SetActive(false);
            var account = Add<VXRAccount>(root, "Account");
            // The account component is disabled so its own Update does not run; its key, info and
            // login flag are set directly instead.
            account.enabled = false;
            account.apiKey = new ApiKey { token = "tok" };
            account.accountInfo = new VXRAccountInfo { id = "u1" };
            account.IsLoggedIn = true;
            var limit = Add<UsageLimitMessageDisplay>(root, "Limit");
            limit.freeLimitMessage = new GameObject("Free limit");
            limit.freeLimitMessage.SetActive(false);
            Add<AgentManager>(root, "Agents");
            Add<StreamingPlaybackManager>(root, "Playback");
            var transcript = Add<TranscriptHandler>(root, "Transcript");
            transcript.scrollRect = transcript.gameObject.AddComponent<ScrollRect>();
            var ask = Add<LessonInterface>(root, "Ask");
            ask.transcriptHandler = transcript;
            ask.microphoneManager = Add<MicrophoneManagerBasic>(root, "Mic");
            ask.userInputField = Add<NewVXRLInputField>(root, "Input");
            ask.subtitleImage = Add<Image>(root, "Subtitles");
            foreach (string button in new[] { "enterButton", "microphoneButton", "stopButton", "resumeLessonButton", "skipResponseButton", "restartLessonButton" })
                Set(ask, button, Add<Button>(root, button));
            Set(ask, "loadingIcon", new GameObject("Loading"));
            root.SetActive(true);
            EngineLoop.Run(1);
            var teacher = new GameObject("Teacher");
            teacher.AddComponent<AudioSource>();
            OnLoop(() => _ = AgentManager.Instance.CreateAgent(teacher, JObject.Parse("{ \"name\": \"Ms Reed\", \"voice\": \"nova\", \"system_instructions\": \"Teach\" }")));
            // The test waits for ask.agent to be set by the agent creation before subscribing to
            // its OnStartSpeaking.
            Assert.True(Until(() => ask.agent != null));
            int spoken = 0;
            ask.agent.OnStartSpeaking.AddListener(() => spoken++);
            var enter = Get<Button>(ask, "enterButton");
            var resume = Get<Button>(ask, "resumeLessonButton");

            OnLoop(() => ask.SendUserInput("What is osmosis?"));
            // Enter is already non-interactable straight after SendUserInput, before any answer
            // comes back.
            Assert.False(enter.interactable);
            Assert.True(Until(() => limit.freeLimitMessage.activeSelf));
            // By the time the limit message shows, the answer is the last agent message and it was
            // spoken exactly once; enter stays off while resume stays on.
            Assert.Equal("What is osmosis?", transcript.GetLastAgentMessage());
            Assert.Equal(1, spoken);
            Assert.False(enter.interactable);
            Assert.True(resume.interactable);

            // A second question after the limit is sent and 30 frames run; the full transcript
            // must be unchanged, so the question is not even written down.
            string before = transcript.GetFullTranscript();
            OnLoop(() => ask.SendUserInput("And diffusion?"));
            EngineLoop.Run(30);
            Assert.Equal(before, transcript.GetFullTranscript());
        }
    }
}
