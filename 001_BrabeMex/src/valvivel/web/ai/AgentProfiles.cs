using System;

namespace valvivel.web.ai
{
    /// <summary>
    /// The agent profile the AgentManager gives its first agent when no experience is named.
    /// </summary>
    [Serializable]
    public class DefaultAgent
    {
        public string agent_id;
        public string agent_name;
        public string agent_voice;
        public string assistant_id;
        public bool assistant;
        // "elevenlabs" speaks through ElevenLabs; anything else through the hosted speech route.
        public string speech_source;
    }

    /// <summary>
    /// One entry of an experience file's "agents" list; it configures the scene agent of the same id.
    /// </summary>
    [Serializable]
    public class AgentData
    {
        public string id;
        public string name;
        public string voice;
        public string assistant_id;
        public bool assistant;
        public string speech_source;
    }
}
