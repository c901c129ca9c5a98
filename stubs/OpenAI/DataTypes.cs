// Stands in for the OpenAI Unity package's request and response types (namespace OpenAI) that callers build and read;
// IResponse, MessageContent and MessageText are 001's own files.
using System.Collections.Generic;

namespace OpenAI
{
    public class ApiError
    {
        public string Message { get; set; }
    }

    public struct ChatMessage
    {
        public string Role { get; set; }
        public string Content { get; set; }
    }

    public sealed class CreateCompletionRequest
    {
        public string Model { get; set; }
        public List<ChatMessage> Messages { get; set; }
        public int? MaxTokens { get; set; }
    }

    public struct ChatChoice
    {
        public ChatMessage Message { get; set; }
    }

    public class CreateChatCompletionResponse : IResponse
    {
        public ApiError Error { get; set; }
        public string Warning { get; set; }
        public List<ChatChoice> Choices { get; set; }
    }

    public class ThreadResponse : IResponse
    {
        public ApiError Error { get; set; }
        public string Warning { get; set; }
        public string Id { get; set; }
    }

    public sealed class CreateMessageRequest
    {
        public string Role { get; set; }
        public string Content { get; set; }
    }

    public class CreateMessageResponse : IResponse
    {
        public ApiError Error { get; set; }
        public string Warning { get; set; }
        public List<MessageContent> Content { get; set; }
    }

    public class MessageListResponse : IResponse
    {
        public ApiError Error { get; set; }
        public string Warning { get; set; }
        public List<CreateMessageResponse> Data { get; set; }
    }

    public class ToolChoice
    {
        public string Type { get; set; }
        public Dictionary<string, string> Function { get; set; }
    }

    public sealed class CreateRunRequest
    {
        public string AssistantId { get; set; }
        public string AdditionalInstructions { get; set; }
        public int? MaxCompletionTokens { get; set; }
        public int? MaxPromptTokens { get; set; }
        public object ToolChoice { get; set; }
    }

    public class ToolCallFunction
    {
        public string Name { get; set; }
        public string Arguments { get; set; }
    }

    public class ToolCall
    {
        public string Id { get; set; }
        public ToolCallFunction Function { get; set; }
    }

    public class SubmitToolOutputsAction
    {
        public List<ToolCall> ToolCalls { get; set; }
    }

    public class RequiredAction
    {
        public SubmitToolOutputsAction SubmitToolOutputs { get; set; }
    }

    public class RunResponse : IResponse
    {
        public ApiError Error { get; set; }
        public string Warning { get; set; }
        public string Id { get; set; }
        public string Status { get; set; }
        public RequiredAction RequiredAction { get; set; }
        public Dictionary<string, string> Usage { get; set; }
    }

    public class ToolOutput
    {
        public string ToolCallId { get; set; }
        public string Output { get; set; }
    }

    public sealed class SubmitToolOutputsRequest
    {
        public List<ToolOutput> ToolOutputs { get; set; }
    }

    public sealed class CreateSpeechRequest
    {
        public string Model { get; set; }
        public string Input { get; set; }
        public string Voice { get; set; }
        public string ResponseFormat { get; set; }
    }
}
