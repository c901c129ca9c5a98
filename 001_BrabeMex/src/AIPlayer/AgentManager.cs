using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using NaughtyAttributes;

namespace AIPlayer
{
    /// <summary>
    /// Coordinates the conversation: holds the agents and the shared message history, picks who
    /// replies next and chains agent-to-agent continuations until max_continuations is reached or
    /// streaming is cancelled.
    /// </summary>
    public class AgentManager : MonoBehaviour
    {
        private const string base_path = "https://api.aiproxy.example/api/v1/ai/proxy/openai";




#region VARIABLES

#region PUBLIC_VARIABLES
        private static AgentManager instance;
        public static AgentManager Instance;

        public bool multi_agent;
        [SerializeField]
        [Label("Max Continuations Between Agents")]
        public int max_continuations;

        [SerializeField, HideInInspector] public int current_continuations = 0;
        public UnityEvent OnBusy;
        public UnityEvent OnFree;
        public UnityEvent<ExperienceAgent> OnAgentCreated;
        

        public List<ExperienceAgent> Agents { get { return agents; } }
        public bool MultiAgent { get { return multi_agent; } }
        public bool IsBusy { get { return busy; } }
#endregion



#region PRIVATE_VARIABLES

        [SerializeField]
        private List<ExperienceAgent> agents = new List<ExperienceAgent>();
        private List<string> messages = new List<string>();


        private bool busy = false;

        // Streaming cancellation
        private bool _isStreamingCancelled = false;
#endregion


#endregion


#region FUNCTIONS

#region PUBLIC_FUNCTIONS


        public struct Response
        {
            public Transform speaker;
            public string text;
        }




        private void Awake()
        {
            // Only the public Instance field is assigned here. The last AgentManager to wake
            // becomes the one that static callers reach.
            Instance = this;

            // The events are created only when missing, so listeners wired in the Inspector are
            // kept.
            if (OnBusy == null) OnBusy = new UnityEvent();
            if (OnFree == null) OnFree = new UnityEvent();
            if (OnAgentCreated == null) OnAgentCreated = new UnityEvent<ExperienceAgent>();
        }

        /// <summary>
        /// Every busy change goes through here so that the OnBusy and OnFree listeners stay in step
        /// with IsBusy.
        /// </summary>
        public void SetBusy(bool busy)
        {
            this.busy = busy;
            if (busy) OnBusy?.Invoke();
            else OnFree?.Invoke();
        }



        /// <summary>
        /// Adds the ExperienceAgent component if it is missing, applies name, voice and voice
        /// instructions from agentData, and registers the agent only once. With no id, agentData
        /// must hold "system_instructions", or the read throws. With an id, the agent's own
        /// Initialize is awaited instead.
        /// </summary>
        public async Task CreateAgent(GameObject avatar, JObject agentData, string id = null)
        {
            if (avatar.GetComponent<ExperienceAgent>() == null) avatar.AddComponent<ExperienceAgent>();

            ExperienceAgent agent = avatar.GetComponent<ExperienceAgent>();

            if (agentData["name"] != null)
                agent.name = agentData["name"].Value<string>();
            if (agentData["voice"] != null)
                agent.voice = agentData["voice"].Value<string>();
            if (agentData["voice_instructions"] != null)
                agent.voiceInstructions = agentData["voice_instructions"].Value<string>();

            agent.id = id;
            if (id == null || id == "") agent.instructions = agentData["system_instructions"].Value<string>();
            else await agent.Initialize(id);

            if (!agents.Contains(agent))
            {
                Debug.Log("Adding agent: " + agent.name);
                agents.Add(agent);
            }
            else
            {
                Debug.Log("Agent already exists: " + agent.name);
            }

            // Fires even when the agent was already registered, so listeners can run more than
            // once for the same agent.
            OnAgentCreated.Invoke(agent);
        }




