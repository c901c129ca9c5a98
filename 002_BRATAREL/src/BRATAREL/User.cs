/*
 * Component that represents a person in a conversation and delegates its current-conversation
 * state to the AIConversationParticipant on the same object. RefreshCurrentConversation scans
 * enabled AIConversationManager instances for one that lists this user. It routes the result
 * through SetCurrentConversation, which updates the participant and raises onChangeConversation
 * only when the conversation changes. The first User to run Awake becomes the static LocalUser.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BRATAREL
{
    [RequireComponent(typeof(AIConversationParticipant))]
    public class User : MonoBehaviour
    {
        public string Name = "User";
        public string position;
        public string description;
        public string appearance;

        private Transform targetTransform;

        public UnityEvent<AIConversationManager> onChangeConversation;

        /// <summary>
        /// Falls back to this object's own transform when nothing was assigned, or when the
        /// assigned transform was destroyed, since Unity's null check treats destroyed objects as
        /// null.
        /// </summary>
        public Transform TargetTransform
        {
            get
            {
                if (targetTransform == null)
                {
                    targetTransform = transform;
                }
                return targetTransform;
            }
            set
            {
                targetTransform = value;
            }
        }

        // CurrentConversation is now a pass-through to AIConversationParticipant.
        public AIConversationManager CurrentConversation
        {
            get => ConversationParticipant?.CurrentConversation;
        }

        internal void SetCurrentConversation(AIConversationManager conversation)
        {
            // Returning early on an unchanged conversation keeps onChangeConversation from firing
            // again, for example when RefreshCurrentConversation finds the same manager a second
            // time.
            if (ConversationParticipant?.CurrentConversation == conversation)
            {
                return;
            }
            ConversationParticipant?.SetCurrentConversation(conversation);
            onChangeConversation?.Invoke(conversation);
        }

        public void RefreshCurrentConversation()
        {
            // FindObjectsSortMode.None gives no defined order, so if this user is listed in
            // several enabled managers, which one is picked is not fixed; with no match, the
            // conversation is set to null.
            var conversations = Object.FindObjectsByType<AIConversationManager>(FindObjectsSortMode.None);
            foreach (var conversation in conversations)
            {
                if (conversation == null || !conversation.enabled) continue;
                if (conversation.Users.Contains(this))
                {
                    SetCurrentConversation(conversation);
                    return;
                }
            }
            SetCurrentConversation(null);
        }

        private static User localUser;

        public static User LocalUser
        {
            get => localUser;
        }

        protected AIConversationParticipant conversationParticipant;
        public AIConversationParticipant ConversationParticipant
        {
            get
            {
                if (conversationParticipant == null)
                {
                    conversationParticipant = GetComponent<AIConversationParticipant>();
                    conversationParticipant.user = this;
                }
                if (conversationParticipant == null)
                {
                    conversationParticipant = gameObject.AddComponent<AIConversationParticipant>();
                    conversationParticipant.user = this;
                }
                return conversationParticipant;
            }
        }

        protected virtual void Awake()
        {
            // Only the first User to wake becomes LocalUser; later ones leave it unchanged.
            if (localUser == null)
            {
                localUser = this;
            }
            conversationParticipant = GetComponent<AIConversationParticipant>();
            conversationParticipant.user = this;
        }

        public void CurrentConversationSpeakJSONKey(string jsonKey)
        {
            if (CurrentConversation == null)
                return;

            // find the avatar with an AgentSpeakJSON component
            if (CurrentConversation.Agents.Count == 0)
                return;

            // Only the first agent in the conversation is asked to speak; the call does nothing if
            // that agent lacks AgentSpeakJSON.
            var spkJSON = CurrentConversation.Agents[0].GetComponent<AgentSpeakJSON>();
            if (spkJSON == null)
                return;

            spkJSON.Speak(jsonKey);
        }
    }
}
