using CW.Common;
using Newtonsoft.Json.Linq;
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace BRATAREL
{
    public class AIConversationManager : MonoBehaviour
    {
        private const string base_path = "https://ai-proxy.example/api/v1/openai-proxy";

        private bool isCancelled = false;
        private bool isComputingNextResponder = false; // Guard against multiple simultaneous GetNextResponder calls
        [SerializeField] private bool allowContinuation = true;
        [SerializeField] private bool allowSameAgentMultipleTimes = false;

        // Last continuation logic constants
        private const string LAST_CONTINUATION_INSTRUCTION = "\n\nIMPORTANT: This is the final agent response in this conversation turn. Do NOT address, ask questions to, or set up any other agents to respond. Instead, either:\n1. Address the user(s) directly with a question or invitation to speak\n2. Make a concluding statement that doesn't require any agent follow-up\n3. End your response without addressing anyone specific\n\nThis ensures the conversation flows back to the users rather than continuing between agents indefinitely.";

        // Conversation flow guidelines for multi-agent clarity
        private const string CONVERSATION_FLOW_INSTRUCTION = "\n\nCONVERSATION FLOW GUIDELINES:\n" +
                                                           "1. If you are directly addressed or asked a question, respond to that person\n" +
                                                           "2. If you want to ask a question, address the specific person you're asking\n" +
                                                           "3. If you want to add to the conversation without asking a question, you can speak generally\n" +
                                                           "4. When addressing users, use their names or 'you' clearly\n" +
                                                           "5. When speaking to other agents, use their names\n" +
                                                           "6. Avoid vague statements that don't clearly indicate who you're talking to\n" +
                                                           "7. If you're concluding a topic, make it clear the conversation is open for others to contribute\n\n";

        [SerializeField]
        [Tooltip("The radius around the conversation center where participants are considered to be involved.")]
        private float influenceRadius = 5f;

        /// <summary>
        /// Gets or sets the influence radius. Changing this value will invoke OnInfluenceRadiusChanged.
        /// </summary>
        public float InfluenceRadius
        {
            get => influenceRadius;
            set
            {
                if (!Mathf.Approximately(influenceRadius, value))
                {
                    influenceRadius = value;
                    OnInfluenceRadiusChanged?.Invoke(influenceRadius);
                }
            }
        }

        [SerializeField]
        [Tooltip("If true, this conversation manager will check for overlaps with other conversation managers and agents.")]
        private bool useInfluenceRadius = true;
        public bool UseInfluenceRadius
        {
            get => useInfluenceRadius;
            set => useInfluenceRadius = value;
        }

        [Tooltip("This event is invoked when the influence radius is changed at runtime or in the editor.")]
        public UnityEvent<float> OnInfluenceRadiusChanged;

        [Tooltip("This event is invoked when overlaps are detected during runtime checks.")]
        public UnityEvent OnOverlapsDetected;

        /// <summary>
        /// Returns the conversation interface assigned to this manager.
        /// </summary>
        public AIConversationInterface GetInterface => conversationInterface;

        /// <summary>
        /// Returns the list of all registered agents.
        /// </summary>
        public List<Agent> Agents => agents;

        [SerializeField] private string model = "gpt-4o";
        [SerializeField] private List<Agent> agents = new List<Agent>();
        private string conversationParticipantContext(AIConversationParticipant excludeParticipant = null) => "You are having a conversation with " + GetAllParticipantNamesExcludingActiveSpeaker(excludeParticipant) +
                                    "." + (singleUser ? "" : CONVERSATION_FLOW_INSTRUCTION) +
                                    (multi_agent ? "This is a multi-agent conversation. You can speak to other agents or users. Be clear about who you're addressing." : "This is a conversation with" + (singleUser ? "a human user" : "human users. Address them directly when asking questions or making points."));


        [SerializeField] private bool singleUser = true;
        [Header("Conversation Settings")]
        [Tooltip("If true, the conversation will start as soon as the scene loads")]
        [SerializeField] private AIConversationInterface conversationInterface;
        [Tooltip("If true, this conversation manager will dynamically add and remove agents based on proximity in Play Mode.")]
        [SerializeField] private bool allowDynamicMembership = true;

        [SerializeField]
        [LabelAttribute("Max Continuations Between Agents")]
        public int max_continuations = 3;
        [SerializeField][HideInInspector] public int current_continuations;
        public int response_context = 5;

        [SerializeField][ReadOnly][ResizableTextArea] private string activeConversationContext;

        public Transform agentsRoot;

        [FoldoutAttribute("Conversation Context")]
        [TextArea(3, 10)]
        public string conversationContext;

        public string ActiveConversationContext => activeConversationContext;
        public Action<AIConversationParticipant> TimeToUpdateConversationContext;

        /// <summary>
        /// Add more context to the active conversation context
        /// </summary>
        /// <param name="more_context">The additional context to add</param>
        public void AddToActiveConversationContext(string more_context)
        {
            activeConversationContext += more_context;
        }

        /// <summary>
        /// Create enhanced conversation context with addressing information
        /// </summary>
        /// <param name="agent">The agent to create context for</param>
        /// <returns>Enhanced context string with addressing information</returns>
        private string GetEnhancedConversationContext(Agent agent)
        {
            // Reads the last entry of messages. For that reason it must be called after AddMessage
            // has stored the message the context should react to.
            var (isToUser, isToSpecificAgent, lastAgentName, hasQuestion, isConclusion) = AnalyzeLastMessage();

            string enhancedContext = "";

            // The branches are exclusive and ordered. Being named outranks addressing a user,
            // which outranks a question, which outranks a conclusion. When a different agent was
            // named, the isToUser branch can still fire.
            if (isToSpecificAgent && lastAgentName == agent.Name)
            {
                enhancedContext += $"IMPORTANT: You were specifically addressed in the last message. You should respond directly to that person.\n";
            }
            else if (isToUser)
            {
                enhancedContext += $"IMPORTANT: The last message addressed a user directly. If you respond, be mindful that users should have a chance to speak.\n";
            }
            else if (hasQuestion)
            {
                enhancedContext += $"IMPORTANT: The last message contained a question. Consider if you should answer it or if someone else is better suited.\n";
            }
            else if (isConclusion)
            {
                enhancedContext += $"IMPORTANT: The last message appears to be concluding. Consider if you should add a final thought or let users take over.\n";
            }


            return enhancedContext;
        }

        /// <summary>
        /// Returns the list of all registered users.
        /// </summary>
        public List<User> Users => users;
        private List<User> users = new List<User>();

        [FoldoutAttribute("Events")]
        public UnityEvent OnBusy;
        [FoldoutAttribute("Events")]
        public UnityEvent OnFree;


        [DisableIf("true")]
        [SerializeField] private List<ConversationMessage> messages = new List<ConversationMessage>();



        /// <summary>
        /// Returns the list of all messages in the conversation.
        /// </summary>
        public List<ConversationMessage> Messages => messages;

        /// <summary>
        /// Clears the messages in the conversation.
        /// </summary>
        public void ClearMessages()
        {
            messages.Clear();
            if (conversationInterface != null)
            {
                conversationInterface.ClearTranscript();
            }
        }


        bool multi_agent => agents.Count > 1;
        /// <summary>
        /// True if there are multiple agents in the conversation.
        /// </summary>
        public bool MultiAgent => multi_agent;

        bool busy;
        /// <summary>
        /// True if the conversation is busy (processing a response).
        /// </summary>
        public bool IsBusy => busy;

        /// <summary>
        /// True if the conversation manager has been initialized.
        /// </summary>
        public bool IsInitialized { get; internal set; }

        /// <summary>
        /// True if only one user is allowed in the conversation.
        /// </summary>
        public bool SingleUser => singleUser;

        /// <summary>
        /// Callback for when the response is generated. Triggered as each chunk is received.
        /// </summary>
        public Action<string, float> onResponseChunkGenerated;
        /// <summary>
        /// Callback for when the full response is generated. Triggered as soon as the full text is returned.
        /// </summary>
        public Action<string> onFullResponseGenerated;
        /// <summary>
        /// Callback for when the speaker is changed.
        /// </summary>
        public Action<AIConversationParticipant> OnSpeakerChanged;
        /// <summary>
        /// Called when a user is added to the conversation.
        /// </summary>
        public Action<User> OnUserAdded;
        /// <summary>
        /// Called when a user is removed from the conversation.
        /// </summary>
        public Action<User> OnUserRemoved;
        /// <summary>
        /// Called when the conversation manager is initialized.
        /// </summary>
        public Action onInitialized;


        /// <summary>
        /// Returns the currently active speaker in the conversation.
        /// </summary>
        public AIConversationParticipant GetActiveSpeaker => activeSpeaker;

        /// <summary>
        /// Returns the total number of participants (all AI + users).
        /// </summary>
        public int TotalParticipants => agents.Count + users.Count;

        /// <summary>
        /// Returns a list of all participants (agents and users) as AIConversationParticipant.
        /// </summary>
        public List<AIConversationParticipant> AllParticipants => agents.Select(agent => agent.GetConversationParticipant)
                  .ToList()
                  .Concat(users
                      .Select(user => user.GetComponent<AIConversationParticipant>())
                      .ToList()).ToList();




        [SerializeField][ReadOnly] protected AIConversationParticipant activeSpeaker;

        /// <summary>
        /// True if the conversation is on the last continuation.
        /// </summary>
        public bool OnLastContinuation => current_continuations >= max_continuations;

        /// <summary>
        /// Represents a managed response in the conversation
        /// </summary>
        public struct Response
        {
            public AIConversationParticipant speaker;
            public string text;
        }

        /// <summary>
        /// Represents the current state of the conversation manager
        /// </summary>
        public enum ConversationState
        {
            Idle,
            ProcessingUserSpeechToText,
            DeterminingNextResponder,
            ProcessingAgentResponse,
            ConvertingAgentResponseToAudioClip,
            AgentSpeaking,
        }

        /// <summary>
        /// Position of a text chunk within a spoken response
        /// </summary>
        public enum TTSContext
        {
            Start,
            Middle,
            End,
        }

        private ConversationState currentState = ConversationState.Idle;
        /// <summary>
        /// Gets the current state of the conversation manager
        /// </summary>
        public ConversationState CurrentState {
            get => currentState;
            private set {
                currentState = value;
                OnStateChanged?.Invoke(currentState);
            } }

        /// <summary>
        /// True while the next responder is being pre-computed
        /// </summary>
        public bool IsPreComputingNextResponder => isPreComputingNextResponder;

        [SerializeField][ReadOnly] private bool isPreComputingNextResponder = false;

        public UnityEvent<ConversationState> OnStateChanged;

        /// <summary>
        /// Sets the current state of the conversation manager
        /// </summary>
        /// <param name="state">The new state to set</param>
        public void SetState(ConversationState state)
        {
            CurrentState = state;
        }

        /// <summary>
        /// Sets the state to ProcessingUserSpeechToText only if the current state is Idle.
        /// </summary>
        public void SetStateToProcessingUserSpeechToText()
        {
            if (CurrentState != ConversationState.Idle)
            {
                Debug.LogError("Cannot set state to ProcessingUserSpeechToText while not in Idle state");
                return;
            }
            CurrentState = ConversationState.ProcessingUserSpeechToText;
        }

        /// <summary>
        /// Sets the state to Idle.
        /// </summary>
        public void SetStateToIdle()
        {
            CurrentState = ConversationState.Idle;
        }



        /// <summary>
        /// Gets a response from the AI given a prompt
        /// </summary>
        /// <param name="conversation">The conversation to which the response belongs</param>
        /// <paramref name="requester">Who requested the response (user or agent)</param>
        /// <param name="model">Must be ones compatible with the new Responses API - default if left null is gpt-4o-mini</param>
        /// <param name="selectedAgent">Select the agent to respond</param>
        /// <param name="custom_payload">This is a special schema that must be input as a Newtonsoft.Json.Linq.JObject, use the "text" parameter to ensure the API returns JSON</param>
        /// <param name="text">The text to be spoken by the agent, must be included</param>
        /// <param name="tool_choice">Can be "none", "required" or "auto"</param>
        /// <param name="use_messages">If true, this tells the agent to parse the conversation history in gpt-4o-mini for context</param>
        public async Task GetResponse(string text, AIConversationParticipant requester, string model = null, Agent selectedAgent = null, JObject custom_payload = null, object tool_choice = null, bool use_messages = true, bool bypassTranscript = false)
        {
            //exit if busy and its the user
            if (requester != null && !singleUser && requester.CurrentConversation != this)
            {
                Debug.LogError("Requester is not in this conversation, skipping");
                SetBusy(false);
                return;
            }

            if (model == null)
            {
                model = this.model;
            }

            // Empty text ends the call before busy is raised, unless bypassTranscript is set. With
            // bypassTranscript an empty prompt still asks for a responder, using only the stored
            // history.
            if (string.IsNullOrEmpty(text) && !bypassTranscript)
            {
                SetBusy(false);
                return;
            }

            SetBusy(true);
            // The counter is reset on every outside request, so max_continuations limits
            // agent-to-agent turns per user turn, not per session.
            current_continuations = 0;

            // Clears any stale Interrupt from a previous exchange. Otherwise the first IsCancelled
            // check below would abort a new request at once.
            ResetCancellation();

            Debug.Log("(Response Requested)\n");

            try
            {
                // Check for cancellation before proceeding

                Debug.Log("Requesting response from: " + requester);

                if (!bypassTranscript && requester != null)
                {
                    // The user's line must be stored before GetNextResponder. The responder prompt
                    // and AnalyzeLastMessage both read the stored history.
                    await AddMessage(new ConversationMessage(requester, text));
                }

                    

                if (IsCancelled())
                {
                    throw new Exception("Request cancelled");
                }

            
                    CurrentState = ConversationState.DeterminingNextResponder;
                    
                    // May return null either because the model chose users or because the re-entry
                    // guard rejected an overlapping call.
                    var responder = await GetNextResponder(requester, model);


                if (responder == null)
                {
                    Debug.Log("(No agent selected to respond - conversation should return to users)\n");
                    SetBusy(false);
                    SetActiveSpeaker(null);
                    return;
                }

                
                

                // Skip if the same agent is responding multiple times in a row
                if (requester != null && !allowSameAgentMultipleTimes && responder == requester.agent)
                {
                    Debug.LogError("Agent is the same as the requester, skipping");
                    return;
                }

                // remember to clear the active speaker when done
                SetActiveSpeaker(responder.GetConversationParticipant);
                
                Debug.Log("(Responder: " + responder.Name + ")\n");
                

                CurrentState = ConversationState.ProcessingAgentResponse;
                responder.OnStartThinking?.Invoke();

                if (IsCancelled())
                {
                    throw new Exception("Request cancelled");
                }


                // Updating the conversation context
                activeConversationContext = "";

                if (!string.IsNullOrEmpty(conversationContext))
                {
                    AddToActiveConversationContext(conversationContext);
                }
                AddToActiveConversationContext(conversationParticipantContext(responder.GetConversationParticipant));
                AddToActiveConversationContext(GetEnhancedConversationContext(responder));

                TimeToUpdateConversationContext?.Invoke(responder.GetConversationParticipant);

                // OnLastContinuation is current_continuations >= max_continuations. Right after
                // the reset to 0 this is true only when max_continuations is 0 or less.
                if (OnLastContinuation) //last continuation means we're going to the user no matter what
                {
                    UnityEngine.Debug.Log($"(Applying Last Continuation Logic - Continuation {current_continuations}/{max_continuations})\n");
                    activeConversationContext = "";
                    if (!string.IsNullOrEmpty(conversationContext))
                    {
                        AddToActiveConversationContext(conversationContext);
                    }
                    AddToActiveConversationContext(conversationParticipantContext(responder.GetConversationParticipant));
                    TimeToUpdateConversationContext?.Invoke(responder.GetConversationParticipant);
                    AddToActiveConversationContext(LAST_CONTINUATION_INSTRUCTION);
                }

                // Verify responder is valid before proceeding
                if (!responder)
                {
                    Debug.Log("(No Responder)\n");
                    SetBusy(false);
                    SetActiveSpeaker(null); // Clear the active speaker when done
                    return;
                }

                // Apply last continuation logic only when we're actually proceeding with the conversation
                if (OnLastContinuation) //last continuation means we're going to the user no matter what
                {
                    UnityEngine.Debug.Log($"(Applying Last Continuation Logic - Continuation {current_continuations}/{max_continuations})\n");
                    activeConversationContext = "";

                    if (!string.IsNullOrEmpty(conversationContext))
                    {
                        AddToActiveConversationContext(conversationContext);
                    }
                    AddToActiveConversationContext(conversationParticipantContext(responder.GetConversationParticipant));
                    AddToActiveConversationContext(GetEnhancedConversationContext(responder));
                    TimeToUpdateConversationContext?.Invoke(responder.GetConversationParticipant);
                    // Add more explicit instruction to prevent agent addressing
                    AddToActiveConversationContext(LAST_CONTINUATION_INSTRUCTION);
                    UnityEngine.Debug.Log($"(Last Continuation Context Added: {activeConversationContext})\n");
                }

                // Update the context after potential modifications
                activeConversationContext = "";

                if (!string.IsNullOrEmpty(conversationContext))
                {
                    AddToActiveConversationContext(conversationContext);
                }
                AddToActiveConversationContext(conversationParticipantContext(responder.GetConversationParticipant));
                AddToActiveConversationContext(GetEnhancedConversationContext(responder));
                TimeToUpdateConversationContext?.Invoke(responder.GetConversationParticipant);
                if (OnLastContinuation)
                {
                    AddToActiveConversationContext(LAST_CONTINUATION_INSTRUCTION);
                }

                Debug.Log($"(Agent {responder.Name} context: {activeConversationContext})\n");

                // Final sanity check to ensure no self-responses
                if (requester != null && requester == responder)
                {
                    Debug.LogError($"Self-response detected! Responder {responder.Name} is the same as requester. Aborting.");
                    throw new System.Exception("Agent cannot respond to themselves - preventing infinite loop");
                }

                string response = null;

                // Must-use tools are each called in list order and their outputs concatenated.
                // response starts as null, and string concatenation treats null as empty, so a
                // single tool yields its output as is.
                if (responder.GetMustUseTools.Count > 0)
                {
                    List<AgentTool> must_use_tools = new List<AgentTool>(responder.GetMustUseTools);

                    foreach (var tool in must_use_tools)
                    {
                        JObject tool_payload = null;

                        if (tool != null)
                        {
                            // A null tool entry sends a null tool payload and falls back to
                            // use_messages true.
                            tool_payload = new JObject
                            {
                                ["type"] = "function",
                                ["name"] = tool.GetToolDefinition()["name"].ToString(),
                            };
                        }

                        var tool_response = await responder.GetResponse(null, model, tool_payload, tool != null ? tool.use_messages : true, custom_payload);
                        response += tool_response;
                    }
                        

                }
                else
                {
                    response = await responder.GetResponse(null, model, tool_choice, use_messages, custom_payload);
                }

                CurrentState = ConversationState.ConvertingAgentResponseToAudioClip;


                if (IsCancelled())
                {
                    throw new Exception("Request cancelled");
                }


                UnityEngine.Debug.Log("(Response Received)\n");
                onFullResponseGenerated?.Invoke(response);

                AudioClip responseAudio = null;

                // ADD MESSAGE TO TRANSCRIPT BEFORE SPEAKING
                UnityEngine.Debug.Log($"(Adding message to transcript for {responder.Name} before speaking)");
                // The reply is stored before audio is made. Pre-computing the next responder reads
                // history and needs it, and this is also why Interrupt only rolls back messages
                // while not in AgentSpeaking.
                await AddMessage(new ConversationMessage(responder.GetConversationParticipant, response), responder);


                // CONDITIONAL PRE-COMPUTATION - only pre-compute the actual next agent that will be used
                Task<Agent> nextResponderTask = null;
                Task<string> nextResponseTask = null;
                Task<AudioClip> nextAudioTask = null;
                bool isPredeterminedNextResponder = false;
                Agent predeterminedNextResponder = null;

                // Check if we should pre-compute based on multi-agent and continuation conditions
                if (multi_agent && current_continuations < max_continuations && allowContinuation)
                {

                    UnityEngine.Debug.Log("(Determining Next Responder After Message Added to Transcript)\n");
                    optimizationTimer.Restart();

                    // Explicitly set the isPreComputingNextResponder flag to ensure proper state tracking
                    isPreComputingNextResponder = true;

                    // Start determining the next responder (this will use your context window logic)
                    nextResponderTask = GetNextResponder(responder.GetConversationParticipant, model);

                    try
                    {
                        // Wait for the next responder determination to complete
                        predeterminedNextResponder = await nextResponderTask;
                        // Set even when the result is null. A predetermined "nobody" is then
                        // honoured later and no second responder request is made.
                        isPredeterminedNextResponder = true;

                        if (predeterminedNextResponder == null)
                        {
                            UnityEngine.Debug.Log("(Next Responder Determined to be None - No Continuation Needed)\n");
                        }
                        else
                        {
                            // Only pre-compute if there IS a next responder
                            UnityEngine.Debug.Log($"(Pre-generating response for: {predeterminedNextResponder.Name})\n");
                            UnityEngine.Debug.Log($"(Pre-computation - Agent: {predeterminedNextResponder.Name}, Continuation: {current_continuations})\n");

                            // The text is started now and runs while the current audio plays. The
                            // context passed here is null; the final context is rebuilt in
                            // ContinueConversation only when that call has to generate.
                            nextResponseTask = predeterminedNextResponder.GetResponse(null, // Text should be null
                                model,
                                tool_choice,
                                true,
                                null); // Context will be recalculated in ContinueConversation
                        }
                    }
                    catch (System.Exception e)
                    {
                        // If pre-computing fails, we'll just not pre-compute
                        UnityEngine.Debug.LogError($"Error pre-computing next responder: {e.Message}");
                        nextResponderTask = null;
                    }
                }

                // No backup chain needed - will generate normally if pre-computation fails

                //Generate TTS Audio
                if (responseAudio == null)
                {
                    // The current reply is turned into one full clip here. ContinueConversation
                    // streams in chunks instead.
                    responseAudio = await OpenAIAPI.TextToSpeech(
                   response,
                   responder.voice,
                   null);
                }

                // Playback starts without being awaited. Completion is awaited later through
                // WaitForResponseEndCoroutine, so the pre-generated text can be awaited in the
                // meantime.
                CurrentState = ConversationState.AgentSpeaking;
                var playResponseTask = responder.PlayResponse(responseAudio, true);

                UnityEngine.Debug.Log("(Response Started)\n");


                //Start computing next responder if we have one (this happens in parallel with audio playback)
                if (nextResponseTask != null)
                {
                    try
                    {
                        // Wait for the response to be pre-generated before starting TTS conversion
                        string nextResponse = await nextResponseTask;
                        UnityEngine.Debug.Log($"(Next Response Pre-generated: {nextResponse?.Length ?? 0} chars)\n");
                        UnityEngine.Debug.Log($"(Pre-computation completed for {predeterminedNextResponder?.Name ?? "unknown"}: '{nextResponse?.Substring(0, Math.Min(50, nextResponse?.Length ?? 0))}...')\n");

                        if (isPredeterminedNextResponder && predeterminedNextResponder != null)
                        {
                            UnityEngine.Debug.Log($"(Storing pre-computed response for {predeterminedNextResponder.Name})\n");
                        }

                        // Next-turn audio is only requested for non-empty text, so an empty
                        // pre-generated reply leaves nextAudioTask null.
                        if (!string.IsNullOrEmpty(nextResponse))
                        {
                            nextAudioTask = OpenAIAPI.TextToSpeech(
                                nextResponse,
                                predeterminedNextResponder.voice,
                                null);
                        }
                    }
                    catch (System.Exception e)
                    {
                        UnityEngine.Debug.LogError($"Error getting pre-generated response: {e.Message}");
                    }
                }

                // Wait for playback to complete
                var completionTask = new TaskCompletionSource<bool>();
                // The coroutine resolves the TaskCompletionSource. This method resumes only when
                // the agent signals the end of playback, and that signal is expected on the main
                // thread.
                StartCoroutine(responder.WaitForResponseEndCoroutine(completionTask));
                await completionTask.Task;

                UnityEngine.Debug.Log("(Response Finished)\n");

                // Clear the isPreComputingNextResponder flag since precomputation is now complete
                isPreComputingNextResponder = false;

                // Check conversation conditions after response
                if (current_continuations < max_continuations && allowContinuation)
                {
                    // Check if we have pre-determined information about the next responder
                    Agent nextAgent = null;
                    string nextResponse = null;

                    // When pre-computation ran, nextResponse stays null on this path. The
                    // continuation then receives the agent but generates its own text.
                    if (isPredeterminedNextResponder)
                    {
                        // We already know the next responder from pre-computing
                        nextAgent = predeterminedNextResponder;

                        if (nextAgent == null)
                        {
                            // Conversation is complete - no next responder
                            UnityEngine.Debug.Log("(Conversation Completed - Next Responder Already Determined to be None)\n");
                        }
                        else
                        {

                            // Normal pre-computation path
                            UnityEngine.Debug.Log($"(Next responder determined, will generate their response normally)\n");
                        }
                    }
                    else
                    {
                        // We don't have pre-determined next responder, determine it now
                        if (nextResponderTask != null)
                        {
                            // Wait for our pre-computed next responder determination to complete
                            try
                            {
                                nextAgent = await nextResponderTask;
                                optimizationTimer.Stop();
                                UnityEngine.Debug.Log($"(Next Responder Pre-computed: {nextAgent?.Name ?? "None"} in {optimizationTimer.ElapsedMilliseconds}ms)\n");

                                // Start next response generation with the SAME agent that was determined
                                if (nextResponseTask != null && nextAgent != null)
                                {
                                    // Wait for the response to be pre-generated before starting TTS conversion
                                    try
                                    {
                                        nextResponse = await nextResponseTask;
                                        UnityEngine.Debug.Log($"(Next Response Pre-generated: {nextResponse?.Length ?? 0} chars)\n");
                                        UnityEngine.Debug.Log($"(Pre-computation completed for {predeterminedNextResponder?.Name ?? "unknown"}: '{nextResponse?.Substring(0, Math.Min(50, nextResponse?.Length ?? 0))}...')\n");

                                        if (!string.IsNullOrEmpty(nextResponse))
                                        {
                                            nextAudioTask = OpenAIAPI.TextToSpeech(
                                                nextResponse,
                                                nextAgent.voice,
                                                null);
                                        }
                                    }
                                    catch (System.Exception e)
                                    {
                                        UnityEngine.Debug.LogError($"Error getting pre-generated response: {e.Message}");
                                    }
                                }
                            }
                            catch (System.Exception e)
                            {
                                UnityEngine.Debug.LogError($"Error pre-computing next responder: {e.Message}");
                                // Fall back to normal determination
                                nextAgent = await GetNextResponder(responder.GetConversationParticipant, model);
                            }
                        }
                        else
                        {
                            // Fall back to normal determination (original system)
                            nextAgent = await GetNextResponder(responder.GetConversationParticipant, model);
                        }
                    }

                    if (nextAgent != null)
                    {
                        UnityEngine.Debug.Log($"(Next agent determined: {nextAgent.Name})\n");
                        UnityEngine.Debug.Log($"(Current agent: {responder.Name})\n");
                        UnityEngine.Debug.Log($"(Are they the same? {nextAgent == responder})\n");
                        UnityEngine.Debug.Log($"(nextResponse: {(nextResponse != null ? $"'{nextResponse.Substring(0, Math.Min(50, nextResponse.Length))}...'" : "null")})\n");
                        UnityEngine.Debug.Log($"(nextAudioTask: {(nextAudioTask != null ? "not null" : "null")})\n");

                        // Check if we have pre-generated content and if the next agent matches our pre-computed agent
                        if (nextResponse != null)
                        {
                            // Use pre-generated content
                            UnityEngine.Debug.Log($"(Using pre-generated response: '{nextResponse.Substring(0, Math.Min(50, nextResponse.Length))}...')\n");
                            UnityEngine.Debug.Log($"(Pre-computed agent: {nextAgent.Name}, Pre-computed response length: {nextResponse.Length})\n");

                            // Safety check: only use pre-computed content if we actually precomputed for this agent
                            if (nextAgent != null && nextResponse != null)
                            {
                                UnityEngine.Debug.Log($"(Safety check: Using pre-computed response for {nextAgent.Name})\n");
                                // Start next continuation BEFORE awaiting audioTask
                                try
                                {
                                    AudioClip nextAudio = null;
                                    if (nextAudioTask != null)
                                    {
                                        nextAudio = await nextAudioTask;
                                    }
                                    else
                                    {
                                        // Generate TTS audio for the pre-generated response
                                        nextAudio = await OpenAIAPI.TextToSpeech(nextResponse, nextAgent.voice, null);
                                    }

                                    UnityEngine.Debug.Log($"(Pre-computed message already added to transcript for {nextAgent.Name})");
                                    // Each continuation is awaited inside this call, so a chain of
                                    // N agent turns nests N calls deep and busy stays raised until
                                    // the deepest one returns.
                                    var nextContinuationTask = ContinueConversation(responder.GetConversationParticipant, response, model, tool_choice, nextAgent, nextResponse, nextAudio);
                                    await nextContinuationTask;
                                }
                                catch (System.Exception e)
                                {
                                    UnityEngine.Debug.LogError($"Error using pre-generated content: {e.Message}");
                                    // Fall back to normal generation
                                    UnityEngine.Debug.Log($"(Pre-computed message already added to transcript for {nextAgent.Name} in catch block)");
                                    var nextContinuationTask = ContinueConversation(responder.GetConversationParticipant, response, model, tool_choice, nextAgent, nextResponse, null);
                                    await nextContinuationTask;
                                }
                            }
                            else
                            {
                                UnityEngine.Debug.LogWarning($"(Safety check failed: nextAgent is null or nextResponse is null, will generate normally)\n");
                                // Fall back to normal generation
                                var nextContinuationTask = ContinueConversation(responder.GetConversationParticipant, response, model, tool_choice, nextAgent, null, null);

                                await nextContinuationTask;
                            }
                        }
                        else
                        {
                            // No pre-generated content available, proceed normally
                            UnityEngine.Debug.Log($"(No pre-generated response available, will generate normally)\n");
                            UnityEngine.Debug.Log($"(Next agent: {nextAgent?.Name ?? "null"})\n");
                            var nextContinuationTask = ContinueConversation(responder.GetConversationParticipant, response, model, tool_choice, nextAgent, null, null);

                            await nextContinuationTask;
                        }

                        nextAgent = null;
                        nextResponse = null;
                    }
                    else
                    {
                        // No next agent determined - conversation complete
                        UnityEngine.Debug.Log($"(Conversation Completed - No Next Responder)\n");
                    }
                }
                else
                {
                    // Max continuations reached - conversation complete
                    UnityEngine.Debug.Log($"(Conversation Completed)\n");
                }

                // Cleanup
                responder = null;
                response = null;
                nextResponderTask = null;
                nextResponseTask = null;
                nextAudioTask = null;
                predeterminedNextResponder = null;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("GetResponse: " + e.Message);
                UnityEngine.Debug.Log(e.StackTrace);
            }
            finally
            {
                // Always clean up regardless of how we exit
                ResetCancellation();
                SetBusy(false);
                SetActiveSpeaker(null); // Clear the active speaker when done
                CurrentState = ConversationState.Idle; // Reset to idle when done
                isPreComputingNextResponder = false; // Ensure this is false when the main conversation completes
            }
        }

        /// <summary>
        /// Continues the conversation with a new response to the AI given a prompt
        /// </summary>
        /// <param name="text">The text to be spoken by the agent, must be included</param>
        /// <paramref name="requester">Who requested the response (user or agent)</param>
        /// <param name="model">Must be ones compatible with the new Responses API - default if left null is gpt-4o-mini</param>
        /// <param name="tool_choice">Can be "none", "required" or "auto"</param>
        /// <param name="preComputedNextAgent">Skip GetNextResponder</param>
        /// <param name="preComputedResponse">Skip GetResponse</param>
        /// <param name="preComputedAudio">Skip TTS </param>
        public async Task ContinueConversation(AIConversationParticipant requester,
            string text = "",
            string model = null,
            object tool_choice = null,
            Agent preComputedNextAgent = null,
            string preComputedResponse = null,
            AudioClip preComputedAudio = null)
        {
            try
            {
                // Add continuation tracking debug
                current_continuations++;
                UnityEngine.Debug.Log($"(Conversation Continuation {current_continuations}/{max_continuations})\n");
                UnityEngine.Debug.Log($"(Pre-computed response: {(preComputedResponse != null ? $"'{preComputedResponse.Substring(0, Math.Min(50, preComputedResponse.Length))}...'" : "null")})\n");
                UnityEngine.Debug.Log($"(Pre-computed agent: {preComputedNextAgent?.Name ?? "null"})\n");

                UnityEngine.Debug.Log("(Response Requested)\n");

                // Skip GetNextResponder if we have a pre-computed result
                Agent selectedAgent = preComputedNextAgent;
                // With no pre-computed agent the requester passed in is the agent that just spoke,
                // and the responder prompt switches to the continuation version because the
                // counter is now at least 1.
                if (selectedAgent == null)
                {
                    selectedAgent = await GetNextResponder(requester, model);
                }

                UnityEngine.Debug.Log("agent: " + selectedAgent);

                // Recalculate activeConversationContext for this continuation
                if (selectedAgent != null)
                {
                    // Skip if the same agent is responding multiple times in a row 
                    if (selectedAgent.GetConversationParticipant == requester && !allowSameAgentMultipleTimes)
                    {
                        Debug.LogError("Agent is the same as the requester, skipping");
                        
                        Debug.LogError("Agent: " + selectedAgent);
                        Debug.LogError("Requester: " + requester);
                        return;
                    }

                    selectedAgent.OnStartThinking?.Invoke();
                    // Update the context with the new agent and default addressing
                    SetActiveSpeaker(selectedAgent.GetConversationParticipant);

                    // Apply last continuation logic only when we're actually proceeding with the conversation
                    if (OnLastContinuation) //last continuation means we're going to the user no matter what
                    {
                        UnityEngine.Debug.Log($"(Applying Last Continuation Logic - Continuation {current_continuations}/{max_continuations})\n");
                        activeConversationContext = "";
                        if (!string.IsNullOrEmpty(conversationContext))
                        {
                            AddToActiveConversationContext(conversationContext);
                        }
                        AddToActiveConversationContext(conversationParticipantContext(selectedAgent.GetConversationParticipant));
                        TimeToUpdateConversationContext?.Invoke(selectedAgent.GetConversationParticipant);
                        // Add more explicit instruction to prevent agent addressing
                        AddToActiveConversationContext(LAST_CONTINUATION_INSTRUCTION);
                        UnityEngine.Debug.Log($"(Last Continuation Logic Added: {activeConversationContext})\n");
                    }

                    // Update the context after potential modifications
                    activeConversationContext = "";
                    if (!string.IsNullOrEmpty(conversationContext))
                    {
                        AddToActiveConversationContext(conversationContext);
                    }
                    AddToActiveConversationContext(conversationParticipantContext(selectedAgent.GetConversationParticipant));
                    AddToActiveConversationContext(GetEnhancedConversationContext(selectedAgent));
                    TimeToUpdateConversationContext?.Invoke(selectedAgent.GetConversationParticipant);
                    if (OnLastContinuation)
                    {
                        AddToActiveConversationContext(LAST_CONTINUATION_INSTRUCTION);
                    }

                    UnityEngine.Debug.Log($"(Agent {selectedAgent.Name} context: {activeConversationContext})\n");

                    // Final sanity check to ensure no self-responses
                    if (requester != null && requester == selectedAgent)
                    {
                        Debug.LogError($"Self-response detected! Responder {selectedAgent.Name} is the same as requester. Aborting continuation.");
                        throw new System.Exception("Agent cannot respond to themselves - preventing infinite loop");
                    }
                }

                // Skip GetResponse if we have a pre-computed result
                string response = preComputedResponse;
                // A null selectedAgent is not handled before this point. Dereferencing it throws,
                // and the catch then ends the exchange.
                if (response == null)
                {
                    UnityEngine.Debug.Log($"(No pre-computed response available, generating response for {selectedAgent.Name})\n");
                    UnityEngine.Debug.Log($"(Agent {selectedAgent.Name} context: {activeConversationContext})\n");
                    // This call passes no use_messages or custom payload, so the agent's own
                    // defaults apply to generated continuations.
                    response = await selectedAgent.GetResponse(null, model, tool_choice);
                    UnityEngine.Debug.Log($"(Generated response for {selectedAgent.Name}: '{response?.Substring(0, Math.Min(50, response?.Length ?? 0))}...')\n");
                }
                else
                {
                    UnityEngine.Debug.Log($"(Using pre-computed response for {selectedAgent.Name}: '{response?.Substring(0, Math.Min(50, response?.Length ?? 0))}...')\n");
                }



                if (IsCancelled())
                {
                    throw new Exception("Request cancelled");
                }

                UnityEngine.Debug.Log("(Response Received)\n");







                // CONDITIONAL PRE-COMPUTATION - only pre-compute the actual next agent that will be used
                Task<Agent> nextResponderTask = null;
                Task<string> nextResponseTask = null;
                Task<AudioClip> nextAudioTask = null;
                bool isPredeterminedNextResponder = false;
                Agent predeterminedNextResponder = null;

                // Determine if the current responder is precomputed
                bool isCurrentResponderPrecomputed = preComputedNextAgent != null && preComputedResponse != null;
                
                // Add transcript message (skip if precomputed)
                if (!isCurrentResponderPrecomputed)
                {
                    UnityEngine.Debug.Log($"(Adding message to transcript for {selectedAgent.Name} before speaking)");
                    
                    await AddMessage(new ConversationMessage(selectedAgent.GetConversationParticipant, response), selectedAgent);
                }
                else
                {

                    UnityEngine.Debug.Log($"(Skipping transcript add for precomputed agent {selectedAgent.Name})");
                }

                // Check if we should pre-compute based on multi-agent and continuation conditions
                if (multi_agent && current_continuations < max_continuations && allowContinuation)
                {
                    
                    
                    UnityEngine.Debug.Log("(Determining Next Responder After Message Added to Transcript)\n");
                    optimizationTimer.Restart();

                    // Explicitly set the isPreComputingNextResponder flag to ensure proper state tracking
                    isPreComputingNextResponder = true;

                    // Start determining the next responder (this will use your context window logic)
                    nextResponderTask = GetNextResponder(selectedAgent.GetConversationParticipant, model);

                    try
                    {
                        // Wait for the next responder determination to complete
                        predeterminedNextResponder = await nextResponderTask;
                        isPredeterminedNextResponder = true;

                        if (predeterminedNextResponder == null)
                        {
                            UnityEngine.Debug.Log("(Next Responder Determined to be None - No Continuation Needed)\n");
                        }
                        else
                        {
                            // Only pre-compute if there IS a next responder
                            UnityEngine.Debug.Log($"(Pre-generating response for: {predeterminedNextResponder.Name})\n");
                            UnityEngine.Debug.Log($"(Pre-computation - Agent: {predeterminedNextResponder.Name}, Continuation: {current_continuations})\n");

                            nextResponseTask = predeterminedNextResponder.GetResponse(null, // Text should be null
                                model,
                                tool_choice,
                                true,
                                null); // Context will be recalculated in ContinueConversation
                        }
                    }
                    catch (System.Exception e)
                    {
                        // If pre-computing fails, we'll just not pre-compute
                        UnityEngine.Debug.LogError($"Error pre-computing next responder: {e.Message}");
                        nextResponderTask = null;
                    }
                }

                // The state is set before streaming so that an Interrupt during speech keeps the
                // messages already stored.
                SetState(ConversationState.AgentSpeaking);
                // The audio passed in as preComputedAudio is not used. Speech is always
                // re-synthesized in chunks from the text.
                var speakTask = StreamAndPlayAudio(selectedAgent, response);
                // Awaiting the stream means every chunk has finished playing before the next-turn
                // text is awaited below, so little of that wait overlaps with audio.
                await speakTask;

                if (IsCancelled())
                {
                    throw new Exception("Request cancelled");
                }

                UnityEngine.Debug.Log("(Response Started)\n");

                //Start computing next responder if we have one (this happens in parallel with audio playback)
                if (nextResponseTask != null)
                {
                    try
                    {
                        // Wait for the response to be pre-generated before starting TTS conversion
                        string nextResponse = await nextResponseTask;
                        UnityEngine.Debug.Log($"(Next Response Pre-generated: {nextResponse?.Length ?? 0} chars)\n");
                        UnityEngine.Debug.Log($"(Pre-computation completed for {predeterminedNextResponder?.Name ?? "unknown"}: '{nextResponse?.Substring(0, Math.Min(50, nextResponse?.Length ?? 0))}...')\n");

                        if (isPredeterminedNextResponder && predeterminedNextResponder != null)
                        {
                            UnityEngine.Debug.Log($"(Storing pre-computed response for {predeterminedNextResponder.Name})\n");
                        }

                        if (!string.IsNullOrEmpty(nextResponse))
                        {
                            nextAudioTask = OpenAIAPI.TextToSpeech(
                                nextResponse,
                                predeterminedNextResponder.voice,
                                null);
                        }
                    }
                    catch (System.Exception e)
                    {
                        UnityEngine.Debug.LogError($"Error getting pre-generated response: {e.Message}");
                    }
                }

                // Wait for completion 
                var completionTask = new TaskCompletionSource<bool>();
                StartCoroutine(selectedAgent.WaitForResponseEndCoroutine(completionTask));
                // true means playback finished normally. false falls to the else branch, which
                // throws so the catch ends the chain.
                var result = await completionTask.Task;

                if (IsCancelled())
                {
                    throw new Exception("Request cancelled");
                }

                // Clear the isPreComputingNextResponder flag since precomputation is now complete
                isPreComputingNextResponder = false;

                // Dont worry about cancelled responses since we just ended
                if (result == true)
                {
                    UnityEngine.Debug.Log("(Response Finished)\n");

                    // Check conversation conditions after response
                    if (current_continuations < max_continuations && allowContinuation)
                    {
                        // Check if we have pre-determined information about the next responder
                        Agent nextAgent = null;
                        string nextResponse = null;

                        if (isPredeterminedNextResponder)
                        {
                            // We already know the next responder from pre-computing
                            nextAgent = predeterminedNextResponder;

                            if (nextAgent == null)
                            {
                                // Conversation is complete - no next responder
                                UnityEngine.Debug.Log("(Conversation Completed - Next Responder Already Determined to be None)\n");
                            }
                            else
                            {

                                // Normal pre-computation path
                                UnityEngine.Debug.Log($"(Next responder determined, will generate their response normally)\n");
                            }
                        }
                        else
                        {
                            // We don't have pre-determined next responder, determine it now
                            if (nextResponderTask != null)
                            {
                                // Wait for our pre-computed next responder determination to complete
                                try
                                {
                                    nextAgent = await nextResponderTask;
                                    optimizationTimer.Stop();
                                    UnityEngine.Debug.Log($"(Next Responder Pre-computed: {nextAgent?.Name ?? "None"} in {optimizationTimer.ElapsedMilliseconds}ms)\n");

                                    // Start next response generation with the SAME agent that was determined
                                    if (nextResponseTask != null && nextAgent != null)
                                    {
                                        // Wait for the response to be pre-generated before starting TTS conversion
                                        try
                                        {
                                            nextResponse = await nextResponseTask;
                                            UnityEngine.Debug.Log($"(Next Response Pre-generated: {nextResponse?.Length ?? 0} chars)\n");
                                            UnityEngine.Debug.Log($"(Pre-computation completed for {predeterminedNextResponder?.Name ?? "unknown"}: '{nextResponse?.Substring(0, Math.Min(50, nextResponse?.Length ?? 0))}...')\n");

                                            if (!string.IsNullOrEmpty(nextResponse))
                                            {
                                                nextAudioTask = OpenAIAPI.TextToSpeech(
                                                    nextResponse,
                                                    nextAgent.voice,
                                                    null);
                                            }
                                        }
                                        catch (System.Exception e)
                                        {
                                            UnityEngine.Debug.LogError($"Error getting pre-generated response: {e.Message}");
                                        }
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    UnityEngine.Debug.LogError($"Error pre-computing next responder: {e.Message}");
                                    // Fall back to normal determination (original system)
                                    nextAgent = await GetNextResponder(selectedAgent.GetConversationParticipant, model);
                                }
                            }
                            else
                            {
                                // Fall back to normal determination (original system)
                                nextAgent = await GetNextResponder(selectedAgent.GetConversationParticipant, model);
                            }
                        }

                        if (nextAgent != null)
                        {
                            UnityEngine.Debug.Log($"(Next agent determined: {nextAgent.Name})\n");
                            UnityEngine.Debug.Log($"(Current agent: {selectedAgent.Name})\n");
                            UnityEngine.Debug.Log($"(Are they the same? {nextAgent == selectedAgent})\n");
                            UnityEngine.Debug.Log($"(nextResponse: {(nextResponse != null ? $"'{nextResponse.Substring(0, Math.Min(50, nextResponse.Length))}...'" : "null")})\n");
                            UnityEngine.Debug.Log($"(nextAudioTask: {(nextAudioTask != null ? "not null" : "null")})\n");

                            // Check if we have pre-generated content and if the next agent matches our pre-computed agent
                            if (nextResponse != null)
                            {
                                // Use pre-generated content
                                UnityEngine.Debug.Log($"(Using pre-generated response: '{nextResponse.Substring(0, Math.Min(50, nextResponse.Length))}...')\n");
                                UnityEngine.Debug.Log($"(Pre-computed agent: {nextAgent.Name}, Pre-computed response length: {nextResponse.Length})\n");

                                // Safety check: only use pre-computed content if we actually precomputed for this agent
                                if (nextAgent != null && nextResponse != null)
                                {
                                    UnityEngine.Debug.Log($"(Safety check: Using pre-computed response for {nextAgent.Name})\n");
                                    // Start next continuation BEFORE awaiting audioTask
                                    try
                                    {
                                        AudioClip nextAudio = null;
                                        if (nextAudioTask != null)
                                        {
                                            nextAudio = await nextAudioTask;
                                        }
                                        else
                                        {
                                            // Generate TTS audio for the pre-generated response
                                            nextAudio = await OpenAIAPI.TextToSpeech(nextResponse, nextAgent.voice, null);
                                        }
                                        UnityEngine.Debug.Log($"(Pre-computed message already added to transcript for {nextAgent.Name})");
                                        var nextContinuationTask = ContinueConversation(selectedAgent.GetConversationParticipant, response, model, tool_choice, nextAgent, nextResponse, nextAudio);
                                        await nextContinuationTask;
                                    }
                                    catch (System.Exception e)
                                    {
                                        UnityEngine.Debug.LogError($"Error using pre-generated content: {e.Message}");
                                        // Fall back to normal generation
                                        UnityEngine.Debug.Log($"(Pre-computed message already added to transcript for {nextAgent.Name} in catch block)");
                                        var nextContinuationTask = ContinueConversation(selectedAgent.GetConversationParticipant, response, model, tool_choice, nextAgent, nextResponse, null);
                                        await nextContinuationTask;
                                    }
                                }
                                else
                                {
                                    UnityEngine.Debug.LogWarning($"(Safety check failed: nextAgent is null or nextResponse is null, will generate normally)\n");
                                    // Fall back to normal generation
                                    var nextContinuationTask = ContinueConversation(selectedAgent.GetConversationParticipant, response, model, tool_choice, nextAgent, null, null);

                                    await nextContinuationTask;
                                }
                            }
                            else
                            {
                                // No pre-generated content available, proceed normally
                                UnityEngine.Debug.Log($"(No pre-generated response available, will generate normally)\n");
                                UnityEngine.Debug.Log($"(Next agent: {nextAgent?.Name ?? "null"})\n");
                                var nextContinuationTask = ContinueConversation(selectedAgent.GetConversationParticipant, response, model, tool_choice, nextAgent, null, null);

                                await nextContinuationTask;
                            }

                            nextAgent = null;
                            nextResponse = null;
                        }
                        else
                        {
                            // No next agent determined - conversation complete
                            UnityEngine.Debug.Log($"(Conversation Completed - No Next Responder)\n");
                        }
                    }
                    else
                    {
                        // Max continuations reached - conversation complete
                        UnityEngine.Debug.Log($"(Conversation Completed)\n");
                    }
                }
                else
                {
                    // Wait for full results then log 
                    UnityEngine.Debug.Log("(Response Interrupted)\n");
                    throw new Exception("Request cancelled");
                }

                // Cleanup
                selectedAgent = null;
                response = null;
                nextResponderTask = null;
                nextResponseTask = null;
                nextAudioTask = null;
                predeterminedNextResponder = null;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("GetResponse: " + e.Message);
                UnityEngine.Debug.Log(e.StackTrace);
            }
            finally
            {
                // Always clean up regardless of how we exit
                ResetCancellation();
                SetBusy(false);
                SetActiveSpeaker(null); // Clear the active speaker when done
                CurrentState = ConversationState.Idle; // Reset to idle when done
                isPreComputingNextResponder = false; // Ensure this is false when the main conversation completes
            }
        }

        /// <summary>
        /// Sets the state of the conversation manager to busy or free.
        /// </summary>
        public void SetBusy(bool busy)
        {
            this.busy = busy;

            if (busy)
            {
                OnBusy?.Invoke();
            }
            else
            {
                OnFree?.Invoke();
            }
        }

        /// <summary>
        /// Gets the next responder in the conversation.
        /// </summary>
        /// <param name="requester">The requester of the response</param>
        /// <param name="model">The model to use</param>
        /// <returns>The next agent to respond</returns>
        public async Task<Agent> GetNextResponder(AIConversationParticipant requester, string model = "gpt-4o")
        {
            
            // Prevent multiple simultaneous calls that cause double API calls
            if (isComputingNextResponder)
            {
                UnityEngine.Debug.LogWarning($"GetNextResponder called while already computing - skipping duplicate call");
                return null;
            }
            
            isComputingNextResponder = true;
            UnityEngine.Debug.Log($"GetNextResponder called for requester: {requester?.Name ?? "null"} at continuation: {current_continuations}");
            
            try
            {
                // An empty agent list returns null, which callers treat the same as handing the
                // turn to users.
                if (agents.Count == 0) //if there are no agents 
                {
                    UnityEngine.Debug.LogError($"No agents found in conversation list. Returning...");
                    return null;
                }
                // With exactly one agent there is no model call. That agent is always returned,
                // even when it was the requester, so the same-agent checks in the callers decide
                // what happens next.
                if (!multi_agent) //if there is only one agent
                    return agents[0];

                // The prompt depends on current_continuations. At 0 the turn came from a user and
                // -1 is not offered. After any continuation the prompt allows -1 to hand the turn
                // back to users.
                var instructionBuilder = current_continuations != 0 // continuing after an agent response
                    ? "You are a conversation manager for a multi-agent chat system. Your task is to determine which agent (if any) should respond next.\n\n" +
                      "CRITICAL ANALYSIS STEPS:\n" +
                      "1. FIRST: Analyze the last message to determine who was addressed:\n" +
                      "   - If a specific agent was named or directly addressed, that agent should respond\n" +
                      "   - If a user was addressed (using 'you', user names, or general questions), return -1 (pass to users)\n" +
                      "   - If the message was a general statement or conclusion, consider if any agent should follow up\n\n" +
                      "2. SECOND: Consider conversation flow:\n" +
                      "   - Who was asked a question? (they should respond)\n" +
                      "   - Who has relevant expertise for the topic?\n" +
                      "   - Is this a natural continuation or should users take over?\n\n" +
                      "3. THIRD: Balance and fairness:\n" +
                      "   - Avoid having the same agent respond multiple times in a row\n" +
                      "   - Ensure all agents get opportunities to participate\n" +
                      "   - Don't let one agent dominate the conversation\n\n" +
                      "4. DECISION RULES:\n" +
                      "   - If the last speaker addressed a user directly, return -1\n" +
                      "   - If the last speaker asked a specific agent a question, that agent should respond\n" +
                      "   - If the conversation is concluding or the last message was general, return -1\n" +
                      "   - Only select an agent if there's a clear reason they should respond\n\n" +
                      "5. Respond ONLY with a JSON object containing the 'next_responder' field with the index of the chosen agent, or -1 if the conversation should be passed to the users.\n"

                    : "You are a conversation manager for a multi-agent chat system. Your task is to determine which agent should respond next.\n\n" +
                      "CRITICAL ANALYSIS STEPS:\n" +
                      "1. FIRST: Analyze the user's message to determine who should respond:\n" +
                      "   - If the user asked a specific agent a question, that agent should respond\n" +
                      "   - If the user asked a general question, choose the most appropriate agent\n" +
                      "   - If the user made a general statement, choose an agent who can add value\n\n" +
                      "2. SECOND: Consider agent expertise and conversation flow:\n" +
                      "   - Which agent has the most relevant knowledge for the topic?\n" +
                      "   - Which agent would provide the most helpful response?\n" +
                      "   - Consider the natural flow of conversation\n\n" +
                      "3. THIRD: Balance and fairness:\n" +
                      "   - Avoid always selecting the same agent\n" +
                      "   - Ensure all agents get opportunities to participate\n" +
                      "   - Don't be biased towards selecting agent 0\n\n" +
                      "4. Respond ONLY with a JSON object containing the 'next_responder' field with the index of the chosen agent.\n"
                    ;

                List<string> agentInfo = new();
                for (int i = 0; i < agents.Count; i++)
                {
                    agentInfo.Add($"({i}) {agents[i].Name}");
                }
                // Users are numbered after the agents. With 3 agents and 2 users the list is
                // (0..2) agents and (3) (4) users. The model can pick a user index, and that index
                // maps to null at the end.
                for (int i = 0; i < users.Count(); i++)
                {
                    agentInfo.Add($"({agents.Count + i}) {users[i].Name}");
                }

                //get the last messages
                var lastMessages = GetLastMessages();

                // Analyze the last message to provide better context
                var (isToUser, isToSpecificAgent, lastAgentName, hasQuestion, isConclusion) = AnalyzeLastMessage();

                string lastMessagesString = string.Join("\n", lastMessages);

                string agentNameString = string.Join("\n", agentInfo);


                // Add analysis context to help the AI make better decisions
                string analysisContext = "";
                // These flags are not exclusive, so several ANALYSIS lines can stack. The
                // general-statement line is added only when none of the four apply.
                if (isToUser)
                {
                    analysisContext += $"ANALYSIS: The last message appears to address a user directly.\n";
                }
                if (isToSpecificAgent)
                {
                    analysisContext += $"ANALYSIS: The last message specifically addresses agent '{lastAgentName}'.\n";
                }
                if (hasQuestion)
                {
                    analysisContext += $"ANALYSIS: The last message contains a question.\n";
                }
                if (isConclusion)
                {
                    analysisContext += $"ANALYSIS: The last message appears to be a conclusion or ending.\n";
                }
                if (!isToUser && !isToSpecificAgent && !hasQuestion && !isConclusion)
                {
                    analysisContext += $"ANALYSIS: The last message is a general statement without clear addressing.\n";
                }

                // The history header reports response_context as the count. When fewer messages
                // exist, fewer lines follow; GetLastMessages never pads.
                string final = instructionBuilder + "\n\n" +
                      $"CONVERSATION HISTORY (Last {response_context} messages):\n{lastMessagesString}\n\n" +
                      $"AVAILABLE AGENTS:\n{agentNameString}\n\n" +
                      $"MESSAGE ANALYSIS:\n{analysisContext}\n" +
                      "ANALYSIS TASK:\n" +
                      "1. Read the conversation history carefully\n" +
                      "2. Pay attention to the message analysis above\n" +
                      "3. Identify who was last addressed or asked a question\n" +
                      "4. Determine if the conversation should continue with an agent or pass to users\n" +
                      "5. If an agent should respond, choose the most appropriate one\n" +
                      "6. If users should respond (e.g., last message addressed users, was a conclusion, or general statement), return -1\n\n" +
                      "Based on this analysis, determine the index of the next agent who should respond, or -1 if the conversation should be passed to the users.";

                // With strict structured output, the reply must be an object with exactly one
                // integer field, next_responder. The integer is not range-limited here; the bounds
                // are checked after parsing.
                JObject schema = new JObject
                {
                    ["type"] = "json_schema",
                    ["name"] = "next_responder",
                    ["schema"] = new JObject
                    {
                        ["type"] = "object",
                        ["properties"] = new JObject
                        {
                            ["next_responder"] = new JObject
                            {
                                ["type"] = "integer",
                                ["description"] = "The index of the next agent who should respond (must be a valid index from the available agents list)"
                            }
                        },
                        ["required"] = new JArray { "next_responder" },
                        ["additionalProperties"] = false
                    },
                    ["strict"] = true
                };

                JArray modalities = new JArray();
                modalities.Add("text");
               

                string responseUrl = $"{base_path}/responses";

                JObject payload = new JObject
                {
                    ["model"] = model,
                    ["input"] = final,
                    ["text"] = new JObject
                    {
                        ["format"] = schema
                    }
                };

                // The payload is sent as raw UTF-8 JSON bytes. RestUtility receives no headers
                // here, so any content type or authorization must be added inside that utility.
                byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(payload.ToString());

                var job = await RestUtility.DispatchRequest(
                    "POST",
                    responseUrl,
                    jsonBytes,
                    null,
                    null,
                    false,
                    false,
                    true,
                    null,
                    null,
                    null,
                    false,
                    null
                );

                // A direct cast throws InvalidCastException if the utility returns a non-JObject
                // value; only a null result reaches the null check below.
                JObject json = (JObject)job;

                UnityEngine.Debug.Log("Parsed response in GetNextResponder: " + json?.ToString());
                
                if (json == null)
                {
                    UnityEngine.Debug.LogError("Response is null");
                    return null;
                }
                // Each step of output[0].content[0].text is checked in turn so that a malformed
                // reply returns null instead of throwing on indexing.
                if (json["output"] == null)
                {
                    UnityEngine.Debug.LogError("Response missing 'output' field");
                    return null;
                }
               
                JArray outputs = json["output"] as JArray;
                if (outputs == null || outputs.Count == 0)
                {
                    UnityEngine.Debug.LogError("Response 'output' is not an array or is empty");
                    return null;
                }
                
                if (outputs[0]?["content"] == null)
                {
                    UnityEngine.Debug.LogError("Response missing 'content' field in first output");
                    return null;
                }
                
                JArray content = outputs[0]?["content"] as JArray;
                if (content == null || content.Count == 0)
                {
                    UnityEngine.Debug.LogError("Response 'content' is not an array or is empty");
                    return null;
                }
                

                if (content[0]?["text"] == null)
                {
                    UnityEngine.Debug.LogError("Response missing 'text' field in first content");
                    return null;
                }

                string jsonContent = (string)content[0]?["text"];
                UnityEngine.Debug.Log("Content string: " + jsonContent);
                
                // JObject.Parse throws on malformed text. That exception is not caught in this
                // method, so it leaves through the finally and reaches the caller's catch.
                JObject nextResponder = JObject.Parse(jsonContent);
                if (nextResponder["next_responder"] == null)
                {
                    UnityEngine.Debug.LogError("Response missing 'next_responder' field in content JSON");
                    return null;
                }
             

                //get the node parsing as int

                int index = (int)nextResponder["next_responder"];
                UnityEngine.Debug.Log($"(GetNextResponder - AI selected index: {index})");

                // Validate agent selection
                if (index >= 0 && index < agents.Count)
                {
                    UnityEngine.Debug.Log($"(GetNextResponder - Selected agent: {agents[index].Name})");
                    
                    // Prevent immediate back-and-forth between same agents
                    // Check if the selected agent is different from who just spoke
                    if (requester != null && agents[index] == requester.agent)
                    {
                        UnityEngine.Debug.LogWarning($"(GetNextResponder - AI selected the same agent that just spoke: {agents[index].Name})");
                        UnityEngine.Debug.LogWarning($"(GetNextResponder - Returning null to prevent infinite loop)");
                        return null; // Prevent same agent from responding twice
                    }
                }
                else if (index == -1)
                {
                    UnityEngine.Debug.Log("(GetNextResponder - AI selected users as next responder)");
                }
                else
                {
                    UnityEngine.Debug.Log($"(GetNextResponder - Invalid index selected: {index})");
                }

                if (index == -1)
                {
                    return null;
                }

                // Any index at or above agents.Count, including user slots, returns null, just
                // like -1. An index below -1 reaches this line, fails the bound check and indexes
                // a negative position, which throws into the caller.
                return index < agents.Count ? agents[index] : null;
            }
            finally
            {
                // Always release guard, even if exceptions occur
                isComputingNextResponder = false;
                UnityEngine.Debug.Log($"GetNextResponder completed and guard released");
            }
            
        }

        /// <summary>
        /// Get the last 'response_context' messages formatted to strings in order of sent.
        /// Used for the next '_responsder' call to choose the right responder.
        /// </summary>
        public List<string> GetLastMessages()
        {
            List<string> formatted = new List<string>();

            if (messages.Count > 0)
            {
                for (int i = Math.Max(0, messages.Count - response_context); i < messages.Count; i++)
                {
                    string message = messages[i].GetFormattedMessage();
                    formatted.Add(message ?? "");
                }
            }

            return formatted;
        }
        
        /// <summary>
        /// Analyzes the last message to determine if it was addressed to a specific agent or to everyone.
        /// This helps the conversation manager decide if another agent should respond.
        /// </summary>
        /// <returns>Tuple containing whether the last message was addressed to everyone and which agent was addressed</returns>
        private (bool isToUser, bool isToSpecificAgent, string lastAgentName, bool hasQuestion, bool isConclusion) AnalyzeLastMessage()
        {
            // With no messages every flag is false, and the enhanced context and analysis fall
            // back to their "general statement" branches.
            if (messages.Count == 0)
            {
                return (false, false, "", false, false);
            }

            // Get the formatted last message for analysis
            var lastMessage = messages[messages.Count - 1];
            // The formatted form is analysed, not the raw content. A sender name inside the
            // formatted string therefore takes part in every match below.
            var lastMessageContent = lastMessage.GetFormattedMessage()?.ToLower() ?? "";

            // Check if the message contains questions or explicit addressing
            bool isToUser = lastMessageContent.Contains("you") ||
                            lastMessageContent.Contains("user") ||
                            users.Any(u => lastMessageContent.Contains(u.Name.ToLower()));

            // Check if any agent's name is in the message
            string lastAgentName = "";
            bool isToSpecificAgent = false;

            // First check for explicit agent names in message content
            foreach (var agent in agents)
            {
                if (lastMessageContent.Contains(agent.Name.ToLower()))
                {
                    isToSpecificAgent = true;
                    lastAgentName = agent.Name;
                    break;
                }
            }

            // Check for question patterns
            bool hasQuestion = lastMessageContent.Contains("?") ||
                              lastMessageContent.Contains("what") ||
                              lastMessageContent.Contains("how") ||
                              lastMessageContent.Contains("why") ||
                              lastMessageContent.Contains("when") ||
                              lastMessageContent.Contains("where") ||
                              lastMessageContent.Contains("can you") ||
                              lastMessageContent.Contains("could you") ||
                              lastMessageContent.Contains("would you");

            // Check for conclusion patterns
            bool isConclusion = lastMessageContent.Contains("thank you") ||
                               lastMessageContent.Contains("that's all") ||
                               lastMessageContent.Contains("that is all") ||
                               lastMessageContent.Contains("goodbye") ||
                               lastMessageContent.Contains("see you") ||
                               lastMessageContent.Contains("farewell") ||
                               lastMessageContent.Contains("in conclusion") ||
                               lastMessageContent.Contains("to summarize");

            return (isToUser, isToSpecificAgent, lastAgentName, hasQuestion, isConclusion);
        }

        /// <summary>
        /// Adds a message to the conversation from one of the conversation participants (agents or users).
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exclude">Used to exclude agents from the message</param>
        public async Task AddMessage(ConversationMessage message, Agent exclude = null)
        {
            // Empty content is dropped without touching the transcript, agent histories or the
            // file. A null message throws here instead.
            if (string.IsNullOrEmpty(message.content))
            {
                UnityEngine.Debug.Log("(Message is null)");
                return;
            }

            string transcript_message;

            // A name is shown only when both the manager and the sender allow it. Otherwise only
            // the raw content goes into the on-screen transcript.
            if (showSpeakerNameInTranscript && message.sender.showSpeakerNameInTranscript)
            {
                transcript_message = message.GetFormattedMessage();
            }
            else
            {
                transcript_message = message.content;
            }

            // Needs conversationInterface. Start assigns one, but a call before Start, or after
            // Start created a bare interface and returned early, depends on that component.
            conversationInterface.AddToTranscript(transcript_message);

            // Send the message to all agents except the exclude agent
            foreach (var agent in agents)
            {
                // The responding agent is excluded because its own reply is assumed to be in its
                // history from generation, so it is not added twice.
                if (agent != exclude)
                {
                    agent.AddMessage(message);
                }
            }

            // Add the message to the conversation history
            this.messages.Add(message);

            // Save the transcript to file
            SaveTranscriptToFile("transcript");
        }

        /// <summary>
        /// Saves the conversation transcript to a file in the persistent data directory
        /// </summary>
        /// <param name="filename">The name of the file to save (optional, will use default if null)</param>
        /// <returns>The full path to the saved file</returns>
        public string SaveTranscriptToFile(string filename = null)
        {
            try
            {
                // Generate filename if not provided
                if (string.IsNullOrEmpty(filename))
                {
                    var timestamp = System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                    filename = $"conversation_transcript_{timestamp}.txt";
                }

                // Ensure filename has .txt extension if not already present
                if (!filename.EndsWith(".txt", System.StringComparison.OrdinalIgnoreCase))
                {
                    filename += ".txt";
                }

                // Combine with persistent data path
                var fullPath = System.IO.Path.Combine(Application.persistentDataPath, filename);

                // Create transcript content
                var transcriptContent = new System.Text.StringBuilder();
                transcriptContent.AppendLine("=== VALVIVEL Labs AI Conversation Transcript ===");
                transcriptContent.AppendLine($"Generated: {System.DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                transcriptContent.AppendLine($"Total Messages: {messages.Count}");
                transcriptContent.AppendLine("==========================================");
                transcriptContent.AppendLine();

                // Add conversation context if available
                if (!string.IsNullOrEmpty(conversationContext))
                {
                    transcriptContent.AppendLine("CONVERSATION CONTEXT:");
                    transcriptContent.AppendLine(conversationContext);
                    transcriptContent.AppendLine();
                }

                // Add active conversation context if available
                if (!string.IsNullOrEmpty(activeConversationContext))
                {
                    transcriptContent.AppendLine("ACTIVE CONVERSATION CONTEXT:");
                    transcriptContent.AppendLine(activeConversationContext);
                    transcriptContent.AppendLine();
                }

                transcriptContent.AppendLine("CONVERSATION MESSAGES:");
                transcriptContent.AppendLine("=====================");

                // Add all messages
                for (int i = 0; i < messages.Count; i++)
                {
                    var message = messages[i];
                    var formattedMessage = message.GetFormattedMessage();
                    transcriptContent.AppendLine($"[{i + 1}] {formattedMessage}");
                }

                // Write to file
                System.IO.File.WriteAllText(fullPath, transcriptContent.ToString());

                UnityEngine.Debug.Log($"Transcript saved to: {fullPath}");
                return fullPath;
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"Error saving transcript: {e.Message}");
                return null;
            }
        }


        public void AddAgent(GameObject avatar, string name, string id, string voice)
        {
            // Values are applied only to a newly added Agent. An existing Agent keeps its own
            // voice, name and persona id, and the arguments are ignored.
            Agent person_ai = avatar.GetComponent<Agent>();
            if (person_ai == null)
            {
                person_ai = avatar.AddComponent<Agent>();
                person_ai.voice = voice;
                person_ai.Name = name;
                person_ai.personaId = id;
            }

            AddAgent(person_ai);
        }

        public void AddAgent(Agent agent)
        {
            if (agent == null)
            {
                UnityEngine.Debug.LogError("Agent is null");
                return;
            }

            // Re-adding is allowed. The list stays free of duplicates, but initialization and
            // SetConversation still run each time.
            if (!agents.Contains(agent))
            {
                agents.Add(agent);
            }

            // Check if agent needs initialization
            if (!agent.IsInitialized && agent.initializeOnAwake)
            {
                agent.Initialize(agent.personaId);
            }

            agent.SetConversation(this);
        }

        public void RemoveAgent(Agent avatar)
        {
            // GetComponent on an Agent returns that same component or a sibling Agent on its
            // GameObject. A null argument throws here.
            Agent person_ai = avatar.GetComponent<Agent>();
            agents.Remove(person_ai);
            person_ai.SetConversation(null);
        }

        public void AddUser(User user)
        {
            // Duplicates are ignored and OnUserAdded fires only for a real addition.
            if (users.Contains(user)) return;
            users.Add(user);
            user.SetCurrentConversation(this);
            OnUserAdded?.Invoke(user);
        }

        public void RemoveUser(User user)
        {
            if (!users.Contains(user)) return;
            users.Remove(user);
            // The user's conversation is cleared only if it still points here, so a user already
            // moved to another manager is not detached from it.
            if (user.CurrentConversation == this)
            {
                user.SetCurrentConversation(null);
            }
            OnUserRemoved?.Invoke(user);
        }


        /// <summary>
        /// Sets the active speaker in the conversation.
        /// </summary>
        /// <param name="conversationParticipant">The speaker to set as active</param>
        public void SetActiveSpeaker(AIConversationParticipant conversationParticipant)
        {
            // Setting the same speaker again does nothing and raises no event, so OnSpeakerChanged
            // fires only on real changes.
            if (conversationParticipant == activeSpeaker)
            {
                UnityEngine.Debug.Log("SetActiveSpeaker: Active speaker is already set to the same participant");
                return;
            }

            // A user cannot take the floor while an agent holds it. Moving from an agent to null
            // is allowed, and that is how the finally blocks release it.
            if (activeSpeaker != null &&
                activeSpeaker.agent != null &&
                conversationParticipant != null &&
                conversationParticipant.user != null)
            {
                UnityEngine.Debug.LogError("Cannot set active speaker to a user when an agent is speaking");
                return;
            }

            activeSpeaker = conversationParticipant;

            OnSpeakerChanged?.Invoke(activeSpeaker);
        }

        [SerializeField] private bool showSpeakerNameInTranscript = true;
        public JObject conversation_history;

        private void Awake()
        {
            // The last manager to wake becomes Instance. With several managers in a scene,
            // Instance points to whichever Awake ran last.
            Instance = this;

            // The explicit cast uses Unity's object test, so a destroyed agentsRoot is skipped as
            // well as a null one.
            if ((bool)agentsRoot)
            {
                var items = agentsRoot.GetComponentsInChildren<Agent>();
                foreach (var item in items)
                {
                    if (!agents.Contains(item))
                    {
                        agents.Add(item);
                    }
                    
                }
            }

            // AddAgent already calls SetConversation, so the second call only repeats the
            // assignment.
            foreach (var agent in agents)
            {
                AddAgent(agent);
                agent.SetConversation(this);
            }

            // Matching the cached radius stops the first Update from firing
            // OnInfluenceRadiusChanged for the starting value.
            lastInfluenceRadius = influenceRadius;

            // Only managers with UseInfluenceRadius set at Awake are registered. Turning it on
            // later does not add the manager to the overlap set.
            RegisterConversationManager(this);


           

        }

        /// <summary>
        /// Initializes the conversation by loading the conversation interface.
        /// </summary>
        private void Start()
        {
            // cache reference to the conversation interface else use singleton reference
            if (!conversationInterface)
            {
                conversationInterface = GetComponentInChildren<AIConversationInterface>();
            }
            if (!conversationInterface)
            {
                conversationInterface = AIConversationInterface.Instance;
            }
            if (!conversationInterface)
            {
                conversationInterface = gameObject.AddComponent<AIConversationInterface>();
                // A newly added interface is not initialized here. Start returns before agents are
                // re-added, before the user is set up, and before IsInitialized is set.
                return;
            }
            conversationInterface.Initialize(this);

            // So conversation manager has something to play
            foreach (var agent in agents)
            {
                AddAgent(agent.gameObject, agent.Name, agent.personaId, agent.voice);
            }

            // Single-user mode keeps exactly one participant named "User". It reuses any User in
            // the scene, or else creates one, and always renames it.
            if (singleUser)
            {
                users.Clear();
                User user = FindAnyObjectByType<User>();
                if (user == null)
                {
                    user = new GameObject("User").AddComponent<User>();
                }

                user.Name = "User";
                AddUser(user);
            }
            else
            {
                foreach (var user in users)
                {
                    if (user != null)
                    {
                        user.SetCurrentConversation(this);
                    }
                }
            }

            CurrentState = ConversationState.Idle; // Initialize state
            
            // Subscribers run before IsInitialized becomes true, so a handler that checks
            // IsInitialized sees false.
            onInitialized?.Invoke();
            IsInitialized = true;
        }

        private float lastInfluenceRadius = -1f;
        private Stopwatch optimizationTimer = new Stopwatch();

        private void Update()
        {
            // Handle influence radius changes
            if (!Mathf.Approximately(influenceRadius, lastInfluenceRadius))
            {
                OnInfluenceRadiusChanged?.Invoke(influenceRadius);
                lastInfluenceRadius = influenceRadius;
            }

            TrackManagerMovement(this);

            // Membership follows distance only in Play Mode. It uses the AgentDaemon registry,
            // which must exist whenever this runs.
            if (Application.isPlaying && allowDynamicMembership)
            {
                UpdateOverlappingAgents();
            }
        }

        private void OnDestroy()
        {
            UnregisterConversationManager(this);
        }

        private void UpdateOverlappingAgents()
        {
            if (!UseInfluenceRadius) return;
            foreach (var kvp in AgentDaemon.Instance.agents)
            {
                var agent = kvp.Value;
                if (agent == null) continue;
                float dist = Vector3.Distance(transform.position, agent.transform.position);
                // Add the agent if not already present and within range
                if (dist < InfluenceRadius)
                {
                    if (!agents.Contains(agent))
                        AddAgent(agent);
                }
                // Remove the agent if present and out of range
                else if (agents.Contains(agent))
                {
                    RemoveAgent(agent);
                }
            }
        }

        /// <summary>
        /// Interrupts the conversation if it is busy.
        /// </summary>
        public void Interrupt()
        {
            CancelAllOperations();
        }

        private void CancelAllOperations()
        {
            // The flag is polled, not pushed. Awaits already in flight run to completion, and the
            // next IsCancelled check throws into the catch.
            isCancelled = true;
            StopStreamingResponse();
            RemoveLastMessageFromAgentsIfNotSpeaking();
            foreach (var agent in agents)
            {
                agent.Interrupt();
            }
        }

        private void RemoveLastMessageFromAgentsIfNotSpeaking()
        {
            // Messages are rolled back only while a turn is busy and before speech begins. Once
            // speech begins the reply counts as said and stays in history.
            if (busy && CurrentState != ConversationState.AgentSpeaking)
            {
                UnityEngine.Debug.Log($"(Removing last message from agents due to cancellation before speaking started)");
                // Remove from ConversationManager's messages list FIRST
                if (messages.Count > 0)
                {
                    var lastMessage = messages[messages.Count - 1];
                    var messageToRemove = lastMessage.GetFormattedMessage();
                    // Only the manager's list is trimmed. The file and the on-screen transcript
                    // keep the removed line until the next save rewrites the file.
                    messages.RemoveAt(messages.Count - 1);
                    UnityEngine.Debug.Log($"(Removed last message from conversation manager: {messageToRemove})");
                }

                // Now remove from agents
                foreach (var agent in agents)
                {
                    // Every agent drops its last entry, including the agent that was excluded when
                    // the message was added. Their histories can then differ by one.
                    agent.RemoveLastMessage();
                }
            }
            else
            {
                UnityEngine.Debug.Log($"(Not removing messages - agent is already speaking, messages have been finalized to transcript)");
            }
        }

        public bool IsCancelled()
        {
            return isCancelled;
        }

        /// <summary>
        /// Resets the cancellation state of the conversation manager.
        /// </summary>
        public void ResetCancellation()
        {
            UnityEngine.Debug.Log("Resetting cancellation");
            isCancelled = false;
        }

        #region Overlap Detection System

        // Static system for tracking agent movements and global overlap detection
        private static HashSet<AIConversationManager> activeConversationManagers = new HashSet<AIConversationManager>();
        private static HashSet<Agent> trackedAgents = new HashSet<Agent>();
        private static Dictionary<Agent, Vector3> lastAgentPositions = new Dictionary<Agent, Vector3>();
        private static Dictionary<AIConversationManager, Vector3> lastManagerPositions = new Dictionary<AIConversationManager, Vector3>();

        /// <summary>
        /// Checks for overlaps with other conversation managers and agents based on influence radius
        /// </summary>
        /// <returns>True if overlaps are detected, false otherwise</returns>
        public bool CheckForOverlaps()
        {
            if (!useInfluenceRadius) return false;

            // Find the conversation managers that these overlapping agents belong to
            HashSet<AIConversationManager> overlappingAgentManagers = new HashSet<AIConversationManager>();
            // A tracked agent that has a soloConversation marks that manager as part of an
            // agent-manager pair. Such pairs are left out of the manager-to-manager checks below.
            foreach (var agent in trackedAgents)
            {
                if (agent != null && agent.soloConversation != null)
                {
                    overlappingAgentManagers.Add(agent.soloConversation);
                }
            }



            // If this conversation manager is one of the overlapping agent managers, skip all overlap detection
            if (overlappingAgentManagers.Contains(this))
            {
                return false;
            }

            // Check for overlaps with other conversation managers, excluding those involved in agent overlaps
            foreach (var otherManager in activeConversationManagers)
            {
                if (otherManager == this) continue;

                // Skip if this other manager is one of the agent manager pair
                if (overlappingAgentManagers.Contains(otherManager)) continue;

                float distance = Vector3.Distance(transform.position, otherManager.transform.position);
                // Two circles overlap when the centre distance is less than the sum of the radii.
                // For example, radii 5 and 3 overlap below 8 units apart; exactly 8 does not
                // count.
                float combinedRadius = influenceRadius + otherManager.influenceRadius;

                if (distance < combinedRadius)
                {
                    // Stops at the first hit. The event fires once per check, not once per
                    // overlap; GetOverlapDetails lists them all.
                    OnOverlapsDetected?.Invoke();
                    return true;
                }
            }

            // Check for overlaps with agents not assigned to this conversation manager
            foreach (var agent in trackedAgents)
            {
                if (agent == null) continue;

                // Skip agents that are assigned to this conversation manager
                if (agent.CurrentConversation == this) continue;

                float distance = Vector3.Distance(transform.position, agent.transform.position);
                float combinedRadius = influenceRadius + agent.influenceRadius;

                if (distance < combinedRadius)
                {
                    OnOverlapsDetected?.Invoke();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets detailed information about all overlaps for debugging
        /// </summary>
        /// <returns>List of overlap descriptions</returns>
        public List<string> GetOverlapDetails()
        {
            // Uses the same rules as CheckForOverlaps but gathers every hit, and fires no event.
            List<string> overlaps = new List<string>();

            if (!useInfluenceRadius)
            {
                return overlaps;
            }

            // Find the conversation managers that these overlapping agents belong to
            HashSet<AIConversationManager> overlappingAgentManagers = new HashSet<AIConversationManager>();
            foreach (var agent in trackedAgents)
            {
                if (agent != null && agent.soloConversation != null)
                {
                    overlappingAgentManagers.Add(agent.soloConversation);
                }
            }

            // If this conversation manager is one of the overlapping agent managers, return empty overlaps
            if (overlappingAgentManagers.Contains(this))
            {
                return overlaps;
            }

            // Check for overlaps with other conversation managers, excluding those involved in agent overlaps
            foreach (var otherManager in activeConversationManagers)
            {
                if (otherManager == this) continue;

                // Skip if this other manager is one of the agent manager pair
                if (overlappingAgentManagers.Contains(otherManager)) continue;

                float distance = Vector3.Distance(transform.position, otherManager.transform.position);
                float combinedRadius = influenceRadius + otherManager.influenceRadius;

                if (distance < combinedRadius)
                {
                    overlaps.Add($"Conversation Manager '{otherManager.name}' (Distance: {distance:F2}, Combined Radius: {combinedRadius:F2})");
                }
            }

            // Check for overlaps with agents not assigned to this conversation manager
            foreach (var agent in trackedAgents)
            {
                if (agent == null) continue;

                // Skip agents that are assigned to this conversation manager
                if (agent.CurrentConversation == this) continue;

                float distance = Vector3.Distance(transform.position, agent.transform.position);
                float combinedRadius = influenceRadius + agent.influenceRadius;

                if (distance < combinedRadius)
                {
                    overlaps.Add($"Agent '{agent.Name}' (Distance: {distance:F2}, Combined Radius: {combinedRadius:F2})");
                }
            }

            return overlaps;
        }

        /// <summary>
        /// Call this method when an agent moves to automatically check for overlaps
        /// </summary>
        /// <param name="agent">The agent that moved</param>
        public static void TrackAgentMovement(Agent agent)
        {
            if (agent == null) return;

            Vector3 currentPos = agent.transform.position;

            if (lastAgentPositions.ContainsKey(agent))
            {
                Vector3 lastPos = lastAgentPositions[agent];
                // Moves of 0.01 units or less are ignored and the stored position is kept, so slow
                // drift builds up until the total passes the threshold.
                if (Vector3.Distance(currentPos, lastPos) > 0.01f) // Small threshold to detect movement
                {
                    // Check overlaps for all conversation managers
                    CheckOverlapsForAllManagers();
                    lastAgentPositions[agent] = currentPos;
                }
            }
            else
            {
                // The first sighting only records the position. No overlap check runs until a
                // later move.
                lastAgentPositions[agent] = currentPos;
                trackedAgents.Add(agent);
            }
        }

        /// <summary>
        /// Call this method when a conversation manager moves to automatically check for overlaps
        /// </summary>
        /// <param name="manager">The conversation manager that moved</param>
        public static void TrackManagerMovement(AIConversationManager manager)
        {
            // Managers with the radius turned off are never tracked, so their moves trigger no
            // checks.
            if (manager == null || !manager.UseInfluenceRadius) return;

            Vector3 currentPos = manager.transform.position;

            if (lastManagerPositions.ContainsKey(manager))
            {
                Vector3 lastPos = lastManagerPositions[manager];
                if (Vector3.Distance(currentPos, lastPos) > 0.01f) // Small threshold to detect movement
                {
                    // Check overlaps for all conversation managers
                    CheckOverlapsForAllManagers();
                    lastManagerPositions[manager] = currentPos;
                }
            }
            else
            {
                lastManagerPositions[manager] = currentPos;
            }
        }

        /// <summary>
        /// Registers a conversation manager for overlap detection
        /// </summary>
        /// <param name="manager">Conversation manager to register</param>
        public static void RegisterConversationManager(AIConversationManager manager)
        {
            if (manager != null && manager.UseInfluenceRadius)
            {
                activeConversationManagers.Add(manager);
                lastManagerPositions[manager] = manager.transform.position;
            }
        }

        /// <summary>
        /// Unregisters a conversation manager from overlap detection
        /// </summary>
        /// <param name="manager">Conversation manager to unregister</param>
        public static void UnregisterConversationManager(AIConversationManager manager)
        {
            if (manager != null)
            {
                activeConversationManagers.Remove(manager);
                lastManagerPositions.Remove(manager);
            }
        }

        /// <summary>
        /// Registers an agent for movement tracking
        /// </summary>
        /// <param name="agent">Agent to register</param>
        public static void RegisterAgent(Agent agent)
        {
            if (agent != null)
            {
                trackedAgents.Add(agent);
                lastAgentPositions[agent] = agent.transform.position;
            }
        }

        /// <summary>
        /// Unregisters an agent from movement tracking
        /// </summary>
        /// <param name="agent">Agent to unregister</param>
        public static void UnregisterAgent(Agent agent)
        {
            if (agent != null)
            {
                trackedAgents.Remove(agent);
                lastAgentPositions.Remove(agent);
            }
        }

        /// <summary>
        /// Checks overlaps for all registered conversation managers
        /// </summary>
        private static void CheckOverlapsForAllManagers()
        {
            // Managers destroyed without OnDestroy can remain in the set. The null test relies on
            // Unity's destroyed-object comparison to skip them.
            foreach (var manager in activeConversationManagers)
            {
                if (manager != null && manager.UseInfluenceRadius)
                {
                    bool hasOverlaps = manager.CheckForOverlaps();
                    if (hasOverlaps)
                    {
                        List<string> overlaps = manager.GetOverlapDetails();
                        Debug.LogWarning($"Movement detected: AIConversationManager '{manager.name}' now has overlapping influence radius.\nOverlaps detected:\n{string.Join("\n", overlaps)}");
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Make a single string with all participant names in the conversation context
        /// </summary>
        /// <returns>Every participant name separated by a comma</returns>
        public string GetAllParticipantNamesExcludingActiveSpeaker(AIConversationParticipant excludeParticipant = null)
        {
            List<string> names = new();
            foreach (var agent in agents)
            {
                names.Add(agent.Name);
            }
            foreach (var user in users)
            {
                names.Add(user.Name);
            }

            // Removes only the first matching name. If an agent and a user share a name, the other
            // still appears.
            if (excludeParticipant != null && names.Contains(excludeParticipant.Name))
            {
                names.Remove(excludeParticipant.Name);
            }

            // With one remaining participant the list is just that name. With none it is empty,
            // and the sentence reads "with ." in the context.
            return string.Join(", ", names);
        }

        private bool _isStreamingCancelled = false;

        public async Task StreamAndPlayAudio(Agent agent, string text, System.Action<string, AudioClip> onChunkAboutToPlay = null)
        {   
            onFullResponseGenerated?.Invoke(text);

            // Reset at the start of each stream, so a StopStreamingResponse sent before this call
            // has no effect on it.
            _isStreamingCancelled = false;

            // Chunks come from the sanitized text, while onFullResponseGenerated above received
            // the unsanitized text.
            string sanitizedText = OpenAIAPI.SanitizeForTTS(text);

            var chunks = StreamingPlaybackManager.ChunkText(sanitizedText);
            // Empty chunking still ends the thinking state, so the agent's visuals do not stay
            // stuck.
            if (chunks.Count == 0)
            {
                agent.OnStopThinking?.Invoke();
                return;
            }

            string initialContext = agent.voiceInstructions + " " + GetContextInstructions(TTSContext.Start);
            // Only the first chunk is requested before the loop. Later chunks are fetched one
            // ahead while the current chunk plays, so at most two requests are in flight.
            Task<AudioClip> nextAudioTask = OpenAIAPI.TextToSpeech(chunks[0], agent.voice, initialContext, "gpt-4o-mini-tts", this);

            for (int i = 0; i < chunks.Count; i++)
            {
                // Cancellation is checked before and after each await. An early return skips
                // OnStopSpeaking and OnSuccessfulCompletion.
                if (_isStreamingCancelled)
                {
                    return;
                }

                // Wait for the pre-fetched audio clip to be ready
                AudioClip audio = await nextAudioTask;

                // Notify chunk was generated
                onResponseChunkGenerated?.Invoke(chunks[i], audio.length);

                if (_isStreamingCancelled)
                {
                    return;
                }

                // Start fetching the next chunk's audio immediately if it exists
                if (i + 1 < chunks.Count)
                {
                    string nextChunk = chunks[i + 1];
                    // An empty chunk is not fetched. nextAudioTask then keeps the completed task,
                    // and the same clip is awaited and played again for the empty slot.
                    if (!string.IsNullOrEmpty(nextChunk))
                    {
                        // The last chunk gets the End tone and chunks in between get Middle. A
                        // single chunk keeps the Start tone only.
                        TTSContext nextContext = (i + 1 == chunks.Count - 1) ? TTSContext.End : TTSContext.Middle;
                        string contextGuide = agent.voiceInstructions + " " + GetContextInstructions(nextContext);
                        nextAudioTask = OpenAIAPI.TextToSpeech(nextChunk, agent.voice, contextGuide, "gpt-4o-mini-tts", this);
                    }
                }


                // Play the current audio clip if it exists
                if (audio != null)
                {
                    // Notify that the chunk is about to play
                    onChunkAboutToPlay?.Invoke(chunks[i], audio);
                    // The thinking-to-speaking switch happens only once, on the first chunk.
                    if (i == 0) // Stop thinking on the first chunk
                    {
                        agent.OnStopThinking?.Invoke();
                        agent.OnStartSpeaking?.Invoke();
                    }

                    // The stop flag is false so each chunk is queued after the one before rather
                    // than cutting it off.
                    await agent.PlayResponse(audio, invokeStopSpeaking: false);
                }
            }

            // OnStopSpeaking fires only if the agent still reports speaking, while
            // OnSuccessfulCompletion fires for every stream that reaches the end.
            if (agent.IsSpeaking)
            {
                agent.OnStopSpeaking?.Invoke();
            }

            agent.OnSuccessfulCompletion?.Invoke();
        }

        /// <summary>
        /// Cancels an ongoing streaming TTS response.
        /// </summary>
        public void StopStreamingResponse()
        {
            Debug.Log("AgentGroup: StopStreamingResponse called.");
            _isStreamingCancelled = true;
        }

        /// <summary>
        /// Returns the tone text that the streaming code appends after the agent's own voice
        /// instructions. Unknown values give an empty string.
        /// </summary>
        internal static string GetContextInstructions(TTSContext context)
        {


            switch (context)
            {
                case TTSContext.Start:
                    return "This is the beginning of a spoken response. Start with an engaging and introductory tone.";
                case TTSContext.Middle:
                    return "This is a continuation of a spoken response. Maintain a consistent, conversational tone. Don't add pauses at the beginning or end of the response.";
                case TTSContext.End:
                    return "This is the final part of a spoken response. End with a concluding and natural-sounding tone.";
                default:
                    return "";
            }
        }

        private static AIConversationManager instance = null;

        public static AIConversationManager Instance = null;
    }
}
