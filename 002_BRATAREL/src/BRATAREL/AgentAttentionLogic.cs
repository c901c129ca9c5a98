/*
 * Computes one attention target for an agent, called through its priority manager. If this agent
 * is speaking and not thinking, it takes a weighted random pick among the other participants,
 * avoiding the previous pick when possible. If another participant speaks in an idle conversation,
 * it returns that speaker. If nobody speaks, it takes a weighted random pick that may also be
 * null. If the conversation is busy and someone else speaks, it returns the group leader.
 * lastTarget carries the previous result between calls so consecutive picks differ.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BRATAREL;

namespace BRATAREL
{
    public class AgentAttentionLogic : IPriorityLogic<AIConversationParticipant>
    {
        AgentAttention agentAttention;
        /// <summary>
        /// The previous result, used to exclude a repeat pick and updated by every branch that
        /// chooses or follows a speaker.
        /// </summary>
        AIConversationParticipant lastTarget;

        public AgentAttentionLogic(AgentAttention agentAttention)
        {
            this.agentAttention = agentAttention;
        }

        public AIConversationParticipant CalculatePriority()
        {
            Agent target = agentAttention.target;
            AIConversationManager agentManager = agentAttention.agentManager;

            // Same gate as AgentAttention.Update, so a recalculation from a thinking event follows
            // the same rule.
            if (agentManager.GetActiveSpeaker == target.GetConversationParticipant || !agentManager.IsBusy)
            {
                // A speaking agent that is still thinking gets no target at all.
                if (agentManager.GetActiveSpeaker != null
                    && agentManager.GetActiveSpeaker == target.GetConversationParticipant
                    && agentManager.GetActiveSpeaker.agent.IsThinking)
                {
                    return null;
                }

                // select the next target based on bias
                if (agentManager.GetActiveSpeaker == target.GetConversationParticipant)
                {
                    // Self-speaking case: don't select self
                    List<AIConversationParticipant> candidates = agentAttention.priorityManager.participants
                        .Where(p => p != target.GetConversationParticipant && p != lastTarget).ToList();

                    // Fallback: if filtering leaves no one (e.g., only 1 other participant),
                    // allow the last target to be chosen again to avoid Random.Range(0, 0)
                    if (candidates.Count == 0)
                    {
                        candidates = agentAttention.priorityManager.participants
                            .Where(p => p != target.GetConversationParticipant).ToList();
                    }

                    if (candidates.Count > 0)
                    {
                        // Participants are split by whether they carry a User component; null
                        // entries appear in neither list.
                        var user = candidates.Where(p => p != null && p.GetComponent<User>() != null).ToList();
                        var ai = candidates.Where(p => p != null && p.GetComponent<User>() == null).ToList();

                        float userWeight = agentAttention.userBias;
                        float aiWeight = (1f - agentAttention.userBias);

                        // Normalize weights by population size
                        if (user.Count > 0 && ai.Count > 0)
                        {
                            userWeight *= user.Count;
                            aiWeight *= ai.Count;
                            float total = userWeight + aiWeight;
                            userWeight /= total;
                            aiWeight /= total;
                        }

                        // Random selection using bias only (allow multiple users)
                        if (UnityEngine.Random.value < userWeight && user.Count > 0)
                        {
                            lastTarget = user[UnityEngine.Random.Range(0, user.Count)];
                        }
                        else if (ai.Count > 0)
                        {
                            lastTarget = ai[UnityEngine.Random.Range(0, ai.Count)];
                        }
                        else if (user.Count > 0)
                        {
                            lastTarget = user[UnityEngine.Random.Range(0, user.Count)];
                        }
                        else
                        {
                            // Reached only when every candidate was null.
                            lastTarget = null;
                        }

                        return lastTarget;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    // if active speaker is not null, then it won't be ourselves
                    // It will be another AI or the player
                    if (agentManager.GetActiveSpeaker != null)
                    {
                        // The other speaker is also stored as lastTarget, so the next random pick
                        // tries to avoid them.
                        lastTarget = agentManager.GetActiveSpeaker;
                        return lastTarget;
                    }
                    // if active speaker is null, selct a new target randomly based on bias
                    else
                    {
                        // select a new target, avoiding the last target
                        List<AIConversationParticipant> candidates = agentAttention.priorityManager.participants
                            .Where(p => p != target.GetConversationParticipant && p != lastTarget).ToList();

                        // Fallback if nobody else to choose (e.g., only 1 other participant)
                        if (candidates.Count == 0)
                        {
                            candidates = agentAttention.priorityManager.participants
                                .Where(p => p != target.GetConversationParticipant).ToList();
                        }
                        // Optionally include null as a choice
                        if (agentAttention.allowNullTarget)
                        {
                            // Added after the fallback, so with allowNullTarget the list is never
                            // empty. The null sits in neither the user nor the AI list and is
                            // chosen only by the 50% draw below.
                            candidates.Add(null);
                        }

                        if (candidates.Count > 0)
                        {
                            var user = candidates.Where(p => p != null && p.GetComponent<User>() != null).ToList();
                            var ai = candidates.Where(p => p != null && p.GetComponent<User>() == null).ToList();

                            float userWeight = agentAttention.userBias;
                            float aiWeight = (1f - agentAttention.userBias);

                            // Normalize weights by population size
                            if (user.Count > 0 && ai.Count > 0)
                            {
                                userWeight *= user.Count;
                                aiWeight *= ai.Count;
                                float total = userWeight + aiWeight;
                                userWeight /= total;
                                aiWeight /= total;
                            }

                            // If allowNullTarget is true, 50% chance to select null
                            if (agentAttention.allowNullTarget)
                            {
                                // Example: r = 0.3 gives null. r = 0.7 rescales to (0.7 − 0.5) /
                                // 0.5 = 0.4, and with userWeight 0.25 that falls through to an AI
                                // pick.
                                float nullChance = 0.5f;
                                float remainingChance = 1f - nullChance;
                                float r = UnityEngine.Random.value;
                                if (r < nullChance)
                                {
                                    lastTarget = null;
                                }
                                else if (((r - nullChance) / remainingChance) < userWeight && user.Count > 0)
                                {
                                    lastTarget = user[UnityEngine.Random.Range(0, user.Count)];
                                }
                                else if (ai.Count > 0)
                                {
                                    lastTarget = ai[UnityEngine.Random.Range(0, ai.Count)];
                                }
                                else if (user.Count > 0)
                                {
                                    lastTarget = user[UnityEngine.Random.Range(0, user.Count)];
                                }
                                else
                                {
                                    lastTarget = null;
                                }
                            }
                            else
                            {
                                if (UnityEngine.Random.value < userWeight && user.Count > 0)
                                {
                                    lastTarget = user[UnityEngine.Random.Range(0, user.Count)];
                                }
                                else if (ai.Count > 0)
                                {
                                    lastTarget = ai[UnityEngine.Random.Range(0, ai.Count)];
                                }
                                else if (user.Count > 0)
                                {
                                    lastTarget = user[UnityEngine.Random.Range(0, user.Count)];
                                }
                                else
                                {
                                    lastTarget = null;
                                }
                            }

                            return lastTarget;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            else
            {
                // Speaker is not this agent and the conversation is busy - follow the group's attention target
                if (target.InSoloConversation)
                {
                    // In solo conversations agentGroupAttention is null, so there is no group
                    // leader to follow.
                    return null;
                }

                // The group leader is the conversation's active speaker, set through
                // AIConversationAttention.
                return agentAttention.agentGroupAttention.priorityManager.priorityLeader;
            }
        }
    }
}
