/*
 * Exercises an AIConversationManager from the editor or on Start by posting four sample messages
 * and logging how a local keyword heuristic classifies each one. RunConversationFlowTests locates
 * the manager, then each test builds a ConversationMessage, passes it to AddMessage with a null
 * second argument, and runs AnalyzeMessage on the same text; the heuristic's results are only
 * logged and do not feed back into the manager.
 */
using UnityEngine;

namespace BRATAREL
{
    public class ConversationFlowTester : MonoBehaviour
    {
        [Header("Test Settings")]
        [SerializeField] private AIConversationManager conversationManager;
        [SerializeField] private bool runTestsOnStart = false;
        [Header("Test Messages")]
        [SerializeField] private string[] testMessages = new string[]
        {
            "[User] Hello everyone!",
            "[Agent1] Hi there! How can I help you today?",
            "[User] What do you think about AI?",
            "[Agent2] AI is fascinating! I think it has great potential.",
            "[Agent1] I agree, but we need to be careful about its development.",
            "[User] Thank you for your thoughts!"
        };

        /// <summary>
        /// Tests run at startup only when runTestsOnStart is enabled; otherwise use the context
        /// menu entry.
        /// </summary>
        private void Start()
        {
            if (runTestsOnStart)
            {
                RunConversationFlowTests();
            }
        }

        /// <summary>
        /// ContextMenu adds this to the component's inspector menu, so it can also be run by hand.
        /// </summary>
        [ContextMenu("Run Conversation Flow Tests")]
        public void RunConversationFlowTests()
        {
            // The lookup runs only when the field is empty, and the manager it finds is kept in
            // the field for later runs.
            if (conversationManager == null)
            {
                conversationManager = FindObjectOfType<AIConversationManager>();
                if (conversationManager == null)
                {
                    Debug.LogError("No AIConversationManager found in scene!");
                    return;
                }
            }

            // The four tests run in a fixed order and each adds its message to the same
            // conversation, so later messages follow earlier ones.
            Debug.Log("=== Starting Conversation Flow Tests ===");

            // Test 1: User addresses agent directly
            TestUserAddressesAgent();

            // Test 2: Agent addresses user
            TestAgentAddressesUser();

            // Test 3: General conversation
            TestGeneralConversation();

            // Test 4: Conclusion detection
            TestConclusionDetection();

            Debug.Log("=== Conversation Flow Tests Complete ===");
        }

        private void TestUserAddressesAgent()
        {
            Debug.Log("Test 1: User addresses agent directly");
            
            string userMessage = "[User] Agent1, what do you think about this topic?";
            conversationManager.AddMessage(new ConversationMessage(User.LocalUser.ConversationParticipant,userMessage), null);
            
            // Check if the message was analyzed correctly
            var analysis = AnalyzeMessage(userMessage);
            Debug.Log($"Analysis: addressedUser={analysis.Item1}, addressedSpecificAgent={analysis.Item2}, addressedAgentName='{analysis.Item3}', isQuestion={analysis.Item4}");
        }

        private void TestAgentAddressesUser()
        {
            Debug.Log("Test 2: Agent addresses user");
            
            string agentMessage = "[Agent1] What do you think about this?";
            // Requires AgentDaemon.Instance to hold at least one agent; the first one is used as
            // the sender.
            conversationManager.AddMessage(new ConversationMessage(AgentDaemon.Instance.agents[0].GetConversationParticipant,agentMessage), null);
            
            // Check if the message was analyzed correctly
            var analysis = AnalyzeMessage(agentMessage);
            Debug.Log($"Analysis: addressedUser={analysis.Item1}, addressedSpecificAgent={analysis.Item2}, addressedAgentName='{analysis.Item3}', isQuestion={analysis.Item4}");
        }

