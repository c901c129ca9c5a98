/*
 * Tests agent motion and gaze. A navigator walks an agent to a target and drives animator
 * parameters, group attention points every member at the active speaker, and a look rig aims head,
 * neck and chest constraints at the attention target. Agents are built through MakeAgent with a
 * configure callback that adds the needed components. AddBehaviours turns off initialize-on-awake,
 * so each test calls InitializeAgent on the engine loop once everything is attached and then waits
 * for the components to report that they are initialized.
 */
using System.Linq;
using BRATAREL;
using CW.Common;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Program.Tests.P002
{
    public class MotionTests : AgentRun
    {
        static AgentBehaviorsManager AddBehaviours(GameObject agentObject)
        {
            var manager = agentObject.AddComponent<AgentBehaviorsManager>();
            // The manager's target is the agent on the same object.
            Set(manager, "target", agentObject.GetComponent<Agent>());
            // Initialization is left to an explicit InitializeAgent call made later on the engine
            // loop.
            agentObject.GetComponent<Agent>().initializeOnAwake = false;
            return manager;
        }

        [Fact]
        public void AnAgentWalksToItsDestinationAndItsAnimatorFollowsSpeechAndSpeed()
        {
            Animator animator = null;
            AgentNavigator navigator = null;
            Agent agent = MakeAgent("Ana", Vector3.zero, go =>
            {
                var model = new GameObject("Model");
                // The model is parented under the avatar root and keeps its local transform, and
                // the animator on it is the one the parameter checks read.
                model.transform.SetParent(go.GetComponent<Agent>().avatarRoot, false);
                animator = model.AddComponent<Animator>();
                go.AddComponent<NavMeshAgent>();
                go.AddComponent<NavMeshObstacle>();
                navigator = go.AddComponent<AgentNavigator>();
                // The navigator is given a follow component for its destination.
                Set(navigator, "destinationFollow", new GameObject("Follow").AddComponent<CwFollow>());
                go.AddComponent<DefaultAgentAnimations>();
                AddBehaviours(go);
            });
            var door = new GameObject("Door").transform;
            // The door sits 5 units from the agent's start at the origin, since (4,0,3) has length
            // 5.
            door.position = new Vector3(4f, 0f, 3f);
            Transform arrivedAt = null;
            navigator.onArrived.AddListener(t => arrivedAt = t);
            // InitializeAgent runs on the engine loop, and the test waits for both the navigator
            // and the animation component before it drives them.
            OnLoop(agent.InitializeAgent);
            Assert.True(Until(() => navigator.IsInitialized && agent.GetComponent<DefaultAgentAnimations>().IsInitialized));

            // The speaking events toggle the animator's Speaking flag with no loop step in
            // between.
            agent.OnStartSpeaking.Invoke();
            Assert.True(animator.GetBool("Speaking"));
            agent.OnStopSpeaking.Invoke();
            Assert.False(animator.GetBool("Speaking"));

            OnLoop(() => navigator.SetDestination(door));
            EngineLoop.Run(30);
            Assert.True(animator.GetFloat("MoveSpeed") > 0f);
            // While the agent walks, its speed parameter is positive and its NavMeshObstacle is
            // switched off.
            Assert.False(agent.GetComponent<NavMeshObstacle>().enabled);
            // Arrival gets a larger wait limit, since the five-unit walk spans many loop steps.
            Assert.True(Until(() => arrivedAt != null, 1200));

            // On arrival the listener receives the destination transform itself, the navigator
            // clears its destination, and the agent stands within half a unit of the door.
            Assert.Same(door, arrivedAt);
            Assert.False(navigator.hasDestination);
            Assert.InRange(Vector3.Distance(agent.transform.position, door.position), 0f, 0.5f);
            EngineLoop.Run(5);
            // A few more steps let the MoveSpeed parameter settle back to zero.
            Assert.Equal(0f, animator.GetFloat("MoveSpeed"));
        }

        [Fact]
        public void InAGroupAnAgentLooksAtWhoeverIsSpeaking()
        {
            MakeUser();
            // Each agent gets a behaviours manager and its own attention component.
            Agent ana = MakeAgent("Ana", Vector3.zero, go => AddBehaviours(go).gameObject.AddComponent<AgentAttention>());
            Agent ben = MakeAgent("Ben", Vector3.right, go => AddBehaviours(go).gameObject.AddComponent<AgentAttention>());
            AIConversationManager conversation = MakeConversation("Group", Vector3.zero, ana, ben);
            var attentionObject = new GameObject("Attention");
            // The object stays inactive until the group attention is listed in the conversation's
            // behaviours manager.
            attentionObject.SetActive(false);
            attentionObject.transform.SetParent(conversation.transform);
            var groupAttention = attentionObject.AddComponent<AIConversationAttention>();
            var behaviours = conversation.gameObject.AddComponent<AIConversationBehaviorsManager>();
            Set(behaviours, "target", conversation);
            Set(behaviours, "behaviors", new System.Collections.Generic.List<AIConversationBehavior> { groupAttention });
            attentionObject.SetActive(true);
            Assert.True(Until(() => groupAttention.IsInitialized));
            OnLoop(() => { ana.InitializeAgent(); ben.InitializeAgent(); });
            var anaAttention = ana.GetComponent<AgentAttention>();
            Assert.True(Until(() => anaAttention.IsInitialized && ben.GetComponent<AgentAttention>().IsInitialized));

            // Setting the active speaker makes that speaker the priority leader in both the group
            // attention and each member's own attention.
            OnLoop(() => conversation.SetActiveSpeaker(ben.GetConversationParticipant));

            Assert.Same(ben.GetConversationParticipant, groupAttention.priorityManager.priorityLeader);
            Assert.Same(ben.GetConversationParticipant, anaAttention.priorityManager.priorityLeader);
            // An agent never lists itself among the participants it can attend to.
            Assert.DoesNotContain(ana.GetConversationParticipant, anaAttention.priorityManager.participants);
        }

        [Fact]
        public void TheLookRigAimsHeadNeckAndChestAtTheAttentionTargetWithTheirOwnWeights()
        {
            User user = MakeUser("User", new Vector3(0f, 1.7f, 3f));
            AgentLookRigging look = null;
            Agent agent = MakeAgent("Ana", Vector3.zero, go =>
            {
                var model = new GameObject("Model");
                model.transform.SetParent(go.GetComponent<Agent>().avatarRoot, false);
                model.AddComponent<Animator>().avatar = new Avatar { isHuman = true };
                Transform parent = model.transform;
                // The chain runs UpperChest, Neck, Head, with each bone 0.4 above its parent, so
                // the head ends 1.2 above the model root.
                foreach (string bone in new[] { "UpperChest", "Neck", "Head" })
                {
                    var t = new GameObject(bone).transform;
                    t.SetParent(parent, false);
                    t.localPosition = new Vector3(0f, 0.4f, 0f);
                    parent = t;
                }
                var attention = go.AddComponent<AgentAttention>();
                look = go.AddComponent<AgentLookRigging>();
                Set(look, "agentAttention", attention);
                AddBehaviours(go);
            });
            AIConversationManager conversation = MakeConversation("Conversation", Vector3.zero, agent);
            Assert.True(Until(() => conversation.IsInitialized));
            OnLoop(agent.InitializeAgent);
            // The same list instance is polled until the rig has added its three constraints.
            var constraints = Get<System.Collections.Generic.List<UnityEngine.Animations.Rigging.MultiAimConstraint>>(look, "constraints");
            Assert.True(Until(() => constraints.Count == 3));

            // The constraints run from head down to chest, with weights 1, 0.7 and 0.4.
            Assert.Equal(new[] { "Head", "Neck", "UpperChest" }, constraints.Select(c => c.data.constrainedObject.name));
            Assert.Equal(new[] { 1f, 0.7f, 0.4f }, constraints.Select(c => c.weight));
            // Weights apply by position: 0.5 sets the head, 2 is clamped to 1 for the neck, and
            // the chest keeps 0.4 because the list holds only two values.
            look.UpdateConstraintWeights(new System.Collections.Generic.List<float> { 0.5f, 2f });
            Assert.Equal(new[] { 0.5f, 1f, 0.4f }, constraints.Select(c => c.weight));

            var attentionTarget = agent.GetComponent<AgentAttention>();
            // With the user as priority leader, the look target follows the user's target
            // transform, and after 120 steps the follow point is within 0.05 of the user's
            // position.
            OnLoop(() => attentionTarget.priorityManager.SetPriorityLeader(user.ConversationParticipant));
            EngineLoop.Run(120);
            var lookPoint = Get<CwFollow>(look, "lookTarget");
            Assert.Same(user.TargetTransform, lookPoint.Target);
            Assert.True(Vector3.Distance(lookPoint.transform.position, user.transform.position) < 0.05f);
        }
    }
}
