/*
 * Keeps one serialized agent in a conversation's agent list, with an inspector button to add it
 * and one to remove it. Adding also points the agent at the conversation and initialises the
 * attention component among its children. Removing raises OnRemoveAgent for subscribers.
 */
using System;
using BRATAREL;
using NaughtyAttributes;
using UnityEngine;

public class AddAgentToConversation : MonoBehaviour
{
    [SerializeField] private AIConversationManager currentConversation;
    [SerializeField] private Agent agent;
    
    public delegate void OnRemoveAgentDelegate();

    public OnRemoveAgentDelegate OnRemoveAgent;

    [Button]
    public void AddAgent()
    {
        if (currentConversation.Agents.Contains(agent)) return;
        currentConversation.Agents.Add(agent);
        agent.SetConversation(currentConversation);
        agent.GetComponentInChildren<AgentAttention>().Initialize(agent);
    }

    [Button]
    public void RemoveAgent()
    {
        if (!currentConversation.Agents.Contains(agent)) return;
        currentConversation.Agents.Remove(agent);
        OnRemoveAgent?.Invoke();
    }
}
