using AIPlayer;
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using valvivel.web.ai;
using Xunit;
using AgentManager = valvivel.web.ai.AgentManager;

namespace Program.Tests.B_ai
{
    // The multi-agent chat: a prompt typed into the chat panel goes to every agent's assistant thread, the agent answers
    // through a run on its thread, the answer is spoken and written to the transcript.
    public class MultiAgentChatTests : AiRun
    {
        AgentManager manager;
        AgentInterface panel;
        Agent agent, second;
        TMP_Text transcript;
        TMP_InputField input;

        // Objects under an inactive root wake together when it is switched on, as a loaded scene does.
        static GameObject Child(GameObject root, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform);
            return go;
        }

        static Agent AddAgent(GameObject root, string name)
        {
            var agentObject = Child(root, name);
            agentObject.AddComponent<AudioSource>();
            agentObject.AddComponent<Animator>();
            agentObject.AddComponent<Recorder>();
            return agentObject.AddComponent<Agent>();
        }

        void Scene(bool twoAgents = false)
        {
            var root = new GameObject("Scene");
            root.SetActive(false);
            manager = Child(root, "Agent Manager").AddComponent<AgentManager>();
            manager.default_agent.agent_id = "teacher";
            manager.default_agent.agent_name = "Ms Reed";
            manager.default_agent.agent_voice = "nova";
            manager.default_agent.assistant_id = "asst_1";
            manager.default_agent.assistant = true;

            agent = AddAgent(root, "Agent");
            if (twoAgents) second = AddAgent(root, "Second Agent");

            panel = Child(root, "Chat Panel").AddComponent<AgentInterface>();
            transcript = Child(root, "Transcript").AddComponent<TextMeshProUGUI>();
            input = Child(root, "Prompt").AddComponent<TMP_InputField>();
            Set(panel, "transcriptText", transcript);
            Set(panel, "promptInput", input);
            Set(panel, "sendButton", Child(root, "Send").AddComponent<Button>());
            root.SetActive(true);
        }

        [Fact]
        public void TypedPromptIsAnsweredSpokenAndWrittenDown()
        {
            Scene();
            Assert.True(Until(() => Get<string>(agent, "current_thread_id") != null));
            Assert.Equal("Ms Reed", agent.GetName);

            bool spoke = false, stopped = false;
            agent.OnStartSpeaking.AddListener(() => spoke = true);
            agent.OnStopSpeaking.AddListener(() => stopped = true);
            input.text = "What is a covalent bond?";
            OnLoop(() => Get<Button>(panel, "sendButton").onClick.Invoke());

            Assert.True(Until(() => stopped));
            Assert.True(spoke);
            Assert.Equal("<b>User:</b> What is a covalent bond?\n[Ms Reed]: What is a covalent bond?", transcript.text);
            Assert.Equal(new[] { "[User]: What is a covalent bond?", "[Ms Reed]: What is a covalent bond?" }, manager.response_list);
            Assert.NotNull(agent.GetAudioSource.clip);
            Assert.Same(agent.GetAudioSource.clip, agent.GetRecorder().AudioClip);
            // The shared prompt field is cleared once the answer has been spoken.
            Assert.Equal("", input.text);
            Assert.False(agent.IsBusy);
        }

        // With no experience id every agent in the scene takes the default profile and opens its own thread.
        [Fact]
        public void EveryAgentGetsTheDefaultProfileAndAThread()
        {
            Scene(twoAgents: true);
            Assert.True(Until(() => Get<string>(agent, "current_thread_id") != null && Get<string>(second, "current_thread_id") != null));
            Assert.Equal("Ms Reed", second.GetName);
            Assert.True(manager.multiple_agents);
        }

        [Fact]
        public void RaisedHandStopsTheAnswerAndASpokenPromptNeedsTheMicrophone()
        {
            Scene();
            Assert.True(Until(() => Get<string>(agent, "current_thread_id") != null));

            OnLoop(manager.RaiseHand);
            Assert.True(manager.hand_raised);

            // With no microphone toggle the panel counts as muted: a spoken prompt is dropped, a typed one is not.
            OnLoop(() => panel.SendPromptRequestNetworked(null, "Spoken question", false));
            EngineLoop.Run(10);
            Assert.Empty(manager.response_list);

            OnLoop(() => panel.SendPromptRequestNetworked(null, "Typed question", true));
            Assert.False(manager.hand_raised);
            Assert.True(Until(() => manager.response_list.Count == 2));
            Assert.Equal("[Ms Reed]: Typed question", manager.response_list[1]);
        }
    }
}
