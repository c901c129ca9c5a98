/*
 * While this component is enabled, registers the AgentTool on the same GameObject as a must-use
 * tool of the assigned agent, and removes it when the component is disabled.
 */
using UnityEngine;

namespace BRATAREL
{
    public class MustUseTool : MonoBehaviour
    {
        private AgentTool tool;
        public Agent agent;

        void Awake()
        {
            // Awake runs before the first OnEnable, so the tool is resolved before registration.
            tool = GetComponent<AgentTool>();
        }

        private void OnEnable()
        {
            // If either the agent or the tool is missing, nothing is registered and no log is
            // written.
            if (agent != null && tool != null)
            {
                agent.AddMustUseTool(tool);
                Debug.Log($"MustUseTool: Added tool {tool.GetType().Name} (Instance ID: {tool.GetInstanceID()}) to agent {agent.Name}");
            }
        }

        private void OnDisable()
        {
            if (agent != null && tool != null)
            {
                // This mirrors OnEnable, so the tool stays registered only while this component is
                // enabled.
                agent.RemoveMustUseTool(tool);
                Debug.Log($"MustUseTool: Removed tool {tool.GetType().Name} (Instance ID: {tool.GetInstanceID()}) from agent {agent.Name}");
            }
        }
    }
}
