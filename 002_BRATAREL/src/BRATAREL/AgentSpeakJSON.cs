/*
 * Makes the agent say the text stored under a JSON key, preferring pregenerated audio. When the
 * parser holds a 'pregenerated_audio_url', a URL is built from BlobPath, that value and the key,
 * and a .wav file and then a .mp3 file are requested. The first clip that downloads is added to
 * the conversation and played. If neither downloads, or no pregenerated path is set, the agent
 * synthesizes the same text through SpeakText.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using DorsaVel;
using BrabeMex.AI;

namespace BRATAREL
{
    public class AgentSpeakJSON : MonoBehaviour
    {
        private Agent agent;
        private readonly string[] audioExtensions = { ".wav", ".mp3" };
        
        [SerializeField]
        private NexusJsonParserComponent jsonParser;

        private void Awake()
        {
            agent = GetComponent<Agent>();
        }

        public void Speak(string key)
        {
            // The returned Task is not awaited, so the call returns before the download or speech
            // finishes.
            TryPlayPregeneratedOrSpeak(key, true);
        }

        public void SpeakNotStream(string key)
        {
           TryPlayPregeneratedOrSpeak(key, false);
        }

        private async Task TryPlayPregeneratedOrSpeak(string key, bool streamResponse)
        {
            var pregenerated = jsonParser?.GetValue("pregenerated_audio_url") as string;
            if (!string.IsNullOrEmpty(pregenerated))
            {
                // Example: BlobPath + 'audio/' + 'greeting' ends in 'audio/greeting', and '.wav'
                // or '.mp3' is then appended.
                string baseUrl = NexusAIDefinitions.BlobPath +  pregenerated + key;
                foreach (var extension in audioExtensions)
                {
                    Debug.Log("Try Downloading audio clip from "+ baseUrl+extension);
                    string url = baseUrl + extension;
                    AudioClip audioClip = await DownloadAudioClip(url, extension == ".wav" ? AudioType.WAV : AudioType.MPEG);
                    if (audioClip != null)
                    {
                        Debug.Log("Successfully downloaded audio clip from "+url + ". Playing...");
                        string text = jsonParser.GetValue(key) as string;
                        // The text goes into the history only when it exists and the agent is in a
                        // conversation; the clip plays either way.
                        if (!string.IsNullOrEmpty(text) && agent.CurrentConversation != null)
                        {
                            // Add the message to the conversation history
                            agent.CurrentConversation.AddMessage(
                                new ConversationMessage(agent.GetConversationParticipant, text), 
                                agent);
                        }
                        
                        await agent.PlayResponse(audioClip, true);
                        return;
                    }
                }
            }
            agent.SpeakText(jsonParser.GetValue(key) as string, streamResponse);
        }

        private async Task<AudioClip> DownloadAudioClip(string url, AudioType type)
        {
            using var www = UnityWebRequestMultimedia.GetAudioClip(url, type);
            var asyncOp = www.SendWebRequest();
            while (!asyncOp.isDone)
                await Awaitable.NextFrameAsync();
            // Any non-success result, such as a missing file, yields null and lets the caller try
            // the next extension. The request is polled once per frame until it is done.
            return www.result == UnityWebRequest.Result.Success 
                ? DownloadHandlerAudioClip.GetContent(www) 
                : null;
        }
    }
}
