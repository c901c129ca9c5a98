/*
 * Drives one conversational agent on a Unity GameObject: it builds model requests from
 * conversation messages, instructions and tool definitions, interprets the replies, runs the
 * matching tools, and turns text into played speech. Start-up runs through Awake,
 * InitializeAgentRoutine, InitializeAgent and Initialize, which load an optional persona and
 * avatar and then rebuild the tool list. After that, GetResponse calls FetchResponse and either
 * returns text or runs a registered AgentTool. SpeakText and PlayResponse handle speech and raise
 * the speaking and thinking events. The notInterrupted flag is shared by Interrupt, GetResponse,
 * playback and WaitForResponseEndCoroutine, so an interrupt stops every stage that checks it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using NaughtyAttributes;



namespace BRATAREL
{
    // Configure execution order to ensure Agent initializes before AgentBehaviorsManager
    [DefaultExecutionOrder(-50)]
    public class Agent : MonoBehaviour
    {
        /// <summary>
        /// Base endpoint for model requests; FetchResponse posts every payload to this base plus
        /// "/responses".
        /// </summary>
        const string BASE_URL = "https://web.example/api/v1/openai-proxy";
        /// <summary>
        /// Checked by Initialize before loading a persona, and by GetPersonaId, which returns an
        /// empty string when this is off.
        /// </summary>
        [UnityEngine.SerializeField]
        [Tooltip("Whether to load agent properties from a persona via Nexus API")]
        private bool usePersona = true;
        [DisableIf("true")]
        public int agentInstanceID;
        [Tooltip("The unique ID of the persona. Leave blank if creating a new persona via the editor.")]
        [UnityEngine.SerializeField]
        [ShowIf("usePersona")]
        public string personaId;
        [DisableIf("usePersona")]
        public string Name;
        [DisableIf("usePersona")]
        public string instructions;
        public string voice;
        [NonSerialized]
        public string workingName;
        [NonSerialized]
        public string workingInstructions;
        [NonSerialized]
        public bool isEditing = false;
        [ResizableTextArea]
        public string voiceInstructions;
        /// <summary>
        /// Kept in step with OnStartSpeaking and OnStopSpeaking by the listeners added in Awake;
        /// playback and Interrupt read it to avoid raising either event twice.
        /// </summary>
        private bool _speaking = false;
        /// <summary>
        /// Only components on this transform itself are registered as tools, not those on its
        /// children; when null, RegisterAttachedTools sets it to the agent's own transform.
        /// </summary>
        [UnityEngine.SerializeField]
        [Tooltip("The root transform of the tools. If left null, the agent's transform will be used.")]
        private Transform toolsRoot;
        public Transform avatarRoot;
        public AudioSource audio_source;
        /// <summary>
        /// Id of the last text reply, taken from the response "id". FetchResponse sends it as
        /// previous_response_id on plain requests so the service can continue from that reply, but
        /// not on requests that carry a tool call result.
        /// </summary>
        string previous_response_id;
        /// <summary>
        /// The clip that is playing or was last played. Whenever it is replaced or released,
        /// OnBeforeAudioClipDestroy is raised first and then the clip is destroyed.
        /// </summary>
        AudioClip currentAudioClip;

        [UnityEngine.SerializeField]
        string model = "gpt-4o";
        /// <summary>
        /// Tool definitions sent as the "tools" field of each non-custom request. InitializeAgent
        /// rebuilds it, and RegisterTool and AddTool append to it.
        /// </summary>
        JArray tools = new JArray();

        /// <summary>
        /// Local message list. AddMessage appends to it, and every text reply in GetResponse clears
        /// it, keeping only that reply when overrideAddToMessageHistory is true.
        /// </summary>
        List<ConversationMessage> messages = new List<ConversationMessage>();
        /// <summary>
        /// Read only in InitializeAgent: when it holds any ids, a file_search tool listing them is
        /// added to the tool list.
        /// </summary>
        List<string> vector_store_ids = new List<string>();
        /// <summary>
        /// Tool name to component lookup that FindToolByName uses to run function calls; the key is
        /// the "name" field of the tool's own definition.
        /// </summary>
        Dictionary<string, AgentTool> registered_tools = new Dictionary<string, AgentTool>();

        // Expose number of registered tools in the Inspector
        public int registeredToolsCount = 0;

        // Expose registered tool names to display in the Inspector
        public string[] registeredToolNames = new string[0];

        public Action OnResponseStarted;
        /// <summary>
        /// Raised by WaitForResponseEndCoroutine once playback has ended or been interrupted.
        /// </summary>
        public Action OnResponseEnd;
        private Animator _animator;
        /// <summary>
        /// Conversation that requests read their messages and context from. Most methods use this
        /// field directly, so it must be set, usually through SetConversation or the
        /// CurrentConversation getter, before they run.
        /// </summary>
        private AIConversationManager currentConversation;
        /// <summary>
        /// Fallback conversation used whenever SetConversation receives null, and the source of the
        /// influence radius.
        /// </summary>
        public AIConversationManager soloConversation;
        [UnityEngine.SerializeField]
        public AgentBehaviorsManager behaviorsManager;

        [UnityEngine.SerializeField]
        private AIConversationInterface agentInterface;
        [UnityEngine.SerializeField]
        public bool initializeOnAwake = true;
        [UnityEngine.SerializeField]
        public bool useAvatarPreset = true;

        [UnityEngine.SerializeField]
        public AvatarVariantNames avatarPresetId = AvatarVariantNames.Amina;

        public System.Action onInitialized;

        /// <summary>
        /// Raised just before currentAudioClip is destroyed, so listeners can drop references to
        /// the clip first.
        /// </summary>
        public event Action OnBeforeAudioClipDestroy;

        /// <summary>
        /// Stored so OnDestroy can remove exactly the listeners that InitializeAgent added to the
        /// thinking events.
        /// </summary>
        private UnityAction startThinkingHandler;
        private UnityAction stopThinkingHandler;

        /// <summary>
        /// Speaking, thinking and completion events raised by playback, SpeakTextCoroutine and
        /// Interrupt; OnDestroy removes all of their listeners.
        /// </summary>
        public UnityEvent OnStartSpeaking = new UnityEvent();
        public UnityEvent OnStopSpeaking = new UnityEvent();
        public UnityEvent OnStartListening = new UnityEvent();
        public UnityEvent OnStopListening = new UnityEvent();
        public UnityEvent OnStartThinking = new UnityEvent();
        public UnityEvent OnStopThinking = new UnityEvent();
        public UnityEvent OnSuccessfulCompletion = new UnityEvent();
        public UnityEvent<AIConversationManager> OnJoinedConversation = new UnityEvent<AIConversationManager>();
        public UnityEvent<AIConversationManager> OnLeftConversation = new UnityEvent<AIConversationManager>();

        public UnityEvent<string> onAction = new UnityEvent<string>();


        /// <summary>
        /// Reads the radius from the solo conversation, returning 0 when there is none.
        /// </summary>
        public float influenceRadius
        {
            get
            {
                if (!soloConversation)
                {
                    return 0f;
                }
                return soloConversation.InfluenceRadius;
            }
        }

        /// <summary>
        /// Does nothing when there is no solo conversation, so the radius cannot be set before one
        /// is assigned.
        /// </summary>
        public void SetInfluenceRadius(float newRadius)
        {
            if (soloConversation != null)
            {
                soloConversation.InfluenceRadius = newRadius;
            }
        }

        public bool IsSpeaking => _speaking;
        
        /// <summary>
        /// Looks up the Animator once, searching avatarRoot's children including inactive ones, and
        /// caches it; avatarRoot must be assigned before the first read unless SetAnimator has
        /// already supplied one.
        /// </summary>
        public Animator GetAnimator
        {
            get
            {
                if (_animator == null)
                {
                    _animator = avatarRoot.GetComponentInChildren<Animator>(true);
                }

                return _animator;
            }
        }

        public AudioSource GetAudioSource => audio_source;

        /// <summary>
        /// Tools kept in a list without duplicates. Only the add, remove and get members below
        /// touch it here.
        /// </summary>
        List<AgentTool> MustUseTools = new List<AgentTool>();

        /// <summary>
        /// Set true by Initialize only after onInitialized has run; InitializeAgentRoutine waits on
        /// it.
        /// </summary>
        public bool IsInitialized { get; internal set; }

        /// <summary>
        /// Reading this while currentConversation is null stores soloConversation into the field,
        /// so the getter can change the state that other methods read.
        /// </summary>
        public AIConversationManager CurrentConversation => currentConversation ??= soloConversation;
        public List<AgentTool> GetMustUseTools => MustUseTools;
        /// <summary>
        /// Adding a tool that is already present does nothing, and removing one that is absent does
        /// nothing.
        /// </summary>
        public void AddMustUseTool(AgentTool tool)
        {
            if (MustUseTools.Contains(tool))
                return;

            MustUseTools.Add(tool);
        }
        public void RemoveMustUseTool(AgentTool tool)
        {
            if (!MustUseTools.Contains(tool))
                return;
            MustUseTools.Remove(tool);
        }
        /// <summary>
        /// Switches conversations in this order: leave event, interface visibility, participant
        /// update, join event. Example: going from the solo conversation to a group G raises no
        /// leave event (the solo one never does), hides the interface, and raises
        /// OnJoinedConversation(G).
        /// </summary>
        public void SetConversation(AIConversationManager conversation)
        {
            if (conversation == currentConversation)
                return;

            // Leave current conversation
            if (currentConversation != soloConversation && currentConversation != null)
                OnLeftConversation?.Invoke(currentConversation);

            // Join new conversation
            if (conversation == null)
            {
                // A null argument falls back to the solo conversation and shows the agent's own
                // interface. If currentConversation is also null, the early return above already
                // fired, so no fallback happens.
                conversation = soloConversation;
                SetInterfaceActive(true);
            }
            else if (conversation == soloConversation)
            {
                SetInterfaceActive(true);
            }
            else
            {
                SetInterfaceActive(false);
            }

            // Reached only when soloConversation is also null; the conversation field is then left
            // as it was.
            if (conversation == null)
            {
                Debug.LogError($"Conversation is null");
                return;
            }
            
            currentConversation = conversation;
            // The participant component is told about the switch before listeners hear of it
            // through OnJoinedConversation.
            GetConversationParticipant?.SetCurrentConversation(currentConversation);
            
            OnJoinedConversation?.Invoke(currentConversation);
        }
        public AIConversationParticipant GetConversationParticipant { get; private set; }
        public bool IsThinking { get; internal set; }
        /// <summary>
        /// False when there is no solo conversation, even if currentConversation is null.
        /// </summary>
        public bool InSoloConversation => soloConversation != null && currentConversation == soloConversation;

        /// <summary>
        /// Appends synchronously; the returned task is already complete, and nothing is sent to the
        /// service.
        /// </summary>
        public async Task AddMessage(ConversationMessage message)
        {
            messages.Add(message);
        }

        /// <summary>
        /// An empty list is left as is, so this is safe to call when no message was added.
        /// </summary>
        public void RemoveLastMessage()
        {
            if (messages.Count > 0)
            {
                messages.RemoveAt(messages.Count - 1);
                Debug.Log($"Agent {Name}: Removed last message due to cancellation");
            }
        }

        /// <summary>
        /// Appends the raw definition to the request tools without adding it to registered_tools,
        /// so a function call to it finds no tool to run. InitializeAgent's rebuild of the tool
        /// list also drops it.
        /// </summary>
        public void AddTool(JObject toolDefinition)
        {
            if (toolDefinition != null)
            {
                tools.Add(toolDefinition);
                Debug.Log("Tool added: " + (toolDefinition["name"]?.ToString() ?? "unnamed"));

                // Update debug properties in the inspector
                UpdateDebugProperties();
            }
        }

        /// <summary>
        /// Starts initialization as a coroutine so it can wait for IsInitialized; the two listeners
        /// keep _speaking in step with the speaking events.
        /// </summary>
        void Awake()
        {
            // Start the coroutine that initializes the agent
            StartCoroutine(InitializeAgentRoutine());

            OnStopSpeaking.AddListener(() =>
            {
                _speaking = false;
            });
            OnStartSpeaking.AddListener(() =>
            {
                _speaking = true;
            });
        }
        
        /// <summary>
        /// With initializeOnAwake off, this waits until some other caller runs Initialize or
        /// InitializeAgent. Only after initialization does it look up and possibly start the
        /// behaviors manager, so the manager always sees an initialized agent.
        /// </summary>
        private System.Collections.IEnumerator InitializeAgentRoutine()
        {
            // Initialize the agent if configured to do so on awake
            if (initializeOnAwake)
            {
                InitializeAgent();
            }
            
            // Initialize is async void, so the routine polls IsInitialized rather than awaiting
            // it.
            yield return new UnityEngine.WaitUntil(() => IsInitialized);
            
            // Look for the behaviors manager in the children
            behaviorsManager = GetComponentInChildren<AgentBehaviorsManager>();
            
            // Initialize the behaviors manager if it exists and is set to initialize on awake
            if (behaviorsManager != null && behaviorsManager.initializeOnAwake)
            {
                behaviorsManager.Initialize();
            }   
        }

        /// <summary>
        /// Initialize runs only up to its first await before the rest of this method continues, so
        /// persona and avatar loading can still be pending when the tools below are built.
        /// </summary>
        public void InitializeAgent()
        {
            Initialize(personaId);
            
            AgentDaemon.Instance.AddAgent(this);

            // Find audio source in children
            audio_source = GetComponentInChildren<AudioSource>();
            GetConversationParticipant = GetComponent<AIConversationParticipant>();
            if (!GetConversationParticipant)
            {
                GetConversationParticipant = gameObject.AddComponent<AIConversationParticipant>();
            }

            // Clear any existing tools to prevent duplication
            ClearAllTools();

            // Reset the tools array to ensure no legacy tools remain
            tools = new JArray();

            // Add web search tool by default
            tools.Add(new JObject
            {
                { "type", "web_search_preview" }
            });

            // Add file search tool if vector stores are available
            if (vector_store_ids.Count > 0)
            {
                // The tool list is rebuilt from scratch, starting with web search and, when vector
                // stores exist, file search; anything added earlier with AddTool is gone after
                // this.
                tools.Add(new JObject
                {
                    { "type", "file_search" },
                    { "vector_store_ids", new JArray(vector_store_ids) }
                });
            }

            // Registers with the conversation manager before the attached tools are registered.
            AIConversationManager.RegisterAgent(this);

            // Register any attached tools
            RegisterAttachedTools();

            // Set up thinking events
            startThinkingHandler = () => { IsThinking = true; };
            stopThinkingHandler = () => { IsThinking = false; };
            // Each call adds a listener pair that sets IsThinking from the thinking events.
            OnStartThinking.AddListener(startThinkingHandler);
            OnStopThinking.AddListener(stopThinkingHandler);
        }

        /// <summary>
        /// Registration needs a non-null definition with a non-empty "name". The definition goes
        /// into both the lookup used for execution and the tools array sent to the service.
        /// </summary>
        public void RegisterTool(AgentTool tool)
        {
            if (tool == null)
            {
                Debug.LogWarning("Attempted to register null tool");
                return;
            }
            
            // Get the tool definition
            JObject toolDef = tool.GetToolDefinition();
            if (toolDef == null)
            {
                Debug.LogError($"Tool {tool.GetType().Name} returned null tool definition. Cannot register.");
                return;
            }
            
            // Get tool name from the definition
            string toolName = toolDef["name"]?.ToString();
            if (string.IsNullOrEmpty(toolName))
            {
                Debug.LogError($"Tool {tool.GetType().Name} has no name in its definition. Cannot register.");
                return;
            }

            // Check if tool already exists before registration to avoid duplicates
            bool toolAlreadyExists = registered_tools.ContainsKey(toolName);
            // Duplicates are detected by name alone, so two different components whose definitions
            // share a name cannot both be registered; the first one wins.
            if (toolAlreadyExists)
            {
                Debug.LogWarning($"Tool {toolName} is already registered. Skipping duplicate registration.");
                return;
            }
                
            // Add to dictionary for quick lookup
            registered_tools[toolName] = tool;
            
            // Always add the tool definition directly to tools for OpenAI API
            // This ensures the tool is properly included in API calls
            tools.Add(toolDef);
            
            Debug.Log("Tool registered: " + toolName);
            
            // Update debug properties
            UpdateDebugProperties();
        }
        
        /// <summary>
        /// Calls GetToolDefinition again to get the name, so the definition must still carry the
        /// name used at registration. Errors from that call are logged rather than thrown.
        /// </summary>
        public void UnregisterTool(AgentTool tool)
        {
            if (tool == null)
            {
                Debug.LogWarning("Attempted to unregister null tool");
                return;
            }
            
            // Get tool name for reporting and lookup
            string toolName = null;
            try
            {
                toolName = tool.GetToolDefinition()?["name"]?.ToString();
                if (!string.IsNullOrEmpty(toolName) && registered_tools.ContainsKey(toolName))
                {
                    // Remove from local tools dictionary
                    registered_tools.Remove(toolName);
                    
                    // Remove from tools array
                    for (int i = tools.Count - 1; i >= 0; i--)
                    {
                        // Walks backward and removes only the last tools entry whose "name"
                        // matches. Entries without a name, such as web search, are never touched.
                        var t = tools[i] as JObject;
                        if (t != null && t["name"]?.ToString() == toolName)
                        {
                            tools.RemoveAt(i);
                            break;
                        }
                    }
                    
                    Debug.Log($"Tool unregistered: {toolName}");
                }
                else
                {
                    Debug.LogWarning($"Tool not found for unregistration. This may indicate the tool was already unregistered or never registered properly.");
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"Error getting tool definition during unregistration: {e.Message}");
            }
            
            // Update debug properties
            UpdateDebugProperties();
        }

        /// <summary>
        /// Scans the tools root GameObject for components that inherit from AgentTool,
        /// and registers each found tool with the agent.
        /// </summary>
        private void RegisterAttachedTools()
        {
            // If no tools root is specified, use the agent's own transform.
            if (toolsRoot == null)
            {
                // Once set here, toolsRoot stays assigned to the agent's own transform on later
                // calls.
                toolsRoot = transform;
            }

            // Get all AgentTool components on toolsRoot.
            AgentTool[] attachedTools = toolsRoot.GetComponents<AgentTool>();

            // Each component goes through RegisterTool, so ones with missing or duplicate names
            // are skipped with a log rather than stopping the loop.
            foreach (AgentTool tool in attachedTools)
            {
                RegisterTool(tool);
            }

            // Update debug properties to show the newly registered tools
            UpdateDebugProperties();
        }

        /// <summary>
        /// Copies the lookup's count and keys into the public fields shown in the Inspector;
        /// registered_tools itself is not serialized.
        /// </summary>
        void UpdateDebugProperties()
        {
            registeredToolsCount = registered_tools.Count;
            registeredToolNames = registered_tools.Keys.ToArray();
        }

        /// <summary>
        /// Returns null and logs a warning for an unknown name; callers must handle that null.
        /// </summary>
        AgentTool FindToolByName(string toolName)
        {
            // Check local registered tools
            if (registered_tools.TryGetValue(toolName, out AgentTool localTool))
            {
                Debug.Log("Found tool: " + toolName);
                return localTool;
            }

            Debug.LogWarning("Tool not found: " + toolName);
            return null;
        }

        /// <summary>
        /// Public method to find a tool by name (wrapper around internal FindToolByName)
        /// </summary>
        public AgentTool GetToolByName(string toolName)
        {
            return FindToolByName(toolName);
        }

        /// <summary>
        /// Clears all locally registered tools
        /// </summary>
        public void ClearAllTools()
        {
            // Clear local registered tools
            registered_tools.Clear();
            
            // Update debug properties
            UpdateDebugProperties();
        }

        /// <summary>
        /// Builds and posts one request. Without custom_payload it adds instructions plus
        /// conversation context, tools, tool choice and any tool call result; with custom_payload
        /// only messages, previous_response_id and the fallback message are added. Every failure is
        /// logged and returned as null, never thrown.
        /// </summary>
        public async Task<JObject> FetchResponse(JObject tool_call = null, string tool_output = null, string model = null, object tool_choice = null,
        bool use_messages = true, JObject custom_payload = null)
        {
            try
            {
                // Validate inputs
                if (model == null)
                {
                    // A null model falls back to the agent's configured model; a custom payload
                    // brings its own model and ignores this.
                    model = this.model;
                }
                
                // Construct new request payload
                JObject payload = custom_payload ?? new JObject
                {
                    { "input", new JArray() },
                    { "model", model }
                };

                // A custom payload must already contain an "input" array, since messages are
                // appended to it.
                JArray input = (JArray)payload["input"];
                
                // Add conversation messages if requested
                if (use_messages)
                {
                    // Reads the field currentConversation directly. A null conversation throws
                    // here and ends in the general catch, so the call returns null.
                    foreach (string message in currentConversation.GetLastMessages())
                    {
                        input.Add(new JObject
                        {
                            { "role", "user" },
                            { "content", message }
                        });
                    }
                }

                // Ensure we have at least one message in the input
                if (input.Count == 0)
                {
                    // The input is never sent empty; with use_messages false and no custom input,
                    // this placeholder user message is the only input.
                    input.Add(new JObject
                    {
                        { "role", "user" },
                        { "content", "No messages found in conversation" }
                    });
                }

                // Continuation is skipped when a tool result is attached, so that request carries
                // the tool call and its output explicitly instead.
                if (previous_response_id != null && tool_call == null)
                    payload["previous_response_id"] = previous_response_id;

                // Only set these if not using a custom payload
                if (custom_payload == null)
                {   
                    if (instructions != null)
                    {
                        payload["instructions"] = instructions;
                    }
                    // Appends the conversation's active context, wrapped as "Context: { ... }" on
                    // new lines, after the agent's instructions; an empty context adds nothing.
                    payload["instructions"] += (!string.IsNullOrEmpty(currentConversation.ActiveConversationContext) ? "\nContext: {\n" + currentConversation.ActiveConversationContext + "\n}" : "");
                    
                    Debug.Log($"Agent {Name} instructions with context: {payload["instructions"]}");

                    // When the tool named in tool_call is found and supplies extra guidance, that
                    // guidance becomes a system message placed after the user messages and before
                    // the tool call items.
                    if (tool_call != null && tool_call["name"] != null)
                    {
                        string toolName = tool_call["name"].ToString();
                        AgentTool tool = FindToolByName(toolName);
                        
                        if (tool != null)
                        {
                            // Get tool-specific system message if available
                            string toolSystemMessage = tool.GetAdditionalSystemMessage(this, tool_call);
                            
                            if (!string.IsNullOrEmpty(toolSystemMessage))
                            {
                                // Add tool-specific guidance as a system message
                                input.Add(new JObject
                                {
                                    { "role", "system" },
                                    { "content", toolSystemMessage }
                                });
                            }
                        }
                    }

                    // Always ensure tools are properly set before sending
                    if (tools != null)
                    {
                        // The same tools array is attached to every request, including the
                        // built-in web search and any file search entry.
                        payload["tools"] = tools;
                    }

                    // A tool choice set for this turn by an earlier GetResponse is used once.
                    if (tool_choice == null && nextTurnToolChoice != null)
                    {
                        // A stored one-shot choice applies only when the caller passed none.
                        // Example: GetResponse with overrideToolChoiceForNextTurn "required" and
                        // no tool_choice stores "required"; this same request uses it and clears
                        // it, so the request after that gets "auto".
                        tool_choice = nextTurnToolChoice;
                        nextTurnToolChoice = null;
                    }

                    // Simplified tool choice handling
                    if (tool_choice != null)
                    {
                        // Ensure tool_choice is properly formatted as a string
                        if (tool_choice is string toolChoiceStr)
                        {
                            payload["tool_choice"] = toolChoiceStr;
                        }
                        else if (tool_choice is JObject toolChoiceObj)
                        {
                            payload["tool_choice"] = toolChoiceObj;
                        }
                        else
                        {
                            // For any other type, convert to JToken
                            payload["tool_choice"] = JToken.FromObject(tool_choice);
                        }
                    }
                    else
                    {
                        // Without any choice, the model decides for itself whether to call a tool.
                        payload["tool_choice"] = "auto";
                    }

                    if (tool_call != null)
                    {
                        // Sends the earlier function call item followed by its output, matched by
                        // call_id; a tool_call without "call_id" throws on ToString and the call
                        // returns null.
                        input.Add(tool_call);
                        Debug.Log($"tool_call has call_id: {tool_call.ContainsKey("call_id")}");
                        input.Add(new JObject
                        {
                            { "type", "function_call_output" },
                            { "call_id", tool_call["call_id"].ToString() },
                            { "output", tool_output }
                        });
                        Debug.Log("Tool call output: " + tool_output);
                    }
                }

                Debug.Log($"Agent {Name} FetchResponse called at continuation: {currentConversation?.current_continuations ?? 0}");
                Debug.Log($"Agent payload: {payload}");

                var jsonPayload = payload.ToString();
                var data = System.Text.Encoding.UTF8.GetBytes(jsonPayload);
                
                // The UTF-8 JSON body is posted; a null result is logged and returned as null.
                var result = await RestUtility.DispatchRequest("POST", BASE_URL + "/responses", data);
                
                // Additional validation on the result
                if (result == null)
                {
                    Debug.LogError("FetchResponse: Received null result from RestUtility.DispatchRequest");
                    return null;
                }
                
                // The result must be a JObject; any other shape throws on the cast and is caught
                // below, returning null.
                return (JObject)result;
            }
            catch (WebException webEx)
            {
                // Each specific catch only adds detail to the log; all of them, like the general
                // one, return null.
                Debug.LogError($"FetchResponse: Network error occurred: {webEx.Message}");
                if (webEx.Response != null)
                {
                    Debug.LogError($"HTTP Status: {((HttpWebResponse)webEx.Response).StatusCode}");
                }
                return null;
            }
            catch (JsonException jsonEx)
            {
                Debug.LogError($"FetchResponse: JSON parsing error occurred: {jsonEx.Message}");
                return null;
            }
            catch (EncoderFallbackException encEx)
            {
                Debug.LogError($"FetchResponse: Encoding error occurred: {encEx.Message}");
                return null;
            }
            catch (TaskCanceledException taskEx)
            {
                Debug.LogError($"FetchResponse: Request was cancelled: {taskEx.Message}");
                return null;
            }
            catch (ArgumentException argEx)
            {
                Debug.LogError($"FetchResponse: Argument error occurred: {argEx.Message}");
                Debug.LogError($"Parameter name: {argEx.ParamName}");
                return null;
            }
            catch (Exception ex)
            {
                Debug.LogError($"FetchResponse: Unexpected error occurred: {ex.Message}");
                Debug.LogError($"Exception type: {ex.GetType().Name}");
                Debug.LogError($"Stack trace: {ex.StackTrace}");
                return null;
            }
        }

        /// <summary>
        /// Clears notInterrupted, which GetResponse, the PlayResponse loop and
        /// WaitForResponseEndCoroutine all check. The flag stays cleared until one of GetResponse,
        /// SpeakTextCoroutine or WaitForResponseEndCoroutine sets it back.
        /// </summary>
        public void Interrupt()
        {   
            // Set before stopping audio so that any playback loop that wakes up sees the interrupt
            // and exits.
            notInterrupted = false;
            if (IsPlaying())
                audio_source.Stop();
            
            // Stop any streaming response in progress
            if (currentConversation != null)
            {
                currentConversation.StopStreamingResponse();
            }
            
            // Clean up any existing audio clip
            if (currentAudioClip != null)
            {
                OnBeforeAudioClipDestroy?.Invoke();
                UnityEngine.Object.Destroy(currentAudioClip);
                currentAudioClip = null;
            }
            
            Debug.Log($"Agent {Name}: Interrupted");
            
            if (_speaking)
            {
                OnStopSpeaking?.Invoke();
            }

            OnStopThinking?.Invoke();
        }


        /// <summary>
        /// Waits until audio stops or an interrupt arrives, then releases the clip and completes
        /// the task with true for played out or false for interrupted. Each call needs a task
        /// source that has not been completed yet, because SetResult throws on a second completion.
        /// </summary>
        public IEnumerator WaitForResponseEndCoroutine(TaskCompletionSource<bool> task_completion_source)
        {
            yield return new WaitUntil(() => !IsPlaying() || !notInterrupted);
            
            // Once we're done playing, clean up the audio clip
            if (currentAudioClip != null)
            {
                OnBeforeAudioClipDestroy?.Invoke();
                UnityEngine.Object.Destroy(currentAudioClip);
                currentAudioClip = null;
            }
            
            // The result is taken before the flag is reset, so an interrupt is reported once and
            // then cleared for the next response.
            task_completion_source.SetResult(notInterrupted);
				notInterrupted = true;
            OnResponseEnd?.Invoke();
            if (_speaking)
            {
                OnStopSpeaking?.Invoke();
            }
        }
        /// <summary>
        /// Builds a function-type object naming the tool and passes it, with a "Tool call: name"
        /// text, to the current conversation's GetResponse. The tool's definition must have a
        /// "name".
        /// </summary>
        public void UseTool(AgentTool tool)
        {
            var toolCallMessage = new JObject
            {
                { "type", "function" },
                { "name", tool.GetToolDefinition()["name"].ToString() }
            };
            currentConversation.GetResponse("Tool call: " + tool.GetToolDefinition()["name"].ToString(), null, null, null, null, toolCallMessage, true, true);
        }

        public void GetDirectConversationResponse(TextAsset text)
        {
           GetDirectConversationResponse(text.ToString());
        }
        
        /// <summary>
        /// Sends the text to the current conversation as coming from this agent's participant, with
        /// this agent as the responder.
        /// </summary>
        public void GetDirectConversationResponse(string text)
        {
           currentConversation.GetResponse(text, GetConversationParticipant, null, this);
        }



        /// <summary>
        /// Sends a request, or uses a response supplied in _response, and returns the reply text. A
        /// text message in the first or second output item wins. When the first item is a function
        /// call, the matching tool's result is returned instead. A disabled component, an interrupt
        /// or a malformed response returns null.
        /// overrideToolChoiceForNextTurn sets the tool choice of the agent's next request that
        /// names none of its own; overrideAddToMessageHistory keeps a text reply in the agent's
        /// message history.
        /// </summary>
        public async Task<string> GetResponse(JObject _response = null,
        string model = null, object tool_choice = null,
        bool use_messages = true, JObject custom_payload = null,
        string overrideToolChoiceForNextTurn = null, bool overrideAddToMessageHistory = false)
        {
            // Stored even when the component is disabled and nothing is sent; it is consumed by
            // the next non-custom FetchResponse that is given no tool_choice.
            if (overrideToolChoiceForNextTurn != null)
            {
                nextTurnToolChoice = overrideToolChoiceForNextTurn;
            }

            // A disabled component returns null without a request, leaving previous_response_id
            // and the message list unchanged.
            if (!enabled)
            {
                return null;
            }
            
            if (model == null)
            {
                model = this.model;
            }

            // Cleared interrupts from earlier turns are reset here, so only an Interrupt during
            // this call makes it return null.
            notInterrupted = true;
            try
            {
                JObject response = _response ?? await FetchResponse(null, null, model, tool_choice,
                    use_messages, custom_payload);
                
                Debug.Log($"Response in Agent.GetResponse: {response}");
                
                // Check if response is valid and contains expected structure
                if (!notInterrupted)
                {
                    // An Interrupt that arrived while the request was in flight discards the
                    // reply, even a valid one.
                    return null;
                }
                
                if (response == null)
                {
                    Debug.LogError("Response is null");
                    return null;
                }
                
                if (response["output"] == null)
                {
                    Debug.LogError("Response missing 'output' field");
                    return null;
                }

                JArray output = response["output"] as JArray;
                if (output == null || output.Count == 0)
                {
                    Debug.LogError("Response 'output' is not an array or is empty");
                    return null;
                }
                
                if (output[0]?["type"] == null)
                {
                    Debug.LogError("Response missing 'type' field in first output");
                    return null;
                }

                // Check if it's a message from GPT
                if (output[0]["type"].ToString() == "message")
                {
                    // The text is taken only from the first content part of the message; later
                    // parts are ignored.
                    if (output[0]?["content"] == null)
                    {
                        Debug.LogError("Response missing 'content' field in message output");
                        return null;
                    }
                    
                    JArray content = output[0]["content"] as JArray;
                    if (content == null || content.Count == 0)
                    {
                        Debug.LogError("Response 'content' is not an array or is empty");
                        return null;
                    }
                    
                    if (content[0]?["text"] == null)
                    {
                        Debug.LogError("Response missing 'text' field in content");
                        return null;
                    }
                    
                    // A text reply replaces the local history and becomes the point later requests
                    // continue from; function calls update neither.
                    messages.Clear();
                    previous_response_id = response["id"]?.ToString();
                    if (overrideAddToMessageHistory)
                    {
                        messages.Add(new ConversationMessage(GetConversationParticipant, content[0]["text"].ToString()));
                    }
                    return content[0]["text"].ToString();
                }
                
                // Check for message in second output if available
                if (output.Count > 1 && output[1]?["type"]?.ToString() == "message")
                {
                    // Handles replies where another item, such as a search call, comes before the
                    // message; only the first two items are checked.
                    if (output[1]?["content"] == null)
                    {
                        Debug.LogError("Response missing 'content' field in second output");
                        return null;
                    }
                    
                    JArray content = output[1]["content"] as JArray;
                    if (content == null || content.Count == 0)
                    {
                        Debug.LogError("Response 'content' is not an array or is empty in second output");
                        return null;
                    }
                    
                    if (content[0]?["text"] == null)
                    {
                        Debug.LogError("Response missing 'text' field in second output content");
                        return null;
                    }
                    
                    messages.Clear();
                    previous_response_id = response["id"]?.ToString();
                    if (overrideAddToMessageHistory)
                    {
                        messages.Add(new ConversationMessage(GetConversationParticipant, content[0]["text"].ToString()));
                    }
                    return content[0]["text"].ToString();
                }
                
                // If we get here, it's a function call
                if (output[0]["type"].ToString() == "function_call")
                {
                    // Runs the named tool with the call item and returns the tool's own result
                    // string. An unknown tool name falls through to null, and a missing "name"
                    // throws and is caught below.
                    JObject tool_call = (JObject)output[0];
                    string toolName = tool_call["name"].ToString();
                    AgentTool tool = FindToolByName(toolName);
                    
                    Debug.Log($"1: Agent {Name}: Tool: {tool} Tool Call: {tool_call}");
                    
                    if (tool != null)
                    {
                        Debug.Log($"2: Agent {Name}: Execute tool: " + toolName);
                        return await tool.ExecuteTool(this, tool_call);
                    }
                }
                else
                {
                    Debug.LogError("No valid message found in response: " + response.ToString());
                    // Unknown first-item types with no message in the second slot return this
                    // apology text instead of null.
                    return "I'm sorry, I encountered an error processing that request.";
                }
                
                return null;
            }
            catch (Exception e)
            {
                // FetchResponse catches its own errors, so exceptions here come from reading the
                // reply or from the tool's execution.
                if (!notInterrupted)
                {
                    Debug.Log("(Agent Response Interrupted)\n");
                }
                else
                {
                    Debug.LogError("Error in GetResponse: " + e.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// Asks the model, over the conversation's recent messages, whether the user is ready to
        /// go on to the next step. Only a reply that starts with "yes" counts; a failed request
        /// counts as not ready. Nothing is added to the agent's history.
        /// </summary>
        public async Task<bool> ReadyToContinue()
        {
            // Uses a custom payload so FetchResponse adds the conversation messages but none of
            // the agent's instructions, tools or tool choice.
            JObject payload = new JObject
            {
                { "input", new JArray() },
                { "model", model },
                { "instructions", "Decide whether the user has answered what was asked and is ready to continue to the next step. Reply with only yes or no." }
            };
            // previous_response_id is still attached when one is stored, so the check continues
            // from the agent's last text reply.
            JObject response = await FetchResponse(null, null, null, null, true, payload);
            // Takes the text of the first content part of the first message item in the output;
            // any missing step gives null.
            string answer = response?["output"]?.FirstOrDefault(o => o?["type"]?.ToString() == "message")?["content"]?[0]?["text"]?.ToString();
            // Example: " Yes." trims to "Yes." and counts as ready; "No" or a null answer does
            // not. Any reply that begins with those three letters counts.
            return answer != null && answer.Trim().StartsWith("yes", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Guards against running twice and against re-entry while an earlier call is still
        /// awaiting. Callers cannot await this method.
        /// </summary>
        public async void Initialize(string id = null)
        {
            if (IsInitialized)
                return;

            // Re-entry while the avatar is still loading returns at once, without waiting for that
            // load.
            if (initializing)
            {
                return;
            }

            initializing = true;

            // The persona load is started without awaiting it, so Name and instructions may still
            // be changing while the avatar loads.
            if (id != null ? usePersona : false)
            {
                LoadPersonaFromNexus(id);
            }

            // Handle avatar initialization if preset is enabled
            if (useAvatarPreset)
            {
                // The avatar load is awaited, so IsInitialized becomes true only after it
                // completes.
                AvatarLoader handler = new AvatarLoader();
                await handler.LoadAvatar(this, avatarPresetId);
            }

            initializing = false;
            // onInitialized handlers run while IsInitialized is still false.
            onInitialized?.Invoke();
            IsInitialized = true;
        }

        /// <summary>
        /// Gets the persona ID associated with this agent
        /// </summary>
        /// <returns>The persona ID or empty string if not set</returns>
        public string GetPersonaId()
        {
            // Returns the stored id only when persona use is on; otherwise it returns an empty
            // string.
            return usePersona ? personaId : "";
        }

        /// <summary>
        /// Checks if this agent is using a persona
        /// </summary>
        /// <returns>True if using a persona, false otherwise</returns>
        public bool IsUsingPersona()
        {
            return usePersona;
        }

        /// <summary>
        /// Loads persona data from Nexus and updates this agent
        /// </summary>
        /// <returns>True if successful, false otherwise</returns>
        public async Task<bool> LoadPersonaFromNexus(string idToLoad)
        {
            // On success it overwrites personaId, Name and instructions; a field absent from the
            // reply becomes null.
            if (string.IsNullOrEmpty(idToLoad))
            {
                Debug.LogError("No Persona ID provided for loading from Nexus");
                return false;
            }

            try
            {
                var personaData = await PersonasAPI.GetPersona(idToLoad);
                if (personaData != null)
                {
                    // The id is taken from the reply, so it replaces the id that was requested.
                    personaId = personaData["id"]?.ToString();
                    Name = personaData["name"]?.ToString();
                    instructions = personaData["system_instructions"]?.ToString();

                    Debug.Log($"Persona '{Name}' loaded successfully from Nexus");
                    return true;
                }
                else
                {
                    Debug.LogError($"Failed to load persona '{idToLoad}' from Nexus: Response was null or empty.");
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error loading persona from Nexus: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Saves this agent's current settings to their persona in Nexus
        /// </summary>
        /// <param name="name">Optional new name (uses current if null)</param>
        /// <param name="instructions">Optional new instructions (uses current if null)</param>
        /// <returns>True if successful, false otherwise</returns>
        public async Task<bool> SavePersonaToNexus(string name = null, string instructions = null)
        {
            // Null arguments send the current values. The local fields change only after the
            // update returns a non-null response, and only for the arguments that were given.
            if (string.IsNullOrEmpty(personaId))
            {
                Debug.LogError("No Persona ID available for saving to Nexus");
                return false;
            }

            try
            {
                // Use provided values or current agent values
                string nameToSave = name ?? Name;
                string instructionsToSave = instructions ?? this.instructions;

                // Save to Nexus using the API directly
                var response = await PersonasAPI.UpdatePersona(personaId, nameToSave, instructionsToSave);
                
                // A null response leaves the local name and instructions untouched and returns
                // false.
                if (response != null)
                {
                    // Update local properties if new values were provided
                    if (name != null) Name = name;
                    if (instructions != null) this.instructions = instructions;

                    Debug.Log($"Persona '{Name}' saved successfully to Nexus");
                    return true;
                }
                else
                {
                    Debug.LogError($"Failed to save persona to Nexus: response was null");
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error saving persona to Nexus: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// With a single string argument, C# overload resolution picks this overload over the one
        /// with an optional parameter, so SpeakText("hi") does not stream.
        /// </summary>
        public void SpeakText(string text)
        {
            Debug.Log($"Agent {Name}: Speaking text: {text}");
            // Stops every coroutine on this component, not only an earlier speech routine,
            // including a waiting InitializeAgentRoutine or WaitForResponseEndCoroutine started on
            // this component.
            StopAllCoroutines();
            StartCoroutine(SpeakTextCoroutine(text, false));
        }

        public void SpeakText(TextAsset text, bool streamResponse = true)
        {
            Debug.Log($"Agent {Name}: Speaking text: {text}");
            StopAllCoroutines();
            StartCoroutine(SpeakTextCoroutine(text.ToString(), streamResponse));
        }

        /// <summary>
        /// Only reachable with an explicit second argument, for the reason given for the
        /// single-argument overload.
        /// </summary>
        public void SpeakText(string text, bool streamResponse = true)
        {
            Debug.Log($"Agent {Name}: Speaking text: {text}");
            StopAllCoroutines();
            StartCoroutine(SpeakTextCoroutine(text, streamResponse));
        }



        /// <summary>
        /// Marks the agent thinking and the conversation busy, produces speech either by streaming
        /// through the conversation or by one text-to-speech request, and records the text as this
        /// agent's message. Every exit clears the busy flag.
        /// </summary>
        public IEnumerator SpeakTextCoroutine(string text, bool streamResponse = true)
        {          
            Debug.Log("Routine beginning");
            // Resets both the agent's interrupt flag and the conversation's cancellation, so an
            // earlier Interrupt does not cut this speech short.
            notInterrupted = true;
            currentConversation.ResetCancellation();
            OnStartThinking?.Invoke();
            currentConversation.SetBusy(true);
            Debug.Log($"Stream response: {streamResponse}");

            if (streamResponse)
            {
                // The message is added while streaming runs; the timeout clock starts before that
                // step, so time spent adding the message counts toward the limit.
                var handle = currentConversation.StreamAndPlayAudio(this, text);
                
                // The limit is 15 s in the editor and 30 s in a player. It is measured in scaled
                // Time.time, so a zero time scale means it never times out.
                float timeout = Application.isEditor ? 15f : 30f;
                float startTime = Time.time;
                
                // Add the message while the audio is streaming
                yield return currentConversation.AddMessage(new ConversationMessage(GetConversationParticipant, text), this);
                
                // A streamed request that is still running at the timeout is abandoned here but
                // not cancelled.
                yield return new WaitUntil(() => handle.IsCompleted || 
                                           (Time.time - startTime) > timeout);
                
                // Timeout and failure both end the thinking state and clear busy before leaving.
                if (!handle.IsCompleted)
                {
                    Debug.LogWarning($"TTS request timed out after {timeout} seconds");
                    OnStopThinking?.Invoke();
                    currentConversation.SetBusy(false);
                    yield break;
                }
                
                if (handle.IsFaulted)
                {
                    Debug.LogError($"TTS request failed: {handle.Exception?.GetBaseException().Message}");
                    OnStopThinking?.Invoke();
                    currentConversation.SetBusy(false);
                    yield break;
                }
            }
            else
            {
                // Sends the whole text with the agent's voice and voice instructions and waits for
                // one finished clip.
                var handle = OpenAIAPI.TextToSpeech(text, voice, voiceInstructions);
                
                float timeout = Application.isEditor ? 15f : 30f;
                float startTime = Time.time;
                
                yield return new WaitUntil(() => handle.IsCompleted || 
                                           (Time.time - startTime) > timeout);
                
                if (!handle.IsCompleted)
                {
                    Debug.LogWarning($"TTS request timed out after {timeout} seconds");
                    OnStopThinking?.Invoke();
                    currentConversation.SetBusy(false);
                    yield break;
                }
                
                if (handle.IsFaulted)
                {
                    Debug.LogError($"TTS request failed: {handle.Exception?.GetBaseException().Message}");
                    OnStopThinking?.Invoke();
                    currentConversation.SetBusy(false);
                    yield break;
                }
                
                // Thinking ends once the clip is ready, before the message is stored and playback
                // starts.
                OnStopThinking?.Invoke();
                
                // Add message BEFORE playing audio to prevent blocking
                yield return currentConversation.AddMessage(new ConversationMessage(GetConversationParticipant, text), this);
                
                // Wait for audio playback to complete
                var playHandle = PlayResponse(handle.Result);
                // Waits for PlayResponse to finish, which also covers an interrupt breaking its
                // loop.
                yield return new WaitUntil(() => playHandle.IsCompleted);
            }
            
            currentConversation.SetBusy(false);
            Debug.Log("Routine ending");
        }

        /// <summary>
        /// Plays one clip on audio_source, waiting frame by frame until it ends, stops or is
        /// interrupted, and raises the speaking events around it. The clip is destroyed in the
        /// finally block in every outcome, so callers must not reuse it.
        /// </summary>
        public async Task PlayResponse(AudioClip clip, bool invokeStopSpeaking = true)
        {
            if (clip == null)
            {
                Debug.LogWarning($"Agent {Name}: Cannot play null audio clip");
                return;
            }
            
            // Stop any currently playing audio first
            if (currentAudioClip != null)
            {
                // Any earlier clip is released before the new one becomes current.
                OnBeforeAudioClipDestroy?.Invoke();
                UnityEngine.Object.Destroy(currentAudioClip);
                currentAudioClip = null;
            }
            
            // Store reference to new clip
            currentAudioClip = clip;
            
            // Make sure we have an audio source
            if (audio_source == null)
            {
                // Returning here skips the try block, so the clip is kept as currentAudioClip and
                // is not destroyed.
                Debug.LogError($"Agent {Name}: AudioSource is null, cannot play response");
                return;
            }

            // Stop thinking while speaking
            OnStopThinking?.Invoke();
            
            // The inner catch logs playback errors and resets the speaking and thinking state; the
            // outer finally only releases the clip.
            try
            {
                try
                {
                    // Stop any currently playing audio
                    if (audio_source.isPlaying)
                    {
                        audio_source.Stop();
                    }
                    
                    audio_source.clip = clip;
                    audio_source.playOnAwake = false;
                    audio_source.loop = false;
                    audio_source.Play();
                    
                    // Only invoke start speaking if we're not already in that state
                    if (!_speaking)
                    {
                        OnStartSpeaking?.Invoke();
                    }
                    
                    // Store clip length before loop to avoid accessing destroyed object
                    float clipLength = clip.length;
                    // Example: for a 3.2 s clip the loop runs about 3.2 s of scaled time, or less
                    // if the source stops or an interrupt arrives; clipLength is read once before
                    // any await.
                    float startTime = Time.time;
                    
                    // Awaitable.NextFrameAsync continues on the next frame, so the checks below
                    // run once per frame on Unity's main thread.
                    while (Time.time - startTime < clipLength && audio_source.isPlaying)
                    {
                        await Awaitable.NextFrameAsync();

                        // Break out if agent got interrupted
                        if (!notInterrupted)
                        {
                            Debug.Log($"Agent {Name}: Audio playback interrupted");
                            break;
                        }
                    }
                    
                    if (invokeStopSpeaking && _speaking)
                    {
                        OnStopSpeaking?.Invoke();
                    }
                    
                    // Raised whenever the loop ends without an exception, including when it was
                    // broken by an interrupt.
                    OnSuccessfulCompletion?.Invoke();

                    // Clean up the clip reference after successful playback
                    if (currentAudioClip == clip)
                    {
                        // Released only if no newer clip has replaced it during playback.
                        OnBeforeAudioClipDestroy?.Invoke();
                        UnityEngine.Object.Destroy(currentAudioClip);
                        currentAudioClip = null;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"Agent {Name}: Error playing audio response: {e.Message}");
                    if (invokeStopSpeaking && _speaking)
                    {
                        OnStopSpeaking?.Invoke();
                    }
                    OnStopThinking?.Invoke();
                }
            }
            finally
            {
                // Release the clip once playback is over
                if (clip != null)
                {
                    // Destroys the clip again even after the release above; this covers the
                    // exception path as well.
                    UnityEngine.Object.Destroy(clip);
                }
            }
        }

        /// <summary>
        /// Returns false outside play mode and when there is no audio source, and treats an
        /// exception from the source as not playing.
        /// </summary>
        public bool IsPlaying()
        {
            // Check if application is shutting down to prevent issues
            if (!Application.isPlaying) return false;
            
            try
            {
                return audio_source != null && audio_source.isPlaying;
            }
            catch (Exception e)
            {
                Debug.LogError($"Agent {Name}: Error checking if audio is playing: {e.Message}");
                Debug.LogError($"Stack trace: {e.StackTrace}");
                return false;
            }
        }

        /// <summary>
        /// Creates the history object on first access; nothing here adds entries to it.
        /// </summary>
        void UpdateHistory()
        {
            if (conversation_history == null)
            {
                conversation_history = new JObject();
            }
        }

        /// <summary>
        /// Returns the same instance on every call, so callers that change it change the agent's
        /// copy.
        /// </summary>
        public JObject GetHistory()
        {
            UpdateHistory();
            return conversation_history;
        }

        

        // Allow external systems to assign a custom Animator if needed
        public void SetAnimator(Animator animator)
        {
            // Replaces the cached Animator, and GetAnimator then skips its search; passing null
            // makes the next read search again.
            _animator = animator;
        }

        /// <summary>
        /// Does nothing when no interface is assigned; SetConversation calls this to show the
        /// interface in solo conversations and hide it in shared ones.
        /// </summary>
        public void SetInterfaceActive(bool active)
        {
            if (agentInterface != null)
                agentInterface.gameObject.SetActive(active);
        }
        
        /// <summary>
        /// Public and lazily created by GetHistory, so it can be null until the first call.
        /// </summary>
        public JObject conversation_history;
        
        /// <summary>
        /// True only while Initialize is between its guard and its end; it blocks re-entry during
        /// the avatar await.
        /// </summary>
        bool initializing;
        /// <summary>
        /// True by default. Interrupt clears it, and a new response, a new speech routine, or
        /// WaitForResponseEndCoroutine after reporting sets it back.
        /// </summary>
        private bool notInterrupted = true;
        /// <summary>
        /// One-shot tool choice set by GetResponse and cleared by the first non-custom
        /// FetchResponse that uses it.
        /// </summary>
        private string nextTurnToolChoice;

        // Track agent movement to update spatial grid efficiently
        void Update()
        {
            // Update spatial grid for efficient agent movement tracking
            AIConversationManager.TrackAgentMovement(this);
        }

        /// <summary>
        /// Stops audio, releases the current clip with its pre-destroy event, removes every
        /// listener and delegate, clears the tool and message collections, and unregisters from the
        /// conversation manager.
        /// </summary>
        void OnDestroy()
        {
            // Clean up audio resources
            if (audio_source != null && audio_source.isPlaying)
            {
                audio_source.Stop();
            }
            
            if (currentAudioClip != null)
            {
                OnBeforeAudioClipDestroy?.Invoke();
                UnityEngine.Object.Destroy(currentAudioClip);
                currentAudioClip = null;
            }

            // Clean up event handlers
            if (startThinkingHandler != null)
            {
                // The stored thinking handlers are removed first; RemoveAllListeners below would
                // also remove them, but this clears the fields as well.
                OnStartThinking.RemoveListener(startThinkingHandler);
                startThinkingHandler = null;
            }
            if (stopThinkingHandler != null)
            {
                OnStopThinking.RemoveListener(stopThinkingHandler);
                stopThinkingHandler = null;
            }
            
            // Clear all UnityEvent listeners to prevent memory leaks
            OnStartSpeaking?.RemoveAllListeners();
            // Also removes the _speaking listeners added in Awake, so the speaking flag stops
            // tracking events after destruction.
            OnStopSpeaking?.RemoveAllListeners();
            OnStartListening?.RemoveAllListeners();
            OnStopListening?.RemoveAllListeners();
            OnStartThinking?.RemoveAllListeners();
            OnStopThinking?.RemoveAllListeners();
            OnJoinedConversation?.RemoveAllListeners();
            OnLeftConversation?.RemoveAllListeners();
            OnSuccessfulCompletion?.RemoveAllListeners();
            onAction?.RemoveAllListeners();
            
            // Clear other event handlers
            OnResponseStarted = null;
            OnResponseEnd = null;
            onInitialized = null;
            
            // Clear collections to prevent memory leaks
            messages?.Clear();
            // Clearing the tools array also empties any JArray reference a payload built earlier
            // may still hold, since FetchResponse attaches this same array.
            vector_store_ids?.Clear();
            registered_tools?.Clear();
            tools?.Clear();
            
            // Unregister from conversation manager
            AIConversationManager.UnregisterAgent(this);
            
            Debug.Log($"Agent {Name} destroyed and cleaned up - Event handlers, collections, and audio resources cleared");
        }
    }
}
