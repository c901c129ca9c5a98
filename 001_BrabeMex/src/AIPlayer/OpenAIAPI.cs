using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine.Networking;

/// <summary>
/// OpenAI API integration.
/// Interface functions powered by a proxy service for the OpenAI API
/// that manages client API keys.
/// </summary>
namespace AIPlayer
{

    /// <summary>
    /// Static helpers for OpenAI speech endpoints reached through the proxy at RestUtility.baseURL.
    /// </summary>
    public static class OpenAIAPI
    {
        public enum TTSContext
        {
            Start,
            Middle,
            End,
            Full  // Full context for non-chunked streaming
        }

        private const string ASSISTANT = "assistant";
        private const string SYSTEM = "system";
        private const string USER = "user";


        private static string base_path { get { return RestUtility.baseURL; } }

        #region Audio
        /// <summary>
        /// Returns null instead of throwing on empty text, a null result or any request failure, so
        /// callers must handle a missing clip. The context adds a tone hint so chunks of one reply
        /// sound joined. Full adds nothing.
        /// </summary>
        public static async Task<AudioClip> TextToSpeech(string text, string voice, string instructions = null, TTSContext context = TTSContext.Full)
        {
            if (text == null || text == String.Empty)
            {
                Debug.LogError("Text is null or empty");
                return null;
            }

            // Add context-specific instructions
            string contextInstruction = "";
            switch (context)
            {
                case TTSContext.Start:
                    contextInstruction = "This is the beginning of a spoken response. Start with an engaging and introductory tone.";
                    break;
                case TTSContext.Middle:
                    contextInstruction = "This is a continuation of a spoken response. Maintain a consistent, conversational tone.";
                    break;
                case TTSContext.End:
                    contextInstruction = "This is the final part of a spoken response. End with a concluding and natural-sounding tone.";
                    break;
            }

            // Combine voice instructions with context instruction
            string combinedInstructions = instructions ?? "";
            if (!string.IsNullOrEmpty(contextInstruction))
            {
                combinedInstructions = string.IsNullOrEmpty(combinedInstructions)
                    ? contextInstruction
                    : combinedInstructions + "\n" + contextInstruction;
            }

            string url = base_path + "ai/proxy/openai/audio/speech";
            var body = new JObject
            {
                ["response_format"] = "mp3",
                ["model"] = "gpt-4o-mini-tts",
                ["voice"] = voice,
                ["input"] = text,
            };

            // Instructions are sent whenever the combined text is non-empty. When instructions is
            // an empty string and context is Full, an empty "instructions" field is also sent.
            if (instructions != null || !string.IsNullOrEmpty(combinedInstructions))
            {
                body["instructions"] = combinedInstructions;
            }

            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(body.ToString());
            try
            {
                object result = await RestUtility.DispatchRequest("POST", url, bodyRaw, null, null, true, false, false, RestUtility.ResponseType.audio);
                if (result == null)
                {
                    Debug.LogError("Received null response from OpenAI API");
                    return null;
                }
                return (AudioClip)result;
            }
            catch (ServerHtmlErrorException htmlEx)
            {
                // Handle server-side HTML error gracefully - don't retry, it won't help
                Debug.LogWarning($"Text-to-Speech request failed due to a server-side HTML error: {htmlEx.Message}. The server returned an HTML page instead of audio data. This is handled gracefully.");
                return null;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Text-to-Speech request failed: " + e.Message);
                return null;
            }
        }


