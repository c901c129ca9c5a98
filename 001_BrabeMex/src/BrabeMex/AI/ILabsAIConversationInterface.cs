/*
 * Exposes a conversation interface and a method that sends an interrupt telegram.
 */
namespace BrabeMex.AI
{
    public interface ILabsAIConversationInterface
    {
        BRATAREL.AIConversationInterface conversationInterface { get; }
        void SendInterruptTelegram();
    }
}
