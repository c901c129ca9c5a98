/*
 * Defines serializable, Inspector-edited settings for a configurable agent tool. A tool holds
 * identity text, agent instructions, response settings and a list of actions. Each action holds
 * its parameters, a validation mode with per-mode settings, response and attempt options, and an
 * event. The classes carry data only, and Header attributes group their fields in the Inspector.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace BRATAREL
{
    /// <summary>
    /// A UnityEvent subclass with concrete string and JObject arguments, so Unity can serialize it
    /// and show it in the Inspector; listeners receive a string and a JSON object.
    /// </summary>
    [Serializable]
    public class GenericToolActionEvent : UnityEngine.Events.UnityEvent<string, JObject>
    {
    }
    
    /// <summary>
    /// Describes one parameter of an action; enumValues is grouped for the Enum parameter type, and
    /// the length fields sit with validateNotEmpty under Validation.
    /// </summary>
    [Serializable]
    public class ParameterConfig
    {
        [Header("Parameter Definition")]
        [SerializeField] public string parameterName = "value";
        [SerializeField] public string description = "A parameter value";
        [SerializeField] public ParameterType parameterType;
        [SerializeField] public bool isRequired = true;
        
        [Header("Enum Values (for Enum type)")]
        [SerializeField] public List<string> enumValues = new List<string>();
        
        [Header("Validation")]
        [SerializeField] public bool validateNotEmpty = false;
        [SerializeField] public int minLength = 0;
        [SerializeField] public int maxLength = 0;
    }

    [Serializable]
    public class ActionConfig
    {
        [Header("Action Definition")]
        [SerializeField] public string actionName = "perform_action";
        [SerializeField] public string actionDescription = "Performs an action";
        /// <summary>
        /// Each action owns its own parameter list, which starts empty.
        /// </summary>
        [SerializeField] public List<ParameterConfig> parameters = new List<ParameterConfig>();
        
        [Header("Validation Settings")]
        [SerializeField] public ValidationMode validationMode;
        [SerializeField] public string modelGradingModel = "gpt-4o-mini";
        [SerializeField] public bool useModelGrading = false;
        [SerializeField] public bool caseSensitive = false;
        
        [Header("Yes/No Validation (if ValidationMode = YesNoClassification)")]
        [SerializeField] public string yesNoPrompt = "Do you want to continue?";
        [SerializeField] public bool treatOkayAsYes = true;
        
        [Header("Answer Validation (if ValidationMode = AnswerValidation)")]
        [SerializeField] public string validationQuestion = "What is the correct answer?";
        [SerializeField] public List<string> correctAnswers = new List<string>();
        [SerializeField] public int minimumAnswerLength = 2;
        
        [Header("Response Settings")]
        [SerializeField] public ResponseMode responseMode;
        /// <summary>
        /// ShowIf hides this field in the Inspector unless useCustomMessage is true; AllowNesting
        /// lets that NaughtyAttributes condition work inside this nested serializable class.
        /// </summary>
        [SerializeField] [ShowIf(nameof(useCustomMessage))] [AllowNesting] public string customMessage = "";
        [SerializeField] public bool useCustomMessage = false;
        [SerializeField] public bool addRationaleToConversation = true;
        
        [Header("Attempts & Completion")]
        [SerializeField] public int maxAttempts;
        [SerializeField] public bool markCompleteOnSuccess = false;
        [SerializeField] public string completionStateKey = "";
        
        [Header("Events")]
        [SerializeField] public GenericToolActionEvent onActionExecuted;
    }

    /// <summary>
    /// Top-level settings, where actions starts empty and holds one ActionConfig per action the
    /// tool offers.
    /// </summary>
    [Serializable]
    public class GenericToolConfig
    {
        [Header("Tool Identity")]
        [SerializeField] public string toolName = "generic_tool";
        /// <summary>
        /// TextArea gives a multi-line edit box with the given minimum and maximum visible line
        /// counts.
        /// </summary>
        [SerializeField] [TextArea(3, 5)] public string toolDescription = "A configurable tool for various use cases";
        
        [Header("Agent Instructions")]
        [SerializeField] [TextArea(5, 10)] public string taskDescription = "You have access to a tool that can perform various actions.";
        [SerializeField] [TextArea(5, 10)] public string workflowInstructions = "Use the tool to perform actions as needed.";
        [SerializeField] [TextArea(3, 5)] public string conversationalGuidance = "Be helpful and conversational.";
        
        [Header("Response Settings")]
        [SerializeField] public string responseModel = "gpt-4o-mini";
        [SerializeField] public bool useMessages = false;
        
        [Header("Actions")]
        [SerializeField] public List<ActionConfig> actions = new List<ActionConfig>();
    }
}
