/*
 * Runs a spoken conversation between the user and the scene's AI agents. Awake gathers every Agent
 * in the scene and, unless an experience deserializer already exists, sets them up from a default
 * profile or a downloaded experience, building the numbered options list. SendUserInput adds the
 * user's text to every agent's thread and to response_list, then picks a responder, asking a chat
 * model through RequestNextAgent when there are several agents, and queues that agent before
 * asking it for a reply. PlayNextResponse later takes the responder and its prepared message off
 * their queues together, shows and speaks the message, and in continuous mode starts the next
 * round. A raised hand stops this cycle until LowerHand runs.
 */
using OpenAI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using Agent = valvivel.web.ai.Agent;
using System.Collections;
using UnityEngine.Networking;
using DorsaVel;
using System.Text;
using NaughtyAttributes;
using AIPlayer;
using Photon.Pun;
using Newtonsoft.Json.Linq;
using valvivel.web.ai;

namespace valvivel.web.ai
{
    public class AgentManager : MonoBehaviourPun
    {
        
        private const string base_path = "https://portal.example/api/v1/openai-proxy";
        [SerializeField][Label("Experience ID")] private string experience_id;
        [SerializeField][Foldout("Settings")][Label("Special Instructions")][TextArea(3, 3)] public string special_instructions;
        [SerializeField][Foldout("Settings")][Label("Response Type")] public ResponseType response_type;
        /// <summary>
        /// Upper bound on agent_continuations in continuous mode; see PlayNextResponse.
        /// </summary>
        [SerializeField][Foldout("Settings")][Label("Max Continuations")] public int max_continuations;
        [SerializeField][Foldout("Settings")][Label("Default Agent")] public DefaultAgent default_agent;
        [SerializeField][Foldout("Settings")][Label("User Name")] public string user_name = "User";
        private Dictionary<string, string> format = new() { { "type", "json_object" } };
        [HideInInspector] public Agent current_agent;
        [HideInInspector] public List<ChatMessage> chat_messages;
        [HideInInspector] public List<string> response_list;
        public List<Agent> agents = new();
        public List<AgentData> agent_data;
        [HideInInspector] public bool hand_raised = false;
        [HideInInspector] public bool multiple_agents = false;
        [HideInInspector] public bool paused = false;
        public Queue<Agent> responder_queue = new();
        private RestUtility utility = new();
        private AgentInterface agent_interface;
        /// <summary>
        /// Counts agent replies in the current round: SendUserInput resets it to 1 and
        /// GetNextResponse increments it.
        /// </summary>
        private int agent_continuations = 1;
        /// <summary>
        /// Numbered choices sent to the selection model, written as "index:name,", where each
        /// agent's number is one more than its index in agents.
        /// </summary>
        private string options;
        [SerializeField] private bool networked;
        public enum ResponseType { single, continuous };
        public string GetExperienceID() => experience_id;

        public void AddResponse(string sender, string content) => response_list.Add($"[{sender}]: {content}");
        public void AddToTranscript(string username, string text)
        {
            agent_interface.AddToTranscript(username, text);
        }
        public void AddToTranscript(string text)
        {
            agent_interface.AddToTranscript(text);
        }
        public void SetCurrentAgent(Agent agent) => current_agent = agent;

        public event System.Action<Agent> agentFetchedSuccessfully;

        public bool SetNetworked(bool val) => networked = val;
        public bool GetNetworked() => networked;


        public event System.Action<string, string> on_transcript_update;

        /// <summary>
        /// Posts the messages as role/content pairs to the chat completions endpoint under
        /// base_path, using gpt-4o by default and asking for a JSON object reply, then returns
        /// choices[0].message.content. Request failures thrown by RestUtility pass through to the
        /// caller.
        /// </summary>
        private async Task<string> FetchChatResponse(List<(string, string)> messages, string model = null)
        {
            string url = base_path + "/chat/completions";
            string working_model = model ?? "gpt-4o";

            JObject payload = new()
            {
                ["model"] = working_model,
                ["messages"] = new JArray(),
                ["response_format"] = new JObject()
                {
                    ["type"] = "json_object"
                }
            };

            foreach ((string, string) t in messages)
            {
                string role = t.Item1;
                string content = t.Item2;

                ((JArray)payload["messages"]).Add(new JObject()
                {
                    ["role"] = role,
                    ["content"] = content
                });
            }

            byte[] bytes = Encoding.UTF8.GetBytes(payload.ToString());

            JObject response = (JObject)await utility.DispatchRequest("POST", url, bytes);

            return (string)response.SelectToken("choices[0].message.content");
        }

