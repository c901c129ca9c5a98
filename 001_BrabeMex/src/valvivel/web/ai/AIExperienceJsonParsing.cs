/*
 * Describes the shape of an experience JSON document, made of an environment name and lists of
 * assistant and standard NPC entries, and parses it with Unity's JsonUtility.
 */
using UnityEngine;
using System.Collections.Generic;

namespace valvivel.web.ai
{
    public class AIExperienceJsonParsing
    {
        [System.Serializable]
        public class ExperienceData
        {
            public string environment;
            public List<AssistantNPCData> assistantNpcs;
            public List<StandardNPCData> standardNpcs;
        }
        [System.Serializable]
        public class AssistantNPCData
        {
            public string id;
            public string name;
            public string api_key;
            public int voice;
            public int avatar;
        }

        [System.Serializable]
        public class StandardNPCData
        {
            public string id;
            public string name;
            public string prompt;
            public int voice;
            public int avatar;
        }

        /// <summary>
        /// JsonUtility maps fields by exact name, so JSON keys must match these fields; keys that
        /// are absent leave defaults such as null lists or zero.
        /// </summary>
        public static ExperienceData ParseExperienceJson(string jsonString)
        {
            return JsonUtility.FromJson<ExperienceData>(jsonString);
        }

    }
}
