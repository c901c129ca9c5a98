/*
 * Represents an object in an AI conversation. On Awake it resolves to an Agent or, failing that, a
 * User component, and its name and look-at transform come from that component. One instance can
 * claim the static System slot. Static lookups map a bracketed transcript prefix to a speaker by
 * name.
 */
using UnityEngine;
using TMPro;
using System;
using uLipSync;

namespace BRATAREL
{
    public class AIConversationParticipant : AttentionTarget
    {
        /// <summary>
        /// Set once by the first SetAsSystem call; later calls leave it unchanged.
        /// </summary>
        public static AIConversationParticipant SystemParticipant;
        public Transform targetTransform
        {
            get
            {
                // Agents aim at the head bone when their Animator is humanoid, otherwise at this
                // object; the result is cached in agentBone on each read.
                if (agent)
                {
                    agentBone = this.transform;
                    if (agent.GetAnimator && agent.GetAnimator.isHuman)
                    {
                        agentBone = agent.GetAnimator.GetBoneTransform(HumanBodyBones.Head);
                    }
                    return agentBone;
                }
                else if (user)
                {
                    return user.TargetTransform;
                }
                return this.transform;
            }
        }
        private Transform agentBone;
        public bool showSpeakerNameInTranscript = true;
        public TextMeshProUGUI transcriptLinePrefab;
        [HideInInspector] public bool IsSystem;
        [HideInInspector] public Agent agent;
        [HideInInspector] public User user;

        [NaughtyAttributes.DisableIf("true")]
        [SerializeField] private AIConversationManager currentConversation;
        public AIConversationManager CurrentConversation => currentConversation;
        
        /// <summary>
        /// Internal, so only code in this assembly can change which conversation this participant
        /// belongs to.
        /// </summary>
        internal void SetCurrentConversation(AIConversationManager conversation)
        {
            currentConversation = conversation;
        }
        
        public string Name
        {
            // The user name takes priority over the agent name, then System, then Unknown.
            get
            {
                if (user)
                {
                    return user.Name;
                }
                if (agent)
                {
                    return agent.Name;
                }
                if (IsSystem)
                {
                    return "System";
                }
                return "Unknown";
            }
        }

        /// <summary>
        /// Agent wins if both components exist; the user is looked up only when no Agent is
        /// attached.
        /// </summary>
        private void Awake()
        {
            agent = GetComponent<Agent>();
            if(agent) agent.IsInitialized.ToString();
            else user = GetComponent<User>();
            
        }

        public void SetAsSystem()
        {
            if(SystemParticipant != null)
            {
                Debug.Log("SystemParticipant already exists");
                return;
            }
            
            IsSystem = true;
            SystemParticipant = this;
        }
        
        public Transform GetTarget()
        {
            return targetTransform;
        }

        public static bool TryGetSpeakerFromTranscriptMessage(string transcriptMessage, out AIConversationParticipant speaker)
        {
            speaker = null;
            
            string speakerName = "";
            // For "[Ana] hi", splitting on ']' gives "[Ana" and trimming '[' leaves "Ana"; with no
            // '[' the name stays empty.
            if (transcriptMessage.Contains("["))
            {
                speakerName = transcriptMessage.Split(']')[0].TrimStart('[');
            }
            
            speaker = TryGetSpeakerFromName(speakerName);
            return speaker != null;
        }

        public static AIConversationParticipant TryGetSpeakerFromName(string speakerName)
        {
            AIConversationParticipant speaker = null;
            
            // Unsorted scan of loaded participants; the first whose name matches ignoring case is
            // returned, or null if none does.
            AIConversationParticipant[] speakers = FindObjectsByType<AIConversationParticipant>(FindObjectsSortMode.None);
            foreach (AIConversationParticipant s in speakers)
            {
                if (s.Name.ToLower() == speakerName.ToLower())
                {
                    speaker = s;
                    break;
                }
            }
            return speaker;
        }
    }
}
