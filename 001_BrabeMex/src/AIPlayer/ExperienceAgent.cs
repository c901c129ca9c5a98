/*
 * Holds one persona's conversation with a remote model endpoint and voices the replies through an
 * AudioSource. Initialize fills id, name and instructions from PersonasAPI. Messages build up
 * through AddMessage and AddRawMessage, and FetchResponse POSTs the whole history with the
 * instructions, tools and previous_response_id through RestUtility. GetResponse pulls out the
 * reply text and stores the response id so the next request continues from it. Awake builds the
 * tool list and ties the thinking and speaking events to Animator triggers, so the playback
 * methods drive animation by invoking those events. Coroutines poll the AudioSource and complete a
 * TaskCompletionSource that async callers await.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using NaughtyAttributes;
using UnityEngine.Events;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;

namespace AIPlayer
{
    public class ExperienceAgent : MonoBehaviour
    {
        private const string BASE_URL = "https://api.vendor.example/api/v1/ai/proxy/openai";

        [ReadOnly]
        public string id;

        /// <summary>
        /// Declared here, so this.name reads this field rather than the GameObject's name;
        /// AddRawMessage compares speaker tags against it.
        /// </summary>
        [ReadOnly]
        public string name;

        [ReadOnly]
        public string voice;

        /// <summary>
        /// Sent as the model field by every request built in this class.
        /// </summary>
        private string model = "gpt-4o";

        /// <summary>
        /// Filled by Initialize from system_instructions and sent only when usePrompt is true.
        /// </summary>
        [ReadOnly]
        public string instructions;

        [ReadOnly]
        public string voiceInstructions;

        [Foldout("Events")]
        public UnityEvent OnStartSpeaking = new UnityEvent();
        [Foldout("Events")]
        public UnityEvent OnStopSpeaking = new UnityEvent();

        [Foldout("Events")]
        public UnityEvent OnStartListening = new UnityEvent();
        [Foldout("Events")]
        public UnityEvent OnStopListening = new UnityEvent();

        [Foldout("Events")]
        public UnityEvent OnStartThinking = new UnityEvent();
        [Foldout("Events")]
        public UnityEvent OnStopThinking = new UnityEvent();

        // New event for notifying when non-user response is available
        [Foldout("Events")]
        public UnityEvent<string> OnNonUserResponseReceived = new UnityEvent<string>();

        [Foldout("Events")]
        public UnityEvent<string> onAction;
        public Transform avatarRoot;

        /// <summary>
        /// Awake overwrites this with the first AudioSource on this object or its children (null if
        /// there is none), replacing any Inspector value.
        /// </summary>
        public AudioSource audio_source;
        /// <summary>
        /// Playback position saved by PauseSpeech; -1 means there is nothing to resume, which
        /// ResumeSpeech checks.
        /// </summary>
        private float pausedTime = -1f;
        /// <summary>
        /// Updated only when GetResponse finds a message; FetchResponse sends it so the server
        /// continues from that response.
        /// </summary>
        private string previous_response_id;
        /// <summary>
        /// Built in Awake: a web search entry first, then a file search entry when vector_store_ids
        /// is non-empty, then one definition per attached AgentTool.
        /// </summary>
        private Newtonsoft.Json.Linq.JArray tools;
        /// <summary>
        /// Every FetchResponse resends the whole list in order; nothing here removes entries.
        /// </summary>
        private List<JObject> messages = new List<JObject>();
        private List<string> vector_store_ids = new List<string>();
        /// <summary>
        /// A later tool with the same name replaces the earlier entry here, though both definitions
        /// stay in tools.
        /// </summary>
        private Dictionary<string, AgentTool> registered_tools = new Dictionary<string, AgentTool>();

        /// <summary>
        /// Lets a caller save the current position in the chain and restore it later with
        /// SetPreviousResponseId.
        /// </summary>
        public string LastSafeResponseId => previous_response_id;
        public void SetPreviousResponseId(string responseId)
        {
            previous_response_id = responseId;
        }

        public System.Action OnResponseStarted;
        public System.Action OnResponseEnd;

        private Animator _animator;
        /// <summary>
        /// Searches the children only while nothing is cached, because ??= stores nothing when the
        /// search returns null; SetAnimator can replace the cached value.
        /// </summary>
        public Animator GetAnimator => _animator ??= GetComponentInChildren<Animator>();
        public AudioSource GetAudioSource => audio_source;
        public void AddMessage(string role, string content)
        {
            messages.Add(new JObject
            {
                ["role"] = role,
                ["content"] = content
            });
        }

        /// <summary>
        /// Parses a leading speaker tag: for "[Guide] Hi there" with name "Guide",
        /// closingBracketIndex is 6, playerId is "Guide" and content is "Hi there", stored as
        /// assistant. Any other speaker keeps role user but still has the tag removed, and text
        /// without a leading "[" is stored whole as user.
        /// </summary>
        public void AddRawMessage( string rawMessage)
        {
            string role = "user";
            string content = rawMessage;

            int closingBracketIndex = rawMessage.IndexOf("] ");
            if (rawMessage.StartsWith("[") && closingBracketIndex != -1)
            {
                string playerId = rawMessage.Substring(1, closingBracketIndex - 1);
                content = rawMessage.Substring(closingBracketIndex + 2);

                if (playerId == this.name) {
                    role = "assistant"; // THIS Is important! Prevents agent chat from being processed by the ai as user input. Tag all agent responses as assistant.
                }
            }

            AddMessage(role, content);
        }

        /// <summary>
        /// Each listener resets the opposite trigger before setting its own, so a stale start or
        /// stop trigger that has not been consumed cannot flip the state back.
        /// </summary>
        private void Awake()
        {
            audio_source = GetComponentInChildren<AudioSource>();
            _animator = GetComponentInChildren<Animator>();

            tools = new Newtonsoft.Json.Linq.JArray();
            tools.Add(new Newtonsoft.Json.Linq.JObject { ["type"] = "web_search_preview" });

            if (vector_store_ids.Count > 0)
            {
                tools.Add(new Newtonsoft.Json.Linq.JObject
                {
                    ["type"] = "file_search",
                    ["vector_store_ids"] = new Newtonsoft.Json.Linq.JArray(vector_store_ids)
                });
            }

            RegisterAttachedTools();
            OnStartThinking.AddListener(() =>
            {
                if (GetAnimator != null)
                {
                    GetAnimator.ResetTrigger("StopThinkingAction");
                    GetAnimator.SetTrigger("StartThinkingAction");
                }
            });

            OnStopThinking.AddListener(() =>
            {
                if (GetAnimator != null)
                {
                    GetAnimator.ResetTrigger("StartThinkingAction");
                    GetAnimator.SetTrigger("StopThinkingAction");
                }
            });

            OnStartSpeaking.AddListener(() =>
            {
                if (GetAnimator != null)
                {
                    GetAnimator.ResetTrigger("StopTalkingAction");
                    GetAnimator.SetTrigger("StartTalkingAction");
                }
            });

            OnStopSpeaking.AddListener(() =>
            {
                if (GetAnimator != null)
                {
                    GetAnimator.ResetTrigger("StartTalkingAction");
                    GetAnimator.SetTrigger("StopTalkingAction");
                }
            });

        }

        /// <summary>
        /// Looks only at AgentTool components on this same GameObject, not on its children; each
        /// definition is expected to carry a name field, which becomes the key.
        /// </summary>
        private void RegisterAttachedTools()
        {
            var attachedTools = GetComponents<AgentTool>();
            foreach (var tool in attachedTools)
            {
                var def = tool.GetToolDefinition();
                string toolName = def["name"].ToString();
                registered_tools[toolName] = tool;
                tools.Add(def);
            }
        }

        /// <summary>
        /// Any exception from DispatchRequest reaches the caller. When tool_call is given,
        /// previous_response_id is left out, and the call and its output are appended after the
        /// history so the model sees the function result in the same input.
        /// </summary>
        public async Task<JObject> FetchResponse(JObject tool_call = null, string tool_output = null, bool usePrompt = true)
        {
            JObject data = new JObject
            {
                ["input"] = new JArray(),
                ["model"] = model
            };

            var inputArray = (JArray)data["input"];

            foreach (var message in messages)
            {
                inputArray.Add(message);
            }

            if (previous_response_id != null && tool_call == null)
            {
                data["previous_response_id"] = previous_response_id;
            }

            if (instructions != null && usePrompt)
            {
                data["instructions"] = instructions;
            }
            if (tools != null)
            {
                data["tools"] = tools;
            }

            if (tool_call != null)
            {
                inputArray.Add(tool_call);
                inputArray.Add(new JObject
                {
                    ["type"] = "function_call_output",
                    ["call_id"] = tool_call["call_id"].ToString(),
                    ["output"] = tool_output
                });
            }

            byte[] jsonPayload = System.Text.Encoding.UTF8.GetBytes(data.ToString());

            var response = await RestUtility.DispatchRequest(
                "POST",
                RestUtility.baseURL + "ai/proxy/openai/responses",
                jsonPayload,
                null, null, false, false, true,
                RestUtility.ResponseType.text
            );

            return (JObject)response;
        }

        /// <summary>
        /// A passed-in _response is parsed without any request being sent. The message paths return
        /// text but leave the thinking state on; PlayMainResponseAudioAsync ends it when audio
        /// starts. A function_call at output[0] returns null, any other shape returns a fixed
        /// apology, and a fetch error is logged and turned into an apology string instead of an
        /// exception.
        /// </summary>
        public async Task<string> GetResponse(JObject _response = null, bool usePrompt = true)
        {
            OnStartThinking?.Invoke();
            JObject response = null;

            try
            {
                response = _response ?? await FetchResponse(usePrompt: usePrompt);
            }
            catch (Exception e)
            {
                Debug.LogError($"[Agent] GetResponse failed: {e.Message}\n{e}");
                OnStopThinking?.Invoke();
                return "Sorry — I’m having trouble reaching the server right now. Please try again.";
            }

            // Checks output[0] first, then output[1] when there are at least two items; only these
            // two paths move previous_response_id forward.
            if (response["output"][0]["type"].ToString() == "message")
            {
                previous_response_id = response["id"].ToString();
                return response["output"][0]["content"][0]["text"].ToString();
            }
            else if (response["output"].Count() > 1 && response["output"][1]["type"].ToString() == "message")
            {
                previous_response_id = response["id"].ToString();
                return response["output"][1]["content"][0]["text"].ToString();
            }
            else if (response["output"][0]["type"].ToString() == "function_call")
            {
                var functionCall = (JObject)response["output"][0];
                string functionName = functionCall["name"].ToString();
                           
                OnStopThinking?.Invoke();
            }
            else
            {
                OnStopThinking?.Invoke();
                return "I'm sorry, I encountered an error processing that request.";
            }

            OnStopThinking?.Invoke();

            return null;
        }

        /// <summary>
        /// Leaves all fields unchanged when the lookup returns null; otherwise overwrites id, name
        /// and instructions, and a missing key yields null. Run it before adding tagged messages,
        /// since AddRawMessage matches against name.
        /// </summary>
        public async Task Initialize(string id)
        {
            var record = await PersonasAPI.GetPersona(id);
            if (record == null)
            {
                return;
            }

            this.id = record["id"]?.ToString();
            name = record["name"]?.ToString();
            instructions = record["system_instructions"]?.ToString();
        }

        /// <summary>
        /// Sends a standalone request holding only the prompt, with no history, instructions, tools
        /// or previous id, so it neither reads nor changes the conversation. Returns null for empty
        /// inputs, any exception, or an output[0] without content.
        /// </summary>
        public async Task<string> GetSilentTranslationAsync(string textToTranslate, string targetLanguage)
        {
            if (string.IsNullOrEmpty(textToTranslate) || string.IsNullOrEmpty(targetLanguage))
            {
                return null;
            }

            // Very explicit prompt for translation only.
            string translationPrompt = $"Translate the following text to {targetLanguage}. Only return the translated text, nothing else: \"{textToTranslate}\"";

            JObject translationRequestData = new JObject
            {
                ["input"] = new JArray
                {
                    new JObject
                    {
                        ["role"] = "user",
                        ["content"] = translationPrompt
                    }
                },
                ["model"] = model
            };

            try
            {
                byte[] jsonPayload = System.Text.Encoding.UTF8.GetBytes(translationRequestData.ToString());
                var response = (JObject)await RestUtility.DispatchRequest(
                    "POST",
                    RestUtility.baseURL + "proxy/responses",
                    jsonPayload
                );

                if (response != null && response["output"] != null && response["output"].HasValues &&
                    response["output"][0]["content"] != null && response["output"][0]["content"].HasValues)
                {
                    return response["output"][0]["content"][0]["text"]?.ToString();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                // Silent handling: Do not log error or notify failure.
                return null;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it; the result arrives only through
        /// OnNonUserResponseReceived, with null when the request fails or the reply has an
        /// unexpected shape. An empty lastResponse returns without raising the event.
        /// </summary>
        public async void GetNonUserResponse(string content, string lastResponse)
        {
            if (string.IsNullOrEmpty(lastResponse))
            {
                return;
            }
            Debug.Log($"Last Response: {lastResponse}");
            // Prepend last response context to content
            string contextualPrompt = $"Based on this last response: \"{lastResponse}\", {content}";

            JObject data = new JObject
            {
                ["input"] = new JArray
                {
                    new JObject
                    {
                        // Sent as a single developer message with no history or previous id, so
                        // the conversation state is untouched.
                        ["role"] = "developer",
                        ["content"] = contextualPrompt
                    }
                },
                ["model"] = model
            };

            string responseText = null;

            try
            {
                // Dispatch request asynchronously for the non-user response
                byte[] jsonPayload = Encoding.UTF8.GetBytes(data.ToString());
                var response = (JObject)await RestUtility.DispatchRequest(
                    "POST",
                    RestUtility.baseURL + "proxy/responses",
                    jsonPayload
                );

                if (response?["output"] != null && response["output"].Any())
                {
                    if (response["output"][0]?["type"]?.ToString() == "message" &&
                        response["output"][0]?["content"]?.Any() == true)
                    {
                        responseText = response["output"][0]["content"][0]["text"]?.ToString();
                    }
                    else
                    {
                        Debug.LogError("Failed to get non-user response or response format is unexpected.");
                        if (response != null)
                        {
                            Debug.LogError("Response received: " + response.ToString());
                        }
                    }
                }
                else
                {
                    Debug.LogError("Failed to get non-user response or response format is unexpected.");
                    if (response != null)
                    {
                        Debug.LogError("Response received: " + response.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Exception in GetNonUserResponse: " + e.Message);
            }

            // Now invoke the event with the retrieved text
            OnNonUserResponseReceived?.Invoke(responseText);
        }

        /// <summary>
        /// OnStopThinking fires before OnStartSpeaking so the animator leaves thinking before
        /// talking. A null clip fires nothing and leaves any thinking state on.
        /// </summary>
        public async Task PlayMainResponseAudioAsync(AudioClip mainResponseClip)
        {
            if (mainResponseClip != null)
            {
                OnResponseStarted?.Invoke();
                OnStopThinking?.Invoke();
                OnStartSpeaking?.Invoke();
                await PlayAudioClipAsync(mainResponseClip);
                OnStopSpeaking?.Invoke();
                OnResponseEnd?.Invoke();
            }
        }

        /// <summary>
        /// The await finishes once playback stops, the source is gone, or another clip is assigned;
        /// a missing source or clip returns at once with only a warning.
        /// </summary>
        public async Task PlayAudioClipAsync(AudioClip clip)
        {
            if (audio_source == null || clip == null)
            {
                Debug.LogWarning("AudioSource or AudioClip is null, cannot play audio.");
                return;
            }

            audio_source.clip = clip;
            // Renames the clip object that was passed in, since audio_source.clip refers to it.
            audio_source.clip.name = "Agent Response Audio";
            audio_source.Play();

            TaskCompletionSource<bool> playbackFinished = new TaskCompletionSource<bool>();
            StartCoroutine(WaitForPlaybackToEnd(playbackFinished, clip));
            await playbackFinished.Task; // Wait for coroutine to signal completion
        }

        private IEnumerator WaitForPlaybackToEnd(TaskCompletionSource<bool> tcs, AudioClip clipToMonitor)
        {
            // The clip check ends the wait when another clip replaces this one, as ResumeSpeech or
            // a new response does. PauseSpeech's Stop also satisfies it, which lets a paused main
            // response run its end events.
            yield return new WaitUntil(() => audio_source == null || !audio_source.isPlaying || audio_source.clip != clipToMonitor);
            tcs.TrySetResult(true);
        }
        public bool IsPlaying()
        {
            return audio_source != null && audio_source.isPlaying;
        }

        /// <summary>
        /// Checks only isPlaying, and fires OnResponseEnd before OnStopSpeaking. SetResult expects
        /// a fresh source on each call.
        /// </summary>
        public IEnumerator WaitForResponseEndCoroutine(TaskCompletionSource<bool> task_completion_source)
        {
            yield return new WaitUntil(() => audio_source.isPlaying == false);
            task_completion_source.SetResult(true);
            OnResponseEnd?.Invoke();
            OnStopSpeaking?.Invoke();
        }

        public void SetAnimator(Animator animator)
        {
            _animator = animator;
        }

        /// <summary>
        /// Fires the stop events even when nothing is playing, so it also clears a thinking state.
        /// Stopping audio also completes a pending PlayAudioClipAsync, so
        /// PlayMainResponseAudioAsync then fires OnStopSpeaking and OnResponseEnd a second time.
        /// </summary>
        public void StopResponse()
        {
            if (audio_source != null && audio_source.isPlaying)
            {
                audio_source.Stop();
            }
            OnStopSpeaking?.Invoke();
            OnStopThinking?.Invoke();
            OnResponseEnd?.Invoke();
        }
        /// <summary>
        /// Uses Stop rather than Pause, so the position has to be kept in pausedTime for
        /// ResumeSpeech; calling it while nothing plays clears any saved position.
        /// </summary>
        public void PauseSpeech()
        {
            if (audio_source.isPlaying)
            {
                pausedTime = audio_source.time;
                audio_source.Stop();
            }
            else
            {
                pausedTime = -1f;
            }
        }

        /// <summary>
        /// Does nothing unless PauseSpeech saved a position; the saved time is applied to whatever
        /// clip is passed, so pass the paused one.
        /// </summary>
        public void ResumeSpeech(AudioClip clip)
        {
            if (pausedTime >= 0f)
            {
                StartCoroutine(ResumeSpeechCoroutineInternal(clip));
            }
        }

        private IEnumerator ResumeSpeechCoroutineInternal(AudioClip clip)
        {
            clip.LoadAudioData();
            // Waits for the sample data to finish loading before assigning the clip and seeking.
            yield return new WaitUntil(() => clip.loadState == AudioDataLoadState.Loaded);

            audio_source.clip = clip;
            audio_source.time = pausedTime;
            audio_source.Play();
            // Cleared so a second ResumeSpeech call does nothing until the next pause.
            pausedTime = -1f;

            // Resumed audio is tracked by its own coroutine, which fires OnResponseEnd and
            // OnStopSpeaking when playback ends; no start events fire on resume.
            TaskCompletionSource<bool> task_completion_source = new TaskCompletionSource<bool>();
            StartCoroutine(WaitForResponseEndCoroutine(task_completion_source));
        }
    }
}
