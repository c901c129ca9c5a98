/*
 * Asynchronous input handler for a conversation that reports when it is done through IsComplete.
 */
using System.Threading.Tasks;

public interface IConversationMode
{
    Task HandleInput(string inputText, global::BRATAREL.AIConversationManager conversationManager);
    bool IsComplete { get; }
}
