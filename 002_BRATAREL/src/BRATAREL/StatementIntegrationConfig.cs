/*
 * A serializable settings object holding the display flags and prompt texts for statement
 * integration. StatementIntegrationTool reads taskDescription and conversationalGuidance from it
 * when it builds the agent's instructions.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;


namespace BRATAREL
{
    /// <summary>
    /// A concrete UnityEvent subclass marked serializable so that Unity can show and save the
    /// completion event in the inspector.
    /// </summary>
    [Serializable]
    public class StatementIntegrationCompletedEvent : UnityEvent { }

    [Serializable]
    public class StatementIntegrationConfig
    {
        [Header("Behavior Settings")]
        [SerializeField] public bool showToolOutputToUser = false;
        [SerializeField] public bool requireConfirmationAfterEachStatement = false;


        /// <summary>
        /// The defaults are prompt text; editing it in the inspector changes what the model is
        /// told.
        /// </summary>
        [Header("Integration Settings")]
        [SerializeField] public string integrationName = "statements";
        [SerializeField] public string integrationDescription = "Integrate important statements into the conversation";
        [SerializeField] public string taskDescription = "You must naturally work specific statements into your conversation with the user.";
        [SerializeField] public string workflowInstructions = "Use the integrate_statements tool to track and integrate required statements.";
        [SerializeField] public string conversationalGuidance = "Be conversational and natural. Work statements into the conversation organically when relevant. Don't force them - find appropriate moments to share the information.";
        [SerializeField] public string completionMessage = "All required statements have been integrated into the conversation.";
    }
}
