/*
 * Holds Inspector-editable settings and event types for a sign-off step, where a tool classifies
 * the user's latest message as signing or continuing the negotiation. The class holds only data
 * and has no logic of its own.
 */
using UnityEngine;
using System;
using UnityEngine.Events;
using NaughtyAttributes;

namespace BRATAREL
{
    /// <summary>
    /// Concrete subclasses of the generic UnityEvent let Unity serialize and show these events in
    /// the Inspector.
    /// </summary>
    [Serializable]
    public class SignSelectedEvent : UnityEvent<string> { }
    
    [Serializable]
    public class ContinueSelectedEvent : UnityEvent<string> { }
    
    [Serializable]
    public class SignOffUndeterminedEvent : UnityEvent<string> { }
    
    /// <summary>
    /// Unlike the three string events above, this one carries an int.
    /// </summary>
    [Serializable]
    public class SignOffMaxAttemptsReachedEvent : UnityEvent<int> { }
    
    [Serializable]
    public class SignOffConfig
    {
        [Header("Behavior Settings")]
        [SerializeField] public bool showToolOutputToUser;
        [SerializeField] public bool respondToUserOnCompletion;
        [SerializeField] public bool silentCompletion;
        [SerializeField] public bool useDirectToolResponse;

        [Header("Custom Messages")]
        [SerializeField] public bool useCustomSignMessage;
        [SerializeField] public bool useCustomContinueMessage;
        [SerializeField] public bool useCustomUnclearMessage;
        [SerializeField] public bool useCustomCompletionMessage;

        [Header("Sign-Off Settings")]
        [SerializeField] public string toolName = "obtain_signoff";
        [SerializeField] public string toolDescription = "Classify if the user wants to end the negotiation and sign the contract, or continue negotiating.";
        [SerializeField] public string taskDescription = "You must determine if the user is ready to end negotiations and sign the contract now.";
        [SerializeField] public string workflowInstructions = "Use the obtain_signoff tool with the user's most recent message to classify intent as SIGN or CONTINUE. Keep going until it’s unambiguous.";
        [SerializeField] public string conversationalGuidance = "Ask naturally and be concise. If unclear, ask them to reply with 'sign' or 'keep negotiating'.";
        
        [SerializeField] public bool treatOkayAsSign = true;
        
        [SerializeField] public string modelGradingModel = "gpt-4o-mini";
        [SerializeField] public bool useModelGrading = true;

        /// <summary>
        /// NaughtyAttributes' ShowIf needs AllowNesting to work inside this nested serializable
        /// class, and its string must match the bool field's name exactly, or the field stops
        /// toggling.
        /// </summary>
        [SerializeField, ShowIf("useCustomSignMessage"), AllowNesting] public string signMessage = "Great — we’ll finalize the contract.";
        [SerializeField, ShowIf("useCustomContinueMessage"), AllowNesting] public string continueMessage = "Okay — we’ll continue negotiating.";
        [SerializeField, ShowIf("useCustomUnclearMessage"), AllowNesting] public string unclearMessage = "Please reply 'sign' or 'keep negotiating'.";
        [SerializeField, ShowIf("useCustomCompletionMessage"), AllowNesting] public string completionMessage = "Intent selection completed.";
    }
}
