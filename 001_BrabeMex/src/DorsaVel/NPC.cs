/*
 * Drives one conversational character. GetResponse sends the user's text to OpenAI and yields the
 * reply, TextToSpeech turns that reply into an AudioClip, and Speak plays it locally and, on the
 * Photon master client, through the voice Recorder. With no assistant selected, the reply comes
 * from a chat completion over a short rolling message history. Otherwise the input goes into a
 * persistent assistant thread, a run is started and polled until it finishes, and tool calls found
 * along the way are raised through on_function_called. Each reply is appended to a colored
 * rich-text transcript and counted, and the end of clip playback raises OnStopSpeaking and
 * OnResponseEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
using TelegramSystem;
using Recognissimo;
using Recognissimo.Components;
using Photon.Pun;
using Photon.Voice.PUN;
using Newtonsoft.Json;
using Photon.Voice.Unity;
using OpenAI;
using NaughtyAttributes;

namespace DorsaVel
{
    [RequireComponent(typeof(PhotonView), typeof(PhotonVoiceView))]
    public class NPC : MonoBehaviourPun
    {
        /// <summary>
        /// The InspectorName labels show the same model strings that GetModel sends in the request.
        /// </summary>
        public enum OAI_Model
        {
            [InspectorName("gpt-3.5-turbo")]
            GPT35T,
            [InspectorName("gpt-4-turbo")]
            GPT4T,
            [InspectorName("gpt-4o")]
            GPT4O
        }

        public enum OAI_Voice
        {
            Alloy,
            Echo,
            Fable,
            Onyx,
            Nova,
            Shimmer
        }
        /// <summary>
        /// None selects the chat-completion branch of GetResponse, and every other value selects
        /// the assistant-thread branch.
        /// </summary>
        public enum OAI_Assistant
        {
            Negotiator,
            RalderoPatient,
            DrariviaSalesRep,
            HarperLee,
            LabsAssistant,
            None
        }

        // Usage
        //
        // The NPC is an object that simulates behaviour using OpenAI's GPT models. The NPC contains its prompt for
        // basic completions or an assistant for assistant-based completions. Prompts for basic completions are stored
        // as a Queue<ChatMessage>, while assistant completions use a thread. To get a response, call NPC.GetResponse() as a
        // coroutine. From there, the NPC will take input, send a web request to OpenAI and wait until a response is
        // sent back. The Speak method is responsible for taking a clip (created from TextToSpeech) and playing it.

        #region Properties
        [FormerlySerializedAs("name")] [SerializeField] private string npcName;
        public string GetNPCName { get { return npcName; } }
        [SerializeField] private Transform root;
        public Transform GetRoot { get { return root; } }
        /// <summary>
        /// Filled in Init from the animator's children and toggled on or off as a whole by
        /// EnableNPC and DisableNPC.
        /// </summary>
        private Renderer[] _renderers;

        [SerializeField, Foldout("Completion")] private OAI_Model model;
        [SerializeField, Foldout("Completion"), TextArea(5,5)]
        private string prompt;
        [SerializeField, Foldout("Assistant")]
        private OAI_Assistant assistant;
        [SerializeField, Foldout("Assistant")]
        private OAI_Voice voice;

        [SerializeField, Foldout("Avatar")] public AudioSource audio;
        [SerializeField, Foldout("Avatar")] public Animator animator;
        [HideInInspector] public string conversation_transcript;
        [HideInInspector] public string debug_transcript;
        [HideInInspector] public UnityEvent OnResponseEnd;

        /// <summary>
        /// One client serves every completion, thread, run, message and speech request this
        /// component makes.
        /// </summary>
        private OpenAIApi openai = new OpenAIApi();
        /// <summary>
        /// Chat history for the completion branch only, holding system, user and assistant messages
        /// in arrival order.
        /// </summary>
        private Queue<ChatMessage> messages = new Queue<ChatMessage>();

        private Recorder recorder;

        /// <summary>
        /// Empty until the first assistant call creates a thread, then reused, so the whole
        /// conversation stays in one thread.
        /// </summary>
        private string current_thread_id;

        /// <summary>
        /// Declared as object so it can hold either the string "auto" or a ToolChoice built by
        /// UseFunction, and GetResponse puts it back to "auto" once a run is created.
        /// </summary>
        private object tool_choice = "auto";
        private float conversation_cost = 0f;
        private int completion_tokens = 0;
        private int response_count = 0;
        private int prompt_tokens = 0;
        /// <summary>
        /// Sent as the per-run completion and prompt token caps, and changed through
        /// SetTokenLimits.
        /// </summary>
        private int max_output = 10000;
        private int max_input = 10000;
        /// <summary>
        /// Per-token prices used to add to conversation_cost after each assistant run.
        /// </summary>
        private float input_token_cost = 0.00001f;
        private float output_token_cost = 0.00003f;

        /// <summary>
        /// Sent with every run until ResetInstructions sets it back to null.
        /// </summary>
        private string additional_instructions;

        private string function_to_call;

        #endregion

        #region Events

        #region FunctionCalls

        /// <summary>
        /// Carries the thread and run ids along with the call id so a handler can submit tool
        /// outputs for that exact run.
        /// </summary>
        public delegate void function_call_delegate(string function, string arg, string call_id, string thread_id, string run_id);

        public event function_call_delegate on_function_called;

        /// <summary>
        /// Raised with the running reply count, 1 for the first reply, 2 for the second and so on.
        /// </summary>
        public delegate void response_number_delegate(int response_number);

        public event response_number_delegate on_response_number;

        #endregion

        /// <summary>
        /// Raised after every transcript append, from either speaker.
        /// </summary>
        public event Action OnUpdateTranscript;

        /// <summary>
        /// Init adds two runtime listeners to OnStartSpeaking: one that starts WaitForResponseEnd
        /// and one that sets the speaking animator bool.
        /// </summary>
        [FoldoutAttribute("Avatar")] public UnityEvent OnStartSpeaking;
        [FoldoutAttribute("Avatar")] public UnityEvent OnStopSpeaking;
        [FoldoutAttribute("Avatar")] public UnityEvent OnStartThinking;
        [FoldoutAttribute("Avatar")] public UnityEvent OnStopThinking;

        /// <summary>
        /// These four handlers only set animator bools, and SetAnimatorBool turns them into no-ops
        /// when no animator is assigned.
        /// </summary>
        public void StartSpeaking()
        {
            SetAnimatorBool("_Speaking", true);
        }

        public void StopSpeaking()
        {
            SetAnimatorBool("_Speaking", false);
        }
        
        public void StartThinking()
        {
            SetAnimatorBool("_Thinking", true);
        }

        public void StopThinking()
        {
            SetAnimatorBool("_Thinking", false);
        }
        #endregion

        /// <summary>
        /// Running Init in Awake wires the event listeners before any Start method subscribes to
        /// the same events.
        /// </summary>
        private void Awake()
        {
            Debug.Log("NPC Awake");
            Init();
        }

        private NPCInterface _interface;

        private NPCListener _listener;
        
        [SerializeField]
        private DetectionRadius _detectionRadius;

        /// <summary>
        /// Reads animator.GetComponentsInChildren, so the animator must be assigned in the
        /// inspector before Awake runs.
        /// </summary>
        public void Init()
        {
            Debug.Log("Init NPC");

            recorder = gameObject.GetComponent<Recorder>();

            OnStartSpeaking.AddListener(() =>
            {
                StartCoroutine(WaitForResponseEnd());
            });
            OnStartSpeaking.AddListener(StartSpeaking);
            OnStopSpeaking.AddListener(StopSpeaking);
            OnStartThinking.AddListener(StartThinking);
            OnStopThinking.AddListener(StopThinking);

            _listener = GetComponent<NPCListener>();
            _interface = GetComponent<NPCInterface>();
            
            _renderers = animator.GetComponentsInChildren<Renderer>();
            
        }

        /// <summary>
        /// Shows the character again and restarts detection and speech recognition, reversing
        /// DisableNPC.
        /// </summary>
        [Button()]
        public void EnableNPC()
        {
            _interface.enabled = true;
            _interface.interfaceParent.SetActive(true);
            _detectionRadius.EnableDetection();
            _listener.GetRecognizer.StartProcessing();

            foreach (var VARIABLE in _renderers)
            {
                VARIABLE.gameObject.SetActive(true);
            }
        }

        [Button()]
        public void DisableNPC()
        {
            _interface.enabled = false;
            _interface.interfaceParent.SetActive(false);
            _detectionRadius.DisableDetection();
            _listener.GetRecognizer.StopProcessing();

            foreach (var VARIABLE in _renderers)
            {
                VARIABLE.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Run as a coroutine. The reply is yielded as the last value, so a caller stepping the
        /// enumerator reads it from Current, while a failed assistant run yields null instead.
        /// OnStartThinking is raised at the start, and OnStopThinking is raised here only on a
        /// failed run, otherwise through Speak.
        /// </summary>
        public IEnumerator GetResponse(string input, string username = "USER")
        {
            OnStartThinking?.Invoke();

            if (assistant == OAI_Assistant.None)
            {
                AddToTranscript(input, true, username);
                // The current prompt is enqueued as a system message on every call, so a prompt
                // changed through SetSystemPrompt takes effect on the next request.
                messages.Enqueue(
                    new ChatMessage()
                    {
                        Role = "system",
                        Content = prompt
                    }
                );

                messages.Enqueue(
                    new ChatMessage()
                    {
                        Role = "user",
                        Content = input
                    }
                );

                // Worked queue sizes: the first call sends 2 messages and leaves 3 after the
                // reply, the second sends 5 and leaves 6, and the third sends 8, trims to 5 and
                // leaves 6.
                var request = new CreateCompletionRequest()
                {
                    MaxTokens = 200,
                    Model = GetModel(),
                    Messages = messages.ToList()
                };
                // Once the queue holds more than five messages, the oldest are dropped after the
                // request has been built. The current request still includes them, and the queue is
                // trimmed back to five on every call before the reply is added.
                while (messages.Count > 5)
                {
                    messages.Dequeue();
                }

                // The task starts at once, and the WaitUntil below checks IsCompleted once per
                // frame.
                var result = openai.CreateCompletion(request);
                // In this branch the count and its event fire as soon as the request is sent,
                // before the reply arrives.
                response_count += 1;
                on_response_number?.Invoke(response_count);

                yield return new WaitUntil(() => result.IsCompleted == true);
                // Only the first choice is used, and MaxTokens 200 caps its length.
                var chat = result.Result.Choices[0].Message;
                string response = chat.Content;

                // Passing false makes AddToTranscript label this line with npcName, so the "USER"
                // argument has no effect here.
                AddToTranscript(response, false, "USER");

                messages.Enqueue(
                    new ChatMessage()
                    {
                        Role = "assistant",
                        Content = response
                    }
                );

                
                yield return response;
            }
            else
            {
                AddToTranscript(input, true, username);
                // A thread is created only when no id is stored yet, so later calls add their
                // messages to the same thread.
                if (current_thread_id == null || current_thread_id == "")
                {
                    var thread_task = openai.CreateThread();
                    yield return new WaitUntil(() => thread_task.IsCompleted == true);
                    current_thread_id = thread_task.Result.Id;
                }

                var request = new CreateMessageRequest()
                {
                    Role = "user",
                    Content = input
                };

                Task<CreateMessageResponse> message_creation_task = openai.CreateMessage(request, current_thread_id);
                yield return new WaitUntil(() => message_creation_task.IsCompleted == true);

                // An empty assistant id can only come from None, which never reaches this branch.
                var run_request = new CreateRunRequest()
                {
                    AssistantId = GetAssistant(),
                    AdditionalInstructions = additional_instructions,
                    MaxCompletionTokens = max_output,
                    MaxPromptTokens = max_input,
                    ToolChoice = tool_choice,
                };
                var run_task = openai.CreateRun(run_request, current_thread_id);
                yield return new WaitUntil(() => run_task.IsCompleted == true);
                string run_id = run_task.Result.Id;

                // Resetting here means a function forced through UseFunction applies to this one
                // run only.
                tool_choice = "auto";

                bool completed = false;
                var forwarded_calls = new HashSet<string>();
                while (!completed)
                {
                    var run_retrieval_task = openai.CreateRunRetrieval(current_thread_id, run_id);
                    yield return new WaitUntil(() => run_retrieval_task.IsCompleted == true);

                    var run_retrieval_response = run_retrieval_task.Result;
                    // Usage figures are replaced on each poll rather than added, so the cost step
                    // uses the last usage this run reported.
                    if (run_retrieval_response.Usage != null)
                    {
                        prompt_tokens = int.Parse(run_retrieval_response.Usage["prompt_tokens"]);
                        completion_tokens = int.Parse(run_retrieval_response.Usage["completion_tokens"]);
                    }

                    // Each tool call in a requires_action is forwarded once, by its call id, so
                    // later calls in the same run are reported as well.
                    if (run_retrieval_response.Status == "requires_action")
                    {
                        foreach (var tool_call in run_retrieval_response.RequiredAction.SubmitToolOutputs.ToolCalls)
                        {
                            if (!forwarded_calls.Add(tool_call.Id))
                            {
                                continue;
                            }
                            on_function_called?.Invoke(tool_call.Function.Name, tool_call.Function.Arguments, tool_call.Id, current_thread_id, run_id);
                        }
                    }
                    else if (run_retrieval_response.Status == "completed")
                    {
                        completed = true;
                    }
                    else if (run_retrieval_response.Status == "failed" || run_retrieval_response.Status == "cancelled" || run_retrieval_response.Status == "expired" || run_retrieval_response.Status == "incomplete")
                    {
                        // Failed, cancelled, expired and incomplete runs all end here with the
                        // thinking state cleared and null as the last yielded value.
                        OnStopThinking?.Invoke();
                        yield return null;
                        yield break;
                    }

                    // Polls about once a second with no limit. A run that fails, expires, is
                    // cancelled or ends incomplete ends the coroutine without a reply.
                    yield return new WaitForSeconds(1f);
                }

                var message_list_task = openai.CreateMessagesList(current_thread_id);
                yield return new WaitUntil(() => message_list_task.IsCompleted == true);
                // Reads the text of the first content part of the first message in the listing as
                // the reply.
                var response = message_list_task.Result.Data[0].Content[0].Text.Value.ToString();

                response_count += 1;
                on_response_number?.Invoke(response_count);

                // Example: 1000 prompt tokens and 200 completion tokens add 1000 × 0.00001 + 200 ×
                // 0.00003 = 0.016 to the total. Only this branch adds to the cost.
                conversation_cost += prompt_tokens * input_token_cost + completion_tokens * output_token_cost;

                AddToTranscript(response, false, "USER");

                yield return response;
            }
        }

        /// <summary>
        /// Returns without effect when no animator is assigned, so callers need no null check of
        /// their own.
        /// </summary>
        void SetAnimatorBool(string name, bool status)
        {
            if (!animator)
            {
                return;
            }

            animator.SetBool(name, status);
        }

        public void AddInstructions(string new_instructions)
        {
            additional_instructions = new_instructions;
        }

        public void ResetInstructions()
        {
            additional_instructions = null;
        }

        /// <summary>
        /// The first argument sets the output cap and the second sets the input cap, matching the
        /// order used in the run request.
        /// </summary>
        public void SetTokenLimits(int max, int min)
        {
            max_input = min;
            max_output = max;
        }

        public void SetSystemPrompt(string new_prompt)
        {
            prompt = new_prompt;
        }

        /// <summary>
        /// Builds a tool choice that names one function, so the next run is pushed to call it.
        /// GetResponse switches back to "auto" after that run is created.
        /// </summary>
        public void UseFunction(string function)
        {
            var new_tool_choice = new ToolChoice()
            {
                Type = "function",
                Function = new Dictionary<string, string>()
                {
                    { "name", function }
                }
            };
            tool_choice = new_tool_choice;
        }

         /// <summary>
         /// Appends one colored line and raises OnUpdateTranscript. User lines carry the given
         /// username, and every other line carries npcName.
         /// </summary>
         public void AddToTranscript(string text, bool user = false, string username = "USER")
         {
             string StringToUniqueColor(string input)
             {
                 // Example: a hash of 0x12AB34CD keeps bits 16 to 23 as red 0xAB, bits 8 to 15 as
                 // green 0x34 and bits 0 to 7 as blue 0xCD, giving "AB34CD". The same name always
                 // maps to the same color within a run.
                 int hash = input.GetHashCode();
                 float r = ((hash & 0xFF0000) >> 16) / 255.0f;
                 float g = ((hash & 0x00FF00) >> 8) / 255.0f;
                 float b = (hash & 0x0000FF) / 255.0f;
                 
                 // Convert float values to Color32
                 Color32 color = new Color(r, g, b);
                 
                 return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
             }
             
            if (user == true)
            {
                // The color and closing tags are rich text that the TMP transcript renders as a
                // colored speaker name.
                conversation_transcript += "\n<color=#" + StringToUniqueColor(username) + ">" + username + "</color>: " + text + " \n";
            }
            else
            {
                conversation_transcript += "\n<color=#" + StringToUniqueColor(npcName) + ">" + npcName + "</color>: " + text + " \n";
            }
            
	        OnUpdateTranscript?.Invoke();
         }

        /// <summary>
        /// Builds a tts-1 request in mp3 format with the voice mapped by GetVoice and returns the
        /// clip the client produces.
        /// </summary>
        public async Task<AudioClip> TextToSpeech(string text)
        {
            var request = new CreateSpeechRequest()
            {
                Model = "tts-1",
                Voice = GetVoice(),
                Input = text,
                ResponseFormat = "mp3",
            };

            return await openai.CreateSpeech(request);
        }

        /// <summary>
        /// Raises OnStopThinking before OnStartSpeaking, so the thinking bool and status clear
        /// before the speaking listeners run, including the one that starts WaitForResponseEnd.
        /// </summary>
        public void Speak(AudioClip audio_clip, bool networked = false)
        {
            OnStopThinking?.Invoke();
            Debug.LogError("Stop thinking start speaking;");
            
            OnStartSpeaking?.Invoke();
            
            this.audio.clip = audio_clip;
            this.audio.Play();
            
            // Only the master client switches the Photon Voice Recorder to the clip as its source
            // and transmits it, so other clients hear the NPC over voice and not from their own
            // playback.
            if (networked && PhotonNetwork.IsMasterClient)
            {
                recorder.SourceType = Recorder.InputSourceType.AudioClip;
                recorder.AudioClip = audio_clip;
                recorder.TransmitEnabled = true;
            }
        }

        /// <summary>
        /// A pause also makes isPlaying false, which ends the wait in WaitForResponseEnd and raises
        /// the end-of-speech events.
        /// </summary>
        public void PauseSpeech()
        {
            audio.Pause();
        }

        public void ResumeSpeech()
        {
            audio.Play();
        }

        IEnumerator LerpTalkingAnimation(float start_value, float end_value)
        {
            float duration = .2f;
            var val = animator.GetLayerWeight(2);
            float time_elapsed = 0f;

            while (time_elapsed < duration)
            {
                val = Mathf.Lerp(start_value, end_value, time_elapsed / duration);
                time_elapsed += Time.deltaTime;
                animator.SetLayerWeight(1, val);
                yield return null;
            }

            animator.SetLayerWeight(2, end_value);
        }

        /// <summary>
        /// Waits first for playback to start and then for it to stop, so a wait that begins just
        /// before Play is called does not end at once.
        /// </summary>
        IEnumerator WaitForResponseEnd()
        {
            yield return new WaitUntil(() => audio.isPlaying == true);
            yield return new WaitUntil(() => audio.isPlaying == false);

            OnStopSpeaking?.Invoke();
            // NPCEvents attaches the handlers for matched function calls here, so they run after
            // the spoken reply finishes.
            OnResponseEnd?.Invoke();
        }

        public float GetCost()
        {
            return conversation_cost;
        }

        /// <summary>
        /// Any value outside the three cases falls back to gpt-3.5-turbo.
        /// </summary>
        private string GetModel()
        {
            switch (model)
            {
                case OAI_Model.GPT35T:
                    return "gpt-3.5-turbo";
                case OAI_Model.GPT4T:
                    return "gpt-4-turbo";
                case OAI_Model.GPT4O:
                    return "gpt-4o";
                default:
                    return "gpt-3.5-turbo";
            }
        }

        /// <summary>
        /// Maps the selected assistant to the id string sent in CreateRunRequest. None and any
        /// unknown value give an empty string.
        /// </summary>
        private string GetAssistant()
        {
            switch (assistant)
            {
                case OAI_Assistant.Negotiator:
                    return "asst_NEGOTIATOR_PLACEHOLDER";
                case OAI_Assistant.RalderoPatient:
                    return "asst_PATIENT_PLACEHOLDER";
                case OAI_Assistant.DrariviaSalesRep:
                    return "asst_SALESREP_PLACEHOLDER";
                case OAI_Assistant.HarperLee:
                    return "asst_AUTHOR_PLACEHOLDER";
                case OAI_Assistant.LabsAssistant:
                    return "asst_LABS_PLACEHOLDER";
                case OAI_Assistant.None:
                    return "";
                default:
                    return "";
            }
        }

        public void SetVoice(OAI_Voice selection)
        {
            voice = selection;
        }

        /// <summary>
        /// Lowercase names are the voice ids sent in the speech request, and any unknown value
        /// falls back to echo.
        /// </summary>
        private string GetVoice()
        {
            switch (voice)
            {
                case OAI_Voice.Alloy:
                    return "alloy";
                case OAI_Voice.Echo:
                    return "echo";
                case OAI_Voice.Fable:
                    return "fable";
                case OAI_Voice.Onyx:
                    return "onyx";
                case OAI_Voice.Nova:
                    return "nova";
                case OAI_Voice.Shimmer:
                    return "shimmer";
                default:
                    return "echo";
            }
        }
    }
}
