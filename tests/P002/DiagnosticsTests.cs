/*
 * Builds a recorder with a controllable microphone, two diagnostic panels, an agent with an info
 * display, and a conversation with a flow tester, then checks that each diagnostic saw the data it
 * watches. The microphone volume is set and frames run so both panels sample it, the flow tester
 * fills the conversation, and a form-logging call is captured through
 * Application.logMessageReceived.
 */
using System.Collections.Generic;
using System.Linq;
using BrabeMex.AI;
using BRATAREL;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Program.Tests.P002
{
    public class DiagnosticsTests : AgentRun
    {
        [Fact]
        public void PanelsFollowTheMicrophoneAndTheAgentAndTheFlowTesterFillsTheConversation()
        {
            // MakeRecorder returns the microphone through the out parameter so the test can set
            // its input level directly.
            var recorder = MakeRecorder(out var microphone);
            var panels = new GameObject("Panels");
            var debugPanel = panels.AddComponent<RecordingDebugPanel>();
            var visualizer = panels.AddComponent<VoiceDetectionVisualizer>();
            MakeUser();
            Agent agent = MakeAgent("Ana", default(Vector3), go =>
            {
                // Initialization is held back until the display and behaviours manager are
                // attached.
                go.GetComponent<Agent>().initializeOnAwake = false;
                var display = go.AddComponent<AgentInfoDisplay>();
                Set(display, "nameText", new GameObject("Name").AddComponent<TextMeshProUGUI>());
                Set(display, "toolsCountText", new GameObject("Tools").AddComponent<TextMeshProUGUI>());
                Set(go.AddComponent<AgentBehaviorsManager>(), "target", go.GetComponent<Agent>());
            });
            AIConversationManager conversation = MakeConversation("Conversation", Vector3.zero, agent);
            var tester = conversation.gameObject.AddComponent<ConversationFlowTester>();
            OnLoop(agent.InitializeAgent);
            Assert.True(Until(() => agent.GetComponent<AgentInfoDisplay>().IsInitialized && conversation.IsInitialized));

            // Thirty frames give both panels time to record the new level in their histories.
            microphone.Volume = 0.02f;
            EngineLoop.Run(30);
            OnLoop(tester.RunConversationFlowTests);
            var logs = new List<string>();
            // The listener is attached before the form is logged so that the summary lines are
            // captured.
            Application.logMessageReceived += (message, stack, type) => logs.Add(message);
            // The 2048 bytes of file data should be reported as 2.00 KB, and the file is the
            // section at index 1.
            FormDebugger.LogFormData(new List<IMultipartFormSection> { new MultipartFormDataSection("model", "m"), new MultipartFormFileSection("file", new byte[2048], "a.wav", "audio/wav") }, new byte[2048], "a.wav");

            Assert.Contains(0.02f, Get<float[]>(debugPanel, "volumeHistory"));
            Assert.Contains(0.02f, Get<Queue<float>>(visualizer, "volumeHistory"));
            Assert.Equal("Name: Ana", Get<TextMeshProUGUI>(agent.GetComponent<AgentInfoDisplay>(), "nameText").text);
            // Four messages are what the flow tester leaves in the conversation.
            Assert.Equal(4, conversation.Messages.Count);
            Assert.Contains(logs, l => l.Contains("Total form sections: 2") && l.Contains("File size: 2.00 KB") && l.Contains("1: File - a.wav (audio/wav)"));
        }
    }
}
