/*
 * Shows an agent's fields as prefixed text in optional TextMeshPro labels. Initialize, SetAgent
 * and the inspector buttons call UpdateDisplay, which stops with a warning when no agent is set
 * and otherwise runs one updater per label. Each updater skips its own label when that label is
 * unassigned, so any subset of labels can be wired up. Null or empty string fields show as 'Not
 * Set', long instruction texts are cut to a configured length, and the status label reflects
 * whether the agent is initialized, speaking or thinking.
 */
using UnityEngine;
using TMPro;
using NaughtyAttributes;

namespace BRATAREL
{
    /// <summary>
    /// AgentInfoDisplay component that displays AI agent information using TextMeshPro UI components.
    /// Shows name, voice type, instructions, and other agent properties in a structured UI format.
    /// Uses NaughtyAttributes for inspector organization.
    /// </summary>
    public class AgentInfoDisplay : AgentBehavior
    {
        /// <summary>
        /// An agent assigned here in the inspector takes precedence over the one passed to
        /// Initialize.
        /// </summary>
        [Header("Agent Reference")]
        [Foldout("Agent Settings")]
        [SerializeField] private Agent agent;

        [Header("TextMeshPro Components")]
        [Foldout("UI Components")]
        [SerializeField] private TextMeshProUGUI nameText;
        [Foldout("UI Components")]
        [SerializeField] private TextMeshProUGUI voiceText;
        [Foldout("UI Components")]
        [SerializeField] private TextMeshProUGUI instructionsText;
        [Foldout("UI Components")]
        [SerializeField] private TextMeshProUGUI voiceInstructionsText;
        [Foldout("UI Components")]
        [SerializeField] private TextMeshProUGUI personaIDText;
        [Foldout("UI Components")]
        [SerializeField] private TextMeshProUGUI instanceIDText;
        [Foldout("UI Components")]
        [SerializeField] private TextMeshProUGUI statusText;
        [Foldout("UI Components")]
        [SerializeField] private TextMeshProUGUI toolsCountText;
        
        [Header("Settings")]
        [Foldout("Display Settings")]
        [SerializeField] private bool updateOnStart = true;
        [Foldout("Display Settings")]
        [SerializeField] private float updateInterval = 1f;
        [Foldout("Display Settings")]
        [SerializeField] private bool updateContinuously = false;

        /// <summary>
        /// Prefixes are joined to the value with no separator, so any spacing must be part of the
        /// prefix string.
        /// </summary>
        [Header("Text Formatting")]
        [Foldout("Text Formatting")]
        [SerializeField] private string namePrefix = "Name: ";
        [Foldout("Text Formatting")]
        [SerializeField] private string voicePrefix = "Voice: ";
        [Foldout("Text Formatting")]
        [SerializeField] private string instructionsPrefix = "Instructions: ";
        [Foldout("Text Formatting")]
        [SerializeField] private string voiceInstructionsPrefix = "Voice Instructions: ";
        [Foldout("Text Formatting")]
        [SerializeField] private string personaIDPrefix = "Persona ID: ";
        [Foldout("Text Formatting")]
        [SerializeField] private string instanceIDPrefix = "Instance ID: ";
        [Foldout("Text Formatting")]
        [SerializeField] private string statusPrefix = "Status: ";
        [Foldout("Text Formatting")]
        [SerializeField] private string toolsCountPrefix = "Tools: ";
        /// <summary>
        /// Character limits for the two instruction labels: a longer text keeps this many
        /// characters and gains '...'. A negative limit makes Substring throw.
        /// </summary>
        [Foldout("Text Formatting")]
        [SerializeField] private int maxInstructionsLength = 200;
        [Foldout("Text Formatting")]
        [SerializeField] private int maxVoiceInstructionsLength = 100;

        private float lastUpdateTime;

        /// <summary>
        /// Falls back to the base class's target only when no agent was assigned in the inspector,
        /// then refreshes right away.
        /// </summary>
        public override void Initialize(Agent agent)
        {
            base.Initialize(agent);
            
            if (this.agent == null)
            {
                this.agent = target;
            }
            
            UpdateDisplay();
        }


        /// <summary>
        /// Manually update the display with current agent information.
        /// Can be called from UI buttons or other scripts.
        /// </summary>
        [Button("Update Display")]
        public void UpdateDisplay()
        {
            // Guards every updater below; none of them checks agent for null itself.
            if (agent == null)
            {
                Debug.LogWarning("No agent assigned to AgentInfoDisplay");
                return;
            }

            UpdateNameText();
            UpdateVoiceText();
            UpdateInstructionsText();
            UpdateVoiceInstructionsText();
            UpdatePersonaIDText();
            UpdateInstanceIDText();
            UpdateStatusText();
            UpdateToolsCountText();
        }

