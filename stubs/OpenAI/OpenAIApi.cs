// Stands in for the OpenAI Unity package's OpenAIApi (namespace OpenAI): each call sends its request as JSON to the
// OpenAI REST routes through UnityWebRequest (so a stand-in server can answer) and reads the JSON answer. Without a
// key given to the constructor no Authorization header is sent; text to speech answers with an AudioClip. Built into
// Program with 001's OpenAI files (IResponse, MessageContent), which it uses.
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.Networking;

namespace OpenAI
{
    public class OpenAIApi
    {
        const string BasePath = "https://api.openai.com/v1";
        static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore,
        };

        readonly string apiKey, organization;

        /// <summary>
        /// A null key stays null in this stub, unlike the package, which then loads the key and
        /// organization from a saved configuration file in the user's home folder.
        /// </summary>
        public OpenAIApi(string apiKey = null, string organization = null)
        {
            this.apiKey = apiKey;
            this.organization = organization;
        }

        async Task<T> Send<T>(string method, string path, object body = null)
        {
            using var request = new UnityWebRequest(BasePath + path, method);
            request.downloadHandler = new DownloadHandlerBuffer();
            if (body != null)
            {
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, Json)));
                request.SetRequestHeader("Content-Type", "application/json");
            }
            if (!string.IsNullOrEmpty(apiKey)) request.SetRequestHeader("Authorization", "Bearer " + apiKey);
            if (!string.IsNullOrEmpty(organization)) request.SetRequestHeader("OpenAI-Organization", organization);
            request.SetRequestHeader("OpenAI-Beta", "assistants=v2");
            await request.SendWebRequest();
            var text = request.downloadHandler.text;
            var answer = string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text, Json);
            if (answer is IResponse r && r.Error == null && request.result != UnityWebRequest.Result.Success)
                r.Error = new ApiError { Message = request.error };
            return answer;
        }

        public Task<CreateChatCompletionResponse> CreateCompletion(CreateCompletionRequest request) =>
            Send<CreateChatCompletionResponse>("POST", "/chat/completions", request);

        public Task<ThreadResponse> CreateThread() => Send<ThreadResponse>("POST", "/threads", new object());

        public Task<CreateMessageResponse> CreateMessage(CreateMessageRequest request, string threadId) =>
            Send<CreateMessageResponse>("POST", $"/threads/{threadId}/messages", request);

        public Task<MessageListResponse> CreateMessagesList(string threadId) =>
            Send<MessageListResponse>("GET", $"/threads/{threadId}/messages");

        public Task<RunResponse> CreateRun(CreateRunRequest request, string threadId) =>
            Send<RunResponse>("POST", $"/threads/{threadId}/runs", request);

        public Task<RunResponse> CreateRunRetrieval(string threadId, string runId) =>
            Send<RunResponse>("GET", $"/threads/{threadId}/runs/{runId}");

        public async Task<AudioClip> CreateSpeech(CreateSpeechRequest request)
        {
            using var www = new UnityWebRequest(BasePath + "/audio/speech", "POST");
            www.downloadHandler = new DownloadHandlerAudioClip(BasePath + "/audio/speech", AudioType.MPEG);
            www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request, Json)));
            www.SetRequestHeader("Content-Type", "application/json");
            if (!string.IsNullOrEmpty(apiKey)) www.SetRequestHeader("Authorization", "Bearer " + apiKey);
            if (!string.IsNullOrEmpty(organization)) www.SetRequestHeader("OpenAI-Organization", organization);
            await www.SendWebRequest();
            return www.result == UnityWebRequest.Result.Success ? DownloadHandlerAudioClip.GetContent(www) : null;
        }

        public Task<RunResponse> SubmitToolOutputs(SubmitToolOutputsRequest request, string threadId, string runId) =>
            Send<RunResponse>("POST", $"/threads/{threadId}/runs/{runId}/submit_tool_outputs", request);
    }
}
