/*
 * Connects an NPC's events to inspector-configured UnityEvents. Start subscribes to the NPC's
 * function-call and response-count events. A matching function call schedules its UnityEvent to
 * run when the NPC's reply finishes playing and submits a tool output so the assistant run can
 * continue. Response-count entries fire straight away when the count matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using OpenAI;


namespace DorsaVel
{    
    [Serializable]
    public class ResponseEvent
    {
        public int responseNumber;
        public UnityEvent responseUnityEvent;
    }
    
    [Serializable]
    public class FunctionEvent
    {
        public string functionName;
        public UnityEvent functionUnityEvent;
    }
    
    
    [RequireComponent(typeof(NPC))]
    public class NPCEvents : MonoBehaviour
    {
        private OpenAIApi openai = new OpenAIApi();
        
        [SerializeField]
        List<ResponseEvent> OnResponseEvents = new List<ResponseEvent>();
        
        [SerializeField]
        List<FunctionEvent> OnFunctionEvents = new List<FunctionEvent>();
        
        NPC npc;
        void Start()
        {
            npc = GetComponent<NPC>();
            npc.on_function_called += CallFunction;
            npc.on_response_number += InvokeOnResponse;
        }
        
        /// <summary>
        /// A matching functionName attaches its UnityEvent's Invoke to OnResponseEnd rather than
        /// calling it now, so it fires after the spoken reply. Each matching entry adds its own
        /// listener.
        /// </summary>
        public void CallFunction(string function, string arg, string call_id, string thread_id, string run_id)
        {
            Debug.Log("Function called: [" +  function + "] args: [" + arg + "]");
            foreach (FunctionEvent functionEvent in OnFunctionEvents)
            {
                if (functionEvent.functionName == function)
                {
                    UnityAction action = new UnityAction(functionEvent.functionUnityEvent.Invoke);

                    npc.OnResponseEnd.AddListener(action);
                    
                }
            }

            // The output is submitted for every call id, matched or not, so the NPC's polling loop
            // can move past requires_action. The returned task is not awaited.
            var tool_output = new ToolOutput()
            {
                ToolCallId = call_id,
                Output = "end"
            };

            var output_request = new SubmitToolOutputsRequest()
            {
                ToolOutputs = new List<ToolOutput>(){tool_output}
            };
            openai.SubmitToolOutputs(output_request, thread_id, run_id);
        }

        /// <summary>
        /// Entries fire one count early: responseNumber 3 matches when response_number is 2, that
        /// is, when the second reply is counted.
        /// </summary>
        public void InvokeOnResponse(int response_number)
        {
            foreach (ResponseEvent responseEvent in OnResponseEvents)
            {
                if (responseEvent.responseNumber - 1 == response_number)
                {
                    responseEvent.responseUnityEvent.Invoke();
                }
            }
        }
        
    }
}
