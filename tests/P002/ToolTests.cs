/*
 * Checks how tools attach to an agent: MustUseTool marking a registered tool as required, a
 * duplicate registration, and AutoRegisterTool tying registration to its own enabled state. Each
 * conversation test builds a user, an agent carrying GetUserIdTool and a conversation, then waits
 * for both to initialize. It then sends one line of text through the conversation interface and
 * inspects the formatted message log once the conversation is no longer busy.
 */
using System.Linq;
using BRATAREL;
using UnityEngine;
using Xunit;

namespace Program.Tests.P002
{
    public class ToolTests : AgentRun
    {
        [Fact]
        public void AMustUseToolIsCalledForTheUserAndItsResultIsSpoken()
        {
            MakeUser();
            Agent agent = MakeAgent("Ana", default(Vector3), go => go.AddComponent<GetUserIdTool>());
            var mustUse = agent.gameObject.AddComponent<MustUseTool>();
            AIConversationManager conversation = MakeConversation("Conversation", Vector3.zero, agent);
            Assert.True(Until(() => conversation.IsInitialized && agent.IsInitialized));
            mustUse.agent = agent;
            // The agent is assigned only after initialization. The assertions below rely on this
            // disable and re-enable to find exactly one required tool.
            mustUse.enabled = false;
            mustUse.enabled = true;
            Assert.Equal(new[] { "get_user_id" }, agent.registeredToolNames);
            Assert.Single(agent.GetMustUseTools);

            OnLoop(() => conversation.GetInterface.SendText("Blake"));
            Assert.True(Until(() => !conversation.IsBusy));

            // With the tool required, the agent's reply is expected to be the tool's output rather
            // than the user's text.
            Assert.Equal(new[] { "[User] Blake", "[Ana] 80802" }, conversation.Messages.Select(m => m.GetFormattedMessage()));
        }

        [Fact]
        public void WithoutAMustUseToolTheModelIsFreeToAnswerAndATwiceRegisteredNameIsSkipped()
        {
            MakeUser();
            Agent agent = MakeAgent("Ana", default(Vector3), go => go.AddComponent<GetUserIdTool>());
            var mustUse = agent.gameObject.AddComponent<MustUseTool>();
            AIConversationManager conversation = MakeConversation("Conversation", Vector3.zero, agent);
            Assert.True(Until(() => conversation.IsInitialized && agent.IsInitialized));
            mustUse.agent = agent;
            mustUse.enabled = false;
            // Disabling the component leaves no required tools, so the model may answer however it
            // likes.
            Assert.Empty(agent.GetMustUseTools);
            agent.RegisterTool(agent.gameObject.AddComponent<GetUserIdTool>());
            // A second GetUserIdTool registers under the same name, so the count stays at one.
            Assert.Equal(1, agent.registeredToolsCount);

            OnLoop(() => conversation.GetInterface.SendText("Blake"));
            Assert.True(Until(() => !conversation.IsBusy));

            // Without a required tool, the reply is expected to echo the user's text.
            Assert.Equal("[Ana] Blake", conversation.Messages.Last().GetFormattedMessage());
        }

        [Fact]
        public void AutoRegisterToolRegistersWhileEnabledAndUnregistersWhenDisabled()
        {
            Agent agent = MakeAgent("Ana");
            Assert.True(Until(() => agent.IsInitialized));
            var holder = new GameObject("Tools");
            // The holder starts inactive so that both components are in place before either is
            // enabled. Activating it afterwards runs AutoRegisterTool with targetAgent already
            // assigned through Set.
            holder.SetActive(false);
            holder.AddComponent<GetUserIdTool>();
            var auto = holder.AddComponent<AutoRegisterTool>();
            Set(auto, "targetAgent", agent);
            holder.SetActive(true);

            Assert.Equal(new[] { "get_user_id" }, agent.registeredToolNames);
            Assert.NotNull(agent.GetToolByName("get_user_id"));
            // Only the AutoRegisterTool component is disabled, and the holder stays active. That
            // alone must remove the tool by name.
            auto.enabled = false;
            Assert.Empty(agent.registeredToolNames);
            Assert.Null(agent.GetToolByName("get_user_id"));
        }
    }
}
