using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading.Tasks;

namespace BRATAREL
{
    /// <summary>
    /// OpenAI API class that handles text generation, speech generation, and
    /// conversation history.
    /// </summary>
    public static class OpenAIAPI
    {
        // Constants for message roles and base URI
        const string ASSISTANT = "assistant";
        const string SYSTEM = "system";
        const string USER = "user";
        /// <summary>
        /// Paths are joined by appending a segment that itself starts with "/", so the final URLs
        /// contain a double slash after this prefix.
        /// </summary>
        const string base_path = "https://proxy.example/api/v1/openai-proxy/";

        // uses RestUtility to directly make requests to the OpenAI API's proxy

        /// <summary>
        /// Converts text into speech by sending a text-to-speech request to the OpenAI API.
        /// </summary>
        /// <param name="text">The input text to be converted into speech.</param>
        /// <param name="voice">The voice model to use for speech synthesis.</param>
        /// <param name="instructions">Optional instructions to guide the speech synthesis.</param>
        /// <param name="model">The TTS model to use. Defaults to "gpt-4o-mini-tts".</param>
        /// <param name="conversationManager">Optional conversation manager for cancellation support.</param>
        /// <returns>
        /// An <see cref="AudioClip"/> containing the generated speech, or null if the operation fails.
        /// </returns>
        /// <remarks>
        /// - The method converts the input text into MP3 speech using the specified model and voice.
        /// - If the request fails or the response is invalid, the method returns null and logs an error message.
        /// </remarks>
        public static async Task<AudioClip> TextToSpeech(string text, string voice, string instructions = null, string model = "gpt-4o-mini-tts", AIConversationManager conversationManager = null)
        {
            // Rejects empty input before sanitizing, so no request is sent for text that has
            // nothing to speak.
            if (text == null || text == string.Empty)
            {
                Debug.LogError("Text is null or empty");
                return null;
            }

            // Sanitize markup tags to improve TTS prosody and avoid odd pronunciation
            string sanitized = SanitizeForTTS(text);
            // Text made only of tags, such as "<thinking>", becomes empty after stripping and is
            // rejected here rather than sent as a blank request.
            if (string.IsNullOrWhiteSpace(sanitized))
            {
                Debug.LogError("TextToSpeech input is empty after sanitization");
                return null;
            }

            // Define the API URL for text-to-speech
            string apiURL = base_path + "/audio/speech";

            // Create a JSON payload for the request
            JObject json = new()
            {
                ["response_format"] = "mp3",
                ["model"] = model,
                ["voice"] = voice,
                ["input"] = sanitized,
            };

            // Add instructions to the payload if provided
            if (instructions != null)
            {
                // The key is left out entirely when no instructions are given, so the payload
                // never carries a null instructions field.
                json["instructions"] = instructions;
            }

            // Encode the JSON payload as bytes
            byte[] byte_payload = System.Text.Encoding.UTF8.GetBytes(json.ToString());

            // Every failure path returns null instead of throwing, so callers must check for null
            // before playing the clip.
            try
            {
                // Send the request to the OpenAI API
                var response = await RestUtility.DispatchRequest("POST", apiURL, byte_payload, null, null, true, false, false, RestUtility.ResponseType.audio, null, null, true, conversationManager);

                // A null response and a failed cast both lead to null, so callers cannot tell
                // which of the two happened.
                if (response == null)
                {
                    Debug.LogError("Received null response from OpenAI API");
                    return null;
                }

                // Parse the audio clip from the response
                var audioClip = (AudioClip)response;

                if (audioClip == null)
                {
                    Debug.LogError("Failed to create AudioClip from response");
                    return null;
                }
                // Return the generated audio clip
                return audioClip;
            }
            catch (Exception e)
            {
                // Graceful handling when request is cancelled via cts.Cancel()
                if (e.Message == "Request cancelled")
                {
                    // Cancellation is detected only by this exact exception message, so a change
                    // to the text thrown upstream would turn it into an error log.
                    Debug.Log("(Text-to-Speech Cancelled)\n");
                }
                else
                {
                    Debug.LogError($"Text-to-Speech request failed: {e.Message}");
                }

                // The stack trace is logged on every failure, including a cancellation.
                Debug.LogError(e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Sanitizes text before TTS to avoid unwanted speech for tags.
        /// - Strips HTML-like tags, bracketed tags and braced tags
        /// - Collapses excessive whitespace
        /// </summary>
        public static string SanitizeForTTS(string input)
        {
            // Null and empty input are returned unchanged, so callers still have to check the
            // result for null.
            if (string.IsNullOrEmpty(input)) return input;

            // Strip common markup-like tags (e.g., <thinking>, [step], {goal})
            string noTags = Regex.Replace(input, "<[^>]*>", string.Empty, RegexOptions.Singleline);
            // Bracketed and braced spans are removed together with their contents, so "see [step
            // 2] now" becomes "see now" once whitespace is collapsed.
            noTags = Regex.Replace(noTags, "\\[[^\\]]*\\]", string.Empty, RegexOptions.Singleline);
            noTags = Regex.Replace(noTags, "\\{[^\\}]*\\}", string.Empty, RegexOptions.Singleline);

            // Collapse whitespace
            noTags = Regex.Replace(noTags, "\\s+", " ");
            // Collapsing whitespace first and then trimming turns the gaps left by removed tags
            // into single spaces.
            return noTags.Trim();
        }

        /// <summary>
        /// Converts speech into text by sending a multipart/form-data request to the OpenAI API.
        /// 
        /// Parameters:
        /// - audioBytes: The raw byte data of the audio file in WAV format.
        ///   The audio should be a single-channel (mono) WAV file for optimal performance. 
        /// - model: The OpenAI model to use for transcription. Defaults to "gpt-4o-mini-transcribe".
        /// - conversationManager: Optional conversation manager for cancellation support.
        /// </summary>
        /// <returns>
        /// A string containing the transcribed text, or null if the request fails.
        /// </returns>
        public static async Task<string> SpeechToText(byte[] audioBytes, string model = "gpt-4o-mini-transcribe", AIConversationManager conversationManager = null)
        {
            // Define the API URL for speech-to-text
            string apiURL = base_path + "/audio/transcriptions";

            // Create a multipart form object for the request
            List<IMultipartFormSection> form = new();
            form.Add(new MultipartFormDataSection("model", model));
            form.Add(new MultipartFormFileSection("file", audioBytes, "audio.wav", "audio/wav"));
            // Unlike TextToSpeech, this path does not tell cancellation apart from other failures;
            // all of them are logged as errors and return null.
            try
            {
                // Send the request to the OpenAI API
                var response = await RestUtility.DispatchRequest("POST", apiURL, null, null, form, false, false, false, RestUtility.ResponseType.transcription, null, null, false, conversationManager);

                // A response without a "text" token still comes back as null from the cast below,
                // not as an empty string.
                if (response == null)
                {
                    Debug.LogError("Received null response from Speech-to-Text API");
                    return null;
                }
                // Extract the text from the response and return it
                var output = (string)((JObject)response).SelectToken("text");

                // Return the transcribed text
                return output;
            }
            catch (Exception e)
            {
                Debug.LogError($"Speech-to-Text request failed: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Overload for raw float samples. It rejects empty or non-positive-rate input and
        /// otherwise defers to the byte-array overload with its default model.
        /// </summary>
        public static async Task<string> SpeechToText(List<float> audioData, int sampleRate, int channels = 1, AIConversationManager conversationManager = null)
        {
            if (audioData == null || audioData.Count == 0 || sampleRate <= 0)
            {
                Debug.LogError("Invalid audio data or sample rate provided for Speech-to-Text.");
                return null;
            }

            // Convert the raw microphone audio to STT compatible WAV
            byte[] wavBytes = ProcessAndConvertToWav(audioData, sampleRate, channels);

            // A null result means resampling produced no samples.
            if (wavBytes == null)
            {
                Debug.LogError("Failed to convert audio data to WAV format.");
                return null;
            }

            // The named argument keeps the manager from being bound to the model parameter, which
            // comes before it.
            return await SpeechToText(wavBytes, conversationManager: conversationManager);
        }

        /// <summary>
        /// Uses an LLM to determine if a user's answer semantically matches any of the provided correct answers.
        /// Returns a JSON object with keys: isCorrect (bool) and reason (string).
        /// </summary>
        public static async Task<JObject> GradeAnswerWithLLM(
            string question,
            List<string> correctAnswers,
            string userAnswer,
            string model = "gpt-4o-mini")
        {
            // A null list is replaced with an empty one, so the prompt shows an empty answer list
            // instead of throwing in string.Join.
            if (correctAnswers == null)
            {
                correctAnswers = new List<string>();
            }

            string apiURL = base_path + "/chat/completions";

            string systemInstruction =
                "You are a precise grader. Decide if the user's answer semantically matches ANY item in the correct answers list. " +
                "Be strict but allow synonyms, homophones, and paraphrases. If the user is correct, but the user's answer is phrased like a question, still return true. " +
                "Consider the full sentence meaning. Respond ONLY with a compact JSON object of the form: " +
                "{\"isCorrect\": true|false, \"reason\": \"short explanation\"}.";

            StringBuilder userBuilder = new();
            userBuilder.AppendLine("Question: " + question);
            userBuilder.AppendLine("Correct answers (list): " + string.Join(" | ", correctAnswers));
            userBuilder.AppendLine("User answer: " + userAnswer);
            userBuilder.AppendLine("Decide if the user answer matches one of the correct answers.");

            JObject dataJson = new()
            {
                ["model"] = model,
                ["messages"] = new JArray
                {
                    new JObject
                    {
                        ["role"] = SYSTEM,
                        ["content"] = systemInstruction
                    },
                    new JObject
                    {
                        ["role"] = USER,
                        ["content"] = userBuilder.ToString()
                    }
                },
                ["temperature"] = 0
            };

            byte[] payload = System.Text.Encoding.UTF8.GetBytes(dataJson.ToString());

            try
            {
                // This call has no conversation manager, so grading cannot be cancelled the way
                // speech requests can.
                var response = await RestUtility.DispatchRequest("POST", apiURL, payload, null, null, false, false, true, null, null, null, false, null);
                if (response == null)
                {
                    Debug.LogError("Received null response from GradeAnswerWithLLM");
                    // Every failure path returns the same shape, with isCorrect set to false, so
                    // callers can always read both keys.
                    return new JObject { ["isCorrect"] = false, ["reason"] = "No response" };
                }

                // Only the first choice is read; a missing path produces null, which the next
                // check handles.
                string content = (string)((JObject)response).SelectToken("choices[0].message.content");

                if (string.IsNullOrEmpty(content))
                {
                    Debug.LogWarning("Empty content from GradeAnswerWithLLM");
                    return new JObject { ["isCorrect"] = false, ["reason"] = "Empty content" };
                }

                // Expect a pure JSON object from the model due to instructions, but guard parse
                try
                {
                    // The model's reply is parsed as-is, so a reply wrapped in extra text fails
                    // here and ends up in the catch branch.
                    var result = JObject.Parse(content);
                    // Normalize fields
                    if (result["isCorrect"] == null) result["isCorrect"] = false;
                    // Missing keys are filled in, but the type of isCorrect is not checked, so a
                    // string value passes through unchanged.
                    if (result["reason"] == null) result["reason"] = "";
                    return result;
                }
                catch
                {
                    // If parsing fails, return the raw content as the reason
                    return new JObject { ["isCorrect"] = false, ["reason"] = content };
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"GradeAnswerWithLLM failed: {e.Message}");
                return new JObject { ["isCorrect"] = false, ["reason"] = e.Message };
            }
        }

        /// <summary>
        /// Uses an LLM to classify the intent of a user reply as yes, no, or unclear relative to a prompt/context.
        /// Returns a JSON object with keys: answer ("yes" | "no" | "unclear") and optional reason (string).
        /// </summary>
        public static async Task<JObject> ClassifyYesNoWithLLM(
            string prompt,
            string userAnswer,
            string model = "gpt-4o-mini",
            bool treatOkayAsYes = true)
        {
            string apiURL = base_path + "/chat/completions";

            // This sentence is placed inside the system instruction, so the option changes only
            // the prompt, not any check in this code.
            string okPolicy = treatOkayAsYes ? "If the reply is 'ok', 'okay', or 'alright', classify as 'yes'." : "Do not automatically treat 'ok', 'okay', or 'alright' as 'yes'.";

            string systemInstruction =
                "You are a precise classifier for yes/no intent. Decide if the user's reply expresses YES, NO, or is UNCLEAR. " +
                okPolicy + " " +
                "Consider negations carefully (e.g., 'no, don't', 'not now'). Respond ONLY with a compact JSON object of the form: " +
                "{\"answer\": \"yes|no|unclear\", \"reason\": \"short explanation\"}.";

            System.Text.StringBuilder userBuilder = new();
            userBuilder.AppendLine("Prompt/context: " + prompt);
            userBuilder.AppendLine("User reply: " + userAnswer);
            userBuilder.AppendLine("Classify the reply as yes, no, or unclear.");

            JObject dataJson = new()
            {
                ["model"] = model,
                ["messages"] = new JArray
                {
                    new JObject
                    {
                        ["role"] = SYSTEM,
                        ["content"] = systemInstruction
                    },
                    new JObject
                    {
                        ["role"] = USER,
                        ["content"] = userBuilder.ToString()
                    }
                },
                ["temperature"] = 0
            };

            byte[] payload = System.Text.Encoding.UTF8.GetBytes(dataJson.ToString());

            try
            {
                // Like grading, this request cannot be cancelled.
                var response = await RestUtility.DispatchRequest("POST", apiURL, payload, null, null, false, false, true, null, null, null, false, null);
                if (response == null)
                {
                    Debug.LogError("Received null response from ClassifyYesNoWithLLM");
                    return new JObject { ["answer"] = "unclear", ["reason"] = "No response" };
                }

                string content = (string)((JObject)response).SelectToken("choices[0].message.content");

                if (string.IsNullOrEmpty(content))
                {
                    Debug.LogWarning("Empty content from ClassifyYesNoWithLLM");
                    return new JObject { ["answer"] = "unclear", ["reason"] = "Empty content" };
                }

                // Expect a pure JSON object from the model due to instructions, but guard parse
                try
                {
                    var result = JObject.Parse(content);
                    // Normalize fields
                    if (result["answer"] == null) result["answer"] = "unclear";
                    if (result["reason"] == null) result["reason"] = "";
                    string ans = result["answer"].ToString().ToLowerInvariant();
                    // Any answer outside the three allowed values is forced to "unclear", but a
                    // valid answer keeps its original case, for example "Yes".
                    if (ans != "yes" && ans != "no" && ans != "unclear") result["answer"] = "unclear";
                    return result;
                }
                catch
                {
                    // If parsing fails, return the raw content as the reason
                    return new JObject { ["answer"] = "unclear", ["reason"] = content };
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"ClassifyYesNoWithLLM failed: {e.Message}");
                return new JObject { ["answer"] = "unclear", ["reason"] = e.Message };
            }
        }

        /// <summary>
        /// Converts a list of floating-point audio data to a WAV byte array with text compatible format (16kHz, 16-bit PCM).
        /// </summary>
        /// <param name="audioData">List of raw float audio samples (e.g., from microphone).</param>
        /// <param name="sourceSampleRate">The sample rate of the source audio data.</param>
        /// <param name="channels">The number of interleaved audio channels (1 for mono STT).</param>
        /// <returns>A byte array containing the WAV file data, or null if the operation fails.</returns>
        private static byte[] ProcessAndConvertToWav(List<float> audioData, int sourceSampleRate, int channels)
        {
            // Override source sample rate on WebGL due to AudioContext sample rate changes
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                // On WebGL the rate passed in by the caller is ignored and 48000 is assumed.
                sourceSampleRate = 48000;
            }

            // --- Resample if needed, ensure the audio is in 16 kHz format for STT ---

            List<float> processedSamples;
            // Any rate other than 16000 is resampled, because the header always declares 16000.
            if (sourceSampleRate == 16000)
            {
                processedSamples = audioData;
            }
            else
            {
                // Resample using linear interpolation, up or down to the 16 kHz the header declares
                processedSamples = ResampleLinear(audioData, sourceSampleRate, 16000, channels);
            }

            // Reached with an empty list only when resampling returns none, because the caller has
            // already rejected empty input.
            if (processedSamples == null || processedSamples.Count == 0)
            {
                Debug.LogError("Resampling resulted in empty audio data.");
                return null;
            }

            // --- WAV Conversion ---

            int targetSampleRate = 16000;
            // The samples are written one value per entry whatever the channel count, so numSamples
            // already counts every interleaved value.
            short bitsPerSample = 16;
            int numChannels = channels;

            // WAV Header Parameters
            int numSamples = processedSamples.Count;
            short bytesPerSample = (short)(bitsPerSample / 8);
            int subchunk1Size = 16; // PCM
            short audioFormat = 1; // PCM = 1
            // For mono 16-bit audio at 16 kHz: 16000 × 1 × 2 = 32000 bytes per second.
            int byteRate = targetSampleRate * numChannels * bytesPerSample;
            short blockAlign = (short)(numChannels * bytesPerSample);
            int subchunk2Size = numSamples * bytesPerSample;
            // 36 covers the header bytes after this field up to the data payload: 4 for "WAVE", 8
            // for the fmt header, 16 for the fmt body and 8 for the data header.
            int chunkSize = 36 + subchunk2Size; // 36 + size of data chunk

            using (MemoryStream mem = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(mem))
            {
                // --- Write WAV Header ---
                // RIFF chunk descriptor
                writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
                // RIFF and WAV sizes are little-endian 32-bit integers, which BinaryWriter writes
                // for an int.
                writer.Write(chunkSize);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVE"));

                // fmt sub-chunk
                writer.Write(System.Text.Encoding.ASCII.GetBytes("fmt "));
                writer.Write(subchunk1Size);
                writer.Write(audioFormat);
                // The casts to short matter, because WAV stores the channel count and bit depth as
                // 2-byte fields.
                writer.Write((short)numChannels);
                writer.Write(targetSampleRate);
                writer.Write(byteRate);
                writer.Write(blockAlign);
                writer.Write(bitsPerSample);

                // data sub-chunk
                writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
                writer.Write(subchunk2Size);

                // --- Write Audio Data (Convert Float to PCM16) ---
                foreach (float sample in processedSamples)
                {
                    // Scale float (-1.0 to 1.0) to Int16 range (-32767 to 32767)
                    short pcmSample = (short)(Mathf.Clamp(sample, -1.0f, 1.0f) * 32767f);
                    writer.Write(pcmSample); // BinaryWriter writes in little-endian format, which is standard for WAV
                }

                // ToArray is called while the writer is still open; BinaryWriter does not buffer
                // here, so every byte is already in the stream.
                return mem.ToArray();
            }
        }

        /// <summary>
        /// Resamples audio data using linear interpolation.
        /// </summary>
        /// <param name="sourceData">The original sample data.</param>
        /// <param name="sourceRate">The original sample rate (e.g., 44100 Hz).</param>
        /// <param name="targetRate">The target sample rate (e.g., 16000 Hz).</param>
        /// <param name="channels">The number of interleaved channels, each resampled on its own.</param>
        /// <returns>A new list of float samples at the target rate.</returns>
        private static List<float> ResampleLinear(List<float> sourceData, int sourceRate, int targetRate, int channels)
        {
            // The caller has already rejected empty input; with no samples, the clamp below would
            // give an upper bound of -1. Counts are in frames of one sample per channel.
            int sourceSampleCount = sourceData.Count / channels;
            // Calculate the required number of samples in the target rate
            int targetSampleCount = Mathf.CeilToInt((float)sourceSampleCount * targetRate / sourceRate);
            List<float> resampledData = new List<float>(targetSampleCount * channels);

            // Calculate the ratio of source to target sample rates
            // This tells us how many source samples to "skip over" for one target sample
            float rateRatio = (float)sourceRate / targetRate;

            for (int i = 0; i < targetSampleCount; i++)
            {
                // Calculate the exact position in the source data for the current target sample
                float sourcePosition = i * rateRatio;

                // Get the integer index and the fractional component
                int index1 = Mathf.FloorToInt(sourcePosition);
                // At the last source sample the neighbour index runs past the end; the clamp
                // reuses the last sample for it.
                int index2 = index1 + 1;

                // Clamp indices to prevent out-of-bounds access at the end of the array
                index1 = Mathf.Clamp(index1, 0, sourceSampleCount - 1);
                index2 = Mathf.Clamp(index2, 0, sourceSampleCount - 1);

                // Fractional part determines the interpolation strength
                float fraction = sourcePosition - index1;

                for (int c = 0; c < channels; c++)
                {
                    // Get sample values
                    float sample1 = sourceData[index1 * channels + c];
                    float sample2 = sourceData[index2 * channels + c];

                    // Linear interpolation formula: y = y1 + (y2 - y1) * fraction
                    float interpolatedSample = Mathf.Lerp(sample1, sample2, fraction);

                    resampledData.Add(interpolatedSample);
                }
            }

            return resampledData;
        }
    }
}
