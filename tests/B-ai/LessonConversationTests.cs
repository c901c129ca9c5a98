/*
 * Drives the lesson conversation panel end to end in Photon's offline mode. The test first builds
 * a room, a telegram system, a local user and a microphone. It then builds a teacher agent whose
 * conversation object is wired to the panel. The panel and its five state groups are assembled
 * inactive and switched on together, so every field is in place before its startup code runs. Once
 * AgentManager has made the teacher an agent and the conversation is idle, a question is typed and
 * StartUserInput runs on the engine loop. The test then follows the group switches, the response
 * text, the eventsOnResponse count and the transcript.
 */
using AIPlayer;
using BRATAREL;
using BrabeMex.AI;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using Program.Tests.P002;
using RTLTMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.B_ai
{
    // Asking the AI teacher through the lesson's conversation panel (LessonConversationController): a question typed into
    // the panel goes to the teacher's conversation, and the panel follows the teacher's answer: its text in the panel's
    // response text, both lines in the panel's transcript, and the response's end.
    public class LessonConversationTests : AgentRun
    {
        /// <summary>
        /// Creates a child object under root carrying one component of type T, so each panel part
        /// sits on its own GameObject under the panel.
        /// </summary>
        static T Part<T>(GameObject root, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform);
            return go.AddComponent<T>();
        }

        [Fact]
        public void ATypedQuestionsAnswerShowsInThePanelAndItsTranscriptAndTheResponseEnds()
        {
            // Offline mode lets CreateRoom complete locally; the test waits (limit 10) for InRoom
            // before building anything that needs a room.
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.NickName = "Sam";
            PhotonNetwork.CreateRoom("Lesson");
            Assert.True(Until(() => PhotonNetwork.InRoom, 10));
            var telegrams = new GameObject("TelegramSystem");
            // The telegram system's view gets ViewID 900, distinct from the conversation's 901
            // below, since two PhotonViews in a scene cannot share an ID.
            telegrams.AddComponent<PhotonView>().ViewID = 900;
            telegrams.AddComponent<TelegramSystem.Telegram>();
            User user = MakeLocalLabsUser("Labs User");
            var mic = new GameObject("Microphone");
            // The microphone object stays inactive while its manager is given its recording
            // manager and handler, so those references exist before the components wake.
            mic.SetActive(false);
            var microphone = mic.AddComponent<LabsAIMicrophoneManager>();
            microphone.voiceRecordingManager = mic.AddComponent<VoiceRecordingManagerNoThreshold>();
            Set(microphone, "microphoneHandler", mic.AddComponent<LabsMicrophoneHandler>());
            mic.SetActive(true);

            // The lesson's agent manager, and the teacher's avatar holding the conversation it answers in.
            new GameObject("Agents").AddComponent<AgentManager>();
            Agent teacher = MakeAgent("Ms Reed");
            AIConversationManager conversation = MakeConversation("Conversation", Vector3.zero, teacher);
            // The conversation is deactivated while it is parented to the teacher, given view 901
            // and a LabsAIConversationInterface pointing back at it, then reactivated.
            conversation.gameObject.SetActive(false);
            conversation.transform.SetParent(teacher.transform);
            conversation.gameObject.AddComponent<PhotonView>().ViewID = 901;
            Set(conversation.gameObject.AddComponent<LabsAIConversationInterface>(), "conversationManager", conversation);
            conversation.gameObject.SetActive(true);

            // The panel as its prefab holds it.
            var root = new GameObject("Panel");
            // With the root inactive, every panel field below is filled before the controller's
            // startup runs on root.SetActive(true).
            root.SetActive(false);
            var panel = root.AddComponent<LessonConversationController>();
            panel.conversationManager = conversation;
            Set(panel, "microphoneToggle", Part<Toggle>(root, "Microphone"));
            panel.userInputField = Part<NewVXRLInputField>(root, "Question");
            panel.transcriptHandler = Part<TranscriptHandler>(root, "Transcript");
            panel.transcriptHandler.scrollRect = panel.transcriptHandler.gameObject.AddComponent<ScrollRect>();
            panel.responseTextObj = Part<RTLTextMeshPro>(root, "Response");
            panel.textHighlighter = panel.responseTextObj.gameObject.AddComponent<TextHighlighter_V2>();
            panel.textHighlighter.textObj = panel.responseTextObj;
            // Each of the five groups gets its own object; only userInputGroup starts active,
            // which is the panel's state before any question.
            foreach (string group in new[] { "userInputGroup", "responseLoadingGroup", "responseGroup", "responseEndedGroup", "lessonEndGroup" })
            {
                var part = new GameObject(group);
                part.SetActive(group == "userInputGroup");
                Set(panel, group, part);
            }
            panel.eventsOnResponse = new UnityEvent();
            // ended counts eventsOnResponse invocations; the test expects exactly one after the
            // answer.
            int ended = 0;
            panel.eventsOnResponse.AddListener(() => ended++);
            root.SetActive(true);
            // One engine frame lets the newly active components start.
            EngineLoop.Run(1);

            // The lesson makes its teacher an agent.
            OnLoop(() => _ = AgentManager.Instance.CreateAgent(teacher.gameObject, JObject.Parse("{ \"name\": \"Ms Reed\", \"voice\": \"nova\", \"system_instructions\": \"Teach\" }")));
            // Asking before the conversation and the agent are initialized and the conversation is
            // idle would race the agent creation, so the test waits for all three.
            Assert.True(Until(() => conversation.IsInitialized && teacher.IsInitialized && !conversation.IsBusy));

            // The text is put in the input field first, because StartUserInput, run on the engine
            // loop, reads the question from there.
            panel.userInputField.SetText("What is osmosis?");
            OnLoop(panel.StartUserInput);
            // While the response loads, the input group is hidden; the loading group then closes
            // and the response group shows the answer, which in this setup equals the question
            // text.
            Assert.True(Until(() => panel.responseLoadingGroup.activeSelf));
            Assert.False(panel.userInputGroup.activeSelf);
            Assert.True(Until(() => !panel.responseLoadingGroup.activeSelf));
            Assert.True(panel.responseGroup.activeSelf);
            Assert.Equal("What is osmosis?", panel.responseTextObj.text);

            // After eventsOnResponse has fired once, responseGroup is closed again.
            Assert.True(Until(() => ended == 1));
            Assert.False(panel.responseGroup.activeSelf);
            // The transcript holds one [User] and one [Agent] line, each ending in a newline;
            // carriage returns are stripped so the comparison holds whatever line endings the
            // handler writes.
            Assert.Equal("[User]: What is osmosis?\n[Agent]: What is osmosis?\n", panel.transcriptHandler.GetFullTranscript().Replace("\r", ""));
        }
    }
}
