/*
 * Builds the participant part of an agent's prompt: a count of the other people in the
 * conversation, optionally their names split into AI agents and human users with optional world
 * positions, then fixed instructions to answer only as the requester and keep replies short. The
 * participant lists come from the target conversation, and the requester is left out of both
 * lists.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace BRATAREL
{
    public class AIConversationHistoryContext : AbstractAIConversationContext
    {
        public JObject conversation_group_history = new JObject();
        public Dictionary<AIConversationParticipant,JObject> conversation_individual_history = new Dictionary<AIConversationParticipant, JObject>();
        public bool addConversationParticipantNames = true;
        public bool addConversationParticipantPositions = false;
        public bool addConversationHistory = false;

        /// <summary>
        /// Example: with three participants the text opens with 'You are conversing with 2 other
        /// "people"'. The count is TotalParticipants minus one whether or not names are added.
        /// </summary>
        protected override string GetHistory(AIConversationParticipant requester)
        {
            string history = string.Format("You are conversing with {0} other \"people\". The other people are:\n", target.TotalParticipants - 1);
            if(addConversationParticipantNames)
            {
                history += "AI Agent(s): {";
                foreach (Agent agent in target.Agents)
                {
                    // The requester is matched through the Agent component on its GameObject. A
                    // requester with no Agent component matches none, so every agent is listed.
                    if (agent != requester.GetComponent<Agent>())
                    {
                        history += "[" + agent.Name;
                        if (addConversationParticipantPositions)
                        {
                            // The position is read from the live transform when the prompt is
                            // built, not from a stored value.
                            history += string.Format("@ position {0}, ", agent.transform.position);
                        }
                        history += "]";
                    }
                }
                history += "}";
                history += "\nHuman User(s): {";
                foreach (User user in target.Users)
                {
                    if (user != requester.GetComponent<User>())
                    {
                        history += "[" + user.Name;
                        if (addConversationParticipantPositions)
                        {
                            history += string.Format("@ position {0} ", user.transform.position);
                        }
                        history += "]";
                    }
                }
                history += "}";
            }
            history += "Only respond as " + requester.Name + ", and do not start with your name in brackets.";
            history += "Be considerate of the other participants, and do not be too verbose.";
            history += "Don't elaborate on topics that other agents are more familiar with.";
            return history;
        }
    }
}
