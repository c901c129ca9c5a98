using System.Collections.Generic;
using System.IO;
using AIPlayer;
using BrabeMex.Startup;
using Newtonsoft.Json.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.B_ai
{
    // An AI interview in person: the interviewer asks the experience's questions one by one, each answer is judged through
    // the AI proxy and the interview moves on, progress is saved for resuming, and the closing statement ends it; once the
    // usage check says the account has no questions left, input is switched off and a further answer is not taken; a saved
    // interview is resumed at its question with its transcript.
    public class InterviewTests : AiRun
    {
        ConversationInterface conversation;
        TranscriptHandler transcript;
        Button micButton;
        GameObject limitMessage;

        static T Add<T>(GameObject root, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform);
            return go.AddComponent<T>();
        }

        void Scene()
        {
            RestUtility.SetExperienceID("I1");
            InterviewAIClient.Instance.ClearConversationContext();
            var root = new GameObject("Conversation");
            root.SetActive(false);
            var account = Add<VXRAccount>(root, "Account");
            account.enabled = false;
            // Signed in, as the start leaves the account.
            account.apiKey = new ApiKey { token = "tok" };
            account.accountInfo = new VXRAccountInfo { id = "u1" };
            account.IsLoggedIn = true;
            Add<ExperienceSessionManager>(root, "Sessions");
            var limit = Add<UsageLimitMessageDisplay>(root, "Limit");
            limitMessage = limit.freeLimitMessage = new GameObject("Free limit");
            limitMessage.SetActive(false);
            var data = Add<ConversationDeserializer>(root, "Loader");
            Set(data, "conversationData", JObject.Parse("{ \"template\": \"interview\", \"interview_questions\": ["
                + " { \"question\": \"Tell me about a team you led.\", \"answer_guidance\": \"A real example\" },"
                + " { \"question\": \"Why this school?\", \"answer_guidance\": \"Specific reasons\" } ] }"));
            Add<AgentManager>(root, "Agents");
            Add<StreamingPlaybackManager>(root, "Playback");
            transcript = Add<TranscriptHandler>(root, "Transcript");
            transcript.scrollRect = transcript.gameObject.AddComponent<ScrollRect>();
            conversation = Add<ConversationInterface>(root, "Interface");
            conversation.transcriptHandler = transcript;
            conversation.microphoneManager = Add<MicrophoneManagerBasic>(root, "Mic");
            conversation.userInputField = Add<NewVXRLInputField>(root, "Input");
            conversation.defaultUIGroup = new GameObject("UI");
            conversation.transcriptFrame = new GameObject("Frame");
            conversation.startGroups = new List<GameObject> { new GameObject("Start"), new GameObject("Start call") };
            conversation.UIGroups = new List<GameObject> { new GameObject("In person"), new GameObject("Call") };
            conversation.closingStatementText = "Thank you, that is all.";
            conversation.closingStatementAudioGenerationFinished = true;
            conversation.sessionGroup = new GameObject("Resume?");
            conversation.sessionGroup.SetActive(false);
            conversation.startNewSessionButton = Add<Button>(root, "New");
            conversation.continueSessionButton = Add<Button>(root, "Continue");
            micButton = Add<Button>(root, "Mic off");
            Set(conversation, "micIsOffObj", micButton.gameObject);
            Set(conversation, "micIsOnObj", Add<Button>(root, "Mic on").gameObject);
            Set(conversation, "ringVolumeIndicator", Add<Image>(root, "Ring").gameObject.AddComponent<RingVolumeIndicator>());
            Set(conversation, "responseLoadingGroup", new GameObject("Loading"));
            foreach (string button in new[] { "enterButton", "skipButton", "startInPersonButton", "startVirtualButton" })
                Set(conversation, button, Add<Button>(root, button));
            Set(conversation, "inPersonUIGroupTitleText", Add<RTLTextMeshPro>(root, "Title"));
            Set(conversation, "inPersonStartGroupTitleText", Add<RTLTextMeshPro>(root, "Start title"));
            root.SetActive(true);
            EngineLoop.Run(1);

            var avatar = new GameObject("Interviewer");
            avatar.AddComponent<AudioSource>();
            OnLoop(() => _ = AgentManager.Instance.CreateAgent(avatar, JObject.Parse("{ \"name\": \"Dana\", \"voice\": \"nova\", \"system_instructions\": \"Interview\" }")));
            Assert.True(Until(() => AgentManager.Instance.Agents.Count == 1));
            // Opening the experience looks for a saved session before the conversation is set up.
            System.Threading.Tasks.Task lookup = null;
            OnLoop(() => lookup = ExperienceSessionManager.Instance.CheckForSavedExperienceData());
            Assert.True(Until(() => lookup.IsCompleted));
            OnLoop(conversation.ConversationInitialization);
        }

        InterviewConversationFlow Flow => conversation.GetComponent<InterviewConversationFlow>();
        bool InputOn => micButton.interactable && !AgentManager.Instance.IsBusy;

        [Fact]
        public void QuestionsAreAskedInTurnAndTheInterviewEndsWithTheClosingStatement()
        {
            Scene();
            OnLoop(Get<Button>(conversation, "startInPersonButton").onClick.Invoke);
            Assert.True(Until(() => InputOn && transcript.GetFullTranscript().Contains("Tell me about a team you led.")));

            OnLoop(() => conversation.SendUserInput("I led the robotics club to the finals."));
            Assert.True(Until(() => Flow.GetCurrentQuestionIndex() == 1 && InputOn));
            JObject saved = JObject.Parse(File.ReadAllText(Path.Combine(DataRoot, "ai-experiences/experienceSession_I1.json")));
            Assert.Equal(0, (int)saved["lastInterviewQuestionAnswered"]);
            Assert.Contains(saved["messages"], m => (string)m["content"] == "I led the robotics club to the finals.");

            OnLoop(() => conversation.SendUserInput("Its engineering programme."));
            Assert.True(Until(() => Flow.GetCurrentQuestionIndex() == 2 && InputOn && transcript.GetFullTranscript().Contains("Thank you, that is all.")));
        }

        [Fact]
        public void NoQuestionsLeftSwitchesInputOffAndIgnoresTheNextAnswer()
        {
            DataFile("ai/usage.json", "{ \"queries\": 2 }");
            Scene();
            OnLoop(Get<Button>(conversation, "startInPersonButton").onClick.Invoke);
            Assert.True(Until(() => InputOn));

            OnLoop(() => conversation.SendUserInput("I led the robotics club."));
            Assert.True(Until(() => limitMessage.activeSelf));
            EngineLoop.Run(10);
            Assert.False(micButton.interactable);

            string before = transcript.GetFullTranscript();
            OnLoop(() => conversation.SendUserInput("Another answer."));
            EngineLoop.Run(30);
            Assert.Equal(before, transcript.GetFullTranscript());
        }

        [Fact]
        public void SavedInterviewIsResumedAtItsQuestion()
        {
            DataFile("ai-experiences/experienceSession_I1.json", "{ \"lastInterviewQuestionAnswered\": 1, \"last_response_id\": \"resp_9\", \"messages\": ["
                + " { \"idx\": 0, \"role\": \"assistant\", \"content\": \"Tell me about a team you led.\" },"
                + " { \"idx\": 1, \"role\": \"user\", \"content\": \"The robotics club.\" },"
                + " { \"idx\": 2, \"role\": \"assistant\", \"content\": \"Why this school?\" } ] }");
            Scene();
            Assert.True(conversation.sessionGroup.activeSelf);

            OnLoop(conversation.continueSessionButton.onClick.Invoke);
            Assert.False(conversation.sessionGroup.activeSelf);
            Assert.Equal(1, Flow.GetCurrentQuestionIndex());
            Assert.Equal("Why this school?", transcript.GetLastAgentMessage());
            Assert.Contains("The robotics club.", transcript.GetFullTranscript());
            Assert.Equal("resp_9", InterviewAIClient.Instance.LastSafeResponseId);
            Assert.True(Until(() => InputOn));
        }

        [Fact]
        public void ContinuingAfterTheInterviewStartedKeepsOnlyTheSavedTranscript()
        {
            DataFile("ai-experiences/experienceSession_I1.json", "{ \"lastInterviewQuestionAnswered\": 0, \"messages\": ["
                + " { \"idx\": 0, \"role\": \"assistant\", \"content\": \"Tell me about a team you led.\" },"
                + " { \"idx\": 1, \"role\": \"user\", \"content\": \"The robotics club.\" } ] }");
            Scene();
            OnLoop(Get<Button>(conversation, "startInPersonButton").onClick.Invoke);
            Assert.True(Until(() => InputOn && transcript.GetFullTranscript().Contains("Tell me about a team you led.")));

            OnLoop(conversation.continueSessionButton.onClick.Invoke);
            Assert.Equal("[Agent]: Tell me about a team you led.\n[User]: The robotics club.\n", transcript.GetFullTranscript().Replace("\r", ""));
        }
    }
}
