/*
 * Covers JSON content read from the data store. A file loader and parser pair fetches a file by
 * relative path and answers dotted key-path queries. An agent component speaks keyed lines, either
 * from a pregenerated audio file or through speech synthesis. Dotted-path extension methods and a
 * serializable wrapper handle JObject data. LoadJson writes the file, adds the loader and parser
 * to an inactive object and subscribes to OnJsonParsed before activating it, so the parse result
 * cannot be missed.
 */
using System.IO;
using System.Linq;
using BrabeMex.AI;
using BrabeMex.Utils;
using BRATAREL;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.P002
{
    public class RemoteJsonTests : AgentRun
    {
        NexusJsonParserComponent LoadJson(string path, string json, GameObject on)
        {
            // The directory comes from the full path, so nested relative paths such as
            // config/ward.json work.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(DataRoot, path)));
            File.WriteAllText(Path.Combine(DataRoot, path), json);
            // The object is deactivated before the components are added, so the path is set before
            // the loader runs.
            on.SetActive(false);
            Set(on.AddComponent<NexusFileLoaderComponent>(), "fileRelativePath", path);
            var parser = on.AddComponent<NexusJsonParserComponent>();
            JObject parsed = null;
            parser.OnJsonParsed += j => parsed = j;
            on.SetActive(true);
            Assert.True(Until(() => parsed != null));
            return parser;
        }

        [Fact]
        public void AStoredJsonFileIsLoadedAndReadByKeyPath()
        {
            var parser = LoadJson("config/ward.json", "{\"ward\": {\"name\": \"B4\", \"beds\": 12, \"open\": true}}", new GameObject("Config"));

            Assert.Equal("B4", parser.GetStringValue("ward.name"));
            Assert.Equal(12, parser.GetIntValue("ward.beds"));
            Assert.True(parser.GetBoolValue("ward.open"));
            // A missing key yields null rather than failing.
            Assert.Null(parser.GetValue("ward.missing"));
            // Key paths list the parent first, then each child in document order with the parent
            // prefix.
            Assert.Equal(new[] { "ward", "ward.name", "ward.beds", "ward.open" }, parser.GetAllKeyPaths());
        }

        [Fact]
        public void AnAgentPlaysAPregeneratedClipForAKeyAndSpeaksTheTextOfAKeyWithout()
        {
            Directory.CreateDirectory(Path.Combine(DataRoot, "audio"));
            // 8000 samples at 8000 Hz on one channel make a clip of exactly one second, and the
            // length check below relies on that.
            var clip = AudioClip.Create("line", 8000, 1, 8000, false);
            File.WriteAllBytes(Path.Combine(DataRoot, "audio", "greeting.wav"), WavUtility.FromAudioClip(clip));
            MakeUser();
            NexusJsonParserComponent parser = null;
            Agent agent = MakeAgent("Ana", default(Vector3), go =>
            {
                var lines = new GameObject("Lines");
                // pregenerated_audio_url "audio/" is joined with a key to find a file, so greeting
                // maps to audio/greeting.wav, which exists, while farewell has no file.
                parser = LoadJson("content/lines.json", "{\"pregenerated_audio_url\": \"audio/\", \"greeting\": \"Welcome.\", \"farewell\": \"Goodbye.\"}", lines);
                Set(go.AddComponent<AgentSpeakJSON>(), "jsonParser", parser);
            });
            AIConversationManager conversation = MakeConversation("Conversation", Vector3.zero, agent);
            Assert.True(Until(() => conversation.IsInitialized));
            var speaker = agent.GetComponent<AgentSpeakJSON>();

            OnLoop(() => speaker.SpeakNotStream("greeting"));
            Assert.True(Until(() => agent.IsSpeaking));
            // The clip that plays is the one-second file, which shows the pregenerated audio was
            // used.
            Assert.Equal(1f, agent.GetAudioSource.clip.length);
            Assert.True(Until(() => !agent.IsSpeaking));
            OnLoop(() => speaker.SpeakNotStream("farewell"));
            // The farewell line goes through the speech endpoint, and both lines end up as
            // messages from the agent.
            Assert.True(Until(() => conversation.Messages.Count == 2 && !conversation.IsBusy));

            Assert.Equal(new[] { "[Ana] Welcome.", "[Ana] Goodbye." }, conversation.Messages.Select(m => m.GetFormattedMessage()));
            Assert.Contains(Requests, r => r.EndsWith("/audio/speech"));
        }

        [Fact]
        public void NestedValuesAreSetAndReadThroughDottedPathsAndSurviveSerialization()
        {
            var data = new JObject();
            // The intermediate objects patient and vitals are created as needed.
            data.SetNestedValue("patient.vitals.pulse", 72);
            data.SetNestedValue("patient.name", "Kim");

            Assert.Equal(72, data.GetNestedValue<int>("patient.vitals.pulse"));
            // A missing leaf returns the default that was supplied.
            Assert.Equal(-1, data.GetNestedValue("patient.vitals.missing", -1));
            Assert.True(data.HasNestedKey("patient.name"));
            // An implicit conversion wraps the JObject, and its JsonString rebuilds an equal copy.
            JObjectSerializable wrapped = data;
            var copy = new JObjectSerializable(wrapped.JsonString);
            Assert.Equal("Kim", (string)copy.JObject["patient"]["name"]);
            // Text that does not parse yields an empty object rather than an exception.
            Assert.Empty(new JObjectSerializable("not json").JObject);
        }
    }
}
