/*
 * Holds inspector-editable settings that ContinuationTool reads through its config field at call
 * time: prompt texts spliced into agent instructions and tool results, switches that decide
 * whether ExecuteTool asks for a follow-up reply after approval or disapproval, and the sentence
 * and paragraph limits that GetResponseLengthConstraint turns into a prompt clause.
 */
using UnityEngine;

namespace BRATAREL
{
    [System.Serializable]
    public class ContinuationConfig
    {
        [Header("Behavior Settings")]
        [SerializeField] public bool showToolOutputToUser = false;
        /// <summary>
        /// When false, ContinuationTool.ExecuteTool returns an empty string after an approval
        /// instead of asking the agent for a follow-up reply.
        /// </summary>
        [SerializeField] public bool respondToUserOnContinuation = false;
        [Header("Response Length Constraints")]
        [SerializeField] public bool enforceResponseLength = false;
        [SerializeField] public bool useParagraphLimit = false;

        [Header("Continuation Settings")]
        [SerializeField] public string continuationName = "continuation_check";
        [SerializeField] public string continuationDescription = "Evaluate specific queries against conversation history to determine when to continue";
        [SerializeField] public string taskDescription = "You must evaluate specific continuation criteria against the conversation history.";
        [SerializeField] public string workflowInstructions = "Use the check_continuation tool to evaluate specific queries like 'does the user have any more questions?'";
        [SerializeField] public string conversationalGuidance = "Be thoughtful about continuation. Evaluate the conversation objectively based on the specific query provided.";
        [SerializeField] public string continuationMessage = "Ready to continue.";

        [Header("Disapproval Response Settings")]
        [SerializeField] public bool generateConversationalResponseOnDisapproval = true;
        [SerializeField] public string disapprovalResponseInstructions = "When continuation is disapproved, provide a helpful conversational response that addresses the user's questions or concerns. Be empathetic and thorough in your response.";
        /// <summary>
        /// Min(1) keeps the inspector value at one or more; exactly 1 makes the length clause use
        /// the singular word.
        /// </summary>
        [SerializeField, Min(1)] public int maxSentences = 3;
        [SerializeField, Min(1)] public int maxParagraphs = 1;
        [SerializeField] public bool useSentenceLimit = true;
    }
}
