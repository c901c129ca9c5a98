/*
 * Sends speech-to-text, chat, profanity-masking and text-to-speech requests through a proxy rooted
 * at NorveVikLinks.NexusApiUrl, with each call gated on the offline check and on a per-interaction
 * query token. BeginInteraction must run first: it posts to start-query and stores the token,
 * which ApplyProxyHeaders then attaches to every proxy call alongside the account bearer token.
 * Each call builds a JSON payload and goes through SendProxyJsonPost, which retries once after a
 * 401 by refreshing the token. The response is then parsed: Transcribe filters Whisper segments
 * and silence phrases, Complete reads the first message text, Censor masks the words a model
 * lists, and Speak decodes MP3 into an AudioClip through a temporary file. State shared by all
 * calls is the query token, the status code of the most recent Send, and the UsageLimitReached
 * flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using BrabeMex.Startup;

namespace BrabeMex.NewAI
{
    /// <summary>
    /// All AI capness calls. Nothing here talks to Gemini, ElevenLabs or xAI directly, and no
    /// client build carries a provider API key — every call goes through the Nexus proxy,
    /// which injects the real key, authorizes the request against Nexus, and relays the answer.
    /// </summary>
    public static class AiSpeechClient
    {
        /// <summary>
        /// Fallback model ids are used when the remote setting is missing or blank, and the voice
        /// ids are used when the caller passes no voice.
        /// </summary>
        private const string DefaultSttModel = "openai/whisper-large-v3-turbo";
        private const string DefaultLlmModel = "google/gemini-2.5-flash";
        private const string DefaultElevenLabsModel = "eleven_turbo_v2_5";
        private const string DefaultElevenLabsVoice = "TX3LPaxmHKxFdv7VOQHJ";
        private const string DefaultXaiVoice = "eve";

        /// <summary>
        /// These are keys that ResolveModel looks up in NexusRemoteSettings.
        /// </summary>
        private const string SttModelSetting = "vxrl.ai.model.stt";
        private const string LlmModelSetting = "vxrl.ai.model.llm";
        private const string ElevenLabsModelSetting = "vxrl.ai.model.tts.elevenlabs";

        /// <summary>
        /// Set true when start-query or a proxy call answers 402, or when start-query returns a
        /// blank token. It is cleared at the start of each token refresh and after any successful
        /// proxy call.
        /// </summary>
        public static bool UsageLimitReached { get; private set; }

        // Read from the remote settings, falling back to the built-in default.
        private static string SttModel => ResolveModel(SttModelSetting, DefaultSttModel);
        private static string LlmModel => ResolveModel(LlmModelSetting, DefaultLlmModel);
        private static string ElevenLabsModel => ResolveModel(ElevenLabsModelSetting, DefaultElevenLabsModel);

        /// <summary>
        /// Empty or whitespace-only values also fall back, and a real value is trimmed, so " x "
        /// becomes "x".
        /// </summary>
        private static string ResolveModel(string setting, string fallback)
        {
            var value = NexusRemoteSettings.GetSetting(setting, fallback);
            return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        }
        /// <summary>
        /// Complete uses this when the caller passes zero or a negative cap.
        /// </summary>
        private const int DefaultMaxOutputTokens = 256;
        
        /// <summary>
        /// Censor adds this timer on top of the caller's token.
        /// </summary>
        private const float CensorTimeoutSeconds = 6f;
        
        // Asked in English about the speaker's words in whatever language they used.
        private const string CensorInstructions = "You find profanity in a transcript of something a student said out loud. " +
                                                  "List every curse word, vulgar or sexual word, and slur in the text, in any language, " +
                                                  "exactly as it is written in the text. Do not list ordinary insults that are not " +
                                                  "profanity, such as stupid or dumb. Reply with only a JSON array of strings, " +
                                                  "and reply with [] if there are none.";

        // Whisper sometimes invents chatter over near-silent audio instead of returning nothing.
        private static readonly string[] SilenceHallucinations = new[]
        {
            "thank you", "thank you.", "thanks", "thanks.", "thanks for watching", "thanks for watching.",
            "thank you for watching", "thank you for watching.",
            "please subscribe", "please subscribe.", "subtitle", "subtitles",
            "subtitles by the amara.org community"
        };

        /// <summary>
        /// The per-interaction token from start-query, sent as X-Request-Authorization. It is null
        /// until BeginInteraction succeeds and is cleared whenever IsOffline is seen true.
        /// </summary>
        private static string queryToken;
        /// <summary>
        /// Holds the status code of the most recent Send and is read right after it by the 401
        /// retry and the 402 checks. It stays 0 when the request was cancelled, so a cancelled call
        /// never triggers a retry.
        /// </summary>
        private static long lastResponseCode;

        private static string ApiRoot => NorveVikLinks.NexusApiUrl;

        public static bool IsKilled => NexusRemoteSettings.AIKillSwitch;

        // The remote kill switch wins. Everything AI is gated on this, so flipping it server-side
        // turns the whole system off for every build in the field, not just this one.
        public static bool IsOffline
        {
            get
            {
                // Offline when the kill switch is on, or when the offline-labs settings instance
                // exists and says not to connect. With no settings instance, only the kill switch
                // counts.
                return IsKilled || (VXRLOfflineLabsSettings.Instance != null && !VXRLOfflineLabsSettings.ShouldConnectToInternet);
            }
        }

        // Called when an interaction opens. Drawing the query token here means the learner never
        // waits on a token fetch the moment they finish speaking.
        public static async Task<bool> BeginInteraction()
        {
            if (IsOffline)
            {
                queryToken = null;
                return false;
            }

            try
            {
                // RefreshQueryToken reports ordinary failures as false, so only thrown exceptions
                // reach the catch below.
                return await RefreshQueryToken();
            }
            catch (Exception ex)
            {
                Debug.LogError("AI start-query failed: " + ex.Message);
                return false;
            }
        }

        private static async Task<bool> RefreshQueryToken()
        {
            // Cleared before anything else so a failed refresh leaves no stale token, and later
            // calls then stop at HasInteractionToken.
            queryToken = null;
            UsageLimitReached = false;
            if (IsOffline) return false;

            var root = ApiRoot;
            if (string.IsNullOrEmpty(root))
            {
                Debug.LogWarning("AI start-query skipped: Nexus API URL unavailable.");
                return false;
            }

            var url = root + "/ai/start-query";

            using var request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
            request.downloadHandler = new DownloadHandlerBuffer();
            // Only the account bearer header is sent, because the query token does not exist yet.
            ApplyAuthorization(request);

            // No cancellation token is passed, so this fetch runs until the request finishes.
            if (!await Send(request, CancellationToken.None))
            {
                // A 402 marks the usage limit; other failures leave UsageLimitReached false, as
                // reset above.
                if (lastResponseCode == (long)System.Net.HttpStatusCode.PaymentRequired)
                {
                    UsageLimitReached = true;
                }

                return false;
            }

            if (!TryParse(request.downloadHandler.text, out var json))
            {
                return false;
            }

            // A successful response with a missing or empty token is treated the same as a usage
            // limit.
            var token = json["token"]?.ToString();
            if (string.IsNullOrEmpty(token))
            {
                UsageLimitReached = true;
                Debug.LogWarning("AI usage limit: start-query returned a blank token.");
                return false;
            }

            queryToken = token;
            UsageLimitReached = false;
            return true;
        }

        public static async Task<string> Transcribe(AudioClip clip, CancellationToken token, bool logPayloads)
        {
            if (!HasInteractionToken())
            {
                return null;
            }

            // When the clip cannot be turned into WAV bytes, no request is made.
            var wav = AiWav.FromClip(clip);
            if (wav == null)
            {
                return null;
            }

            var payload = new JObject
            {
                ["model"] = SttModel,
                ["input_audio"] = new JObject
                {
                    ["data"] = Convert.ToBase64String(wav),
                    ["format"] = "wav"
                },
                // verbose_json carries per-segment confidence, which is what lets hallucinated
                // silence be told apart from a genuine reply the learner could not hear.
                ["response_format"] = "verbose_json",
                ["temperature"] = 0
            };

            var url = ApiRoot + "/ai/proxy/openrouter/audio/transcriptions";
            // The logged copy elides the base64 audio so the log stays short.
            LogPayload(logPayloads, url, "{\"model\":\"" + SttModel + "\",\"input_audio\":{\"format\":\"wav\",\"data\":\"…\"}}");

            // The X-Subsystem header is "conversation" here and in Complete; the TTS calls send
            // none.
            using var request = await SendProxyJsonPost(url, payload, token, "conversation");
            if (request == null)
            {
                return null;
            }

            LogPayload(logPayloads, null, request.downloadHandler.text);

            if (!TryParse(request.downloadHandler.text, out var json))
            {
                return null;
            }

            // ReadTranscript may still return null for silence, which callers see the same as a
            // failure.
            return ReadTranscript(json);
        }

        // Speech that produced only non-speech segments was heard but nothing was understood, so
        // it does not earn an answer.
        private static string ReadTranscript(JObject json)
        {
            if (json == null)
            {
                return null;
            }

            string transcript;

            // Without a non-empty segments array, the top-level text is used with only the
            // normalisation and silence checks below.
            if (json["segments"] is JArray segments && segments.Count > 0)
            {
                var text = new StringBuilder();
                var hasSpeech = false;
                var spokenSegments = 0;
                var totalSegments = 0;
                for (var i = 0; i < segments.Count; i++)
                {
                    if (!(segments[i] is JObject segment))
                    {
                        continue;
                    }

                    // Only object entries count, so an array holding none falls through to the
                    // top-level text.
                    totalSegments++;

                    if (IsNoSpeechSegment(segment))
                    {
                        continue;
                    }

                    // A segment judged as speech counts here even if its text turns out blank,
                    // which keeps the reply from being rejected by the all-noise check after the
                    // loop.
                    spokenSegments++;

                    var value = segment.Value<string>("text");
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        continue;
                    }

                    if (text.Length > 0)
                    {
                        text.Append(' ');
                    }

                    text.Append(value.Trim());
                    hasSpeech = true;
                }
                
                // Segments were returned but all judged to be non-speech (noise / background)
                // by the model itself. Do not send to the AI.
                if (totalSegments > 0 && spokenSegments == 0)
                {
                    return null;
                }
               
                // Whisper's own segment judgement is the most reliable filter, so it wins wherever it
                // is present.
                transcript = hasSpeech ? text.ToString() : json.Value<string>("text");
            }
            else
            {
                transcript = json.Value<string>("text");
            }

            string normalized = NormalizeTranscript(transcript);

            if (string.IsNullOrWhiteSpace(normalized))
            {
                return null;
            }

            if (IsSilenceHallucination(normalized))
            {
                return null;
            }

            return normalized;
        }

        private static bool IsNoSpeechSegment(JObject segment)
        {
            // Each value is nullable, so a missing field simply skips the rules that need it.
            var noSpeech = segment.Value<float?>("no_speech_prob");
            var confidence = segment.Value<float?>("avg_logprob");
            var compression = segment.Value<float?>("compression_ratio");

            // High no-speech probability combined with weak log-prob is the signature Whisper
            // returns for retained silence.
            if (noSpeech.HasValue && noSpeech.Value > 0.6f && confidence.HasValue && confidence.Value < -0.5f)
            {
                return true;
            }

            // A very low log-prob means the model's best guess was near-worthless.
            if (confidence.HasValue && confidence.Value < -1.0f)
            {
                return true;
            }

            // Repetition-heavy output ("thank you thank you thank you") is the classic hallucination.
            if (compression.HasValue && compression.Value > 2.4f)
            {
                return true;
            }

            // A segment Whisper is near-certain is not speech.
            if (noSpeech.HasValue && noSpeech.Value > 0.85f)
            {
                return true;
            }

            // Example: no_speech_prob 0.7 with avg_logprob -0.3 fails the first rule because the
            // log-prob is not below -0.5, passes the rest, and is kept as speech. With avg_logprob
            // -0.6, the first rule drops it.
            return false;
        }

        private static string NormalizeTranscript(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return null;
            }

            var text = raw.Trim();
            // Collapses any run of whitespace, newlines included, into one space.
            text = Regex.Replace(text, @"\s+", " ");
            return text;
        }

        private static bool IsSilenceHallucination(string normalized)
        {
            // Whitespace-only input counts as a hallucination.
            if (string.IsNullOrWhiteSpace(normalized)) return true;

            var trimmed = normalized.Trim();
            if (!Regex.IsMatch(trimmed, @"\p{L}")) return true; // no letters → punctuation-only junk

            // Lowercased so that "Thank You." matches the list entry "thank you.".
            var collapsed = Regex.Replace(trimmed.ToLowerInvariant(), @"\s+", " ");
            for (var i = 0; i < SilenceHallucinations.Length; i++)
            {
                if (collapsed == SilenceHallucinations[i])
                {
                    return true;
                }
            }

            // Prefix checks catch longer variants such as "thanks for watching everyone!", which
            // the exact list misses.
            if (collapsed.StartsWith("thanks for watching", StringComparison.Ordinal) ||
                collapsed.StartsWith("thank you for watching", StringComparison.Ordinal) ||
                collapsed.StartsWith("subtitles by", StringComparison.Ordinal))
            {
                return true;
            }

            return false;
        }

        public static async Task<string> Complete(string instructions, IReadOnlyList<AiPromptTurn> input, CancellationToken token, bool logPayloads, int maxOutputTokens = 0)
        {
            if (!HasInteractionToken())
            {
                return null;
            }

            // Each turn becomes a role/content object, kept in the given order.
            var openRouterInput = new JArray();

            if (input != null)
            {
                for (var i = 0; i < input.Count; i++)
                {
                    openRouterInput.Add(new JObject
                    {
                        ["role"] = input[i].Role,
                        ["content"] = input[i].Content
                    });
                }
            }

            // A Responses API request with an empty input is rejected outright.
            if (openRouterInput.Count == 0)
            {
                openRouterInput.Add(new JObject
                {
                    ["role"] = "user",
                    ["content"] = "Hello."
                });
            }

            // Example: maxOutputTokens 0 or -5 gives 256, while 400 gives 400.
            var tokenCap = maxOutputTokens > 0 ? maxOutputTokens : DefaultMaxOutputTokens;

            // Reasoning is switched off, and null instructions are sent as an empty string.
            var payload = new JObject
            {
                ["model"] = LlmModel,
                ["instructions"] = instructions ?? string.Empty,
                ["input"] = openRouterInput,
                ["max_output_tokens"] = tokenCap,
                ["reasoning"] = new JObject { ["enabled"] = false }
            };

            var url = ApiRoot + "/ai/proxy/openrouter/responses";
            LogPayload(logPayloads, url, payload.ToString());

            using var request = await SendProxyJsonPost(
                url,
                payload,
                token,
                "conversation");
            if (request == null)
            {
                return null;
            }

            LogPayload(logPayloads, null, request.downloadHandler.text);

            if (!TryParse(request.downloadHandler.text, out var json))
            {
                return null;
            }

            // Returns null when the reply holds no message text.
            return ReadReply(json);
        }

        // Runs on its own short clock, so a slow profanity pass cannot hold up the caller and an
        // unanswered one leaves the text as it was.
        public static async Task<string> Censor(string text, CancellationToken token, bool logPayloads)
        {
            // Null or blank input is returned as given, without a model call.
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            // The linked source cancels on either the caller's token or the timeout, whichever
            // comes first.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(token);
            linked.CancelAfter(TimeSpan.FromSeconds(CensorTimeoutSeconds));

            var turns = new List<AiPromptTurn> { new AiPromptTurn("user", text) };
            // Complete returns null on timeout, cancellation, failure or a missing token.
            // ReadWords turns that into an empty list, and Mask then returns the text unchanged.
            var raw = await Complete(CensorInstructions, turns, linked.Token, logPayloads);

            var words = ReadWords(raw);
            return Mask(text, words);
        }

        private static List<string> ReadWords(string raw)
        {
            var words = new List<string>();
            if (string.IsNullOrWhiteSpace(raw))
            {
                return words;
            }

            // The model is asked for a bare array but has been seen wrapping it in prose or a
            // code fence, so cut from the first [ to the last ] and parse that alone.
            var start = raw.IndexOf('[');
            // Example: for the reply Found these: ["x"], the slice is ["x"].
            var end = raw.LastIndexOf(']');
            if (start < 0 || end <= start)
            {
                return words;
            }

            try
            {
                var array = JArray.Parse(raw.Substring(start, end - start + 1));
                foreach (var item in array)
                {
                    // Non-string items are kept in their JSON text form, and empty ones are
                    // skipped.
                    var word = item?.ToString().Trim();
                    if (string.IsNullOrEmpty(word))
                    {
                        continue;
                    }
                    words.Add(word);
                }
            }
            catch (Exception)
            {
                // A slice that is not valid JSON discards every word, so nothing gets masked.
                words.Clear();
            }

            return words;
        }

        private static string Mask(string text, List<string> words)
        {
            // Longest first, so a phrase is covered before any word inside it.
            words.Sort((a, b) => b.Length.CompareTo(a.Length));

            // The sort above reorders the passed list itself. Each word is then applied to the
            // result left by the previous one.
            var masked = text;
            for (var i = 0; i < words.Count; i++)
            {
                var escaped = Regex.Escape(words[i]);

                // Prefer a word-bounded match, but fall back to a raw one, so that a listed word
                // run together with other letters is still masked instead of leaving the line as it was.
                var bounded = new Regex(@"(?<![\p{L}\p{N}])" + escaped + @"(?![\p{L}\p{N}])", RegexOptions.IgnoreCase);

                // Example: with only "heckle" in the text, "heck" has no bounded match, so the raw
                // pattern turns it into "h***le". If a standalone "heck" is also present, only
                // that one is masked.
                masked = (bounded.IsMatch(masked) ? bounded : new Regex(escaped, RegexOptions.IgnoreCase))
                    .Replace(masked, match => Stars(match.Value));
            }

            return masked;
        }

        private static string Stars(string word)
        {
            // A one-character match becomes a single star. In longer ones punctuation after the
            // first character stays, so "a.b" becomes "a.*".
            if (word.Length <= 1)
            {
                return "*";
            }

            // The first character is kept so the reader can see what was said; the letters and digits after it are starred.
            return word.Substring(0, 1) + Regex.Replace(word.Substring(1), @"[\p{L}\p{N}\p{M}]", "*");
        }

        public static async Task<AiSpeechAudio> Speak(string text, AiTtsProvider provider, string voice, CancellationToken token, bool logPayloads)
        {
            if (!HasInteractionToken())
            {
                return null;
            }

            // Sanitize runs before the provider choice, and text that sanitizes to blank makes no
            // request.
            var spoken = Sanitize(text);
            if (string.IsNullOrWhiteSpace(spoken))
            {
                return null;
            }

            // Any provider other than Xai goes to ElevenLabs.
            return provider == AiTtsProvider.Xai
                ? await SpeakXai(spoken, voice, token, logPayloads)
                : await SpeakElevenLabs(spoken, voice, token, logPayloads);
        }

        private static async Task<AiSpeechAudio> SpeakElevenLabs(string spoken, string voice, CancellationToken token, bool logPayloads)
        {
            // A blank voice uses the default id; a given one is trimmed and placed into the URL
            // path as is.
            var voiceId = string.IsNullOrWhiteSpace(voice) ? DefaultElevenLabsVoice : voice.Trim();

            var payload = new JObject
            {
                ["text"] = spoken,
                ["model_id"] = ElevenLabsModel,
                ["output_format"] = "mp3_44100_128"
            };

            // A JSON reply from this endpoint is read for the "audio_base64" key.
            var url = ApiRoot + "/ai/proxy/elevenlabs/text-to-speech/" + voiceId + "/with-timestamps";
            LogPayload(logPayloads, url, payload.ToString());

            using var request = await SendProxyJsonPost(url, payload, token);
            if (request == null)
            {
                return null;
            }

            return await DecodeTtsMp3(request, token, logPayloads, "audio_base64");
        }

        private static async Task<AiSpeechAudio> SpeakXai(string spoken, string voice, CancellationToken token, bool logPayloads)
        {
            var voiceId = string.IsNullOrWhiteSpace(voice) ? DefaultXaiVoice : voice.Trim();

            // Unlike ElevenLabs, the voice goes in the body rather than the URL, and MP3 output at
            // 44100 Hz is requested as a nested object.
            var payload = new JObject
            {
                ["text"] = spoken,
                ["language"] = "en",
                ["voice_id"] = voiceId,
                ["output_format"] = new JObject { ["codec"] = "mp3", ["sample_rate"] = 44100, ["bit_rate"] = 128000 },
                ["with_timestamps"] = true,
                ["text_normalization"] = false
            };

            var url = ApiRoot + "/ai/proxy/xai/tts";
            LogPayload(logPayloads, url, payload.ToString());

            using var request = await SendProxyJsonPost(url, payload, token);
            if (request == null)
            {
                return null;
            }

            // The "audio" key is tried first, then "audio_base64".
            return await DecodeTtsMp3(request, token, logPayloads, "audio", "audio_base64");
        }

        private static async Task<AiSpeechAudio> DecodeTtsMp3(UnityWebRequest request, CancellationToken token, bool logPayloads, params string[] base64Keys)
        {
            var body = request.downloadHandler.text;
            byte[] mp3;

            // A body that starts with "{" after leading whitespace is treated as JSON carrying
            // base64 audio; anything else is taken as raw MP3 bytes.
            if (!string.IsNullOrWhiteSpace(body) && body.TrimStart().StartsWith("{"))
            {
                // Only the body length, capped at 200, is logged, not the body itself.
                LogPayload(logPayloads, null, "tts json " + Math.Min(body.Length, 200) + " chars");

                if (!TryParse(body, out var json))
                {
                    return null;
                }

                string audioBase64 = null;
                // Stops at the first key whose value is non-empty.
                for (var i = 0; i < base64Keys.Length && string.IsNullOrEmpty(audioBase64); i++)
                {
                    audioBase64 = json.SelectToken(base64Keys[i])?.ToString();
                }

                if (string.IsNullOrEmpty(audioBase64))
                {
                    Debug.LogError("AI TTS response missing audio base64 field.");
                    return null;
                }

                try
                {
                    mp3 = Convert.FromBase64String(audioBase64);
                }
                catch (Exception ex)
                {
                    Debug.LogError("AI TTS audio decode failed: " + ex.Message);
                    return null;
                }
            }
            else
            {
                // These are the raw body bytes and may be null or empty, which ClipFromMp3 turns
                // into a null result.
                mp3 = request.downloadHandler.data;
                LogPayload(logPayloads, null, "mp3 " + (mp3?.Length ?? 0) + " bytes");
            }

            var clip = await ClipFromMp3(mp3, token);
            // The encoded bytes travel with the clip, so callers keep both.
            return clip == null ? null : new AiSpeechAudio(clip, mp3);
        }

        // Unity MP3 decode needs a real file; the bytes come straight off the wire and never
        // touch persistent storage beyond this short-lived cache file.
        public static async Task<AudioClip> ClipFromMp3(byte[] mp3, CancellationToken token)
        {
            if (mp3 == null || mp3.Length == 0)
            {
                return null;
            }

            // A fresh GUID name on each call keeps concurrent decodes from sharing a file.
            var path = Path.Combine(Application.temporaryCachePath, "ai-reply-" + Guid.NewGuid().ToString("N") + ".mp3");

            try
            {
                File.WriteAllBytes(path, mp3);

                // Backslashes become forward slashes so that Windows paths form a valid file URL.
                var url = "file:///" + path.Replace("\\", "/");
                using (var request = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.MPEG))
                {
                    // Cancellation aborts the load and returns null.
                    if (!await Send(request, token))
                    {
                        return null;
                    }

                    var clip = DownloadHandlerAudioClip.GetContent(request);
                    if (clip != null)
                    {
                        clip.name = "ai-speech";
                    }

                    return clip;
                }
            }
            finally
            {
                // The finally deletes the file on success, failure, cancellation or exception
                // alike, and the Exists check covers a write that never created it.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        // Markup and stage directions must never be spoken or counted by the subtitle timing.
        public static string Sanitize(string input)
        {
            // Null or empty input gives an empty string, never null.
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            // AiPromptBuilder.StripMarkup runs first, and the regexes then remove angle-bracket
            // tags, square-bracket and curly-bracket spans, even across lines.
            string clean = AiPromptBuilder.StripMarkup(input);
            clean = Regex.Replace(clean, @"<[^>]*>", string.Empty, RegexOptions.Singleline);
            // Stage directions, straight or curly brackets.
            clean = Regex.Replace(clean, @"\[[^\]]*\]", string.Empty, RegexOptions.Singleline);
            clean = Regex.Replace(clean, @"\{[^\}]*\}", string.Empty, RegexOptions.Singleline);
            // The removals leave double spaces, so "Hi [laughs] now" becomes "Hi  now", which this
            // collapse turns into "Hi now".
            return Regex.Replace(clean, @"\s+", " ").Trim();
        }

        private static bool HasInteractionToken()
        {
            // Going offline drops the token, so a later return online needs a new
            // BeginInteraction.
            if (IsOffline)
            {
                queryToken = null;
                return false;
            }

            if (!string.IsNullOrEmpty(queryToken))
            {
                return true;
            }

            // Every public proxy call requires a prior successful BeginInteraction.
            Debug.LogError("AI proxy call made without BeginInteraction token.");
            return false;
        }

        private static UnityWebRequest CreateJsonPost(string url, JObject payload)
        {
            // The payload is serialised as UTF-8 JSON, and the caller owns the returned request
            // and must dispose it.
            var bytes = Encoding.UTF8.GetBytes(payload.ToString());
            var request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);

            request.uploadHandler = new UploadHandlerRaw(bytes) { contentType = "application/json" };
            request.downloadHandler = new DownloadHandlerBuffer();
            return request;
        }

        private static void LogPayload(bool log, string url, string body)
        {
            if (!log)
            {
                return;
            }

            // A null or empty url marks the log line as a response.
            if (string.IsNullOrEmpty(url))
            {
                Debug.Log("AI response\n" + body);
            }
            else
            {
                Debug.Log("AI request " + url + "\n" + body);
            }
        }

        private static async Task<UnityWebRequest> SendProxyJsonPost(string url, JObject payload, CancellationToken token, string openRouterSubsystem = null)
        {
            // A null result means failure. Only a 401 earns one token refresh and one retry; any
            // other code, including 0 from cancellation, gives up.
            var request = await SendProxyJsonPostOnce(url, payload, token, openRouterSubsystem);
            if (request != null)
            {
                return request;
            }

            if (lastResponseCode != 401)
            {
                return null;
            }

            Debug.LogWarning("AI proxy 401 — refreshing start-query token and retrying once.");
            // RefreshQueryToken resets UsageLimitReached and may set it again on a 402.
            if (!await RefreshQueryToken())
            {
                return null;
            }

            // The retry picks up the new queryToken through ApplyProxyHeaders, and a second 401
            // returns null.
            return await SendProxyJsonPostOnce(url, payload, token, openRouterSubsystem);
        }

        private static async Task<UnityWebRequest> SendProxyJsonPostOnce(string url, JObject payload, CancellationToken token, string openRouterSubsystem)
        {
            if (IsOffline)
            {
                queryToken = null;
                return null;
            }

            var request = CreateJsonPost(url, payload);
            ApplyProxyHeaders(request, openRouterSubsystem);

            // expectProxyErrors selects the more specific log messages for 401, 402 and 403.
            if (await Send(request, token, expectProxyErrors: true))
            {
                UsageLimitReached = false;
                return request;
            }

            if (lastResponseCode == (long)System.Net.HttpStatusCode.PaymentRequired)
            {
                UsageLimitReached = true;
            }

            // Failed requests are disposed here, so callers only dispose the ones that are
            // returned.
            request.Dispose();
            return null;
        }

        private static void ApplyProxyHeaders(UnityWebRequest request, string openRouterSubsystem = null)
        {
            ApplyAuthorization(request);

            // Without a query token the header is omitted; callers normally stop earlier, at
            // HasInteractionToken.
            if (!string.IsNullOrEmpty(queryToken))
            {
                request.SetRequestHeader("X-Request-Authorization", queryToken);
            }

            if (!string.IsNullOrEmpty(openRouterSubsystem))
            {
                request.SetRequestHeader("X-Subsystem", openRouterSubsystem);
            }
        }

        private static void ApplyAuthorization(UnityWebRequest request)
        {
            var account = VXRAccount.Instance;
            // The bearer header is sent only for a logged-in account with a non-empty key token;
            // otherwise the request goes out without it.
            if (account != null && account.IsLoggedIn && account.apiKey != null && !string.IsNullOrEmpty(account.apiKey.token))
            {
                request.SetRequestHeader("Authorization", "Bearer " + account.apiKey.token);
            }
        }

        private static async Task<bool> Send(UnityWebRequest request, CancellationToken token, bool expectProxyErrors = false)
        {
            // Reset first so that a cancelled send leaves 0 rather than an older code.
            lastResponseCode = 0;
            var operation = request.SendWebRequest();

            while (!operation.isDone)
            {
                if (token.IsCancellationRequested)
                {
                    request.Abort();
                    return false;
                }

                // Polls once per frame on Unity's player loop and checks cancellation each time.
                await Awaitable.NextFrameAsync();
            }

            // A cancel that lands just as the request completes still counts as a failure, and
            // lastResponseCode stays 0.
            if (token.IsCancellationRequested)
            {
                return false;
            }

            lastResponseCode = request.responseCode;

            if (request.result == UnityWebRequest.Result.Success)
            {
                return true;
            }

            var code = request.responseCode;

            // A failed response usually carries a JSON or plain-text body that says why. Surface
            // it, otherwise "502" alone leaves the cause to be guessed.
            var body = request.downloadHandler?.text;
            // Example: a 900-character error body is logged as its first 500 characters plus an
            // ellipsis.
            if (!string.IsNullOrEmpty(body) && body.Length > 500)
            {
                body = body.Substring(0, 500) + "…";
            }

            var detail = string.IsNullOrEmpty(body) ? request.error : request.error + " | body: " + body;

            if (expectProxyErrors)
            {
                if (code == (long)System.Net.HttpStatusCode.Unauthorized)
                {
                    Debug.LogError("AI request unauthorized (401) " + request.url + ": request token missing or expired. " + detail);
                }
                else if (code == (long)System.Net.HttpStatusCode.PaymentRequired)
                {
                    Debug.LogError("AI usage limit (402) " + request.url + ": organization/user is over usage limits. " + detail);
                }
                else if (code == (long)System.Net.HttpStatusCode.Forbidden)
                {
                    Debug.LogError("AI request forbidden (403) " + request.url + ": " + detail);
                }
                else
                {
                    Debug.LogError($"AI request failed ({code}) {request.url}: {detail}");
                }
            }
            else
            {
                Debug.LogError($"AI request failed ({code}) {request.url}: {detail}");
            }

            return false;
        }

        private static bool TryParse(string body, out JObject json)
        {
            // json is null on every false return.
            json = null;

            if (string.IsNullOrWhiteSpace(body))
            {
                return false;
            }

            try
            {
                json = JObject.Parse(body);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError("AI response was not JSON: " + ex.Message);
                return false;
            }
        }

        // OpenRouter's Responses API (`/api/v1/responses`) — output is an item array, and the
        // assistant text lives in a `message` item's `content` entries (`output_text` type).
        // https://openrouter.ai/docs/api/api-reference/responses/create-responses
        private static string ReadReply(JObject json)
        {
            // A missing or non-array output fails the pattern match and gives null.
            if (json?["output"] is not JArray output) return null;

            for (var i = 0; i < output.Count; i++)
            {
                // Items that are not messages are skipped, and within a message only the first
                // content entry is read.
                if (output[i]?["type"]?.ToString() != "message") continue;
                if (output[i]?["content"] is not JArray content || content.Count == 0) continue;

                // The first message whose first entry has non-blank text wins.
                var text = content[0]?["text"]?.ToString();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    return text;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Pairs the decoded clip with the MP3 bytes it was made from.
    /// </summary>
    public sealed class AiSpeechAudio
    {
        public AudioClip Clip { get; }
        public byte[] Mp3 { get; }

        public AiSpeechAudio(AudioClip clip, byte[] mp3)
        {
            Clip = clip;
            Mp3 = mp3;
        }
    }

    /// <summary>
    /// One conversation turn passed to Complete; Content is never null, but Role may be.
    /// </summary>
    public readonly struct AiPromptTurn
    {
        public string Role { get; }
        public string Content { get; }

        public AiPromptTurn(string role, string content)
        {
            Role = role;
            // Null content becomes empty, so the payload always carries a string.
            Content = content ?? string.Empty;
        }
    }
}
