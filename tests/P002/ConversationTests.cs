/*
 * Runs scripted conversations between a user and one or two agents and checks the message history,
 * speaking events, transcript file and the requests the run recorded. Each test waits with Until
 * for initialization before sending anything, queues actions on the engine loop with OnLoop, and
 * waits for IsBusy to clear before asserting. Together the tests fix when an interrupt removes an
 * unfinished reply and when it keeps one.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRATAREL;
using UnityEngine;
using Xunit;

namespace Program.Tests.P002
{
    public class ConversationTests : AgentRun
    {
        [Fact]
        public void UserTextGetsAnAgentReplyThatIsSpokenAndWrittenToTheTranscript()
        {
            User user = MakeUser();
            Agent agent = MakeAgent("Ana");
            AIConversationManager conversation = MakeConversation("Conversation", Vector3.zero, agent);
            // These counters show that one spoken reply raises exactly one start event and one
            // stop event.
            int started = 0, stopped = 0;
            agent.OnStartSpeaking.AddListener(() => started++);
            agent.OnStopSpeaking.AddListener(() => stopped++);
            Assert.True(Until(() => conversation.IsInitialized && agent.IsInitialized));

            OnLoop(() => conversation.GetInterface.SendText("Hello Ana"));
            Assert.True(Until(() => !conversation.IsBusy));

            // The agent's reply repeats the user's text, stored under the agent's name after the
            // user's message.
            Assert.Equal(new[] { "[User] Hello Ana", "[Ana] Hello Ana" }, conversation.Messages.Select(m => m.GetFormattedMessage()));
            Assert.Equal(1, started);
            Assert.Equal(1, stopped);
            string transcript = File.ReadAllText(Path.Combine(Application.persistentDataPath, "transcript.txt"));
            // Transcript lines are numbered, and the agent's reply is the second entry.
            Assert.Contains("[2] [Ana] Hello Ana", transcript);
            // The reply needs one request to the responses endpoint for text and one to the speech
            // endpoint for audio.
            Assert.Contains(Requests, r => r.EndsWith("/responses"));
            Assert.Contains(Requests, r => r.EndsWith("/audio/speech"));
        }
    
        [Fact]
        public void ALongLineIsSpokenInChunksUntilTheConversationIsInterrupted()
        {
            MakeUser();
            Agent agent = MakeAgent("Ana");
            AIConversationManager conversation = MakeConversation("Conversation", Vector3.zero, agent);
            // The object starts inactive so the component's fields are set before it is enabled.
            var notes = new GameObject("Notes");
            notes.SetActive(false);
            var system = notes.AddComponent<AddSystemMessage>();
            Set(system, "conversationManager", conversation);
            Set(system, "message", "The patient arrives.");
            Assert.True(Until(() => conversation.IsInitialized));
            notes.SetActive(true);
            OnLoop(system.AddMessage);
            var chunks = new List<string>();
            conversation.onResponseChunkGenerated += (chunk, seconds) => chunks.Add(chunk);
            // Four copies of one sentence make a line that ChunkText splits into four chunks, as
            // asserted below.
            string line = string.Join(" ", Enumerable.Repeat("This sentence is one of several that the agent reads aloud to the room.", 4));

            OnLoop(() => agent.SpeakText(line, true));
            // Waiting for exactly two chunks places the interrupt halfway through the four.
            Assert.True(Until(() => chunks.Count == 2));
            OnLoop(() => conversation.GetInterface.Interrupt());
            // 300 frames give any further chunk time to arrive, so a count still at two shows the
            // interrupt stopped generation.
            EngineLoop.Run(300);

            Assert.Equal(4, StreamingPlaybackManager.ChunkText(line).Count);
            Assert.Equal(2, chunks.Count);
            Assert.False(agent.IsSpeaking);
            Assert.False(agent.GetAudioSource.isPlaying);
            // The state never reached AgentSpeaking, so the interrupt takes the unfinished line back out of the history.
            Assert.Equal("[System] (<i>The patient arrives.</i>)", conversation.Messages.Single().GetFormattedMessage());
            // Clearing must empty both the message list and the transcript text held by the
            // interface.
            OnLoop(conversation.ClearMessages);
            Assert.Empty(conversation.Messages);
            Assert.Equal("", conversation.GetInterface.transcriptText);
        }

        [Fact]
        public void AnInterruptKeepsAReplyThatIsAlreadyBeingSpokenAndAnIdleInterruptRemovesNothing()
        {
            MakeUser();
            Agent agent = MakeAgent("Ana");
            AIConversationManager conversation = MakeConversation("Conversation", Vector3.zero, agent);
            Assert.True(Until(() => conversation.IsInitialized && agent.IsInitialized));

            OnLoop(() => conversation.GetInterface.SendText("Hello Ana"));
            // Interrupting only once the agent is speaking covers the case where the reply is
            // kept.
            Assert.True(Until(() => agent.IsSpeaking));
            OnLoop(() => conversation.GetInterface.Interrupt());
            Assert.True(Until(() => !conversation.IsBusy));
            // A second interrupt while idle must leave both messages in place.
            OnLoop(() => conversation.GetInterface.Interrupt());

            Assert.Equal(new[] { "[User] Hello Ana", "[Ana] Hello Ana" }, conversation.Messages.Select(m => m.GetFormattedMessage()));
        }

        [Fact]
        public void TheModelPicksWhichAgentAnswersAndAnAgentIsNeverPickedToAnswerItself()
        {
            MakeUser();
            Agent ana = MakeAgent("Ana");
            Agent ben = MakeAgent("Ben");
            // Both agents join the conversation, with Ana listed first.
            AIConversationManager conversation = MakeConversation("Conversation", Vector3.zero, ana, ben);
            Assert.True(Until(() => conversation.IsInitialized && ana.IsInitialized && ben.IsInitialized));

            OnLoop(() => conversation.GetInterface.SendText("Who is on shift?"));
            Assert.True(Until(() => !conversation.IsBusy));

            // The stand-in model picks index 0 every time: Ana answers, and the pick of Ana again to follow herself is refused.
            Assert.Equal(new[] { "[User] Who is on shift?", "[Ana] Who is on shift?" }, conversation.Messages.Select(m => m.GetFormattedMessage()));
            // The single user message leads to two calls to the responses endpoint on the proxy
            // host.
            Assert.Equal(2, Requests.Count(r => r.EndsWith("/responses") && r.Contains("ai-proxy.example")));
        }
    }
}