        /// <summary>
        /// Plays a reply that was already produced, then starts the continuation chain. Busy is
        /// always cleared in the finally block, including after a cancellation or an exception.
        /// </summary>
        public async Task PlayResponseAudioAndContinue(AgentResponse response, System.Action<string, AudioClip> onChunkAboutToPlay = null)
        {
            try
            {
                // Play main response audio
                if (response.audio != null)
                {
                    // The callback gets the full text together with the prebuilt clip. In the
                    // streaming path it gets the text and a null clip.
                    onChunkAboutToPlay?.Invoke(response.text, response.audio);
                    await response.agent.PlayMainResponseAudioAsync(response.audio);
                }
                else if (!string.IsNullOrEmpty(response.text))
                {
                    await StreamAndPlayAudio(response.agent, response.text, onChunkAboutToPlay);
                }
                else
                {
                    Debug.LogError("AgentManager: No response audio or text provided. Returning empty response.");
                }

                // Safety: If streaming cancelled during main response, don't queue continuation
                if (_isStreamingCancelled)
                {
                    return;
                }

                if (multi_agent && !string.IsNullOrEmpty(response.text))
                    await AddMessage("[" + response.agent.name + "] " + response.text, response.agent);

                // Continue the conversation between agents
                if (multi_agent && current_continuations < max_continuations)
                {
                    await ContinueConversation(response.text, skipStallSpeech: true);
                }

            }
            catch (Exception ex)
            {
                Debug.LogError($"[AgentManager] PlayResponseAudioAndContinue failed: {ex.Message}\n{ex}");
                // Setting the flag before stopping makes any continuation still awaiting stop at
                // its next check.
                _isStreamingCancelled = true;
                StopStreamingResponse();
            }
            finally
            {
                SetBusy(false);
            }
        }



        /// <summary>
        /// Returns an empty AgentResponse (null text and agent) on empty input or on failure. On
        /// success busy stays set, and PlayResponseAudioAndContinue is expected to clear it.
        /// </summary>
        public async Task<AgentResponse> GetResponse(string text, string user_name = "User")
        {
            if (string.IsNullOrEmpty(text))
            {
                Debug.LogError("AgentManager: No text provided.  Returning empty response.");
                return new AgentResponse();
            }

            SetBusy(true);

            // Reset streaming state
            _isStreamingCancelled = false;

            // Reset continuation counter for this conversation
            current_continuations = 0;

            ExperienceAgent agent = null;

            try
            {
                // Append user message to conversation history
                await AddMessage("[" + user_name + "] " + text);

    
                // Normal behavior: determine next responder (single or multi-agent logic handled inside)
                agent = await GetNextResponder();
                // In multi-agent mode GetNextResponder returns null when it picks the user. The
                // call on a null agent then throws and lands in the catch.
                string responseString = await agent.GetResponse();
    
                responseString = TextUtility.NormalizeText(responseString); 

                var response = new AgentResponse
                {
                    text = responseString,
                    audio = null,
                    agent = agent
                };

                return response;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[AgentManager] GetResponse failed: {ex.Message}\n{ex}");
                if (agent != null) agent.StopResponse();
                SetBusy(false);
                return new AgentResponse();
            }
        }



        /// <summary>
        /// Speaks the text through ExperienceDialogueManager and drives the thinking and speaking
        /// events on the agent. Playback is awaited until it finishes or is stopped.
        /// </summary>
        private async Task StreamAndPlayAudio(ExperienceAgent agent, string text, Action<string, AudioClip> onChunkAboutToPlay = null)
        {
            if (string.IsNullOrEmpty(text))
            {
                // Safety net: ensure thinking stops if we can't play anything
                agent.OnStopThinking?.Invoke();
                return;
            }

            // Use ExperienceDialogueManager to play speech with chunked streaming
            bool playbackStarted = false;
            await ExperienceDialogueManager.Instance.PlaySpeechAsync(
                text,
                agent.voice,
                agent.voiceInstructions,
                agent.GetAudioSource,
                () =>
                {
                    // Callback when audio actually starts playing
                    playbackStarted = true;
                    onChunkAboutToPlay?.Invoke(text, null);

                    // Start visual feedback when audio actually starts
                    agent.OnStopThinking?.Invoke();
                    agent.OnStartSpeaking?.Invoke();
                }
            );

            // Safety net: if audio never started, stop thinking
            if (!playbackStarted)
            {
                agent.OnStopThinking?.Invoke();
            }

            // When playback was cancelled, OnStopSpeaking is left unfired here.
            if (!_isStreamingCancelled)
            {
                // Stop visual feedback when audio finishes
                agent.OnStopSpeaking?.Invoke();
            }
        }








