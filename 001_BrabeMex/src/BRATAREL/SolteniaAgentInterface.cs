/*
 * Wires a data-collection tool into an AI agent for a pre-operative medical-form conversation, and
 * relays prompts, transcripts, interrupts and conversation state between Photon clients. On Start
 * it builds a collection config, initializes the tool, hands it the agent and its instructions,
 * and adds the tool's definition to the agent. Networked messages arrive through the Telegram
 * handlers bound in LazyRegister. Prompt requests pass through ReceivePromptRequestWrapper, which
 * drops them while the conversation manager is busy, then through ReceivePromptRequest, which
 * sends the text through the conversation interface. The master client pushes its current
 * conversation state to players who join, and inspector buttons inspect, reset, test and
 * re-register the tool.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using BRATAREL;
using Photon.Pun;
using Photon.Realtime;
using NaughtyAttributes;
using System.Linq;
using TelegramSystem;
using BrabeMex.AI;

namespace BRATAREL {
    /// <summary>
    /// Unity requires an AIConversationInterface on the same GameObject and adds one if it is
    /// missing when this component is added.
    /// </summary>
    [RequireComponent(typeof(AIConversationInterface))]
    public class SolteniaAgentInterface : LabsAIConversationInterface {
        
        /// <summary>
        /// InitializeDataCollectionTool and the debug buttons check this for null before using it.
        /// </summary>
        [SerializeField] private Agent agent;
        public bool UseTool = true;   // toggle on/off
        public SequentialDialogTool sequentialDialogTool;
        
        /// <summary>
        /// Assigned in the scene; every method here that uses it checks it for null first.
        /// </summary>
        public DataCollectionTool dataCollectionTool;
        
        /// <summary>
        /// Set and cleared only through SetMustUseTool and ClearMustUseTool; ReceivePromptRequest
        /// reads it.
        /// </summary>
        private AgentTool mustUseTool;
        
        protected void Start() {
            // Manually initialize and register data collection tool if not auto-registered
            InitializeDataCollectionTool();
        }
        
        /// <summary>
        /// Does nothing beyond a warning when either reference is missing. Running it again, as
        /// ReinitializeDataCollection does, repeats Initialize, SetupAgent and AddTool on the same
        /// objects.
        /// </summary>
        private void InitializeDataCollectionTool() {
            if (dataCollectionTool != null && agent != null) {
                // Configure data collection tool for pre-op assessment
                DataCollectionConfig preOpConfig = new DataCollectionConfig {
                    collectionName = "medical_form",
                    collectionDescription = "Collect medical information from the patient",
                    taskDescription = "You must complete a medical form for your patient before surgery.",
                    conversationalGuidance = "Be conversational and professional. Ask questions naturally as part of your pre-op assessment. Keep the conversation flowing naturally. Do NOT say 'thanks' or 'I understand' or 'before we proceed' before or after each piece of information is collected. You are a doctor with the authority to push back against false or impossible information from the patient."
                };
                
                // Configure the tool directly (bypass the Configure method that looks for child components)
                dataCollectionTool.Initialize(preOpConfig);
                // The agent's current instructions string is handed to the tool along with the
                // agent.
                dataCollectionTool.SetupAgent(agent, agent.instructions);
                
                // Manually register the tool with the agent
                JObject toolDefinition = dataCollectionTool.GetToolDefinition();
                // The definition is a JObject; its "name" entry is what the logs below and
                // ReceivePromptRequest read.
                agent.AddTool(toolDefinition);
                
                // Log the initialized fields
                if (dataCollectionTool.TargetDataObject?.JObject != null) {
                    // The field list is the property names of the target object; for example,
                    // {"a":null,"b":null} logs "a, b".
                    var fieldNames = dataCollectionTool.TargetDataObject.JObject.Properties().Select(p => p.Name).ToArray();
                    Debug.Log($"Medical form initialized with fields: {string.Join(", ", fieldNames)}");
                } else {
                    Debug.LogWarning("DataCollectionTool target data object is null! Check the scene configuration.");
                }
                Debug.Log($"Data collection tool registered with agent. Tool name: {toolDefinition["name"]}");
            } else {
                Debug.LogWarning("DataCollectionTool or Agent component not found on this GameObject");
            }
        }
        
        /// <summary>
        /// Only the master client answers, and it skips a joining player who is the master itself.
        /// The state goes out as the enum's int value and is cast back in ReceiveSyncManagerState,
        /// so both clients need the same enum ordering.
        /// </summary>
        public override void OnPlayerEnteredRoom(Player newPlayer) {
            Debug.Log("OnPlayerEnteredRoom");

            // Only the master client can do this
            if (!PhotonNetwork.IsMasterClient)
                return;

            if (newPlayer == PhotonNetwork.MasterClient) {
                return;
            } 

            AIConversationManager.ConversationState state = conversationManager.CurrentState; 
            photonView.SendTelegram("sync_manager_state", newPlayer, (int)state);
        }

        public override void OnModuleExited() {
            
        }

        /// <summary>
        /// The dev room reuses the module-joined path and passes null in place of the usual
        /// argument.
        /// </summary>
        public override void OnDevRoomLoaded() {
            OnModuleJoinedAndEntered(null);
        }
        
        /// <summary>
        /// These handlers respond only after LazyRegister has run, and no method in this class
        /// calls it. Each Action signature must match what the sender passes; "send_prompt" carries
        /// a string and an actor number.
        /// </summary>
        public void LazyRegister() {
            //Register the Prompt request
            Telegram.Register("send_prompt", photonView, new Action<string, int>(ReceivePromptRequestWrapper));
            Telegram.Register("sync_manager_state", photonView, new Action<int>(ReceiveSyncManagerState));
            Telegram.Register("send_transcript", photonView, new Action<string>(ReceiveTranscript));
            Telegram.Register("interrupt", photonView, new Action(Interrupt));
        }
        
        /// <summary>
        /// The int is cast straight to the enum with no range check; it is whatever the master sent
        /// as (int)state.
        /// </summary>
        private void ReceiveSyncManagerState(int stateId) {
            AIConversationManager.ConversationState state = (AIConversationManager.ConversationState)stateId;
            conversationManager.SetState(state);
        }

        public void Interrupt() {
            Debug.Log("Stopped Agent Speech");
            conversationManager.Interrupt();
        }

        public void ReceiveTranscript(string message) {
            conversationInterface.AddToTranscript(message);
            Debug.Log("Transcript Received: " + message);
        }

        /// <summary>
        /// The prompt is not sent over the network here. The wrapper is called locally with the
        /// sender's ActorNumber, and the wrapper only uses the prompt.
        /// </summary>
        public override void SendPromptRequestNetworked(Player playerWhoSentPrompt, string message, bool overrideMute=false) {
            ReceivePromptRequestWrapper(message, playerWhoSentPrompt.ActorNumber);
        }

        /// <summary>
        /// While the manager is busy the prompt is dropped, not queued, so a prompt sent mid-reply
        /// is lost.
        /// </summary>
        protected override void ReceivePromptRequestWrapper(string prompt, int actorNumber) {            
            if (conversationManager.IsBusy)
                return;

            ReceivePromptRequest(prompt);
        }
        
        public void SetMustUseTool(AgentTool tool) {
            mustUseTool = tool;
        }
        
        public void ClearMustUseTool() {
            mustUseTool = null;
        }

        /// <summary>
        /// Without a local User the prompt is refused with an error log.
        /// </summary>
        public override void ReceivePromptRequest(string prompt, AIConversationParticipant ignore=null) {

            if (User.LocalUser == null) {
                Debug.LogError("User.LocalUser is null, cannot process prompt request");
                return;
            }

            if (mustUseTool != null) {
                JObject toolChoice = new JObject();
                toolChoice["type"] = "function";
                toolChoice["name"] = mustUseTool.GetToolDefinition()["name"].ToString();
            }

            // Exceptions from SendText are logged with their stack trace rather than thrown, so a
            // failing send does not propagate to the caller.
            try {                
                conversationInterface.SendText(prompt);
            } catch (Exception e) {
                Debug.LogError("Error in ReceivePromptRequest: " + e.Message);
                Debug.LogError(e.StackTrace);
            }
        }
        
        // Debug methods for Soltenia data collection
        [Button("Check Data Collection Status")]
        public void CheckDataCollectionStatus() {
            if (dataCollectionTool != null) {
                var currentData = dataCollectionTool.GetCurrentData();
                bool isComplete = dataCollectionTool.IsCollectionComplete();
                Debug.Log($"=== Data Collection Status ===");
                Debug.Log($"Collection complete: {isComplete}");
                Debug.Log($"Current data: {currentData}");
                
                // Check for missing fields
                List<string> missingFields = new List<string>();
                // A field counts as missing when its token is absent, JSON null or an empty
                // string. For example, {"a":null,"b":"","c":false} lists "a, b", because false is
                // a Boolean token and counts as set.
                foreach (var prop in currentData.Properties()) {
                    var value = prop.Value;
                    if (value == null || value.Type == JTokenType.Null || 
                        (value.Type == JTokenType.String && string.IsNullOrEmpty(value.ToString()))) {
                        missingFields.Add(prop.Name);
                    }
                }
                
                if (missingFields.Count > 0) {
                    Debug.Log($"Missing fields: {string.Join(", ", missingFields)}");
                } else {
                    Debug.Log("All fields are completed!");
                }
            } else {
                Debug.LogError("DataCollectionTool not found!");
            }
        }
        
        [Button("Reset Data Collection")]
        public void ResetDataCollection() {
            if (dataCollectionTool != null) {
                // The log text below assumes ResetCollection leaves every field null.
                dataCollectionTool.ResetCollection();
                Debug.Log("Data collection has been reset. All fields are now null.");
            } else {
                Debug.LogError("DataCollectionTool not found!");
            }
        }
        
        /// <summary>
        /// async void lets the button fire and return while the awaited calls run in order. The
        /// sequence is check_status, get_missing_fields, set_field, set_multiple_fields, then the
        /// first check_status object again, so the final status reflects both writes. Each
        /// "arguments" value is serialized to a JSON string with ToString.
        /// </summary>
        [Button("Test Data Collection Tool")]
        public async void TestDataCollectionTool() {
            if (dataCollectionTool != null) {
                Debug.Log("=== Testing Data Collection Tool ===");
                
                // Test check_status
                var checkStatusCall = new JObject {
                    ["name"] = "collect_data",
                    ["arguments"] = new JObject {
                        ["action"] = "check_status",
                        ["field_name"] = "",
                        ["field_value"] = ""
                    }.ToString()
                };
                
                string statusResult = await dataCollectionTool.ExecuteTool(agent, checkStatusCall);
                Debug.Log($"Check Status Result: {statusResult}");
                
                // Test get_missing_fields
                var getMissingCall = new JObject {
                    ["name"] = "collect_data",
                    ["arguments"] = new JObject {
                        ["action"] = "get_missing_fields",
                        ["field_name"] = "",
                        ["field_value"] = ""
                    }.ToString()
                };
                
                string missingResult = await dataCollectionTool.ExecuteTool(agent, getMissingCall);
                Debug.Log($"Get Missing Fields Result: {missingResult}");
                
                // Test set_field with a sample field
                var setFieldCall = new JObject {
                    ["name"] = "collect_data",
                    ["arguments"] = new JObject {
                        ["action"] = "set_field",
                        ["field_name"] = "allergiesToMedication",
                        ["field_value"] = "false"
                    }.ToString()
                };
                
                // Sets one named field to the string "false"; the field must exist in the tool's
                // form.
                string setFieldResult = await dataCollectionTool.ExecuteTool(agent, setFieldCall);
                Debug.Log($"Set Field Result: {setFieldResult}");
                
                // Test set_multiple_fields
                var setMultipleCall = new JObject {
                    ["name"] = "collect_data",
                    ["arguments"] = new JObject {
                        ["action"] = "set_multiple_fields",
                        ["fields_to_set"] = new JObject {
                            ["hasHadSurgery"] = "false",
                            ["whatSurgeries"] = "none"
                        }
                    }.ToString()
                };
                
                // set_multiple_fields carries a nested fields_to_set object instead of field_name
                // and field_value.
                string multipleResult = await dataCollectionTool.ExecuteTool(agent, setMultipleCall);
                Debug.Log($"Set Multiple Fields Result: {multipleResult}");
                
                // Final status check
                string finalStatus = await dataCollectionTool.ExecuteTool(agent, checkStatusCall);
                Debug.Log($"Final Status Result: {finalStatus}");
                
            } else {
                Debug.LogError("DataCollectionTool not found!");
            }
        }
        
        [Button("Start Data Collection")]
        public void StartDataCollection() {
            if (agent != null) {
                // This goes through the same wrapper as networked prompts, so it is dropped while
                // the manager is busy. Only agent is checked here.
                SendPromptRequestNetworked(PhotonNetwork.LocalPlayer, "I'm ready to begin the pre-operative assessment. Please start collecting my medical information.");
            } else {
                Debug.LogError("Agent not found!");
            }
        }
        
        [Button("Manually Register Data Collection Tool")]
        public void ManuallyRegisterDataCollectionTool() {
            if (dataCollectionTool != null && agent != null) {
                var toolDefinition = dataCollectionTool.GetToolDefinition();
                // Adds the definition again even if Start already registered it; the count and
                // names logged below show whether a duplicate resulted.
                agent.AddTool(toolDefinition);
                Debug.Log($"Manually registered tool: {toolDefinition["name"]}");
                Debug.Log($"Agent registered tools count: {agent.registeredToolsCount}");
                Debug.Log($"Agent registered tool names: {string.Join(", ", agent.registeredToolNames)}");
            } else {
                Debug.LogError("DataCollectionTool or Agent not found!");
            }
        }
        
        [Button("Check Tool Attachment")]
        public void CheckToolAttachment() {
            Debug.Log("=== Checking Tool Attachment ===");
            
            if (agent != null) {
                Debug.Log($"Agent GameObject: {agent.gameObject.name}");
                
                // Check if DataCollectionTool is attached to the same GameObject as Agent
                if (agent.GetComponent<DataCollectionTool>() != null) {
                    Debug.Log($"✓ DataCollectionTool is attached to the Agent GameObject");
                } else {
                    Debug.LogWarning($"✗ DataCollectionTool is NOT attached to the Agent GameObject");
                    Debug.LogWarning($"The DataCollectionTool must be attached to the same GameObject as the Agent for automatic registration");
                }
                
                // List all AgentTool components on the Agent GameObject
                var allTools = agent.GetComponents<AgentTool>();
                Debug.Log($"Agent has {allTools.Length} AgentTool components:");
                foreach (var tool in allTools) {
                    Debug.Log($"  - {tool.GetType().Name}");
                }
                
                Debug.Log($"Registered tools count: {agent.registeredToolsCount}");
                Debug.Log($"Registered tool names: {string.Join(", ", agent.registeredToolNames)}");
                Debug.Log($"Current agent instructions: {agent.instructions}");
            } else {
                Debug.LogError("Agent not found!");
            }
            
            if (dataCollectionTool != null) {
                Debug.Log($"DataCollectionTool GameObject: {dataCollectionTool.gameObject.name}");
                var toolDefinition = dataCollectionTool.GetToolDefinition();
                Debug.Log($"Tool definition: {toolDefinition}");
            } else {
                Debug.LogError("DataCollectionTool reference is null!");
            }
        }
        
        [Button("Reinitialize Data Collection")]
        public void ReinitializeDataCollection() {
            Debug.Log("=== Reinitializing Data Collection ===");
            // Re-runs the whole Start-time setup, including AddTool.
            InitializeDataCollectionTool();
        }
    }
}
