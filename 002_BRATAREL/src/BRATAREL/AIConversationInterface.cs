/*
 * Connects UI input to the conversation manager and keeps a running text transcript. Initialize
 * must supply the manager before any send or interrupt call. Sends drop input while the manager
 * reports busy; otherwise they mark it busy and await a response. The transcript methods append
 * text and raise events carrying the full transcript and the new line.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BRATAREL
{
    public class AIConversationInterface : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so if several instances exist the last one to wake is the one held here.
        /// </summary>
        public static AIConversationInterface Instance;
        protected AIConversationManager conversationManager;

        [TextArea(5, 10)] public string transcriptText = "";
        public UnityEvent<string> OnTranscriptUpdated;
        public UnityEvent<string> OnTranscriptNewMessage;

        protected virtual void Awake()
        {
            Instance = this;
        }

        public virtual void Initialize(AIConversationManager _agentManager)
        {
            conversationManager = _agentManager;
        }

        public virtual async void SendText(string text = "")
        {
            if (conversationManager.IsBusy)
                return;

            if(User.LocalUser == null)
            {
                Debug.LogError("User.LocalUser is null, cannot send text");
                return;
            }
            // Busy is set before the await, so a second send during the request returns early.
            // Nothing in this class clears the flag.
            conversationManager.SetBusy(true);
            await conversationManager.GetResponse(text, User.LocalUser.ConversationParticipant,null,null,null,null,true,false);
        }

        /// <summary>
        /// Works like SendText, but the message is attributed to the given participant. A local
        /// user must still exist even though it is not passed on.
        /// </summary>
        public virtual async void ParticipantSendText(AIConversationParticipant participantWhoSpoke, string text = "")
        {
            if (conversationManager.IsBusy)
                return;
            if (User.LocalUser == null)
            {
                Debug.LogError("User.LocalUser is null, cannot send text");
                return;
            }
            conversationManager.SetBusy(true);
            await conversationManager.GetResponse(text, participantWhoSpoke,null, null, null, null, true,false);
        }

        public virtual void Interrupt()
        {
            conversationManager.Interrupt();
        }
        #region transcript
        public virtual void AddToTranscript(string message)
        {
            // Each message is wrapped in newlines, so consecutive entries are separated by a blank
            // line: adding '[Guide]: hello' and then '[Guide]: bye' gives '\n[Guide]:
            // hello\n\n[Guide]: bye\n'.
            transcriptText += "\n" + message + "\n";
            OnTranscriptUpdated.Invoke(transcriptText);
            OnTranscriptNewMessage.Invoke(message);
        }

        public virtual void AddToTranscript(string speaker, string content)
        {
            var message = $"[{speaker}]: {content}";
            transcriptText += "\n" + message + "\n";
            OnTranscriptUpdated.Invoke(transcriptText);
            OnTranscriptNewMessage.Invoke(message);
        }

        public virtual void ClearTranscript()
        {
            // Only the full-transcript event fires here; new-message listeners are not told about
            // a clear.
            transcriptText = "";
            OnTranscriptUpdated.Invoke(transcriptText);
        }
        #endregion
    }
}
