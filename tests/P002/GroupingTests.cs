/*
 * Exercises grouping by distance: agents join a conversation whose influence radius contains them
 * and fall back to a solo conversation when they leave it. Two conversations overlap only when the
 * distance between their centres is under the sum of their radii. A participant manager keeps each
 * user listed once and drives which conversation that user reports. Each test builds its scene
 * through the AgentRun helpers, waits for initialization and then steps the engine loop before
 * checking membership.
 */
using BRATAREL;
using UnityEngine;
using Xunit;

namespace Program.Tests.P002
{
    public class GroupingTests : AgentRun
    {
        [Fact]
        public void AgentsJoinAConversationInsideItsRadiusAndLeaveOutsideIt()
        {
            MakeUser();
            Agent near = MakeAgent("Near", new Vector3(2f, 0f, 0f));
            Agent far = MakeAgent("Far", new Vector3(20f, 0f, 0f));
            AIConversationManager conversation = MakeConversation("Group", Vector3.zero);
            // With a radius of 5, the agent at x=2 is inside and the one at x=20 is outside.
            conversation.InfluenceRadius = 5f;
            near.soloConversation = MakeConversation("Near alone", new Vector3(100f, 0f, 0f));
            Assert.True(Until(() => conversation.IsInitialized && near.IsInitialized && far.IsInitialized));
            // Two loop steps run after initialization before membership is checked, and the moves
            // below get the same two steps.
            EngineLoop.Run(2);

            Assert.Contains(near, conversation.Agents);
            Assert.DoesNotContain(far, conversation.Agents);
            Assert.Same(conversation, near.CurrentConversation);

            // The distances swap: 3 is inside the radius of 5 and 9 is outside, so membership
            // flips and the agent that left takes its solo conversation as current.
            far.transform.position = new Vector3(3f, 0f, 0f);
            near.transform.position = new Vector3(9f, 0f, 0f);
            EngineLoop.Run(2);

            Assert.Contains(far, conversation.Agents);
            Assert.DoesNotContain(near, conversation.Agents);
            Assert.Same(near.soloConversation, near.CurrentConversation);
        }

        [Fact]
        public void ConversationsOverlapWhenTheirCentresAreCloserThanTheirRadiiTogether()
        {
            AIConversationManager a = MakeConversation("A", Vector3.zero);
            AIConversationManager b = MakeConversation("B", new Vector3(7.9f, 0f, 0f));
            a.InfluenceRadius = 5f;
            b.InfluenceRadius = 3f;
            int detected = 0;
            a.OnOverlapsDetected.AddListener(() => detected++);

            // The centres are 7.9 apart and the radii add to 5+3=8, so the two overlap; at exactly
            // 8 the check fails, so the comparison is strict.
            Assert.True(a.CheckForOverlaps());
            Assert.Single(a.GetOverlapDetails());
            b.transform.position = new Vector3(8f, 0f, 0f);
            Assert.False(a.CheckForOverlaps());
            // With the influence radius turned off, even coincident centres do not count as
            // overlapping.
            a.UseInfluenceRadius = false;
            b.transform.position = Vector3.zero;
            Assert.False(a.CheckForOverlaps());
            // Only the first of the three checks found an overlap, so the listener ran once.
            Assert.Equal(1, detected);
        }

        [Fact]
        public void AUserFindsTheConversationThatListsIt()
        {
            User user = MakeUser();
            AIConversationManager conversation = MakeConversation("Group", Vector3.zero);
            // The conversation leaves single-user mode before a participant manager is attached
            // and initialized with it.
            Set(conversation, "singleUser", false);
            var participants = conversation.gameObject.AddComponent<AIConversationParticipantManager>();
            participants.Initialize(conversation);
            EngineLoop.Run(2);

            participants.AddParticipant(user.ConversationParticipant);
            // Adding the same participant a second time still leaves one user in the list.
            participants.AddParticipant(user.ConversationParticipant);
            Assert.Single(conversation.Users);
            user.RefreshCurrentConversation();
            Assert.Same(conversation, user.CurrentConversation);

            // Removal clears the user's current conversation at once, and a later refresh finds no
            // conversation listing the user.
            participants.RemoveParticipant(user.ConversationParticipant);
            Assert.Null(user.CurrentConversation);
            user.RefreshCurrentConversation();
            Assert.Null(user.CurrentConversation);
        }
    }
}
