using UnityEngine;

namespace AIPlayer
{
    /// <summary>
    /// Creates the appropriate IConversationFlow based on a template string.
    /// Add new templates by extending the switch.
    /// </summary>
    public static class ConversationFlowFactory
    {
        /// <summary>
        /// Returns a new flow instance for the provided template name.
        /// Supported keys (case-insensitive):
        /// - "general"   -> GeneralConversationFlow
        /// - "interview" -> InterviewConversationFlow
        /// - default fallback -> GeneralConversationFlow
        /// </summary>
        public static IConversationFlow CreateFlow(string template, GameObject owner)
        {
            // Each call adds a new MonoBehaviour component to the owner; the caller owns its
            // lifetime.
            IConversationFlow flow;
            // Matching is case-insensitive; a null, unknown or "patient" template falls back to
            // the general flow.
            switch (template?.ToLower())
            {
                case "interview":
                    flow = owner.AddComponent<InterviewConversationFlow>();
                    break;
                case "general":
                case "patient":
                default:
                    flow = owner.AddComponent<GeneralConversationFlow>();
                    break;
            }
            Debug.Log($"[ConversationFlowFactory] Created flow for template: {template ?? "default"} -> {flow.GetType().Name}");
            return flow;
        }
    }
}
