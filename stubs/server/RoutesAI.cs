// The stand-in server's AI routes: the OpenAI proxy (responses, chat completions, speech, transcriptions) answered plainly from
// the request with no model, and the personas service kept as JSON files under the data folder's personas/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace ProgramServer
{
    public static class RoutesAI
    {
        static int responseCount;
        static readonly object personasLock = new object();

        public static readonly Route Responses = new Route("POST", "(/.*)?/responses", (req, m) => AnswerResponses(req));
        public static readonly Route ChatCompletions = new Route("POST", "(/.*)?/chat/completions", (req, m) => AnswerChatCompletions(req));
        public static readonly Route Speech = new Route("POST", "(/.*)?/audio/speech", (req, m) => AnswerSpeech(req));
        public static readonly Route Transcriptions = new Route("POST", "(/.*)?/audio/transcriptions", (req, m) => AnswerTranscription(req));
        public static readonly Route GetPersona = new Route("GET", "(/.*)?/personas/+get/([^/]+)", (req, m) => ReadPersona(req, m.Groups[2].Value));
        public static readonly Route CreatePersona = new Route("POST", "(/.*)?/personas/+create", (req, m) => SavePersona(req, null));
        public static readonly Route UpdatePersona = new Route("POST", "(/.*)?/personas/+update/([^/]+)", (req, m) => SavePersona(req, m.Groups[2].Value));

        static JsonObject ParseBody(Request req)
        {
            try { return JsonNode.Parse(req.BodyText) as JsonObject ?? new JsonObject(); }
            catch (JsonException) { return new JsonObject(); }
        }

        static string Text(JsonNode node)
        {
            if (node == null) return null;
            if (node is JsonValue v && v.TryGetValue(out string s)) return s;
            if (node is JsonArray parts) return string.Join("", parts.Select(p => p is JsonObject o ? Text(o["text"]) : Text(p)).Where(t => t != null));
            return node.ToJsonString();
        }

        // The last thing the request said: the last user message (without the "[speaker] " tag of a transcript line), a tool's
        // output sent back, or the input when it is plain text.
        static string LastSaid(JsonNode input)
        {
            if (input is JsonArray items)
            {
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    if (!(items[i] is JsonObject item)) continue;
                    if ((string)item["type"] == "function_call_output") return Text(item["output"]) ?? "";
                    if ((string)item["role"] == "user") return Regex.Replace(Text(item["content"]) ?? "", @"^\[[^\]]*\]\s*", "");
                }
                return "";
            }
            return Text(input) ?? "";
        }

        // A value for each required field of a JSON schema: an enum's first value, the last thing said for a string, 0, true, {} or [].
        static JsonNode FromSchema(JsonNode schema, string said)
        {
            if (!(schema is JsonObject s)) return JsonValue.Create(said);
            if (s["enum"] is JsonArray choices && choices.Count > 0) return choices[0]?.DeepClone();
            string type = s["type"] is JsonArray types ? (string)types[0] : (string)s["type"];
            switch (type)
            {
                case "object":
                    var result = new JsonObject();
                    var properties = s["properties"] as JsonObject;
                    if (properties == null) return result;
                    var required = (s["required"] as JsonArray)?.Select(r => (string)r).ToList() ?? properties.Select(p => p.Key).ToList();
                    foreach (var property in properties)
                        if (required.Contains(property.Key)) result[property.Key] = FromSchema(property.Value, said);
                    return result;
                case "array": return new JsonArray();
                case "integer": case "number": return JsonValue.Create(0);
                case "boolean": return JsonValue.Create(true);
                case "null": return null;
                default: return JsonValue.Create(said);
            }
        }

        // Responses: a tool call when the request makes the model use a tool (tool_choice names one, or is "required"); a JSON
        // answer built from the schema when a structured format is asked for; otherwise the last thing said, said back.
        static Response AnswerResponses(Request req)
        {
            // The OpenAI service can stream events, continue a stored conversation from
            // previous_response_id and let the model pick a tool under tool_choice auto; this
            // reads none of those and always answers one finished JSON body from this request
            // alone.
            JsonObject body = ParseBody(req);
            int n = Interlocked.Increment(ref responseCount);
            string said = LastSaid(body["input"]);
            JsonObject tool = ForcedTool(body);
            JsonObject item;
            if (tool != null)
            {
                item = new JsonObject
                {
                    ["type"] = "function_call",
                    ["id"] = "fc_" + n,
                    ["call_id"] = "call_" + n,
                    ["name"] = (string)tool["name"],
                    ["arguments"] = FromSchema(tool["parameters"], said).ToJsonString(),
                    ["status"] = "completed"
                };
            }
            else
            {
                var format = body["text"]?["format"] as JsonObject;
                string text = format != null && (string)format["type"] == "json_schema" ? FromSchema(format["schema"], said).ToJsonString() : said;
                item = new JsonObject
                {
                    ["type"] = "message",
                    ["id"] = "msg_" + n,
                    ["role"] = "assistant",
                    ["status"] = "completed",
                    ["content"] = new JsonArray(new JsonObject { ["type"] = "output_text", ["text"] = text, ["annotations"] = new JsonArray() })
                };
            }
            var response = new JsonObject
            {
                ["id"] = "resp_" + n,
                ["object"] = "response",
                ["status"] = "completed",
                ["model"] = (string)body["model"],
                ["output"] = new JsonArray(item)
            };
            return Response.Json(response.ToJsonString());
        }

        static JsonObject ForcedTool(JsonObject body)
        {
            // With tool_choice left out or "auto" the OpenAI model may still call a tool; here
            // that gives null, as does "required" when the request lists no function tool.
            var functions = (body["tools"] as JsonArray)?.OfType<JsonObject>().Where(t => (string)t["type"] == "function").ToList() ?? new List<JsonObject>();
            JsonNode choice = body["tool_choice"];
            if (choice is JsonObject named && (string)named["type"] == "function")
            {
                string name = (string)named["name"];
                return functions.FirstOrDefault(t => (string)t["name"] == name) ?? new JsonObject { ["name"] = name };
            }
            if (choice is JsonValue value && value.TryGetValue(out string mode) && mode == "required") return functions.FirstOrDefault();
            return null;
        }

        // Chat completions: the last user message, said back.
        static Response AnswerChatCompletions(Request req)
        {
            // Unlike the OpenAI service, this reads no tools, tool_choice, response_format or
            // stream, so it never calls a tool, shapes JSON or streams; the content is the last
            // user message's text, or empty when none has role user.
            JsonObject body = ParseBody(req);
            int n = Interlocked.Increment(ref responseCount);
            string said = "";
            if (body["messages"] is JsonArray messages)
                foreach (var message in messages.OfType<JsonObject>())
                    if ((string)message["role"] == "user") said = Text(message["content"]) ?? "";
            var response = new JsonObject
            {
                ["id"] = "chatcmpl_" + n,
                ["object"] = "chat.completion",
                ["model"] = (string)body["model"],
                ["choices"] = new JsonArray(new JsonObject
                {
                    ["index"] = 0,
                    ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = said },
                    ["finish_reason"] = "stop"
                })
            };
            return Response.Json(response.ToJsonString());
        }

        // Speech: a WAV (24 kHz mono 16-bit) of a quiet 220 Hz tone, 60 ms for each character of the input.
        static Response AnswerSpeech(Request req)
        {
            // The OpenAI speech endpoint encodes MP3 by default and follows voice, speed and
            // response_format; this ignores them all and always sends the same tone as WAV, so a
            // client expecting MP3 bytes gets a RIFF file.
            string input = Text(ParseBody(req)["input"]) ?? "";
            const int rate = 24000;
            int frames = Math.Max(rate / 10, (int)(input.Length * 0.06 * rate));
            var samples = new short[frames];
            for (int i = 0; i < frames; i++) samples[i] = (short)(Math.Sin(2 * Math.PI * 220 * i / rate) * 3000);
            return Response.Bytes(Wav(samples, rate), "audio/wav");
        }

        static byte[] Wav(short[] samples, int rate)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + samples.Length * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(rate);
                writer.Write(rate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(samples.Length * 2);
                foreach (short s in samples) writer.Write(s);
                writer.Flush();
                return stream.ToArray();
            }
        }

        // Transcriptions: no words can be recognised here, so the text tells how much sound the WAV file held; silence gives "".
        static Response AnswerTranscription(Request req)
        {
            // The OpenAI service decodes many audio formats and honours response_format such as
            // text or srt; here only 16-bit PCM WAV is measured, anything else counts as 0 seconds
            // and gives "", and the answer is always JSON with a text field.
            byte[] file = MultipartFile(req, "file");
            double seconds = SoundSeconds(file);
            string text = seconds > 0 ? "I heard " + seconds.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " seconds of speech." : "";
            return Response.Json(new JsonObject { ["text"] = text }.ToJsonString());
        }

        static byte[] MultipartFile(Request req, string field)
        {
            string type = req.Header("Content-Type") ?? "";
            Match b = Regex.Match(type, "boundary=\"?([^\";]+)\"?");
            if (!b.Success) return null;
            byte[] body = req.Body;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + b.Groups[1].Value);
            int at = IndexOf(body, delimiter, 0);
            while (at >= 0)
            {
                int headerStart = at + delimiter.Length + 2;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart);
                if (headerEnd < 0) return null;
                int next = IndexOf(body, delimiter, headerEnd);
                if (next < 0) return null;
                string headers = Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart);
                if (Regex.IsMatch(headers, "name=\"" + Regex.Escape(field) + "\""))
                {
                    int start = headerEnd + 4, end = next - 2;
                    return body.Skip(start).Take(Math.Max(0, end - start)).ToArray();
                }
                at = next;
            }
            return null;
        }

        static int IndexOf(byte[] haystack, byte[] needle, int from)
        {
            for (int i = Math.Max(0, from); i <= haystack.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }

        // Seconds of 16-bit PCM frames louder than a whisper (|sample| > 1% of full scale) in a WAV file.
        static double SoundSeconds(byte[] wav)
        {
            if (wav == null || wav.Length < 44 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF") return 0;
            int channels = BitConverter.ToInt16(wav, 22), rate = BitConverter.ToInt32(wav, 24), bits = BitConverter.ToInt16(wav, 34);
            int data = IndexOf(wav, Encoding.ASCII.GetBytes("data"), 12);
            if (data < 0 || bits != 16 || rate <= 0 || channels <= 0) return 0;
            int loud = 0;
            for (int i = data + 8; i + 1 < wav.Length; i += 2 * channels)
                if (Math.Abs((int)BitConverter.ToInt16(wav, i)) > 327) loud++;
            return Math.Round((double)loud / rate, 1);
        }

        static string PersonaFile(Request req, string id) { return Path.Combine(req.DataDir, "personas", id + ".json"); }

        static Response ReadPersona(Request req, string id)
        {
            string file = PersonaFile(req, Uri.UnescapeDataString(id));
            if (id.Contains("..") || !File.Exists(file)) return Response.Json(new JsonObject { ["error"] = "Persona not found" }.ToJsonString(), 404);
            return Response.Json(File.ReadAllText(file));
        }

        // Create (id null) gives the next free number as the id; update keeps the fields it is not sent.
        static Response SavePersona(Request req, string id)
        {
            JsonObject body = ParseBody(req);
            lock (personasLock)
            {
                string dir = Path.Combine(req.DataDir, "personas");
                Directory.CreateDirectory(dir);
                JsonObject persona;
                if (id == null)
                {
                    int next = 1;
                    while (File.Exists(PersonaFile(req, next.ToString()))) next++;
                    id = next.ToString();
                    persona = new JsonObject();
                }
                else
                {
                    id = Uri.UnescapeDataString(id);
                    if (id.Contains("..") || !File.Exists(PersonaFile(req, id))) return Response.Json(new JsonObject { ["error"] = "Persona not found" }.ToJsonString(), 404);
                    persona = JsonNode.Parse(File.ReadAllText(PersonaFile(req, id))) as JsonObject ?? new JsonObject();
                }
                persona["id"] = id;
                foreach (var field in body.ToList()) if (field.Key != "id") persona[field.Key] = field.Value?.DeepClone();
                File.WriteAllText(PersonaFile(req, id), persona.ToJsonString());
                return Response.Json(persona.ToJsonString());
            }
        }
    }
}