        private void TestGeneralConversation()
        {
            Debug.Log("Test 3: General conversation");
            
            string generalMessage = "[Agent2] This is an interesting point about the topic.";
            conversationManager.AddMessage(new ConversationMessage(User.LocalUser.ConversationParticipant,generalMessage), null);
            
            // Check if the message was analyzed correctly
            var analysis = AnalyzeMessage(generalMessage);
            Debug.Log($"Analysis: addressedUser={analysis.Item1}, addressedSpecificAgent={analysis.Item2}, addressedAgentName='{analysis.Item3}', isQuestion={analysis.Item4}");
        }

        private void TestConclusionDetection()
        {
            Debug.Log("Test 4: Conclusion detection");
            
            // Of the four tests only this one logs isConclusion.
            string conclusionMessage = "[User] Thank you for your thoughts!";
            conversationManager.AddMessage(new ConversationMessage(User.LocalUser.ConversationParticipant,conclusionMessage), null);
            
            // Check if the message was analyzed correctly
            var analysis = AnalyzeMessage(conclusionMessage);
            Debug.Log($"Analysis: addressedUser={analysis.Item1}, addressedSpecificAgent={analysis.Item2}, addressedAgentName='{analysis.Item3}', isQuestion={analysis.Item4}, isConclusion={analysis.Item5}");
        }

        /// <summary>
        /// Returns, in order, addressedUser, addressedSpecificAgent, addressedAgentName, isQuestion
        /// and isConclusion, all from case-insensitive substring matches rather than whole-word
        /// matches.
        /// </summary>
        private (bool, bool, string, bool, bool) AnalyzeMessage(string message)
        {
            // All five results start false or empty and are set by independent checks below.
            // Example: '[User] Thank you for your thoughts!' has no '?' and none of the question
            // words, so isQuestion is false, while 'you' makes addressedUser true and 'thank you'
            // makes isConclusion true. Because matching is by substring, 'how' also matches inside
            // 'show' and 'you' inside 'your'.
            bool addressedUser = false;
            bool addressedSpecificAgent = false;
            string addressedAgentName = "";
            bool isQuestion = false;
            bool isConclusion = false;

            // Check if it's a question
            isQuestion = message.Contains("?") || 
                        message.ToLower().Contains("what") || 
                        message.ToLower().Contains("how") || 
                        message.ToLower().Contains("why") || 
                        message.ToLower().Contains("when") || 
                        message.ToLower().Contains("where") ||
                        message.ToLower().Contains("can you") ||
                        message.ToLower().Contains("could you") ||
                        message.ToLower().Contains("would you");

            // Check if it addresses the user
            addressedUser = message.ToLower().Contains("you") || 
                           message.ToLower().Contains("user");

            // Check if it addresses a specific agent
            foreach (Agent agent in conversationManager.Agents)
            {
                // Lowercases both sides and stops at the first agent whose name occurs anywhere in
                // the message, so with several matches the earlier agent in the manager's Agents
                // order wins.
                if (message.ToLower().Contains(agent.Name.ToLower()))
                {
                    addressedSpecificAgent = true;
                    addressedAgentName = agent.Name;
                    break;
                }
            }

            // Check if it's a conclusion
            isConclusion = message.ToLower().Contains("thank you") ||
                          message.ToLower().Contains("that's all") ||
                          message.ToLower().Contains("that is all") ||
                          message.ToLower().Contains("goodbye") ||
                          message.ToLower().Contains("see you") ||
                          message.ToLower().Contains("farewell") ||
                          message.ToLower().Contains("in conclusion") ||
                          message.ToLower().Contains("to summarize");

            // Tuple fields Item1 to Item5 follow this order, which the test log lines rely on.
            return (addressedUser, addressedSpecificAgent, addressedAgentName, isQuestion, isConclusion);
        }

        [ContextMenu("Clear Conversation")]
        public void ClearConversation()
        {
            if (conversationManager != null)
            {
                Debug.Log("Clearing conversation for testing...");
            }
        }
    }
} 