        public static async Task<string> SpeechToText(byte[] audioBytes)
        {
            string url = base_path + "ai/proxy/openai/audio/transcriptions";
            string model = "whisper-1";

            List<IMultipartFormSection> formData = new List<IMultipartFormSection>
            {
                new MultipartFormDataSection("model", model),
                new MultipartFormFileSection("file", audioBytes, "audio.wav", "audio/wav")
            };

            try
            {
                object result = await RestUtility.DispatchRequest("POST", url, null, null, formData, response_type:RestUtility.ResponseType.transcription);
                if (result == null)
                {
                    Debug.LogError("Received null response from Speech-to-Text API");
                    return null;
                }

                // The transcript is the "text" field of the JSON reply, and is null if that field
                // is absent.
                return (string)((JObject)result).SelectToken("text");
            }
            catch (Exception e)
            {
                Debug.LogError($"Speech-to-Text request failed: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Transcribes a float array of audio data using the OpenAI Speech-to-Text endpoint.
        /// The audio is converted and resampled to 16kHz WAV format internally.
        /// Construct and process the wav file from the float array to lower bandwidth usage 
        /// on the proxy middleware.
        /// </summary>
        /// <param name="audioData">The audio samples as a float array.</param>
        /// <param name="sampleRate">The original sample rate of the audio data.</param>
        /// <param name="channels">The number of audio channels (e.g., 1 for mono, 2 for stereo).</param>
        /// <returns>The transcribed text, or null if transcription fails.</returns>
        public static async Task<string> SpeechToText(List<float> audioData, int sampleRate, int channels = 1)
        {
            if (audioData == null || audioData.Count == 0 || sampleRate <= 0)
            {
                Debug.LogError("Invalid audio data or sample rate provided for Speech-to-Text.");
                return null;
            }

            byte[] wavBytes = ProcessAndConvertToWav(audioData, sampleRate, channels);

            if (wavBytes == null)
            {
                Debug.LogError("Failed to convert audio data to WAV format.");
                return null;
            }

            return await SpeechToText(wavBytes);
        }

        /// <summary>
        /// Converts float audio data to a 16-bit PCM WAV byte array, resampling to 16kHz.
        /// </summary>
        private static byte[] ProcessAndConvertToWav(List<float> audioData, int sourceSampleRate, int channels)
        {
            // On WebGL the reported rate is overridden with 48000, so the resampling below works
            // from that rate whatever value was passed in.
            if (Application.platform == RuntimePlatform.WebGLPlayer) sourceSampleRate = 48000;


            List<float> samplesToProcess;
            if (sourceSampleRate == 16000)
            {
                samplesToProcess = audioData;
            }
            else
            {
                // Any other rate, lower or higher, is resampled to the 16kHz declared in the header
                samplesToProcess = ResampleLinear(audioData, sourceSampleRate, 16000, channels);
            }


            if (samplesToProcess == null || samplesToProcess.Count == 0)
            {
                Debug.LogError("Resampling resulted in empty audio data.");
                return null;
            }

            // Write WAV header and data to MemoryStream
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                int sampleCount = samplesToProcess.Count;
                short bitsPerSample = 16; // 16-bit PCM
                // Example: mono 16-bit gives 16000*1*16/8 = 32000 bytes per second and blockAlign
                // 2.
                int byteRate = 16000 * channels * bitsPerSample / 8;
                short blockAlign = (short)(channels * bitsPerSample / 8);
                // sampleCount already counts every interleaved value, so it is not multiplied by
                // channels.
                int dataSize = sampleCount * bitsPerSample / 8;
                int chunkSize = 36 + dataSize; // 36 = 44 - 8 (RIFF chunk size excludes first 8 bytes)

                // Write RIFF chunk
                writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(chunkSize);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVE"));

                // Write fmt sub-chunk
                writer.Write(System.Text.Encoding.ASCII.GetBytes("fmt "));
                writer.Write(16); // Subchunk1Size (16 for PCM)
                writer.Write((short)1); // AudioFormat (1 for PCM)
                writer.Write((short)channels); // NumChannels
                writer.Write(16000); // SampleRate
                writer.Write(byteRate);
                writer.Write(blockAlign);
                writer.Write(bitsPerSample);

                // Write data sub-chunk
                writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
                writer.Write(dataSize);

                // Convert float samples to 16-bit integers
                foreach (var sample in samplesToProcess)
                {
                    // The sample is clamped before scaling so that out-of-range floats do not wrap
                    // when cast to short.
                    short intSample = (short)(Mathf.Clamp(sample, -1.0f, 1.0f) * 32767);
                    writer.Write(intSample);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Resamples audio data using linear interpolation, each of the interleaved channels on its own.
        /// </summary>
        private static List<float> ResampleLinear(List<float> sourceData, int sourceRate, int targetRate, int channels)
        {
            // Counted in frames of one sample per channel.
            int sourceSampleCount = sourceData.Count / channels;
            // Output length is rounded up, so 48000 samples at 48 kHz become 16000, and 10 samples
            // become 4.
            int targetSampleCount = Mathf.CeilToInt((float)sourceSampleCount * targetRate / sourceRate);
            List<float> resampledData = new List<float>(targetSampleCount * channels);

            float ratio = (float)sourceRate / targetRate;

            for (int i = 0; i < targetSampleCount; i++)
            {
                float srcIndex = i * ratio;
                int index1 = Mathf.FloorToInt(srcIndex);
                int index2 = index1 + 1;

                // Ensure indices are within bounds
                index1 = Mathf.Clamp(index1, 0, sourceSampleCount - 1);
                // At the end, index2 is clamped to the last sample, so the final outputs use only
                // that sample instead of reading past the array.
                index2 = Mathf.Clamp(index2, 0, sourceSampleCount - 1);

                float fraction = srcIndex - index1;
                for (int c = 0; c < channels; c++)
                {
                    float val1 = sourceData[index1 * channels + c];
                    float val2 = sourceData[index2 * channels + c];

                    // Linear interpolation
                    float interpolatedValue = Mathf.Lerp(val1, val2, fraction);
                    resampledData.Add(interpolatedValue);
                }
            }

            return resampledData;
        }
        #endregion

    }

    public class Message
    {
        public string role, text, name;
        /// <summary>
        /// Keeps a role, text and optional name for one chat message.
        /// </summary>
        public Message(string role, string text = null, string name = null)
        {
            this.role = role;
            this.text = text;
            this.name = name;
        }

        /// <summary>
        /// Returns a sanitized version of the name that meets OpenAI API requirements:
        /// - Replaces spaces with underscores
        /// - Removes invalid characters
        /// </summary>
        public string GetApiSafeName()
        {
            // Replace spaces with underscores first
            string sanitized = name.Replace(' ', '_');
            
            // Remove any characters that don't match the pattern ^[a-zA-Z0-9_-]+$
            sanitized = System.Text.RegularExpressions.Regex.Replace(sanitized, @"[^a-zA-Z0-9_-]", "");
            
            return sanitized;
        }
        
    }

    public class PersonasAPI
    {
        private const string base_path = "https://services.aiproxy.example/api/v1/personas/";

        public static async Task<JObject> GetPersona(string persona_id)
        {
            Debug.Log("Getting persona: " + persona_id);

            // base_path already ends in "/", so the URL contains a double slash.
            string url = base_path + "/get/" + persona_id;

            object result = await RestUtility.DispatchRequest("GET", url, null, null, null, false, false, true, null, null, null, true);
            Debug.Log($"Persona result: {result}");
            return (JObject)result;

        }

        public static async Task<JObject> CreatePersona(string name, string instructions)
        {
            JObject jobject = new JObject
            {
                ["name"] = name,
                ["system_instructions"] = instructions
            };

            string url = base_path + "/create";
            byte[] body = System.Text.Encoding.UTF8.GetBytes(jobject.ToString());
            object result = await RestUtility.DispatchRequest("POST", url, body, null, null, false, false, true, null, null, null, true);
            return (JObject)result;
        }

        public static async Task<JObject> UpdatePersona(string persona_id, string name, string instructions)
        {
            JObject jobject = new JObject
            {
                ["name"] = name,
                ["system_instructions"] = instructions
            };

            string url = base_path + "/update/" + persona_id;
            byte[] body = System.Text.Encoding.UTF8.GetBytes(jobject.ToString());
            object result = await RestUtility.DispatchRequest("POST", url, body, null, null, false, false, true, null, null, null, true);
            return (JObject)result;
        }
    }


}
