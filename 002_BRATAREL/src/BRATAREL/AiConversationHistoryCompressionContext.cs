/*
 * Supplies a running summary of the conversation as prompt context and refreshes it with a
 * chat-completion request. Each GetHistory call returns the current summary. When the message
 * count is a multiple of the current interval, the call also adjusts that interval by the chosen
 * growth type and starts a summary in the background. That summary covers the messages after
 * lastSummarizedMessageIndex, stopping before the newest response_context ones, folds in the
 * previous summary, and replaces compressionHistory when the reply arrives.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using NaughtyAttributes;

namespace BRATAREL
{
    public class AIConversationHistoryCompressionContext : AbstractAIConversationContext
    {
        [SerializeField] private int startIntervalOfCompression = 5;
        /// <summary>
        /// Must be above zero when GetHistory runs, since it is the divisor in the modulo check.
        /// Start sets it from target.response_context.
        /// </summary>
        private int currentIntervalOfCompression;

        public enum ConversationCompressionGrowthType
        {
            Linear,
            Logarithmic,
            Exponential
        }

        public ConversationCompressionGrowthType conversationCompressionGrowthType = ConversationCompressionGrowthType.Linear;

        [TextArea(5, 10)]
        public string compressionHistory = "";

        [ReadOnly]
        [SerializeField] private int lastSummarizedMessageIndex = -1;

        /// <summary>
        /// Chat completion requests are posted to this base with '/chat/completions' appended.
        /// </summary>
        private const string base_path = "https://proxy.example/api/v1/openai-proxy";

        private void Start()
        {
            // The serialized start value is overwritten here, so the interval actually comes from
            // the conversation's response_context.
            startIntervalOfCompression = target.response_context;
            currentIntervalOfCompression = startIntervalOfCompression;
            Debug.Log($"[ConversationHistoryCompression] Initialized with startIntervalOfCompression: {startIntervalOfCompression}");
        }

        protected override string GetHistory(AIConversationParticipant requester)
        {
            int totalMessages = target.Messages.Count;
            int currentInterval = currentIntervalOfCompression;
            Debug.Log($"[ConversationHistoryCompression] GetHistory called. Total messages: {totalMessages}, Current interval: {currentInterval}");

            // Check if compression is needed
            bool shouldCompress = false;

            // Determine if compression is needed based on message count
            if (totalMessages % currentIntervalOfCompression == 0)
            {
                // With zero messages, 0 % interval is 0, so a pass is triggered. It sends nothing
                // while no earlier summary exists, because the message range is empty.
                shouldCompress = true;
                Debug.Log($"[ConversationHistoryCompression] Compression triggered. Growth type: {conversationCompressionGrowthType}");

                // Update interval for next compression based on growth type
                switch (conversationCompressionGrowthType)
                {
                    // Linear keeps the interval, so with 5 a pass triggers whenever GetHistory
                    // sees 5, 10, 15 and so on messages.
                    case ConversationCompressionGrowthType.Linear:
                        Debug.Log($"[ConversationHistoryCompression] Linear growth - New interval: {currentIntervalOfCompression}");
                        break;
                    case ConversationCompressionGrowthType.Logarithmic:
                        // The interval becomes floor(log2 count) times the start value. For 16
                        // messages and a start of 5, that is 4 * 5 = 20. Counts of 0 and 1 keep
                        // the start value.
                        currentIntervalOfCompression = Mathf.Max(1, Mathf.FloorToInt(Mathf.Log(totalMessages, 2f))) * startIntervalOfCompression;
                        Debug.Log($"[ConversationHistoryCompression] Logarithmic growth - New interval: {currentIntervalOfCompression}");
                        break;
                    case ConversationCompressionGrowthType.Exponential:
                        // Doubling compounds across passes: starting from 5, later triggers need
                        // counts divisible by 10, then 20, then 40.
                        currentIntervalOfCompression *= 2;
                        Debug.Log($"[ConversationHistoryCompression] Exponential growth - New interval: {currentIntervalOfCompression}");
                        break;
                }
            }

            // Perform compression if needed
            if (shouldCompress)
            {
                Debug.Log("[ConversationHistoryCompression] Starting conversation compression");
                // The summary request runs across frames; until it returns, the previous summary is
                // used.
                CompressInBackground();
            }

            // Return the compressed history if available
            return compressionHistory != "" ? "A summary of the conversation so far: {\n" + compressionHistory + "\n}" : "";
        }

        /// <summary>
        /// Runs without GetHistory waiting for it. A failure is logged and leaves the previous
        /// summary and index unchanged.
        /// </summary>
        private async void CompressInBackground()
        {
            try
            {
                compressionHistory = await CompressConversation();
                Debug.Log($"[ConversationHistoryCompression] Compression completed. New history length: {compressionHistory?.Length ?? 0}");
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[ConversationHistoryCompression] Compression failed: {e.Message}");
            }
        }

        private async System.Threading.Tasks.Task<string> CompressConversation()
        {
            // The newest response_context messages are kept out of the range summarized.
            int offset = target.response_context;
            List<string> messagesToSummarize = new List<string>();

            // Calculate start and end indices
            int start = lastSummarizedMessageIndex + 1;
            // Example: response_context 5, 12 messages and no earlier pass give start 0 and end 7,
            // so indices 0 to 6 are summarized and the index moves to 6. A later pass at 20
            // messages covers 7 to 14. If end is at or below start, nothing is collected.
            int end = target.Messages.Count - offset;
            Debug.Log($"[ConversationHistoryCompression] Compressing messages from index {start} to {end}");

            // Collect messages to summarize
            for (int i = start; i < end; i++)
            {
                messagesToSummarize.Add(target.Messages[i].GetFormattedMessage());
            }

            // Include previous compression history if available
            if (!string.IsNullOrEmpty(compressionHistory))
            {
                // The old summary is sent after the new messages and the reply replaces it, so
                // each summary builds on the one before.
                messagesToSummarize.Add("Previous summary: " + compressionHistory);
                Debug.Log("[ConversationHistoryCompression] Including previous compression history in summarization");
            }

            // Skip if there are no messages to summarize
            if (messagesToSummarize.Count == 0)
            {
                Debug.Log("[ConversationHistoryCompression] No new messages to summarize");
                // With nothing to send, the current summary is returned unchanged and the index
                // stays where it is.
                return compressionHistory;
            }

            Debug.Log($"[ConversationHistoryCompression] Preparing to summarize {messagesToSummarize.Count} messages");

            // Create request for summarization
            var requestBody = new JObject
            {
                ["model"] = "gpt-4o-mini",
                ["messages"] = new JArray
                {
                    new JObject
                    {
                        ["role"] = "system",
                        ["content"] = "You are a helpful assistant that summarizes conversation history. " +
                                    "Provide a concise summary that captures the key points and context of the conversation."
                    },
                    new JObject
                    {
                        ["role"] = "user",
                        ["content"] = "Please summarize the following conversation history:\n" +
                                    string.Join("\n", messagesToSummarize)
                    }
                }
            };

            Debug.Log("[ConversationHistoryCompression] Sending request to OpenAI API");
            // Send request and get summary
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(requestBody.ToString());
            // Reads the first choice's message content from a standard chat-completions response.
            string newCompression = (string)((JObject)await RestUtility.DispatchRequest("POST", base_path + "/chat/completions", bodyRaw)).SelectToken("choices[0].message.content");
            
            // Update the last summarized message index
            lastSummarizedMessageIndex = end-1;
            Debug.Log($"[ConversationHistoryCompression] Updated lastSummarizedMessageIndex to {lastSummarizedMessageIndex}");
            
            return newCompression;
        }

        public void AddMessage(string message, AIConversationParticipant requester)
        {
            Debug.Log($"[ConversationHistoryCompression] Message added by {requester}: {message}");
            // No additional processing needed as compression is handled in GetHistory
        }

        public void RemoveMessage(string message, AIConversationParticipant requester)
        {
            Debug.Log($"[ConversationHistoryCompression] Message removed by {requester}: {message}");
            // No additional processing needed as compression is handled in GetHistory
        }
    }
}
