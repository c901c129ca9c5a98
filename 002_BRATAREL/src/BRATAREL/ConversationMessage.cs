using System;
using UnityEngine;

namespace BRATAREL
{
    /// <summary>
    /// Individual message within a conversation
    /// </summary>
    [Serializable]
    public struct ConversationMessage
    {
        public AIConversationParticipant sender;
        public string content;
        
        /// <summary>
        /// Get sender name for display
        /// </summary>
        public string senderName => sender != null ? sender.Name : "System";
        
        /// <summary>
        /// Get formatted message with sender prefix
        /// </summary>
        public string GetFormattedMessage()
        {
            // The formatted output is "[Name] content". This is the bracketed prefix that
            // ExtractUserResponse removes.
            return sender != null ? $"[{senderName}] {content}" : $"[System] {content}";
        }
        
        public ConversationMessage(AIConversationParticipant sender, string content)
        {
            this.sender = sender;
            this.content = content;
        }
    }
}
