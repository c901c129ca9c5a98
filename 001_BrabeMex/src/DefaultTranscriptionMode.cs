using System.Threading.Tasks;
using BRATAREL;

/// <summary>
/// A mode that does not do anything special.
/// </summary>
public class DefaultTranscriptionMode : IConversationMode
{
    public bool IsComplete => true;

    /// <summary>
    /// Add the message to the transcript.
    /// </summary>
    public async Task HandleInput(string inputText, AIConversationManager conversationManager)
    {
        // Awaits the message being added to the conversation, with no extra processing; IsComplete
        // is always true.
        await conversationManager.AddMessage(new ConversationMessage(User.LocalUser.ConversationParticipant, inputText), null);
    }
}