        public async void GetNextResponse()
        {
            // Counted before the request, so PlayNextResponse's continuation check sees this
            // reply.
            agent_continuations++;
            Agent conditional_agent = await RequestNextAgent();

            if (conditional_agent != null)
            {
                responder_queue.Enqueue(conditional_agent);
                conditional_agent.GetResponse();
            }
        }

        public async void SendUserInput(string content, string username = "")
        {
            // An empty username falls back to the configured user_name.
            string working_user_name = username == "" ? user_name : username;
            agent_continuations = 1;

            if (hand_raised)
            {
                LowerHand();
            }

            // Threads are updated one agent at a time, and each call is awaited before the next.
            foreach (Agent ag in agents)
            {
                await ag.AddMessageToThread(working_user_name, content);
            }
            AddResponse(working_user_name, content);
            AddToTranscript(working_user_name ?? "", content ?? "");
            on_transcript_update?.Invoke(working_user_name, content);
            agent_interface.ScrollToBottom();

            // A single agent always answers. With several agents, the model may return 0, which
            // means the user, and then no agent is queued. An empty agents list makes agents[0]
            // throw.
            Agent conditional_agent = agents.Count > 1 ? await RequestNextAgent() : agents[0];
            if (conditional_agent != null)
            {
                responder_queue.Enqueue(conditional_agent);
                conditional_agent.GetResponse();
            }
        }

        public void PlayNextResponse()
        {
            // Worked out before dequeuing. With max_continuations 3, the reply started by
            // SendUserInput finds the count at 1 and continues, two GetNextResponse rounds raise
            // it to 2 and then 3, and the third playback sees 3 < 3 as false and stops, giving
            // three replies per input.
            bool continuous = response_type == ResponseType.continuous && agent_continuations < max_continuations && multiple_agents;

            // While the hand is raised nothing is dequeued; otherwise both queues must hold an
            // entry, or Dequeue throws.
            if (!hand_raised)
            {
                Agent responding_agent = responder_queue.Dequeue();
                (string, AudioClip) message_tuple = responding_agent.response_queue.Dequeue();

                AddToTranscript(message_tuple.Item1);
                on_transcript_update?.Invoke("", message_tuple.Item1);
                agent_interface.ScrollToBottom();
                responding_agent.Speak(message_tuple.Item2);

                if (continuous)
                {
                    GetNextResponse();
                }
            }
        }

        

        public async Task<Agent> RequestNextAgent()
        {
            
            string conversation = "";

            // Only the last five entries are sent; with seven entries, the first two are skipped.
            conversation = response_list.Count > 5 ?
                           string.Join(", ", response_list.Skip(response_list.Count - 5)) :
                           string.Join(", ", response_list);

            string role_instructions = "Select who should respond next in the conversation." +
                " Respond with the number of the selection in json like this: {'selection': '1'} No one should ever speak twice in a row." +
                " \n " + 
                special_instructions +
                " \n " +
                "options: [" + options + "]";
            string user_instructions = "Last repsonses: ( " + conversation + " )";

            List<(string, string)> messages = new List<(string, string)>
            {
                ("system", role_instructions),
                ("user", user_instructions)
            };

            string content = await FetchChatResponse(messages);
            // Takes the first run of digits anywhere in the reply, so {"selection": "2"} gives 2.
            // A reply with no digits makes int.Parse throw, and a number above the agent count
            // makes the index below throw.
            int selection = int.Parse(Regex.Match(content, @"\d+").Value);

            Debug.Log($"SELECTION: {selection}");

            // 0 is the user's number in options, so no agent is returned.
            if (selection != 0)
            {
                return agents[selection - 1];
            }

            return null;
        }

        public async void SayOpeningStatment(int agentIndex, string statement)
        {
            // Speaks directly, without using the responder queue or the transcript.
            Agent agent = agents[agentIndex];

            AudioClip audio_clip = await agents[agentIndex].TextToSpeech(statement);
            agent.Speak(audio_clip);
        }

        public void AddAgent(Agent agent)
        {
            if (!agents.Contains(agent))
            {
                agents.Add(agent);
            }
        }

        public void RemoveAgent(Agent agent)
        {
            if (agents.Contains(agent))
            {
                agents.Remove(agent);
            }
        }

        /// <summary>
        /// Leaves response_list, options and the hand state unchanged.
        /// </summary>
        public void ClearExperience()
        {
            if (agents.Count > 0)
            {
                foreach (Agent ag in agents)
                {
                    ag.Reset();
                }
            }

            if (responder_queue != null)
            {
                responder_queue.Clear();
            }
            agent_interface.ClearTranscript();
        }