        /// <summary>
        /// Set a new agent for this display component.
        /// </summary>
        /// <param name="agent">The agent to display information for</param>
        public void SetAgent(Agent agent)
        {
            // Replaces any inspector or Initialize choice. Passing null logs a warning and leaves
            // the labels unchanged.
            this.agent = agent;
            UpdateDisplay();
        }

        private void UpdateNameText()
        {
            if (nameText != null)
            {
                // IsNullOrEmpty treats null and empty alike, so both show 'Not Set'. A
                // whitespace-only name is shown as it is.
                string name = !string.IsNullOrEmpty(agent.Name) ? agent.Name : "Not Set";
                nameText.text = namePrefix + name;
            }
        }

        private void UpdateVoiceText()
        {
            if (voiceText != null)
            {
                string voice = !string.IsNullOrEmpty(agent.voice) ? agent.voice : "Not Set";
                voiceText.text = voicePrefix + voice;
            }
        }

        private void UpdateInstructionsText()
        {
            if (instructionsText != null)
            {
                string instructions = !string.IsNullOrEmpty(agent.instructions) ? agent.instructions : "Not Set";
                
                // Truncate if too long
                if (instructions.Length > maxInstructionsLength)
                {
                    // Example: a 250-character text with the default limit of 200 becomes its
                    // first 200 characters plus '...', 203 in total. A text of exactly 200
                    // characters stays whole.
                    instructions = instructions.Substring(0, maxInstructionsLength) + "...";
                }
                
                instructionsText.text = instructionsPrefix + instructions;
            }
        }

        private void UpdateVoiceInstructionsText()
        {
            if (voiceInstructionsText != null)
            {
                string voiceInstructions = !string.IsNullOrEmpty(agent.voiceInstructions) ? agent.voiceInstructions : "Not Set";
                
                // Truncate if too long
                if (voiceInstructions.Length > maxVoiceInstructionsLength)
                {
                    // Same rule as the instructions with its own limit: under the default of 100,
                    // a longer text keeps 100 characters plus '...'.
                    voiceInstructions = voiceInstructions.Substring(0, maxVoiceInstructionsLength) + "...";
                }
                
                voiceInstructionsText.text = voiceInstructionsPrefix + voiceInstructions;
            }
        }

        private void UpdatePersonaIDText()
        {
            if (personaIDText != null)
            {
                string personaId = !string.IsNullOrEmpty(agent.personaId) ? agent.personaId : "Not Set";
                personaIDText.text = personaIDPrefix + personaId;
            }
        }

        private void UpdateInstanceIDText()
        {
            if (instanceIDText != null)
            {
                // Printed as a number with no 'Not Set' fallback, since an int always has a value.
                instanceIDText.text = instanceIDPrefix + agent.agentInstanceID.ToString();
            }
        }

        private void UpdateStatusText()
        {
            if (statusText != null)
            {
                string status = "Unknown";
                
                // Initialization is checked first, so an uninitialized agent reports 'Not
                // Initialized' whatever its playback or thinking state.
                if (agent.IsInitialized)
                {
                    // Playback outranks thinking: an agent that is both playing audio and thinking
                    // shows 'Speaking'.
                    if (agent.IsPlaying())
                    {
                        status = "Speaking";
                    }
                    else if (agent.IsThinking)
                    {
                        status = "Thinking";
                    }
                    else
                    {
                        status = "Ready";
                    }
                }
                else
                {
                    status = "Not Initialized";
                }
                
                statusText.text = statusPrefix + status;
            }
        }

        private void UpdateToolsCountText()
        {
            if (toolsCountText != null)
            {
                // Reads the count stored on the agent at call time; the label does not change
                // until an updater runs again.
                toolsCountText.text = toolsCountPrefix + agent.registeredToolsCount.ToString();
            }
        }

        /// <summary>
        /// Manually trigger a status update only.
        /// Useful for responding to agent state changes.
        /// </summary>
        public void UpdateStatusOnly()
        {
            // Lighter than UpdateDisplay but without its null check, so an agent must be set
            // whenever a status label is assigned.
            UpdateStatusText();
        }

        /// <summary>
        /// Clear all text displays.
        /// </summary>
        [Button("Clear Display")]
        public void ClearDisplay()
        {
            // Clears only the label text. The agent reference stays, so the next UpdateDisplay
            // fills the labels again.
            if (nameText != null) nameText.text = "";
            if (voiceText != null) voiceText.text = "";
            if (instructionsText != null) instructionsText.text = "";
            if (voiceInstructionsText != null) voiceInstructionsText.text = "";
            if (personaIDText != null) personaIDText.text = "";
            if (instanceIDText != null) instanceIDText.text = "";
            if (statusText != null) statusText.text = "";
            if (toolsCountText != null) toolsCountText.text = "";
        }
    }
}
