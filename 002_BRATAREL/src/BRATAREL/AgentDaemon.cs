/*
 * Keeps a registry of the agents in the scene, held by one lazily created singleton. Reading
 * Instance builds a host GameObject if none exists, a second daemon destroys itself in Awake, and
 * AddAgent numbers each agent and notifies listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace BRATAREL
{
    public class AgentDaemon : MonoBehaviour
    {
        public Dictionary<int, Agent> agents = new Dictionary<int, Agent>();
        public UnityEvent<Agent> onNewAgentAddedToScene;
        private static AgentDaemon instance;
        public static AgentDaemon Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("Agent Daemon").AddComponent<AgentDaemon>();
                }
                return instance;
            }
        }

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public void AddAgent(Agent agent)
        {
            // The first agent gets key 0 and agentInstanceID 1, so GetAgent takes the key, which
            // is one less than the instance ID. An unknown key throws KeyNotFoundException.
            agents.Add(agents.Count, agent);
            agent.agentInstanceID = agents.Count;
            onNewAgentAddedToScene?.Invoke(agent);
        }

        public Agent GetAgent(int id)
        {
            return agents[id];
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