        public void Pause()
        {
            if (paused || current_agent == null)
            {
                return;
            }
            Debug.Log("Paused");
            current_agent.PauseSpeech();
            paused = true;
        }

        public void Resume()
        {
            if (!paused || current_agent == null)
            {
                return;
            }
            Debug.Log("Resumed");
            current_agent.ResumeSpeech();
            paused = false;
            current_agent.WaitForResponseEndWrapper();
        }

        /// <summary>
        /// Every agent is reset, and PlayNextResponse stays idle until LowerHand clears hand_raised
        /// and the responder queue.
        /// </summary>
        public void RaiseHand()
        {
             hand_raised = true;
             agent_interface.RaiseHand();
             foreach (Agent ag in agents)
             {
                ag.Reset();
             }
        }
        public void LowerHand()
        {
             hand_raised = false;
             responder_queue.Clear();
             agent_interface.LowerHand();
        }

        /// <summary>
        /// The empty check reads the experience_id field, while the download uses the id argument;
        /// Awake passes the field, so the two agree there.
        /// </summary>
        public async void FetchExperience(string id)
        {
            // If no experience module is specified... 
            if (String.IsNullOrEmpty(experience_id))
            {
                // ...automatically configure the default agent profile to be used when prompt is input
                foreach (Agent agent in agents)
                {
                    // Every agent gets the same default profile. In this branch options is
                    // appended to without the user's 0 entry, and agentFetchedSuccessfully is not
                    // raised.
                    agent.SetAgent(default_agent.agent_id, default_agent.agent_name, null, default_agent.agent_voice, null, default_agent.assistant_id, default_agent.assistant, default_agent.speech_source);
                    
                    // Create a new agent thread
                    // if using assistants...
                    if (agent.IsAssistant) 
                    {
                        agent.InitializeThread();
                    }

                    options += $"{agents.IndexOf(agent) + 1}:{agent.GetName},";
                    multiple_agents = agents.Count > 1;
                }
                // Every agent gets the default profile; the rest of the method is skipped.
                return;
            }

            // Otherwise, grab the experience JSON and create agents from the experience module
            try
            {
                string url = "https://storage.example/modules/AI/Modules/" + id + ".json";
                UnityWebRequest request = UnityWebRequest.Get(url);
                UnityWebRequestAsyncOperation asyncOperation = request.SendWebRequest();

                while (!asyncOperation.isDone)
                {
                    await Awaitable.NextFrameAsync();
                }

                // A failed download, or a body without an "agents" array, throws here or on the
                // next line and ends in the catch below, leaving the agents unconfigured.
                JObject jsonResponseObject = JObject.Parse(request.downloadHandler.text);
                agent_data = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AgentData>>(jsonResponseObject["agents"].ToString());
                Debug.Log($"[AGENT MANAGER] Experience fetched: {agent_data.Count} agents found.");
                // options starts over from the user's entry 0, so a second fetch does not append
                // to the previous list.
                options = $"0:{user_name},";

                foreach (AgentData ad in agent_data)
                {
                    foreach (Agent agent in agents)
                    {
                        // Agents are matched to entries by id; an agent with no matching entry
                        // keeps its earlier setup and is left out of options.
                        if (agent.id == ad.id)
                        {
                            agent.SetAgent(ad.id, ad.name, null, ad.voice, null, ad.assistant_id, ad.assistant, ad.speech_source);

                            // Create a new agent thread
                            // if using assistants...
                            if (agent.IsAssistant) 
                            {
                                agent.InitializeThread();
                            }

                            options += $"{agents.IndexOf(agent) + 1}:{agent.GetName},";
                        }
                    }
                }

                multiple_agents = agents.Count > 1;
                // Raised with the first scene agent, which need not be one that matched an entry.
                agentFetchedSuccessfully?.Invoke(agents[0]);
            }
            catch (Exception ex)
            {
                Debug.LogError($"Error fetching experience: {ex.Message}");
            }
        }

        public void SetExperience(string id, string name, string voice, string asst_id)
        {
            // Sets up only the first agent, as an assistant, and starts its thread.
            agents[0].SetAgent(id, name, null, voice, null, asst_id, true);
            agents[0].InitializeThread();
        }

        private void Awake()
        {
            Agent[] agents_in_scene = FindObjectsByType<Agent>(FindObjectsSortMode.None);
            agent_interface = FindAnyObjectByType<AgentInterface>();
            foreach (var item in agents_in_scene)
            {
                AddAgent(item);
            }

            // Awake fetches the experience only when no deserializer instance exists.
            if (!AbstractAgentExperienceDeserializer<AIExperienceJsonParsing.ExperienceData>.Instance)
            {
                FetchExperience(experience_id);
            }
        }
    }



}
