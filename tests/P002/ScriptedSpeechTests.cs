/*
 * Tests scripted speech. An agent speaks a fixed line without streaming, and a text-audio manager
 * reads per-agent lines from content/texts.json. The manager voices new lines through the speech
 * endpoint, caches the audio under persistentDataPath/AudioCache and plays it back by key.
 * MakeTextAudio links the manager to an agent through a JSON key mapping on an inactive object, so
 * checkOnStart is set before the manager starts. The later tests run two managers in turn and use
 * the Requests log to show which lines the second check voices again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BRATAREL;
using ProgramServer;
using UnityEngine;
using Xunit;

namespace Program.Tests.P002
{
    public class ScriptedSpeechTests : AgentRun
    {
        [Fact]
        public void AnAgentSpeaksAScriptedLineWithoutStreaming()
        {
            MakeUser();
            Agent agent = MakeAgent("Ana");
            AIConversationManager conversation = MakeConversation("Conversation", Vector3.zero, agent);
            Assert.True(Until(() => conversation.IsInitialized));
            int stopped = 0;
            agent.OnStopSpeaking.AddListener(() => stopped++);

            // The false argument selects playback without streaming, and the agent should then be
            // speaking with audio playing on its source.
            OnLoop(() => agent.SpeakText("Welcome to the ward.", false));
            Assert.True(Until(() => agent.IsSpeaking));
            Assert.True(agent.GetAudioSource.isPlaying);
            // The line is done once the stop event has fired once and the conversation is no
            // longer busy; by then it is the only message and playback has ended.
            Assert.True(Until(() => stopped == 1 && !conversation.IsBusy));

            Assert.Equal("[Ana] Welcome to the ward.", conversation.Messages.Single().GetFormattedMessage());
            Assert.False(agent.GetAudioSource.isPlaying);
        }

        TextAudioManager MakeTextAudio(Agent agent, bool checkOnStart)
        {
            var go = new GameObject("Texts");
            go.SetActive(false);
            var manager = go.AddComponent<TextAudioManager>();
            Set(manager, "checkOnStart", checkOnStart);
            // The JSON key Kaz selects the block of lines this agent voices.
            Set(manager, "agentMappings", new List<TextAudioManager.AgentMapping> { new TextAudioManager.AgentMapping { jsonKey = "Kaz", agent = agent } });
            go.SetActive(true);
            return manager;
        }

        [Fact]
        public void ScriptedLinesAreVoicedOnceThenPlayedFromTheAudioCache()
        {
            Directory.CreateDirectory(Path.Combine(DataRoot, "content"));
            File.WriteAllText(Path.Combine(DataRoot, "content", "texts.json"), "{\"Kaz\":{\"greeting\":\"Hello there.\",\"bye\":\"See you.\"}}");
            Agent agent = MakeAgent("Kaz");
            var first = MakeTextAudio(agent, true);
            int updates = -1;
            first.OnUpdatesFound += n => updates = n;

            // The check ends once it has cached the texts it fetched, after it reports the updates.
            bool cached = false;
            // Any log line starting with this text sets the flag, and the flag stays set once it
            // is true.
            Application.logMessageReceived += (message, stack, type) => cached |= message.StartsWith("Cached new JSON data");
            Assert.True(Until(() => updates >= 0 && cached));
            // Both lines are new, so two updates are reported and two speech requests are made.
            Assert.Equal(2, updates);
            Assert.Equal(2, Requests.Count(r => r.EndsWith("/audio/speech")));
            // Cached files are named by the agent key and the line key.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "AudioCache", "Kaz_greeting.wav")));

            Object.Destroy(first.gameObject);
            EngineLoop.Run(2);
            // The second manager has no check on start, so the check runs only when called.
            var second = MakeTextAudio(agent, false);
            int secondUpdates = 0;
            second.OnUpdatesFound += n => secondUpdates = n;
            Task check = null;
            OnLoop(() => check = second.CheckForUpdates());
            Assert.True(Until(() => check.IsCompleted));
            Assert.Equal(0, secondUpdates);
            // Nothing has changed since the cached JSON, so no update is found and no further
            // speech request is made.
            Assert.Equal(2, Requests.Count(r => r.EndsWith("/audio/speech")));

            Task<bool> played = null;
            OnLoop(() => played = second.PlayAudioForKey("Kaz_greeting"));
            Assert.True(Until(() => played.IsCompleted));
            Assert.True(played.Result);
            // An unknown key is reported as false.
            Assert.False(second.PlayAudioForKey("Kaz_missing").Result);
        }

        [Fact]
        public void ALineWhoseVoiceFailedIsVoicedOnTheNextCheck()
        {
            Directory.CreateDirectory(Path.Combine(DataRoot, "content"));
            File.WriteAllText(Path.Combine(DataRoot, "content", "texts.json"), "{\"Kaz\":{\"greeting\":\"Hello there.\"}}");
            // The route goes at the front of the table so it matches before any other speech route
            // and fails every voice request with status 500.
            var speechDown = new Route("POST", "(/.*)?/audio/speech", (request, match) => Response.Text("down", 500));
            Routes.Table.Insert(0, speechDown);
            Agent agent;
            TextAudioManager first;
            // The failing route is removed in finally, so later tests get working speech even if
            // an assertion here throws.
            try
            {
                agent = MakeAgent("Kaz");
                first = MakeTextAudio(agent, true);
                bool cached = false;
                Application.logMessageReceived += (message, stack, type) => cached |= message.StartsWith("Cached new JSON data");
                // The JSON is still cached even though no voice could be made.
                Assert.True(Until(() => cached));
            }
            finally { Routes.Table.Remove(speechDown); }

            Object.Destroy(first.gameObject);
            EngineLoop.Run(2);
            var second = MakeTextAudio(agent, false);
            int updates = 0;
            second.OnUpdatesFound += n => updates = n;
            Task check = null;
            OnLoop(() => check = second.CheckForUpdates());
            Assert.True(Until(() => check.IsCompleted));
            // The line whose voice failed counts as an update on the next check, and this time it
            // is voiced and cached.
            Assert.Equal(1, updates);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "AudioCache", "Kaz_greeting.wav")));
        }
    }
}
