/*
 * Runs one conversational agent against a remote thread-and-run proxy. Messages are posted to the
 * agent's thread, and a run is started and polled until it finishes. The newest reply is then
 * copied into every other agent's thread, turned into speech and queued so the AgentManager can
 * play it in turn. Speak plays the clip through the local AudioSource and the voice Recorder, and
 * WaitForResponseEnd clears the busy and speaking flags when playback ends. References must come
 * from Awake or SetAgentReferences, SetAgent supplies the agent's settings, and InitializeThread
 * must finish before messages or responses, since every thread route uses current_thread_id.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Text;
using TMPro;
using Photon.Pun;
using Photon.Voice.Unity;
using Photon.Voice;
using UnityEngine.XR.Interaction.Toolkit;
using NaughtyAttributes;
using UnityEngine.Events;
using OpenAI;

namespace valvivel.web.ai {

    public class Agent : MonoBehaviour {
        /// <summary>
        /// Prefix for every route in this class; each request goes through utility.DispatchRequest
        /// with a path built on it.
        /// </summary>
        private const string base_path = "https://portal.example/api/v1/openai-proxy";

        [LabelAttribute("Agent ID")]
        public string id;
        private string assistant_instructions;

        /// <summary>
        /// Assigned only when InitializeThread's request completes, and read by AddMessageToThread
        /// and GetAssistantResponse to build their routes.
        /// </summary>
        private string current_thread_id;
        private string current_run_id;

        /// <summary>
        /// Only the exact value "elevenlabs" sends speech to the eleven_labs component; null or any
        /// other value uses CreateSpeech.
        /// </summary>
        private string speech_source = null;

        private string assistant_id;
        private string agent_prompt;
        /// <summary>
        /// Holds either a ToolChoice set by UseFunction or a plain string; GetAssistantResponse
        /// resets it to "auto" once a run is created, so a forced tool applies to one run only.
        /// </summary>
        private object tool_choice;
        /// <summary>
        /// Both token caps are sent with every run request built by CreateRunOnThread.
        /// </summary>
        private int max_tokens_completion = 10000;
        private int max_tokens_prompt = 10000;
        private string agent_voice;
        private string agent_model;
        private string agent_name;
        private bool assistant;

        /// <summary>
        /// Set in Speak and cleared in WaitForResponseEnd once playback ends while the manager is
        /// not paused.
        /// </summary>
        private bool speaking = false;
        /// <summary>
        /// Set when WaitForResponse starts; cleared there if the run gives no reply, otherwise by
        /// WaitForResponseEnd or SetBusy.
        /// </summary>
        private bool busy = false;

        private AIPlayer.AgentInterface agent_interface;
        private AgentManager agent_manager;
        private AudioSource audio_source;
        private ElevenLabs eleven_labs;
        private RestUtility utility = new RestUtility();

        [SerializeField] private Animator animator;
        private Recorder _recorder;

        [SerializeField, Foldout("Settings"), TextArea(7, 7), Label("System Prompt")]
        private string system_prompt=null;

        [SerializeField, Foldout("Settings"), Label("Tool Selection on Response Number")]
        private List<ResponseNumberEvent> ResponseEvents = new List<ResponseNumberEvent>();

        [SerializeField, Foldout("Settings"), Label("Event on Tool Calls")]
        private List<ToolNameEvent> ToolEvents = new List<ToolNameEvent>();

        public System.Action on_response_end;

        public System.Action on_response_received;

        public System.Action on_response_ready;

        [SerializeField, Foldout("Settings")]
        public UnityEvent OnStartThinking;

        [SerializeField, Foldout("Settings")]
        public UnityEvent OnStopThinking;

        [SerializeField, Foldout("Settings")]
        public UnityEvent OnStartSpeaking;

        [SerializeField, Foldout("Settings")]
        public UnityEvent OnStopSpeaking;

        /// <summary>
        /// Each entry pairs the reply text, labelled with the agent name, with its synthesized
        /// clip; WaitForResponse adds entries and DequeueResponse removes the oldest one.
        /// </summary>
        public Queue<(string, AudioClip)> response_queue = new Queue<(string, AudioClip)>();

        /// <summary>
        /// Awake adds a system-role entry here for non-assistant agents; nothing else in this class
        /// reads or adds to the queue.
        /// </summary>
        public Queue<JObject> messages = new Queue<JObject>();

        public AudioSource GetAudioSource {
            get { return audio_source; }
        }

        public Animator GetAnimator {
            get { return animator; }
        }

        public string GetAssistantID {
            get { return assistant_id; }
        }

        public string GetPrompt {
            get { return agent_prompt; }
        }

        public string GetModel {
            get { return agent_model; }
        }

        public string GetVoice {
            get { return agent_voice; }
        }

        public string GetName {
            get { return agent_name; }
        }

        /// <summary>
        /// Looks up the Recorder on this GameObject on first use and caches it; while none is found
        /// the lookup is repeated on every call.
        /// </summary>
        public Recorder GetRecorder() {
            if (!_recorder) {
                _recorder = GetComponent<Recorder>();
            }
            return _recorder;
        }

        public bool IsAssistant {
            get { return assistant; }
        }

        public bool IsSpeaking {
            get { return speaking; }
        }

        public bool IsBusy {
            get { return busy; }
        }

        #region Delegates

        public delegate void transcript_delegate(string message, string name);
        public delegate void function_call_delegate(string function, string arg, string call_id, string thread_id, string run_id);
        public delegate void response_number_delegate(int response_number);
        public delegate void focused_delegate(Agent agent);
        public event function_call_delegate on_function_called;
        #endregion Delegates

        public void DequeueResponse() {
            // Queue.Dequeue throws if the queue is empty, so callers must only call this after a
            // response was enqueued.
            response_queue.Dequeue();
        }

        public void ResumeSpeech() {
            audio_source.UnPause();
        }

        public void PauseSpeech() {
            audio_source.Pause();
        }

        public void StopSpeech() {
            audio_source.Stop();
        }

        /// <summary>
        /// Fire-and-forget: the caller cannot await it, and the text is labelled with CONTEXT, so
        /// "door opened" is posted as "[CONTEXT]: door opened".
        /// </summary>
        public async void SendContextMessage(string message) {
            await AddMessageToThread("CONTEXT", message);
        }

        /// <summary>
        /// Because the method is async void, current_thread_id keeps its old value until the
        /// request returns, and routes built before then use that old value.
        /// </summary>
        public async void InitializeThread() {
            // Ensure the thread ID is assigned
            current_thread_id = await CreateThread();
        }

        private async Task<string> CreateRunOnThread(string thread_id) {
            string route_path = $"{base_path}/threads/{thread_id}/runs";
            // A ToolChoice becomes an object, so UseFunction("wave") sends
            // {"type":"function","function":{"name":"wave"}}; a string is sent as-is, and null is
            // sent as "auto".
            JObject post_data = new JObject {
                ["max_completion_tokens"] = max_tokens_completion,
                ["max_prompt_tokens"] = max_tokens_prompt,
                ["assistant_id"] = assistant_id,
                ["tool_choice"] = tool_choice is ToolChoice tc
                    ? (JToken)new JObject { ["type"] = tc.Type, ["function"] = JObject.FromObject(tc.Function) }
                    : JToken.FromObject(tool_choice ?? "auto")
            };

            byte[] postData = System.Text.Encoding.UTF8.GetBytes(post_data.ToString());
            JObject response = (JObject)await utility.DispatchRequest("POST", route_path, postData, null, null);
            // The run id returned here becomes current_run_id and is used for every poll.
            return (string)response.SelectToken("id");
        }

        private async Task<JObject> FetchRun(string thread_id, string run_id) {
            string route_path = $"{base_path}/threads/{thread_id}/runs/{run_id}";
            return (JObject)await utility.DispatchRequest("GET", route_path, null, null, null);
        }

        private async Task<string> CreateThread() {
            string route_path = $"{base_path}/threads";
            return (string)((JObject)await utility.DispatchRequest("POST", route_path, null, null, null)).SelectToken("id");
        }

        /// <summary>
        /// Encodes the texture as PNG and uploads it as a multipart form with purpose "vision"; the
        /// returned file id can be passed to AddMessageToThread to attach the image.
        /// </summary>
        public async Task<string> UploadImage(Texture2D image) {
            string route_path = $"{base_path}/files";
            byte[] imageBytes = image.EncodeToPNG();
            List<IMultipartFormSection> form = new List<IMultipartFormSection>();
                    form.Add(new MultipartFormFileSection("file", imageBytes, "image.png", "image/png"));
                    form.Add(new MultipartFormDataSection("purpose", "vision"));

            JObject response = (JObject)await utility.DispatchRequest("POST", route_path, null, null, form);
            return (string)response.SelectToken("id");
        }

        public async Task<string> AddMessageToThread(string sender, string message, string file_id = null) {
            string route_path = $"{base_path}/threads/{current_thread_id}/messages";
            // Every message is posted with the user role, whoever sent it; the sender only shows
            // up as the bracketed prefix in the text.
            JObject post_data = new JObject {
                ["role"] = "user",
                ["content"] = new JArray {
                    new JObject {
                        ["type"] = "text",
                        ["text"] = $"[{sender}]: {message}"
                    }
                }
            };
            // The image part is added after the text part, so the text always comes first in the
            // content array.
            if (file_id != null) {
                (post_data["content"] as JArray).Add(new JObject {
                    ["type"] = "image_file",
                    ["image_file"] = new JObject {
                        ["file_id"] = file_id
                    }
                });
            }
            Debug.Log("Payload "+post_data);
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(post_data.ToString());
            JObject response = (JObject)await utility.DispatchRequest("POST", route_path, postData, null, null);
            return (string)response.SelectToken("id");
        }

        private async Task<string> FetchThreadEnd(string thread_id) {
            string route_path = $"{base_path}/threads/{thread_id}/messages";
            JObject response = (JObject)await utility.DispatchRequest("GET", route_path, null, null, null);
            // Takes the first text part of the first message in the listing; SelectToken returns
            // null when that path is missing.
            return (string)response.SelectToken("data[0].content[0].text.value");
        }

        private async Task<string> FetchChatResponse(List<(string, string)> messages, string model = null) {
            string route_path = $"{base_path}/chat/completions";

            // A null model falls back to "gpt-4o"; each (role, content) pair becomes one chat
            // message, kept in list order.
            string chosen_model = model ?? "gpt-4o";
            JObject post_data = new JObject {
                ["model"] = chosen_model,
                ["messages"] = new JArray()
            };
            foreach ((string, string) message in messages) {
                (post_data["messages"] as JArray).Add(new JObject {
                    ["role"] = message.Item1,
                    ["content"] = message.Item2
                });
            }
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(post_data.ToString());
            JObject response = (JObject)await utility.DispatchRequest("POST", route_path, postData, null, null);
            return (string)response.SelectToken("choices[0].message.content");
        }

        public void GetResponse() {
            StartCoroutine(WaitForResponse());
        }

        public IEnumerator GetResponseRoutine(string status, string username) {
            yield return null;
        }

        public async Task<AudioClip> TextToSpeech(string text) {
            // The null check is redundant with the equality test; only the exact value
            // "elevenlabs" takes the first branch.
            if (speech_source != null && speech_source == "elevenlabs") {
                return await eleven_labs.CreateSpeech(agent_voice, text);
            } else {
                return await CreateSpeech(text);
            }

        }

        private async Task<AudioClip> CreateSpeech(string text) {
            string route_path = $"{base_path}/audio/speech";
            
            JObject post_data = new JObject {
                ["response_format"] = "mp3",
                ["model"] = "tts-1",
                ["voice"] = agent_voice,
                ["input"] = text
            };

            byte[] postData = System.Text.Encoding.UTF8.GetBytes(post_data.ToString());
            // The trailing true marks the one request here whose result is cast to an AudioClip
            // rather than a JObject.
            return (AudioClip)await utility.DispatchRequest("POST", route_path, postData, null, null, true);
        }
        
        // Using an enumerator allow us to poll dynamically while the backend executes the required tasks
        

        public IEnumerator WaitForResponse() {
            // Response may occur within 2-10 seconds, to avoid lag spikes we should poll
            // the request's state after some delay:
            Debug.Log("Waiting for response (" + agent_name + ")");
            busy = true;

            // Steps the subroutine by hand rather than nesting it, so the last value it yields can
            // be kept; every value is passed on to Unity so its WaitUntil and WaitForSeconds still
            // pause this coroutine.
            IEnumerator response_task = GetAssistantResponse();
            object response = null;
            while (response_task.MoveNext()) {
                response = response_task.Current;
                yield return response;
            }

            // A run that ended without a reply leaves null as the last value.
            if (response == null) {
                // Clearing busy here lets the agent take a new request even though nothing will be
                // spoken.
                busy = false;
                yield break;
            }

            string res = response.ToString();

            on_response_received?.Invoke();

            Debug.Log("Response Received (" + agent_name + ")");
            // Add the response to all other agent threads
            foreach (Agent a in agent_manager.agents) {
                if (a != this) {
                    var message_task = a.AddMessageToThread(this.agent_name, res);
                    yield return new WaitUntil(() => message_task.IsCompleted);
                }
            }

            // Add the response to the output log
            agent_manager.AddResponse(this.agent_name, res);

            // Speech is synthesized only after the reply has been sent to the other agents and
            // logged.
            Task<AudioClip> audio_task = TextToSpeech(res);
            yield return new WaitUntil(() => audio_task.IsCompleted);
            response_queue.Enqueue(($"[{agent_name}]: {res}", audio_task.Result));
            

            //play the audio after the current agent is done speaking
            if (agent_manager.current_agent != null) {
                // Holds this response back until whichever agent is speaking has finished.
                yield return new WaitUntil(() => !agent_manager.current_agent.speaking);
            }


            // While the manager is paused, waits for it to unpause. It then waits until the
            // current agent's audio is actually playing again, if that agent is still speaking, so
            // the speaking check below doesn't pass too early.
            if (agent_manager.paused){
                yield return new WaitUntil(()=> !agent_manager.paused);
                yield return new WaitUntil(()=> agent_manager.current_agent == null || !agent_manager.current_agent.speaking || agent_manager.current_agent.audio_source.isPlaying);
            }
            // Waits for the speaker again, because that agent may have resumed speaking during the
            // pause.
            if (agent_manager.current_agent != null) {

                yield return new WaitUntil(() => !agent_manager.current_agent.speaking);
            }
            
            // Hands playback to the manager; this agent's queued entry waits there until it is
            // played.
            agent_manager.PlayNextResponse();
        }

        #region Sub Routines

        private IEnumerator GetAssistantResponse() {
            // The thinking animation starts before the run exists and stops on failure or when
            // Speak runs.
            OnStartThinking?.Invoke();
            var run_task = CreateRunOnThread(current_thread_id);
            yield return new WaitUntil(() => run_task.IsCompleted);
            current_run_id = run_task.Result.ToString();

            // The previous tool_choice has already been sent in the run request, so resetting it
            // here affects only later runs.
            tool_choice = "auto";

            bool completed = false;
            string function_called = null;
            string status;

            // Polls the run every 0.5 seconds. The loop ends when the status is "completed", or
            // without a reply when the run failed, was cancelled, expired or ended incomplete.
            while (!completed) {
                var run = FetchRun(current_thread_id, current_run_id);
                yield return new WaitUntil(() => run.IsCompleted);
                status = (string)run.Result.SelectToken("status");
                // function_called holds the id of the last forwarded tool call, so each call fires
                // the tool-call handler once, even if later polls still report "requires_action".
                string call_id = (string)run.Result.SelectToken("required_action.submit_tool_outputs.tool_calls[0].id");
                // Only the first tool call of a requires_action status is forwarded; ParseFunction
                // reads the same index.
                if (status == "requires_action" && call_id != function_called) {
                    ParseFunction(run);
                    function_called = call_id;
                }

                // Completion still falls through to the half-second wait below before the loop
                // exits.
                if (status == "completed") {
                completed = true;
                }
                else if (status == "failed" || status == "cancelled" || status == "expired" || status == "incomplete") {
                    // Yielding null last makes WaitForResponse see null as the final value and end
                    // without a reply.
                    OnStopThinking?.Invoke();
                    yield return null;
                    yield break;
                }

                // Waits between polls so a run that takes several seconds needs only a few
                // requests, e.g. about twelve for six seconds.
                yield return new WaitForSeconds(0.5f);
            }

            var thread_end = FetchThreadEnd(current_thread_id);

            yield return new WaitUntil(() => thread_end.IsCompleted);

            // This string is the last value yielded, and WaitForResponse treats it as the reply.
            yield return thread_end.Result;

        }

        /// <summary>
        /// Reads the name, arguments and id of the first tool call and raises on_function_called,
        /// which Awake links to CallFunction; it returns true in every case.
        /// </summary>
        public bool ParseFunction(Task<JObject> run) {
            string function = (string)run.Result.SelectToken("required_action.submit_tool_outputs.tool_calls[0].function.name");
            string arg = (string)run.Result.SelectToken("required_action.submit_tool_outputs.tool_calls[0].function.arguments");
            string call_id = (string)run.Result.SelectToken("required_action.submit_tool_outputs.tool_calls[0].id");
            on_function_called?.Invoke(function, arg, call_id, current_thread_id, current_run_id);
            return true;
        }

        /// <summary>
        /// The choice is used only by the next CreateRunOnThread call, after which
        /// GetAssistantResponse resets it to "auto".
        /// </summary>
        public void UseFunction(string function) {
            ToolChoice choice = new ToolChoice {
                Type = "function",
                Function = new Dictionary<string, string> { { "name", function } }
            };
            tool_choice = choice;
        }

        public void Speak(AudioClip audio_clip) {
            // Registering as current agent is what lets other agents' WaitForResponse loops wait
            // on this one's speaking flag.
            agent_manager.SetCurrentAgent(this);
            speaking = true;
            audio_source.clip = audio_clip;
            OnStopThinking?.Invoke();
            OnStartSpeaking?.Invoke();
            audio_source.Play();
            // The same clip goes to the Recorder with transmission on, so it is sent over voice as
            // well as played locally.
            GetRecorder().SourceType = Recorder.InputSourceType.AudioClip;
            GetRecorder().AudioClip = audio_clip;
            GetRecorder().TransmitEnabled = true;
            StartCoroutine(WaitForResponseEnd());
        }
        /// <summary>
        /// Lets other code start the end-of-speech watcher again, for example after playback is
        /// resumed.
        /// </summary>
        public void WaitForResponseEndWrapper()
        {
            StartCoroutine(WaitForResponseEnd());
        }

        private IEnumerator WaitForResponseEnd() {
            // isPlaying is also false while the clip is paused, so a pause ends this wait; when
            // the manager is paused nothing below runs and the watcher has to be started again.
            yield return new WaitUntil(() => !audio_source.isPlaying);
            if (!agent_manager.paused) {
                // The player's input is cleared in continuous mode, when no responders are queued,
                // or when a hand is raised.
                if (agent_manager.response_type==AgentManager.ResponseType.continuous || agent_manager.responder_queue.Count == 0 || agent_manager.hand_raised) {
                    agent_interface.ClearInput();
                }
                
                OnStopSpeaking?.Invoke();
                on_response_end?.Invoke();
                busy = false;
                speaking = false;
            }
            
            
        }

        /// <summary>
        /// Called through on_function_called with the tool call's id and the current thread and run
        /// ids; each ToolNameEvent's tool_name is compared with the function name.
        /// </summary>
        public void CallFunction(string function, string arg, string call_id, string thread_id, string run_id) {
            Debug.Log("Calling function: [" + function + "] with args: [" + arg + "]");
            foreach (ToolNameEvent evt in ToolEvents) {
                if (evt.tool_name == function) {
                }
            }

            JObject tool_call_output = new JObject {
                ["tool_call_id"] = call_id,
                ["output"] = "end"
            };

            JObject request_body = new JObject {
                ["tool_call_outputs"] = new JArray { tool_call_output }
            };
        }

        /// <summary>
        /// The configured numbers start at 1 and the argument starts at 0: an event set to 3 fires
        /// when response_number is 2.
        /// </summary>
        public void InvokeOnResponse(int response_number) {
            foreach (ResponseNumberEvent evt in ResponseEvents) {
                if ((evt.response_number - 1) == response_number) {
                    evt.numberUnityEvent.Invoke();
                }
            }
        }

        public void SetVoice(string voice) {
            agent_voice = voice;
        }

        private void PrependAssistantInstructions(string text) {
        }

        /// <summary>
        /// Every setting is overwritten, so an omitted argument resets it to null or false.
        /// </summary>
        public void SetAgent(string agent_id = null, string name = null, string prompt = null, string voice = null, string model = null, string asst_id = null, bool asst = false, string speech = null) {
            assistant_id = asst_id;
            speech_source = speech;
            agent_prompt = prompt;
            agent_voice = voice;
            agent_model = model;
            agent_name = name;
            assistant = asst;
            id = agent_id;

            // A non-assistant agent gets the system prompt appended with no separator: prompt "A"
            // and system prompt "B" give "AB", and a null prompt gives "B".
            if (!string.IsNullOrEmpty(system_prompt)) {
                if (assistant) {
                    PrependAssistantInstructions(system_prompt);
                } else {
                    agent_prompt += system_prompt;
                }
            }
            Debug.Log("[AGENT] Agent " + agent_name + " set with ID: " + agent_id);
        }

        #endregion Sub Routines
        public void Reset() {
            // Clears queued responses and stops the thinking animation but leaves any playing
            // audio alone.
            OnStopThinking?.Invoke();
            response_queue.Clear();
        }

        private void Awake() {
            // Uses agent_prompt as it stands when Awake runs; changes made later by SetAgent do
            // not update this entry.
            if (!assistant) {
                JObject context = new JObject {
                    ["role"] = "system",
                    ["content"] = agent_prompt
                };
                messages.Enqueue(context);
            }
            // The listeners read the animator field when they fire, so they use the animator
            // assigned a few lines below.
            OnStartThinking.AddListener(() => {
                animator.SetTrigger("StartThinkingAction");
            });
            OnStopThinking.AddListener(() => {
                animator.SetTrigger("StopThinkingAction");
            });
            agent_interface = FindAnyObjectByType<AIPlayer.AgentInterface>();
            audio_source = GetComponentInChildren<AudioSource>();
            agent_manager = FindAnyObjectByType<AgentManager>();
            eleven_labs = FindAnyObjectByType<ElevenLabs>();
            animator = GetComponentInChildren<Animator>();
            // Links tool calls raised by ParseFunction to CallFunction.
            on_function_called += CallFunction;
        }

        /// <summary>
        /// Repeats the lookups done in Awake and also passes the manager's experience id to the
        /// REST utility, so an AgentManager must exist in the scene.
        /// </summary>
        public void SetAgentReferences() {
            agent_interface = FindAnyObjectByType<AIPlayer.AgentInterface>();
            audio_source = GetComponentInChildren<AudioSource>();
            agent_manager = FindAnyObjectByType<AgentManager>();
            eleven_labs = FindAnyObjectByType<ElevenLabs>();
            animator = GetComponentInChildren<Animator>();
            utility.SetExperienceID(agent_manager.GetExperienceID());
        }

        public void SetBusy(bool value) {
            busy = value;
        }
    }

    /// <summary>
    /// Pairs a 1-based response number with the UnityEvent that InvokeOnResponse fires for it.
    /// </summary>
    [System.Serializable]
    public class ResponseNumberEvent {
        [SerializeField, Label("Response to invoke event on")]
        public int response_number;
        public UnityEvent numberUnityEvent;
    }

    /// <summary>
    /// Pairs a tool name with a UnityEvent; CallFunction compares tool_name with the name of each
    /// called function.
    /// </summary>
    [System.Serializable]
    public class ToolNameEvent {
        [SerializeField, Label("Tool name to invoke event on")]
        public string tool_name;
        public UnityEvent nameUnityEvent;
    }
}
