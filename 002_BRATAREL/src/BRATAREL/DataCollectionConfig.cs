/*
 * Groups the texts and switches that DataCollectionTool reads through its config field at call
 * time: prompt wording spliced into instructions and tool results, plus flags that change how
 * ExecuteTool returns results.
 */
using UnityEngine;

namespace BRATAREL
{
    /// <summary>
    /// Configuration data for DataCollectionTool instances.
    /// This class allows different DataCollectionTools to have their own configuration
    /// including names, field definitions, and text values.
    /// </summary>
    [System.Serializable]
    public class DataCollectionConfig
    {
        [Header("Behavior Settings")]
        [SerializeField] public bool showToolOutputToUser = false;
        /// <summary>
        /// Only checked while collection is incomplete and showToolOutputToUser is off; then
        /// ExecuteTool awaits agent.ReadyToContinue and returns an empty string when it reports
        /// false.
        /// </summary>
        [SerializeField] public bool requireConfirmationAfterEachField = false;
        [SerializeField][Tooltip("When enabled, the agent will not speak after data collection is complete, allowing other requests to follow immediately")] public bool silentCompletion = false;

        [Header("Collection Settings")]
        [SerializeField] public string collectionName = "form";
        [SerializeField] public string collectionDescription = "Collect information from the user";
        [SerializeField] public string taskDescription = "You must complete a form for the user.";
        [SerializeField] public string workflowInstructions = "Use the collect_data tool to gather the required information.";
        [SerializeField] public string conversationalGuidance = "Be conversational and professional. Ask questions naturally. Do not rush - take time to explain why you need each piece of information.";
        [SerializeField] public string completionMessage = "Data collection complete. All required information has been collected.";
    }
} 
