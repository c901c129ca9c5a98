/*
 * Builds a JSON body with the text and the serialized model_id, encodes it as UTF-8, and awaits a
 * POST through RestUtility to the text-to-speech route for the given voice. The result is cast to
 * an AudioClip.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace valvivel.web.ai
{
    /// <summary>
    /// Speech for the agents whose speech source is "elevenlabs", through the portal's ElevenLabs
    /// proxy.
    /// </summary>
    public class ElevenLabs : MonoBehaviour
    {
        private const string base_path = "https://portal.example/api/v1/elevenlabs-proxy";
        /// <summary>
        /// Editable in the inspector, and sent as model_id with every request.
        /// </summary>
        [SerializeField] private string model_id = "eleven_multilingual_v2";
        private readonly RestUtility utility = new RestUtility();

        public async Task<AudioClip> CreateSpeech(string voice, string text)
        {
            JObject post_data = new JObject
            {
                ["text"] = text,
                ["model_id"] = model_id
            };
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(post_data.ToString());
            return (AudioClip)await utility.DispatchRequest("POST", $"{base_path}/text-to-speech/{voice}", postData, null, null, true);
        }
    }
}
