/*
 * Keeps an AI conversation's participant list in step with the agents standing inside a trigger
 * volume. Awake prepares the trigger handler for tag checks on "Agent" and subscribes the enter
 * and exit handlers. Entering adds the agent to the conversation manager and hands the agent that
 * manager, and leaving reverses both. The public events fire before the manager is touched, and
 * bodies without an Agent component only log an error.
 */
using UnityEngine;
using UnityEngine.Events;
using BRATAREL;
using BrabeMex.Misc;

namespace BrabeMex.AI
{
    /// <summary>
    /// A class to manage conversation participants (i.e. agents) in the room.
    /// </summary>
    public class AgentConversationParticipantManager : MonoBehaviour
    {
        [SerializeField] private AIConversationManager conversationManager;
        [SerializeField] private TriggerHandler triggerHandler;
        public UnityEvent onAgentEnter;
        public UnityEvent onAgentExit;

        private void Awake()
        {
            // The tag dictionary can be null when nothing was set in the inspector, so it is
            // created before the "Agent" key is added.
            triggerHandler.tags ??= new TriggerHandler.String_TriggerEventWrapperDictionary();
            triggerHandler.SetCheckByTag(true);
            triggerHandler.tags.Add("Agent", new TriggerHandler.TriggerEventWrapper());
            triggerHandler.onBodyEnterTrigger.AddListener(c => OnBodyEnterTrigger(c));
            triggerHandler.onBodyExitTrigger.AddListener(c => OnBodyExitTrigger(c));
        }

        private void OnBodyEnterTrigger(Rigidbody c)
        {
            if (!c.gameObject.CompareTag("Agent"))
            {
                return;
            }

            Agent agent = c.GetComponent<Agent>();
            if (agent == null)
            {
                Debug.LogError("Not an agent.");
                return;
            }

            onAgentEnter?.Invoke();
            conversationManager.AddAgent(agent);
            agent.SetConversation(conversationManager);
        }

        private void OnBodyExitTrigger(Rigidbody c)
        {
            if (!c.gameObject.CompareTag("Agent"))
            {
                return;
            }

            Agent agent = c.GetComponent<Agent>();
            if (agent == null)
            {
                Debug.LogError("Not an agent.");
                return;
            }

            onAgentExit?.Invoke();
            conversationManager.RemoveAgent(agent);
            agent.SetConversation(null);
        }
    }
}