        /// <summary>
        /// Runs one agent-to-agent turn and recurses until the counter reaches max_continuations,
        /// cancellation is requested, or the user is chosen as the next speaker. The counter is
        /// incremented before choosing, so max_continuations 3 gives at most three turns.
        /// </summary>
        public async Task ContinueConversation(string text, bool skipStallSpeech = false)
        {
            // Check if streaming was cancelled before starting
            if (_isStreamingCancelled)
            {
                return;
            }

            current_continuations++;

            ExperienceAgent agent = await GetNextResponder();
            // A null agent means the selector chose the user, so the chain stops and waits for
            // real input.
            if (agent == null)
            {
                return;
            }

            // Get continuation text
            string response = await agent.GetResponse();

            // The speaking agent is passed as exclude, so AddMessage adds the message to every
            // other agent.
            await AddMessage("[" + agent.name + "] " + response, agent);

            // Stream and play continuation audio with interruption checking
            await StreamAndPlayAudio(agent, response);

            // Check for cancellation after playback
            if (_isStreamingCancelled)
            {
                return;
            }

            // Recursively continue if needed
            if (current_continuations < max_continuations)
            {
                await ContinueConversation(response, skipStallSpeech);
            }
        }










        /// <summary>
        /// In single-agent mode this always returns agents[0], which throws if the list is empty.
        /// In multi-agent mode an LLM chooses an index: 0..Count-1 is an agent and Count is the
        /// user. The user_name parameter only labels that final option.
        /// </summary>
        public async Task<ExperienceAgent> GetNextResponder(string user_name = "User")
        {
            if (!multi_agent)
                return agents[0];


            string system_instructions = @"You are a conversation manager for a multi-agent chat system. Your task is to determine which agent should respond next.

IMPORTANT GUIDELINES:
1. Choose the agent that would most naturally respond next based on conversation flow
2. Consider who was asked a question or directly addressed
3. Try to maintain balanced participation across agents
4. Don't always choose the same agent repeatedly
5. Consider the capabilities and specialties of each agent

Respond ONLY with a JSON object containing the 'next_responder' field with the index of the chosen agent.";

            // Get the 5 most recent messages for context
            int messagesToInclude = 5;
            List<string> agentOptions = new List<string>();
            
            // Add AI agents to options with indices
            for (int i = 0; i < agents.Count; i++)
            {
                agentOptions.Add($"({i}) {agents[i].name}");
            }
            
            // Add User option at the end
            agentOptions.Add($"({agents.Count}) {user_name}");
            
            
            // Build conversation history and available agents
            List<string> historyLines = new List<string>();
            if (this.messages.Count > 0)
            {
                // Only the last five messages are sent. For example, with 12 messages, messages 7
                // through 11 are included, keeping their absolute indices as labels.
                int startIndex = Math.Max(0, this.messages.Count - messagesToInclude);
                for (int i = startIndex; i < this.messages.Count; i++)
                {
                    string msg = this.messages[i];
                    historyLines.Add($"Message {i}: {msg}");
                }
            }
            
            string conversationHistory = string.Join("\n", historyLines);
            string availableAgents = string.Join("\n", agentOptions);
            
            // Build the full system instruction with context
            string fullSystemInstruction = $@"{system_instructions}

CONVERSATION HISTORY:
{conversationHistory}

AVAILABLE AGENTS:
{availableAgents}

Based on this context, determine the index of the next agent who should respond.";


            // A strict JSON schema forces the reply to be exactly {"next_responder": int}, which
            // the parse below relies on.
            var text_format = new JObject{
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
                    ["required"] = new JArray() { "next_responder" },
                    ["additionalProperties"] = false
                },
                ["strict"] = true
            };

            var body = new JObject{
                ["model"] = "gpt-4o",
                ["input"] = fullSystemInstruction,
                ["text"] = new JObject{
                    ["format"] = text_format
                }
            };

            byte[] bodyRaw = Encoding.UTF8.GetBytes(body.ToString());

