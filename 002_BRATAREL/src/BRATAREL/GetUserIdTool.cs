/*
 * Looks up a username in a fixed in-memory table and hands the result to the agent for a
 * conversational reply. The schema exposes one required "username" string. ExecuteTool returns
 * whatever reply the agent produces from the lookup text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BRATAREL
{
    public class GetUserIdTool : AgentTool
    {
        protected override string name => "get_user_id";
        
        /// <summary>
        /// The table is filled in the constructor and keys are matched exactly, including case.
        /// </summary>
        private readonly Dictionary<string, string> users;

        public GetUserIdTool()
        {
            users = new Dictionary<string, string>() {
                { "Avery", "06405" },
                { "Blake", "80802" },
                { "Casey", "39571" },
                { "Dana", "00526" }
            };
        }

        public override JObject GetToolDefinition()
        {
            var parameters = new JObject
            {
                ["type"] = "object",
                ["properties"] = new JObject
                {
                    ["username"] = new JObject
                    {
                        ["type"] = "string",
                        ["description"] = "The username to look up"
                    }
                },
                ["required"] = new JArray { "username" },
                ["additionalProperties"] = false
            };
            
            // The tool name comes from the name override, so the schema and the calls use the same
            // identifier.
            return CreateBaseToolDefinition(name, "Get the user ID for a given username.", parameters);
        }

        public override async Task<string> ExecuteTool(Agent agent, JObject tool_call)
        {
            Debug.Log("(Tool called)\n\n" + tool_call["name"].ToString() + "\n");

            // Only "username" is read from the arguments. Any other fields are ignored.
            string username = JObject.Parse(tool_call["arguments"].ToString())["username"]?.ToString();
            // An unknown name produces explanatory text instead of an ID, and it goes to the model
            // the same way.
            string message = users.TryGetValue(username, out string id) 
                ? id 
                : "No user found for " + username;  

            // The original tool_call is passed back with the lookup text, and GetResponse produces
            // the final spoken reply.
            var calledResponse = await agent.FetchResponse(tool_call, message);
            return await agent.GetResponse(calledResponse);
        }
    }
}
