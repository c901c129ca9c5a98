// The AI lessons platform's routes (001's AIPlayer, NewAI and valvivel/web/ai code): the query token (ai/start-query), the usage
// check (ai/usage) and the token check in front of the proxy routes; lessons and their resources, the keymaps file, lesson ratings,
// saved session files (files/create, files/ai-experiences/KEY.json); ElevenLabs and xAI speech; the assistants threads and runs.
// Kept in the data folder: lessons/ID.json, lessons/ID/resources/RID.EXT, ai/Versioning/v1_keymaps.json, ai-experiences/KEY.json,
// and ai/usage.json ({"queries": N, "token_uses": M}: how many query tokens an account gets, how many proxy calls a token is good
// for; either left out is unlimited).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ProgramServer
{
    public static class RoutesLessons
    {
        private sealed class State
        {
            public int Count;
            public readonly Dictionary<string, int> QueriesByAccount = new Dictionary<string, int>();
            public readonly Dictionary<string, int> TokenUsesLeft = new Dictionary<string, int>();
            public readonly List<string> Ratings = new List<string>();
            public readonly Dictionary<string, List<JsonObject>> Threads = new Dictionary<string, List<JsonObject>>();
        }

        private static readonly ConditionalWeakTable<StandInServer, State> States = new ConditionalWeakTable<StandInServer, State>();

        public static readonly Route StartQuery = new Route("POST", "(/.*)?/ai/start-query", (req, m) => AnswerStartQuery(req));
        public static readonly Route Usage = new Route("GET", "(/.*)?/ai/usage", (req, m) => AnswerUsage(req));
        // In front of every proxy route: a known query token with uses left, or 401; then the next route that takes the request.
        public static readonly Route QueryTokenCheck = new Route("POST", "(/.*)?/proxy/.*", CheckQueryToken);
        public static readonly Route ElevenLabsStream = new Route("POST", "(/.*)?/elevenlabs/text-to-speech/([^/]+)/stream", (req, m) => AnswerPcmSpeech(req));
        public static readonly Route ElevenLabsTimestamps = new Route("POST", "(/.*)?/elevenlabs/text-to-speech/([^/]+)/with-timestamps", (req, m) => AnswerJsonSpeech(req, "audio_base64"));
        public static readonly Route XaiSpeech = new Route("POST", "(/.*)?/xai/tts", (req, m) => AnswerJsonSpeech(req, "audio"));
        public static readonly Route ElevenLabsProxy = new Route("POST", "(/.*)?/elevenlabs-proxy/text-to-speech/([^/]+)", (req, m) => Response.Bytes(Wav(Pcm((string)Body(req)["text"] ?? "", 24000), 24000), "audio/wav"));
        public static readonly Route Lesson = new Route("GET", "/api/v\\d+/lessons/([^/]+)", (req, m) => ReadLesson(req, m.Groups[1].Value));
        public static readonly Route LessonResource = new Route("GET", "/api/v\\d+/lessons/([^/]+)/resources/([^/]+)", (req, m) => FindResource(req, m.Groups[1].Value, m.Groups[2].Value));
        public static readonly Route Rate = new Route("POST", "/api/v\\d+/lessons/([^/]+)/rate", (req, m) => KeepRating(req, m.Groups[1].Value));
        public static readonly Route Keymaps = new Route("GET", "(/.*)?/v1_keymaps\\.json", (req, m) => ReadKeymaps(req));
        // Under the API's base path; the creator space's uploads come here too.
        public static readonly Route CreateFile = new Route("POST", "(/.+)/files/create", (req, m) => SaveFile(req));
        public static readonly Route GetFile = new Route("GET", "(/.+)/files/([^/]+)/([^/]+)", (req, m) => RedirectToFile(req, m.Groups[2].Value, m.Groups[3].Value));
        public static readonly Route DeleteFile = new Route("DELETE", "(/.+)/files/([^/]+)/([^/]+)", (req, m) => RemoveFile(req, m.Groups[2].Value, m.Groups[3].Value));
        // The stored copies that resources and kept files point at: the data folder's file under /stored/.
        public static readonly Route Stored = new Route("GET", "/stored/(.+)", (req, m) => Routes.StaticFile(new Request { Method = req.Method, Path = "/" + m.Groups[1].Value, DataDir = req.DataDir }));
        public static readonly Route CreateThread = new Route("POST", "(/.*)?/threads", (req, m) => NewThread(req));
        public static readonly Route AddMessage = new Route("POST", "(/.*)?/threads/([^/]+)/messages", (req, m) => AddThreadMessage(req, m.Groups[2].Value));
        public static readonly Route ListMessages = new Route("GET", "(/.*)?/threads/([^/]+)/messages", (req, m) => ListThreadMessages(req, m.Groups[2].Value));
        public static readonly Route CreateRun = new Route("POST", "(/.*)?/threads/([^/]+)/runs", (req, m) => RunThread(req, m.Groups[2].Value));
        public static readonly Route GetRun = new Route("GET", "(/.*)?/threads/([^/]+)/runs/([^/]+)", (req, m) => ReadRun(req, m.Groups[2].Value, m.Groups[3].Value));

        // The ratings each server was sent, as "LESSON:RATING".
        public static string[] Ratings(StandInServer server)
        {
            lock (States) return States.GetOrCreateValue(server).Ratings.ToArray();
        }

        private static State Of(Request req) => States.GetOrCreateValue(req.Server);

        private static Response Message(string text, int status) => Response.Json(new JsonObject { ["message"] = text }.ToJsonString(), status);

        private static int? UsageSetting(Request req, string name)
        {
            string file = Path.Combine(req.DataDir, "ai", "usage.json");
            if (!File.Exists(file)) return null;
            JsonNode value = JsonNode.Parse(File.ReadAllText(file))?[name];
            return value == null ? (int?)null : value.GetValue<int>();
        }

        private static string Account(Request req) => req.Header("Authorization") ?? "";

        private static bool HasQueriesLeft(Request req, State state)
        {
            int? limit = UsageSetting(req, "queries");
            state.QueriesByAccount.TryGetValue(Account(req), out int used);
            return limit == null || used < limit.Value;
        }

        // A new query token while the account has queries left; 402 once they are used up.
        private static Response AnswerStartQuery(Request req)
        {
            lock (States)
            {
                State state = Of(req);
                if (!HasQueriesLeft(req, state)) return Message("Usage limit reached", 402);
                state.QueriesByAccount.TryGetValue(Account(req), out int used);
                state.QueriesByAccount[Account(req)] = used + 1;
                string token = "qt_" + (++state.Count);
                state.TokenUsesLeft[token] = UsageSetting(req, "token_uses") ?? int.MaxValue;
                return Response.Json(new JsonObject { ["token"] = token }.ToJsonString());
            }
        }

        private static Response AnswerUsage(Request req)
        {
            lock (States) return Response.Json(new JsonObject { ["usage"] = HasQueriesLeft(req, Of(req)) }.ToJsonString());
        }

        private static Response CheckQueryToken(Request req, Match match)
        {
            string token = req.Header("X-Request-Authorization");
            lock (States)
            {
                State state = Of(req);
                if (token == null || !state.TokenUsesLeft.TryGetValue(token, out int left) || left <= 0)
                    return Message("Request token missing or expired", 401);
                state.TokenUsesLeft[token] = left - 1;
            }
            foreach (Route route in Routes.Table.SkipWhile(r => r != QueryTokenCheck).Skip(1))
            {
                if (!string.Equals(route.Method, req.Method, StringComparison.OrdinalIgnoreCase)) continue;
                Match next = route.Path.Match(req.Path);
                if (next.Success) return route.Handler(req, next);
            }
            return Response.NotFound();
        }

        // Speech is a quiet tone, 60 ms for each character of the text, as raw 16-bit mono PCM.
        private static byte[] Pcm(string text, int rate)
        {
            int frames = Math.Max(rate / 10, (int)(text.Length * 0.06 * rate));
            byte[] pcm = new byte[frames * 2];
            for (int i = 0; i < frames; i++)
            {
                short sample = (short)(Math.Sin(2 * Math.PI * 220 * i / rate) * 3000);
                pcm[2 * i] = (byte)sample;
                pcm[2 * i + 1] = (byte)(sample >> 8);
            }
            return pcm;
        }

        private static byte[] Wav(byte[] pcm, int rate)
        {
            byte[] wav = new byte[44 + pcm.Length];
            Encoding.ASCII.GetBytes("RIFF").CopyTo(wav, 0);
            BitConverter.GetBytes(36 + pcm.Length).CopyTo(wav, 4);
            Encoding.ASCII.GetBytes("WAVEfmt ").CopyTo(wav, 8);
            BitConverter.GetBytes(16).CopyTo(wav, 16);
            BitConverter.GetBytes((short)1).CopyTo(wav, 20);
            BitConverter.GetBytes((short)1).CopyTo(wav, 22);
            BitConverter.GetBytes(rate).CopyTo(wav, 24);
            BitConverter.GetBytes(rate * 2).CopyTo(wav, 28);
            BitConverter.GetBytes((short)2).CopyTo(wav, 32);
            BitConverter.GetBytes((short)16).CopyTo(wav, 34);
            Encoding.ASCII.GetBytes("data").CopyTo(wav, 36);
            BitConverter.GetBytes(pcm.Length).CopyTo(wav, 40);
            pcm.CopyTo(wav, 44);
            return wav;
        }

        // The PCM at the rate output_format names (pcm_24000 by default).
        private static Response AnswerPcmSpeech(Request req)
        {
            // ElevenLabs answers MP3 (mp3_44100_128) when output_format is left out and encodes
            // mp3_ and other formats as named; here every value that is not pcm_ followed by
            // digits gives raw PCM at 24000 Hz, and the voice id in the path is not read.
            Match format = Regex.Match(req.Query?["output_format"] ?? "", "^pcm_(\\d+)$");
            int rate = format.Success ? int.Parse(format.Groups[1].Value) : 24000;
            return Response.Bytes(Pcm((string)Body(req)["text"] ?? "", rate), "audio/pcm");
        }

        // The speech as a WAV file in base64, under the field the service names.
        private static Response AnswerJsonSpeech(Request req, string field)
        {
            // ElevenLabs' with-timestamps answer also holds an alignment of characters with their
            // start and end times, and its audio is MP3 by default; this holds only the one field,
            // a base64 WAV, so a client reading alignment finds nothing.
            byte[] wav = Wav(Pcm((string)Body(req)["text"] ?? "", 24000), 24000);
            return Response.Json(new JsonObject { [field] = Convert.ToBase64String(wav) }.ToJsonString());
        }

        private static JsonObject Body(Request req)
        {
            try { return JsonNode.Parse(req.BodyText) as JsonObject ?? new JsonObject(); }
            catch (JsonException) { return new JsonObject(); }
        }

        private static bool SafeName(string name) => name.Length > 0 && !name.Contains("..") && name.IndexOfAny(new[] { '/', '\\' }) < 0;

        private static Response ReadLesson(Request req, string id)
        {
            id = Uri.UnescapeDataString(id);
            string file = Path.Combine(req.DataDir, "lessons", id + ".json");
            if (!SafeName(id) || !File.Exists(file)) return Message("Lesson not found", 404);
            return Response.Json(File.ReadAllText(file));
        }

        // The address of the resource's file (lessons/ID/resources/RID.EXT), where the data folder serves it.
        private static Response FindResource(Request req, string lesson, string resource)
        {
            lesson = Uri.UnescapeDataString(lesson);
            resource = Uri.UnescapeDataString(resource);
            string dir = Path.Combine(req.DataDir, "lessons", lesson, "resources");
            string file = SafeName(lesson) && SafeName(resource) && Directory.Exists(dir)
                ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == resource || Path.GetFileName(f) == resource)
                : null;
            if (file == null) return Message("Resource not found", 404);
            string url = "https://" + (req.Header("X-Forwarded-Host") ?? "storage.example") + "/stored/lessons/" + Uri.EscapeDataString(lesson)
                + "/resources/" + Uri.EscapeDataString(Path.GetFileName(file));
            return Response.Json(new JsonObject { ["id"] = resource, ["url"] = url }.ToJsonString());
        }

        private static Response KeepRating(Request req, string lesson)
        {
            JsonNode rating = Body(req)["rating"];
            if (rating == null) return Message("No rating", 400);
            lock (States) Of(req).Ratings.Add(Uri.UnescapeDataString(lesson) + ":" + rating.ToJsonString());
            return Response.Bytes(Array.Empty<byte>(), "application/json");
        }

        // The keymaps file of the data folder where it has one; else maps that rename nothing.
        private static Response ReadKeymaps(Request req)
        {
            Response file = Routes.StaticFile(req);
            if (file.Status == 200) return file;
            return Response.Json(new JsonObject { ["environment_mappings"] = new JsonObject(), ["avatar_mappings"] = new JsonObject() }.ToJsonString());
        }

        private static bool HasBearer(Request req)
        {
            string auth = req.Header("Authorization");
            return auth != null && auth.StartsWith("Bearer ", StringComparison.Ordinal) && auth.Length > 7;
        }

        // files/create: the "data" part kept as PATH/NAME, and a NAME without an extension takes the one of the part's file name.
        private static Response SaveFile(Request req)
        {
            if (!HasBearer(req)) return Message("Unauthorized", 401);
            Dictionary<string, (string FileName, byte[] Data)> parts = Multipart(req);
            if (!parts.TryGetValue("name", out var name) || !parts.TryGetValue("data", out var data)) return Message("name and data are required", 400);
            string fileName = Encoding.UTF8.GetString(name.Data);
            if (!Path.HasExtension(fileName)) fileName += Path.GetExtension(data.FileName ?? "");
            string folder = parts.TryGetValue("path", out var path) ? Encoding.UTF8.GetString(path.Data) : "files";
            if (!SafeName(fileName) || !SafeName(folder)) return Message("Bad name", 400);
            Directory.CreateDirectory(Path.Combine(req.DataDir, folder));
            File.WriteAllBytes(Path.Combine(req.DataDir, folder, fileName), data.Data);
            return Response.Json(new JsonObject { ["name"] = fileName, ["path"] = folder, ["size"] = data.Data.Length }.ToJsonString(), 201);
        }

        // A kept file is answered, as by the real service, with a redirect to its stored copy.
        private static Response RedirectToFile(Request req, string folder, string name)
        {
            if (!HasBearer(req)) return Message("Unauthorized", 401);
            folder = Uri.UnescapeDataString(folder);
            name = Uri.UnescapeDataString(name);
            if (!SafeName(folder) || !SafeName(name) || !File.Exists(Path.Combine(req.DataDir, folder, name))) return Message("File not found", 404);
            return Response.Redirect("https://" + (req.Header("X-Forwarded-Host") ?? "storage.example") + "/stored/" + Uri.EscapeDataString(folder) + "/" + Uri.EscapeDataString(name));
        }

        private static Response RemoveFile(Request req, string folder, string name)
        {
            if (!HasBearer(req)) return Message("Unauthorized", 401);
            folder = Uri.UnescapeDataString(folder);
            name = Uri.UnescapeDataString(name);
            string file = Path.Combine(req.DataDir, folder, name);
            if (!SafeName(folder) || !SafeName(name) || !File.Exists(file)) return Message("File not found", 404);
            File.Delete(file);
            return Response.Json("{}");
        }

        private static Dictionary<string, (string FileName, byte[] Data)> Multipart(Request req)
        {
            var parts = new Dictionary<string, (string, byte[])>();
            Match boundary = Regex.Match(req.Header("Content-Type") ?? "", "boundary=\"?([^\";]+)\"?");
            if (!boundary.Success) return parts;
            // Latin-1 keeps one character per byte, so the parts' bytes come back unchanged.
            Encoding latin1 = Encoding.Latin1;
            string body = latin1.GetString(req.Body);
            foreach (string part in body.Split("--" + boundary.Groups[1].Value))
            {
                int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0) continue;
                string headers = part.Substring(0, split);
                Match field = Regex.Match(headers, "name=\"([^\"]*)\"");
                if (!field.Success) continue;
                Match file = Regex.Match(headers, "filename=\"([^\"]*)\"");
                string content = part.Substring(split + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                parts[field.Groups[1].Value] = (file.Success ? file.Groups[1].Value : null, latin1.GetBytes(content));
            }
            return parts;
        }

        private static JsonObject TextMessage(string id, string role, string text) => new JsonObject
        {
            ["id"] = id,
            ["object"] = "thread.message",
            ["role"] = role,
            ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = new JsonObject { ["value"] = text, ["annotations"] = new JsonArray() } })
        };

        /// <summary>
        /// The OpenAI service can seed a new thread with messages and metadata from the body; this
        /// ignores the body, and its ids are counted up per server from one counter shared with
        /// messages and runs instead of being random.
        /// </summary>
        private static Response NewThread(Request req)
        {
            lock (States)
            {
                State state = Of(req);
                string id = "thread_" + (++state.Count);
                state.Threads[id] = new List<JsonObject>();
                return Response.Json(new JsonObject { ["id"] = id, ["object"] = "thread" }.ToJsonString());
            }
        }

        // The message's text parts, joined.
        private static Response AddThreadMessage(Request req, string thread)
        {
            JsonObject body = Body(req);
            JsonNode content = body["content"];
            // The assistants service keeps each content part, image parts included; here only text
            // parts survive, joined into a single text part of the stored message.
            string text = content is JsonArray parts
                ? string.Join("", parts.OfType<JsonObject>().Where(p => (string)p["type"] == "text").Select(p => (string)p["text"]))
                : (string)content ?? "";
            lock (States)
            {
                State state = Of(req);
                if (!state.Threads.TryGetValue(thread, out List<JsonObject> messages)) return Message("No thread " + thread, 404);
                JsonObject message = TextMessage("msg_" + (++state.Count), (string)body["role"] ?? "user", text);
                messages.Add(message);
                return Response.Json(message.ToJsonString());
            }
        }

        // Newest first, as the assistants service lists them.
        private static Response ListThreadMessages(Request req, string thread)
        {
            lock (States)
            {
                if (!Of(req).Threads.TryGetValue(thread, out List<JsonObject> messages)) return Message("No thread " + thread, 404);
                // The assistants service also takes order, limit (20 by default), after and
                // before, and adds first_id, last_id and has_more; this ignores the query and
                // always lists every message, newest first.
                JsonArray data = new JsonArray(Enumerable.Reverse(messages).Select(m => m.DeepClone()).ToArray());
                return Response.Json(new JsonObject { ["object"] = "list", ["data"] = data }.ToJsonString());
            }
        }

        // A run completes at once: the assistant says back the thread's last user message, without its "[speaker]: " tag.
        private static Response RunThread(Request req, string thread)
        {
            // The OpenAI service needs an assistant_id and answers a new run as queued, adding the
            // reply only later; this reads no body, adds the reply before answering and reports
            // completed, so a client's polling ends at its first look.
            lock (States)
            {
                State state = Of(req);
                if (!state.Threads.TryGetValue(thread, out List<JsonObject> messages)) return Message("No thread " + thread, 404);
                JsonObject last = messages.LastOrDefault(m => (string)m["role"] == "user");
                string said = last == null ? "" : Regex.Replace((string)last["content"][0]["text"]["value"] ?? "", @"^\[[^\]]*\]:?\s*", "");
                messages.Add(TextMessage("msg_" + (++state.Count), "assistant", said));
                string id = "run_" + (++state.Count);
                return Response.Json(new JsonObject { ["id"] = id, ["object"] = "thread.run", ["thread_id"] = thread, ["status"] = "completed" }.ToJsonString());
            }
        }

        /// <summary>
        /// Any run id under a known thread reads as completed, even one never created, where the
        /// OpenAI service answers 404 for a run it does not know.
        /// </summary>
        private static Response ReadRun(Request req, string thread, string run)
        {
            lock (States)
            {
                if (!Of(req).Threads.ContainsKey(thread)) return Message("No thread " + thread, 404);
                return Response.Json(new JsonObject { ["id"] = run, ["object"] = "thread.run", ["thread_id"] = thread, ["status"] = "completed" }.ToJsonString());
            }
        }
    }
}