            string url = RestUtility.baseURL + "ai/proxy/openai/responses";
            object result = await RestUtility.DispatchRequest("POST", url, bodyRaw);
            var responseData = result as JObject;
            // Reads the first content item of the first output entry. Any other response shape
            // throws back to the caller.
            JObject responseJson = JObject.Parse((string)responseData["output"][0]["content"][0]["text"]);
            int index = responseJson["next_responder"].Value<int>();


            // If index is the User it equals the number of agents
            return index < agents.Count ? agents[index] : null;
        }





        /// <summary>
        /// Broadcasts the message to every agent's history except exclude, and then to the shared history used when
        /// choosing who speaks next. Empty messages are ignored.
        /// </summary>
        public async Task AddMessage(string message, ExperienceAgent exclude=null)
        {
            if(string.IsNullOrEmpty(message))
                return;

            int count = 0;

            foreach(ExperienceAgent agent in agents)
            {
                if (agent == exclude)
                    continue;

                agent.AddRawMessage(message);

                count++;
                // Yields a frame after every ten agents so a large agent list does not stall a
                // single frame.
                if(count%10==0) 
                    await Awaitable.NextFrameAsync();
            }

            messages.Add(message);
        }


        /// <summary>
        /// Stops all ongoing streaming response including web requests and TTS.
        /// </summary>
        public void StopStreamingResponse()
        {
            // Set cancellation flag to stop continuation chain
            _isStreamingCancelled = true;
            
            // Stop web request and cleanup streaming resources
            foreach(var agent in this.agents)
            {
                if (agent != null)
                {
                    agent.StopResponse();
                }
            }
            
            // Stop audio playback via ExperienceDialogueManager
            if (ExperienceDialogueManager.HasInstance)
            {
                ExperienceDialogueManager.Instance.StopSpeech();
            }
            
            // Reset busy state
            SetBusy(false);
        }














#region Play Text As Speech
        /// <summary>
        /// Plays transcribed chat text as speech.
        /// Uses the first agent in the list and its voice/voice instructions.
        /// Manages the busy state of AgentManager during playback.
        /// </summary>
        /// <param name="text">The text to be converted to speech and played.</param>
        public async Task PlayTextAsSpeech(string text)
        {
            if (string.IsNullOrEmpty(text) || agents.Count == 0)
            {
                Debug.LogWarning("[AgentManager] PlayTextAsSpeech: No text or no agents available.");
                return;
            }

            // Use the first agent for playback
            ExperienceAgent agent = agents[0];

            // Set busy state
            SetBusy(true);
            // Clears any earlier cancel so that OnStopSpeaking fires when this playback ends
            // normally.
            _isStreamingCancelled = false;

            try
            {
                // Play speech using the ExperienceDialogueManager
                bool playbackStarted = false;
                await ExperienceDialogueManager.Instance.PlaySpeechAsync(
                    text,
                    agent.voice,
                    agent.voiceInstructions,
                    agent.GetAudioSource,
                    () =>
                    {
                        playbackStarted = true;
                        // Start visual feedback when audio actually starts
                        agent.OnStopThinking?.Invoke();
                        agent.OnStartSpeaking?.Invoke();
                    }
                );

                // Safety net: if audio never started, stop thinking
                if (!playbackStarted)
                {
                    agent.OnStopThinking?.Invoke();
                }
                if (!_isStreamingCancelled)
                {
                    // Stop visual feedback when audio finishes
                    agent.OnStopSpeaking?.Invoke();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[AgentManager] PlayTextAsSpeech failed: {ex.Message}\n{ex}");
            }
            finally
            {
                SetBusy(false);
            }
        }
#endregion










        public void AddAgent(ExperienceAgent agent)
        {
            agents.Add(agent);
        }


#endregion


#region CONTROLLER_FUNCTIONS


        private void Start()
        {

            List<ExperienceAgent> existing_agents = GetComponentsInChildren<ExperienceAgent>(true).ToList();

            foreach(ExperienceAgent agent in existing_agents)
            {
                if(!agents.Contains(agent))
                    agents.Add(agent);

                // Initialize is not awaited, so OnAgentCreated fires before initialization
                // finishes. Agents that were already registered are initialized and announced
                // again.
                agent.Initialize(agent.id);

                OnAgentCreated.Invoke(agent);
            }
        }

#endregion
#endregion

    }
}
