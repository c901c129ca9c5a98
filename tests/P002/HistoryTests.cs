/*
 * Exercises two conversation context behaviours: one that summarises older history once the
 * message count reaches an interval, and one that describes the other participants to whoever is
 * asked. MakeContext sets up the scene and attaches the behaviour through a behaviours manager,
 * then waits until the behaviour reports it is initialised. Say adds a user message on the frame
 * loop and blocks until the add task finishes. Each test then calls
 * TimeToUpdateConversationContext on the loop and reads compressionHistory or
 * ActiveConversationContext.
 */
using System.Threading.Tasks;
using BRATAREL;
using UnityEngine;
using Xunit;

namespace Program.Tests.P002
{
    public class HistoryTests : AgentRun
    {
        AIConversationManager conversation;

        T MakeContext<T>() where T : AIConversationBehavior
        {
            MakeUser();
            Agent agent = MakeAgent("Ana");
            conversation = MakeConversation("Conversation", Vector3.zero, agent);
            var go = new GameObject("Context");
            // The context object stays inactive while the manager is given its target and
            // behaviour list, so the behaviour only starts once everything it needs is set.
            go.SetActive(false);
            go.transform.SetParent(conversation.transform);
            T context = go.AddComponent<T>();
            var manager = conversation.gameObject.AddComponent<AIConversationBehaviorsManager>();
            Set(manager, "target", conversation);
            Set(manager, "behaviors", new System.Collections.Generic.List<AIConversationBehavior> { context });
            // Activation happens last, after the manager is wired, and the Until below waits for
            // the behaviour to report itself initialised.
            go.SetActive(true);
            Assert.True(Until(() => context.IsInitialized));
            return context;
        }

        void Say(string text)
        {
            Task added = null;
            OnLoop(() => added = conversation.AddMessage(new ConversationMessage(User.LocalUser.ConversationParticipant, text)));
            Assert.True(Until(() => added.IsCompleted));
        }

        [Fact]
        public void TheHistoryIsSummarisedEachTimeTheMessageCountReachesTheInterval()
        {
            var context = MakeContext<AIConversationHistoryCompressionContext>();
            // With an interval of 2 and a response context of 2, three messages are not yet enough
            // for a summary, and the history is expected to stay unsummarised after 30 frames.
            conversation.response_context = 2;
            Set(context, "startIntervalOfCompression", 2);
            Set(context, "currentIntervalOfCompression", 2);
            Say("one"); Say("two"); Say("three");
            OnLoop(() => conversation.TimeToUpdateConversationContext(User.LocalUser.ConversationParticipant));
            EngineLoop.Run(30);
            Assert.Equal("", context.compressionHistory);

            // The fourth message triggers summarising: messages at index 0 and 1 ("one", "two") go
            // into the summary, so the last summarised index becomes 1.
            Say("four");
            OnLoop(() => conversation.TimeToUpdateConversationContext(User.LocalUser.ConversationParticipant));
            Assert.True(Until(() => context.compressionHistory != ""));

            Assert.Equal("Please summarize the following conversation history:\n[User] one\n[User] two", context.compressionHistory);
            Assert.Equal(1, Get<int>(context, "lastSummarizedMessageIndex"));
        }

        // Logarithmic growth on an empty conversation keeps a usable interval, so later counts still summarise.
        [Fact]
        public void LogarithmicGrowthFromAnEmptyConversationStillSummarises()
        {
            var context = MakeContext<AIConversationHistoryCompressionContext>();
            context.conversationCompressionGrowthType = AIConversationHistoryCompressionContext.ConversationCompressionGrowthType.Logarithmic;
            conversation.response_context = 2;
            Set(context, "startIntervalOfCompression", 2);
            Set(context, "currentIntervalOfCompression", 2);
            // This update runs while the conversation still has no messages, before any growth has
            // applied.
            OnLoop(() => conversation.TimeToUpdateConversationContext(User.LocalUser.ConversationParticipant));
            Say("one"); Say("two"); Say("three"); Say("four");
            OnLoop(() => conversation.TimeToUpdateConversationContext(User.LocalUser.ConversationParticipant));
            Assert.True(Until(() => context.compressionHistory != ""));
        }

        [Fact]
        public void TheParticipantContextNamesEveryoneButTheOneAsked()
        {
            var context = MakeContext<AIConversationHistoryContext>();
            // Asked as the agent, the context counts the one user as the only other participant
            // and lists no other AI agents.
            OnLoop(() => conversation.TimeToUpdateConversationContext(conversation.Agents[0].GetConversationParticipant));

            Assert.Contains("You are conversing with 1 other \"people\"", conversation.ActiveConversationContext);
            Assert.Contains("AI Agent(s): {}", conversation.ActiveConversationContext);
            Assert.Contains("Human User(s): {[User]}Only respond as Ana", conversation.ActiveConversationContext);
        }
    }
}
