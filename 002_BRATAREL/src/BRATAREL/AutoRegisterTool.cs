/*
 * Registers AgentTool components with an inspector-assigned Agent when this component is enabled,
 * and unregisters them when it is disabled. The tools come from every AgentTool on the same
 * GameObject or from a hand-picked list. Each registered tool is recorded in registeredTools to
 * prevent duplicates, and the agent used is kept in cachedAgent so that UnregisterTools,
 * ToggleRegistration and the status members all work from that record instead of the current
 * inspector values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BRATAREL;
using NaughtyAttributes;

namespace BRATAREL
{
    /// <summary>
    /// Handles tool registration for AgentTool components when enabled and disabled.
    /// </summary>
    public class AutoRegisterTool : MonoBehaviour
    {
        [Header("Tool Selection")]
        [SerializeField] private bool registerAllTools = true;
        /// <summary>
        /// HideIf hides this list in the inspector while registerAllTools is on; the list is read
        /// only when that flag is off.
        /// </summary>
        [SerializeField, HideIf("registerAllTools")]
        private List<AgentTool> specificTools = new List<AgentTool>();

        [Header("Registration Settings")]
        [SerializeField] private bool debugLogging = false;
        [SerializeField] private Agent targetAgent;

        /// <summary>
        /// The tools this component itself registered; it decides what is unregistered, and its
        /// count drives ToggleRegistration and the status members.
        /// </summary>
        private List<AgentTool> registeredTools = new List<AgentTool>();
        /// <summary>
        /// The agent the recorded tools were registered with, so unregistering targets that agent
        /// even if targetAgent is reassigned later.
        /// </summary>
        private Agent cachedAgent;

        private void OnEnable()
        {
            RegisterTools();
        }

        private void OnDisable()
        {
            UnregisterTools();
        }

        /// <summary>
        /// Registers AgentTool components with the target Agent.
        /// </summary>
        public void RegisterTools()
        {
            // Without a target agent nothing is registered and cachedAgent is left as it was.
            if (targetAgent == null)
            {
                Debug.LogError("[ToolRegistrar] Target agent is not assigned. Please assign the targetAgent field in the inspector.");
                return;
            }

            var toolsToRegister = GetToolsToRegister();
            if (toolsToRegister.Count == 0)
            {
                if (debugLogging)
                {
                    Debug.LogWarning("[ToolRegistrar] No AgentTool components found to register.");
                }
                return;
            }

            foreach (var tool in toolsToRegister)
            {
                if (tool == null) continue;

                // Checks only this component's own record, so repeated RegisterTools calls
                // register each tool once.
                if (registeredTools.Contains(tool))
                {
                    if (debugLogging)
                    {
                        Debug.LogWarning($"[ToolRegistrar] Tool {tool.GetType().Name} is already registered. Skipping.");
                    }
                    continue;
                }

                targetAgent.RegisterTool(tool);
                registeredTools.Add(tool);

                if (debugLogging)
                {
                    Debug.Log($"[ToolRegistrar] Successfully registered tool: {tool.GetType().Name}");
                }
            }

            // Reached only when the tool list was not empty, so an empty list never sets
            // cachedAgent.
            cachedAgent = targetAgent;
        }

        /// <summary>
        /// Unregisters all previously registered tools from the target Agent.
        /// </summary>
        public void UnregisterTools()
        {
            // Returns when there is no cached agent or no recorded tools; the warning covers the
            // case where tools are recorded but the cached agent is gone.
            if (cachedAgent == null || registeredTools.Count == 0)
            {
                if (debugLogging && registeredTools.Count > 0)
                {
                    Debug.LogWarning("[ToolRegistrar] No cached agent found but tools were registered. This might indicate the agent was destroyed.");
                }
                return;
            }

            foreach (var tool in registeredTools)
            {
                // A tool that was destroyed since registration compares equal to null in Unity and
                // is skipped rather than passed to UnregisterTool.
                if (tool == null) continue;

                cachedAgent.UnregisterTool(tool);

                if (debugLogging)
                {
                    Debug.Log($"[ToolRegistrar] Successfully unregistered tool: {tool.GetType().Name}");
                }
            }

            // Cleared only after the loop, because removing items while enumerating the list would
            // throw; clearing both fields lets a later RegisterTools start fresh.
            registeredTools.Clear();
            cachedAgent = null;
        }

        /// <summary>
        /// Toggles registration state.
        /// </summary>
        public void ToggleRegistration()
        {
            // Decides by the record alone: any recorded tool means the next call unregisters
            // everything.
            if (registeredTools.Count > 0)
            {
                UnregisterTools();
            }
            else
            {
                RegisterTools();
            }
        }

        /// <summary>
        /// Determines which AgentTool instances should be registered based on settings.
        /// </summary>
        private List<AgentTool> GetToolsToRegister()
        {
            var toolList = new List<AgentTool>();

            if (registerAllTools)
            {
                // Finds tools on this GameObject only, not on children or parents.
                var foundTools = GetComponents<AgentTool>();
                toolList.AddRange(foundTools);
            }
            else
            {
                foreach (var specificTool in specificTools)
                {
                    if (specificTool != null)
                    {
                        toolList.Add(specificTool);
                    }
                }
            }

            return toolList;
        }

        /// <summary>
        /// Check if tools are currently registered.
        /// </summary>
        public bool AreToolsRegistered => registeredTools.Count > 0;

        /// <summary>
        /// Get the number of registered tools.
        /// </summary>
        public int RegisteredToolCount => registeredTools.Count;

        /// <summary>
        /// Get a list of registered tools.
        /// </summary>
        public List<AgentTool> GetRegisteredTools()
        {
            // Returns a copy, so callers cannot change the record used for unregistering.
            return new List<AgentTool>(registeredTools);
        }

        /// <summary>
        /// Enable or disable debug logging.
        /// </summary>
        public bool DebugLogging
        {
            get => debugLogging;
            set => debugLogging = value;
        }
    }
} 
