/*
 * Holds inspector-editable settings for a selection step, plus three serializable UnityEvent types
 * carrying a string or an int; every setting is a public field with a default and no logic of its
 * own.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using NaughtyAttributes;

namespace BRATAREL
{
    /// <summary>
    /// Concrete non-generic subclasses let Unity serialize these events and show them in the
    /// inspector.
    /// </summary>
    [Serializable]
    public class SelectionUndeterminedEvent : UnityEvent<string> { }
    [Serializable]
    public class SelectionMaxAttemptsReachedEvent : UnityEvent<int> { }
    [Serializable]
    public class SelectionAnyEvent : UnityEvent<string> { }
    [Serializable]
    public class SelectionConfig
    {
        [Header("Behavior Settings")]
        [SerializeField] public bool showToolOutputToUser = false;
        [SerializeField] public bool respondToUserOnCompletion;
        [SerializeField] public bool silentCompletion = false;
        [SerializeField] public bool useDirectToolResponse;

        [Header("Custom Messages")]
        [SerializeField] public bool useCustomSelectionMessage = false;
        [SerializeField] public bool useCustomUnclearMessage = false;
        [SerializeField] public bool useCustomCompletionMessage = false;

        [Header("Selection Settings")]
        [SerializeField] public string toolName = "obtain_selection";
        [SerializeField] public string toolDescription = "Classify user's latest message as one of the configured options";
        [SerializeField] public string taskDescription = "You must determine which option the user selected from the list.";
        /// <summary>
        /// This default text spells out obtain_selection itself, so a changed toolName must be
        /// edited here too to match.
        /// </summary>
        [SerializeField] public string workflowInstructions = "Use the obtain_selection tool to classify the user's MOST RECENT response into one of the configured options. Ask again if unclear.";
        [SerializeField] public bool allowNumericSelection = true;
        /// <summary>
        /// ShowIf only hides this field in the inspector until its toggle is ticked; the value
        /// stays serialized either way, and AllowNesting lets the attribute work inside this nested
        /// class.
        /// </summary>
        [SerializeField, ShowIf("useCustomSelectionMessage"), AllowNesting] public string selectionMessage = "Got it — {selection}.";
        [SerializeField, ShowIf("useCustomUnclearMessage"), AllowNesting] public string unclearMessage = "Please choose one of the listed options.";
        [SerializeField, ShowIf("useCustomCompletionMessage"), AllowNesting] public string completionMessage = "Max attempts reached without a clear selection.";
    }
}
