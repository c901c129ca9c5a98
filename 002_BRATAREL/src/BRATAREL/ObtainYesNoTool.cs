/*
 * Declares four serializable UnityEvent types with string or int payloads and a serializable
 * settings class for a yes/no tool. The settings hold behavior flags, tool name and prompt text,
 * model grading options and optional custom messages, each with a default value.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NaughtyAttributes;

namespace BRATAREL
{
	/// <summary>
	/// Unity cannot serialize an open generic UnityEvent&lt;T&gt;, so each payload type gets a
	/// concrete [Serializable] subclass that can appear in the inspector.
	/// </summary>
	[Serializable]
	public class YesSelectedEvent : UnityEvent<string> { }
	
	[Serializable]
	public class NoSelectedEvent : UnityEvent<string> { }
	
	[Serializable]
	public class YesNoUndeterminedEvent : UnityEvent<string> { }
	
	[Serializable]
	public class YesNoMaxAttemptsReachedEvent : UnityEvent<int> { }

	/// <summary>
	/// This is a plain class rather than a MonoBehaviour, so it is serialized inline inside
	/// whatever component holds a field of this type.
	/// </summary>
	[Serializable]
	public class YesNoConfig
	{
		[Header("Behavior Settings")]
		[SerializeField] public bool showToolOutputToUser = false;
		[SerializeField] public bool respondToUserOnCompletion = false;
		[SerializeField] public bool silentCompletion = false;
		[SerializeField] public bool useDirectToolResponse = false;

		[Header("Custom Messages")]
		[SerializeField] public bool useCustomYesMessage = false;
		[SerializeField] public bool useCustomNoMessage = false;
		[SerializeField] public bool useCustomUnclearMessage = false;
		[SerializeField] public bool useCustomCompletionMessage = false;

		[Header("Yes/No Settings")]
		[SerializeField] public string toolName = "obtain_yes_no";
		[SerializeField] public string toolDescription = "Classify user's latest message as yes/no or ask for clarification";
		[SerializeField] public string taskDescription = "You must obtain a clear yes or no answer from the user.";
		[SerializeField] public string workflowInstructions = "Use the obtain_yes_no tool to classify the user's most recent response as YES or NO. Continue until classification is unambiguous.";
		[SerializeField] public string conversationalGuidance = "Ask naturally and be concise. If unclear, politely ask the user to reply with 'yes' or 'no'.";
		[SerializeField] public bool treatOkayAsYes = true;
		[SerializeField] public string modelGradingModel = "gpt-4o-mini";
		[SerializeField] public bool useModelGrading = true;
		/// <summary>
		/// ShowIf hides each message field unless its matching flag is true. AllowNesting is needed
		/// because NaughtyAttributes meta-attributes do not work inside a nested serializable class
		/// without it.
		/// </summary>
		[SerializeField, ShowIf("useCustomYesMessage"), AllowNesting]
		public string yesMessage = "Got it — yes.";
		[SerializeField, ShowIf("useCustomNoMessage"), AllowNesting]
		public string noMessage = "Understood — no.";
		[SerializeField, ShowIf("useCustomUnclearMessage"), AllowNesting]
		public string unclearMessage = "Please answer 'yes' or 'no'.";
		[SerializeField, ShowIf("useCustomCompletionMessage"), AllowNesting]
		public string completionMessage = "Yes/No selection completed.";
	}
}
