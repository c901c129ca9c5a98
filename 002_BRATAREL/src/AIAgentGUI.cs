/*
 * Swaps a sprite to show whether the parent agent is speaking, thinking or listening, with a gray
 * variant chosen when the speaker changes. Start subscribes to the agent's four state events and
 * to the conversation manager's speaker event. Each agent handler records the state and sets the
 * colored icon. GrayOutIfNonSpeaker reads that recorded state to choose between the gray and
 * colored sprites, and OnDestroy removes all five subscriptions.
 */
using UnityEngine;
using BRATAREL;

public class AIAgentGUI : MonoBehaviour
{
    AIConversationManager conversationManager;
    
    Agent agent;

    [SerializeField] SpriteRenderer currentStatusIcon;
    [SerializeField] private Sprite icon_SpeakingGray;
    [SerializeField] private Sprite icon_Speaking;

    [SerializeField] private Sprite icon_ThinkingGray;
    [SerializeField] private Sprite icon_Thinking;

    [SerializeField] private Sprite icon_ListeningGray;
    [SerializeField] private Sprite icon_Listening;
    
    enum State
    {
        Thinking,
        Speaking,
        Listening
    }
    
    State currentState;
    
    // Start is called before the first frame update
    void Start()
    {
        conversationManager = AIConversationManager.Instance;
        conversationManager.OnSpeakerChanged += GrayOutIfNonSpeaker;

        // The Agent is looked up on this object or its parents; Start uses it and the manager
        // singleton without null checks, so both must exist.
        agent = GetComponentInParent<Agent>();
        
        agent.OnStartSpeaking.AddListener(StartedSpeaking);
        // Stopping speech is shown the same way as starting to listen.
        agent.OnStopSpeaking.AddListener(StartedListening);
        agent.OnStartListening.AddListener(StartedListening);
        agent.OnStartThinking.AddListener(StartedThinking);
        
        // Starts as listening with the colored icon until the agent raises its first event.
        currentStatusIcon.sprite = icon_Listening;
        currentState = State.Listening;
    }

    private void StartedSpeaking()
    {
        currentState = State.Speaking;
        currentStatusIcon.sprite = icon_Speaking;
    }

    private void StartedListening()
    {
        currentState = State.Listening;
        currentStatusIcon.sprite = icon_Listening;
    }

    private void StartedThinking()
    {
        currentState = State.Thinking;
        currentStatusIcon.sprite = icon_Thinking;
    }

    void GrayOutIfNonSpeaker(AIConversationParticipant activeSpeaker)
    {
        // True only when a non-null speaker is the participant found on this object or a parent;
        // the lookup runs again on every speaker change.
        bool isThisAgent = activeSpeaker != null && activeSpeaker == GetComponentInParent<AIConversationParticipant>();

        // The choice depends on the state last recorded by the agent handlers, and the next agent
        // event overwrites this sprite with its colored icon.
        switch (currentState)
        {
            default:
                break;
            case State.Speaking:
                if (isThisAgent)
                {
                    currentStatusIcon.sprite = icon_Speaking;
                }
                else
                {
                    currentStatusIcon.sprite = icon_SpeakingGray;
                }
                break;
            case State.Listening:
                if (isThisAgent)
                {
                    currentStatusIcon.sprite = icon_ListeningGray;
                }
                else
                {
                    currentStatusIcon.sprite = icon_Listening;
                }
                break;
            case State.Thinking:
                if (isThisAgent)
                {
                    currentStatusIcon.sprite = icon_ThinkingGray;
                }
                else
                {
                    currentStatusIcon.sprite = icon_Thinking;
                }
                break;             
        }
    }

    void OnDestroy()
    {
        // Clean up event handlers to prevent memory leaks
        if (conversationManager != null)
        {
            conversationManager.OnSpeakerChanged -= GrayOutIfNonSpeaker;
        }

        // These fields stay null if Start never ran, hence the checks; removal uses the same
        // method groups that Start added.
        if (agent != null)
        {
            agent.OnStartSpeaking.RemoveListener(StartedSpeaking);
            agent.OnStopSpeaking.RemoveListener(StartedListening);
            agent.OnStartListening.RemoveListener(StartedListening);
            agent.OnStartThinking.RemoveListener(StartedThinking);
        }

        Debug.Log("AIAgentGUI destroyed and cleaned up - Event handlers removed");
    }
}
