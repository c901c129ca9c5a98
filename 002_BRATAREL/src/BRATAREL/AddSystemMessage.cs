/*
 * Posts the inspector text as a system-participant message to the assigned conversation manager,
 * either when AddMessage is called or each time the component is enabled with addOnStart set.
 */
using UnityEngine;

namespace BRATAREL {
    public class AddSystemMessage : MonoBehaviour {
        [SerializeField] AIConversationManager conversationManager;

        [SerializeField, TextArea(3,10)] private string message;

        [SerializeField] bool addOnStart;

        void Awake() {
            // Initialize Static Participant for System messages
            if (AIConversationParticipant.SystemParticipant == null) {
                var systemParticipant = new GameObject("[System Conversation Participant]");
                systemParticipant.AddComponent<AIConversationParticipant>().SetAsSystem();
            }
        }

        public void OnEnable() {
            // Awake runs before OnEnable on the same component, so the system participant check
            // has already run before this first automatic send.
            if (addOnStart) AddMessage();
        }

        public void AddMessage() {
            conversationManager.AddMessage(
                new ConversationMessage(AIConversationParticipant.SystemParticipant, "(<i>" + message + "</i>)")
            );
        }
    }
}
