/*
 * Holds inspector-editable settings for answer validation: behaviour toggles, names and prompt
 * texts, a grading model name, a minimum answer length and optional custom messages, plus three
 * serializable UnityEvent types.
 */
using UnityEngine;
using UnityEngine.Events;
using NaughtyAttributes;

namespace BRATAREL
{
    /// <summary>
    /// Concrete subclasses of the generic UnityEvent so Unity can serialize them and show their
    /// listeners in the inspector; the payloads are one string, two strings and one int
    /// respectively.
    /// </summary>
    [System.Serializable]
    public class AnswerValidationCorrectEvent : UnityEvent<string> { }

    [System.Serializable]
    public class AnswerValidationIncorrectEvent : UnityEvent<string, string> { }

    [System.Serializable]
    public class AnswerValidationMaxAttemptsReachedEvent : UnityEvent<int> { }

    /// <summary>
    /// Plain serializable class, so it is edited as a nested block inside whichever component holds
    /// a field of this type.
    /// </summary>
    [System.Serializable]
    public class AnswerValidationConfig
    {
        [Header("Behavior Settings")]
        [SerializeField] public bool showToolOutputToUser = false;
        [SerializeField] public bool caseSensitive = false;
        [SerializeField] public bool respondToUserOnCompletion;
        [SerializeField][Tooltip("When enabled, the agent will not speak after answer validation is complete, allowing other requests to follow immediately")] public bool silentCompletion = false;
        [SerializeField][Tooltip("When enabled, the tool will return its custom messages directly instead of having the agent generate a conversational response")] public bool useDirectToolResponse = false;

        [Header("Custom Messages")]
        [SerializeField] public bool useCustomCorrectMessage = false;
        [SerializeField] public bool useCustomIncorrectMessage = false;
        [SerializeField] public bool useCustomCompletionMessage = false;

        [Header("Validation Settings")]
        [SerializeField] public string validationName = "answer_validation";
        [SerializeField] public string validationDescription = "Validate user answer against expected response";
        [SerializeField] public string taskDescription = "You must validate the user's answer and provide feedback based on correctness.";
        [SerializeField] public string workflowInstructions = "Use the validate_answer tool to check if the user's response is correct.";
        [SerializeField] public string conversationalGuidance = "Be encouraging and helpful. When the answer is incorrect, provide constructive feedback and guide the user toward the correct answer.";
        [SerializeField] public string modelGradingModel = "gpt-4o-mini";
        /// <summary>
        /// Stored only; no check against this length happens in this class.
        /// </summary>
        [SerializeField] public int minimumAnswerLength = 2;
        
        /// <summary>
        /// ShowIf hides each message in the inspector until its matching use flag is ticked, and
        /// AllowNesting lets NaughtyAttributes apply it inside this nested class; the text is kept
        /// even while hidden.
        /// </summary>
        [ShowIf("useCustomCorrectMessage")]
        [AllowNesting]
        [SerializeField] public string correctMessage = "That's correct! Well done.";
        [ShowIf("useCustomIncorrectMessage")]
        [AllowNesting]
        [SerializeField] public string incorrectMessage = "That's not quite right. Let me help you understand.";
        [ShowIf("useCustomCompletionMessage")]
        [AllowNesting]
        [SerializeField] public string completionMessage = "Answer validation completed successfully.";
    }
}
